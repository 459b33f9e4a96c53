/*
 * Adds a main-menu entry that opens a dialog for importing skills from an Excel worksheet into the
 * host application's Skills table. When the dialog loads, it caches the lowercased names of
 * existing skills (SkillType 0) and labels (SkillType 2). The Run button asks for a file and a
 * sheet name and fills a DataSet from that sheet through OLE DB. It then walks the sheet's rows,
 * adding a label row when a row's label is unknown and a skill row linked to that label. New rows
 * go into a Skills-only dataset that is saved in one call at the end. Both caches grow as rows are
 * added, so a skill or label repeated in the sheet is added only once.
 */
using System;
using Microsoft.VisualBasic;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.OleDb;
using MsdnMag;
using System.Linq;
using System.Collections.Generic;

namespace ImportSkills
{


	public class ImportSkillsPlugin
	{

		public ImportSkillsPlugin()
		{

			RSObjectModel.Menu menu = RSObjectModel.Application.Menus[0];
			// The item is placed under the first application menu's tag, and its name
			// "ImportSkills" is what Startup checks.
			RSObjectModel.Application.MainMenuItems.Add(new RSObjectModel.MainMenuItem("ImportSkills", "ImportSkills", menu.Tag, this));
			// The handler is attached to the item collection rather than to the new item, so
			// Startup filters by item name.
			RSObjectModel.Application.MainMenuItems.OnClick += Startup;

		}
		private void Startup(RSObjectModel.MainMenuItem item, object source)
		{
			if (item.Name == "ImportSkills") {
				Form1 dialog = new Form1();
				dialog.ShowDialog();
				dialog.Dispose();
			}
		}

	}

	public class Form1 : Form
	{

		public Form1()
		{
			//This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		/// <summary>
		/// Rows of the chosen worksheet; replaced on each Run.
		/// </summary>
		private System.Data.DataSet dsInput = null;
		private string sheetName = null;
		/// <summary>
		/// Holds only the Skills table; new label and skill rows collect here until ImportData
		/// saves it.
		/// </summary>
		private System.Data.DataSet dsClone;
		/// <summary>
		/// Lowercased skill names, including skills added during this session, used for
		/// case-insensitive duplicate checks.
		/// </summary>
		private List<string> skillsList;
		/// <summary>
		/// Label rows: the key is the SkillId, the value is the lowercased label name.
		/// </summary>
		private Dictionary<string, string> Labels;

		private MsdnMag.CryptoRandom RandomNo;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.label1 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			//label1
			//
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Convert.ToByte(0));
			this.label1.Location = new System.Drawing.Point(13, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(496, 255);
			this.label1.TabIndex = 0;
			this.label1.Text = resources.GetString("label1.Text");
			//button1
			//
			this.button1.Location = new System.Drawing.Point(16, 292);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 1;
			this.button1.Text = "Run";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += this.button1_Click;
			//button2
			//
			this.button2.Location = new System.Drawing.Point(439, 292);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 2;
			this.button2.Text = "Close";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += this.button2_Click;
			//openFileDialog1
			//
			this.openFileDialog1.FileName = "openFileDialog1";
			//Form1
			//
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ClientSize = new System.Drawing.Size(528, 341);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "RS Skills Import";
			this.Load += this.Form1_Load;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			RandomNo = new MsdnMag.CryptoRandom();

			skillsList = new List<string>(); // Only uploading unique skills
			Labels = new Dictionary<string, string>();
			// Only uploading new Labels

			ArrayList TableName = new ArrayList();
			TableName.Add("Skills");
			dsClone = RSObjectModel.Application.DataService.DataProperties.GetSubDataSet(TableName);

			//Loop through existing skills
			DataSet ds = (DataSet)RSObjectModel.Application.CustomTables;
			// SkillType 0 marks skills here, and 2 marks labels in the next loop.
			foreach (var skillObject in ds.Tables["Skills"].AsEnumerable().Where(skillObject => skillObject.Field<int>("SkillType").Equals(0)))
				skillsList.Add(skillObject.Field<string>("Skill").ToLower());

			//Loop Through existing labels
			foreach (var label in ds.Tables["Skills"].AsEnumerable().Where(label => label.Field<int>("SkillType").Equals(2)))
				// All Labels
				Labels.Add(label.Field<string>("SkillId"), label.Field<string>("Skill").ToLower());
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			openFileDialog1.InitialDirectory = new Microsoft.VisualBasic.Devices.Computer().FileSystem.SpecialDirectories.MyDocuments;
			// Setting up default folder
			openFileDialog1.Filter = "Excel Spreadsheet*.xls|*.xls";
			openFileDialog1.RestoreDirectory = true;
			openFileDialog1.Title = "Select an Excel XLS Spreadsheet File";
			openFileDialog1.Multiselect = false;
			if (openFileDialog1.ShowDialog() == DialogResult.Cancel)
				return;
			// GetData returns false when the sheet prompt is left empty or the read fails, and
			// then nothing is imported.
			if (!GetData(openFileDialog1.FileName))
				return;
			ImportData();
			MessageBox.Show("Completed - Close and re-open RS to see changes");
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Prompts for the worksheet name and loads the whole sheet into dsInput.
		/// </summary>
		private bool GetData(string fileName)
		{
			// Get the spreadsheet name we need to work with

			sheetName = Interaction.InputBox("Enter Sheet Name." + Environment.NewLine + "This will be Sheet1 unless you have changed it", "", "Sheet1", -1, -1);

			if (string.IsNullOrEmpty(sheetName))
				return false;

			System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(string.Format("provider=Microsoft.Jet.OLEDB.4.0; data source={0}; Extended Properties=\"Excel 8.0;IMEX=1;\"", fileName));

			// A "]" in the name would close the bracketed identifier early, so it is stripped;
			// "Sheet1" becomes select * from [Sheet1$].
			System.Data.OleDb.OleDbDataAdapter da = new System.Data.OleDb.OleDbDataAdapter(string.Format("select * from [{0}$]", sheetName.Replace("]", "")), conn);
			try {
				// Disposes the previous Run's dataset so its rows are not mixed with the new
				// sheet.
				if (dsInput != null)
					dsInput.Dispose();
				dsInput = new DataSet();

				Cursor.Current = Cursors.WaitCursor;

				da.Fill(dsInput);

				conn.Close();
			} catch (Exception) {
				conn.Close();
				MessageBox.Show("Error reading spreadsheet - Check the WorkSheet name ");
				return false;
			} finally {
				Cursor.Current = Cursors.Default;
			}
			return true;
		}

		/// <summary>
		/// Builds a key of two random numbers joined by a dash, such as "482913-5071".
		/// </summary>
		private string GetStringKey()
		{
			return RandomNo.Next(100000, 999999).ToString() + "-" + RandomNo.Next(1000, 9999).ToString();
		}

		private void ImportData()
		{
			DataSet ds = (DataSet)RSObjectModel.Application.CustomTables;
			DataRow dr = null;
			string labelName = "";
			string key = "";

			// The sheet needs "Skill" and "Label" columns; rows where either is blank are skipped.
			foreach (var skill in dsInput.Tables[0].AsEnumerable()) {
				// All skills

				if (!string.IsNullOrEmpty(skill.Field<string>("Skill")) && !string.IsNullOrEmpty(skill.Field<string>("Label"))) {
					// Not blank
					if (!skillsList.Contains(skill.Field<string>("Skill").ToLower())) {
						// Check if skill already exists
						//Upload label     
						
						//Chcck if the Label already exists and Skipto label and sector associations
						if (Labels.ContainsValue(skill.Field<string>("Label").ToLower())) {
							// Assiciate with Existing Label
							labelName = skill.Field<string>("Label").ToLower();

							// Looks up the existing label's key by its lowercased name.
							key = Labels.FirstOrDefault(x => x.Value == labelName).Key;
						} else {
							// Not an existing Add Table and Label reference 
							DataRow[] Rows = ds.Tables["Sectors"].Select(string.Format("Sector = '{0}'", skill.Field<string>("Label").Replace("'", "''")), "Sector ASC", DataViewRowState.CurrentRows);
							if (Rows.Length != 0) {
								// We need the decendant relationship 
								key = Rows[0].Field<string>(0);
							} else {
								key = GetStringKey();
							}
							labelName = skill.Field<string>("Label").ToLower();
							// Recording the new label makes later rows with the same label reuse
							// it.
							Labels.Add(key, labelName);
							dr = dsClone.Tables["Skills"].NewRow();
							dr[0] = key;
							dr["Skill"] = skill.Field<string>("Label");
							dr["SkillType"] = 2;
							dr["SectorId"] = "";
							dr["BackColour"] = 0;
							dsClone.Tables["Skills"].Rows.Add(dr);
						}


						dr = dsClone.Tables["Skills"].NewRow();
						dr[0] = GetStringKey();
						dr["Skill"] = skill.Field<string>("Skill");
						dr["SkillType"] = 0;
						// Both branches above set key, so the skill is linked to this row's label
						// through SectorId.
						dr["SectorId"] = key;
						dr["BackColour"] = 0;
						dsClone.Tables["Skills"].Rows.Add(dr);
						// Stops the same skill appearing later in the sheet from being added
						// again.
						skillsList.Add(skill.Field<string>("Skill").ToLower());
					}
				}
			}

			// Saves all new rows in one call, then signals that menus were updated.
			RSObjectModel.Application.DataService.Datasave.SaveData(dsClone);
			RSObjectModel.Application.DataService.Datasave.MenusUpdated();
		}
	}


	/// <summary>
	/// Property bag with the same fields as a Skills row.
	/// </summary>
	internal class SkillObject
	{
		public string SkillId { get; set; }
		public string Skill { get; set; }
		public int SkillType { get; set; }
		public string SectorId { get; set; }
		public int BackColour { get; set; }
	}
}
