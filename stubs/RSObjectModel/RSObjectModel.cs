/*
 * Stand-in for the host program's object model (namespace RSObjectModel): only the members the
 * ImportSkills plug-in calls, plus Load and Click for the host's own part. The host program
 * itself is not rebuilt. Its data live in one XML data file that Load reads and SaveData writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace RSObjectModel
{
	public class Menu
	{
		public string Tag { get; set; }
	}

	public class MainMenuItem
	{
		public MainMenuItem(string name, string text, string tag, object plugin)
		{
			Name = name;
			Text = text;
			Tag = tag;
			Plugin = plugin;
		}

		public string Name { get; }
		public string Text { get; }
		/// <summary>Tag of the menu the item stands under.</summary>
		public string Tag { get; }
		public object Plugin { get; }
	}

	public delegate void MainMenuItemClickHandler(MainMenuItem item, object source);

	public class MainMenuItemCollection : List<MainMenuItem>
	{
		public event MainMenuItemClickHandler OnClick;

		/// <summary>Raised by the host when one of its items is clicked.</summary>
		public void Click(MainMenuItem item, object source)
		{
			OnClick?.Invoke(item, source);
		}
	}

	public static class Application
	{
		public static List<Menu> Menus { get; private set; }
		public static MainMenuItemCollection MainMenuItems { get; private set; }
		/// <summary>Tables Skills (SkillType 0 = skill, 2 = label) and Sectors.</summary>
		public static DataSet CustomTables { get; private set; }
		public static DataService DataService { get; private set; }
		public static string DataFile { get; private set; }

		/// <summary>Starts the host's part afresh on the data file at path.</summary>
		public static void Load(string path)
		{
			DataFile = path;
			Menus = new List<Menu> { new Menu { Tag = "Tools" } };
			MainMenuItems = new MainMenuItemCollection();
			CustomTables = new DataSet("RS");
			DataTable skills = CustomTables.Tables.Add("Skills");
			skills.Columns.Add("SkillId", typeof(string));
			skills.Columns.Add("Skill", typeof(string));
			skills.Columns.Add("SkillType", typeof(int));
			skills.Columns.Add("SectorId", typeof(string));
			skills.Columns.Add("BackColour", typeof(int));
			skills.PrimaryKey = new[] { skills.Columns[0] };
			DataTable sectors = CustomTables.Tables.Add("Sectors");
			sectors.Columns.Add("SectorId", typeof(string));
			sectors.Columns.Add("Sector", typeof(string));
			sectors.PrimaryKey = new[] { sectors.Columns[0] };
			CustomTables.ReadXml(path, XmlReadMode.IgnoreSchema);
			CustomTables.AcceptChanges();
			DataService = new DataService();
		}
	}

	public class DataService
	{
		public DataProperties DataProperties { get; } = new DataProperties();
		public Datasave Datasave { get; } = new Datasave();
	}

	public class DataProperties
	{
		/// <summary>A copy of the named tables of CustomTables.</summary>
		public DataSet GetSubDataSet(ArrayList tableNames)
		{
			DataSet subset = new DataSet(Application.CustomTables.DataSetName);
			foreach (string name in tableNames)
				subset.Tables.Add(Application.CustomTables.Tables[name].Copy());
			return subset;
		}
	}

	public class Datasave
	{
		/// <summary>Adds the rows added to data to CustomTables and writes the data file.</summary>
		public void SaveData(DataSet data)
		{
			DataSet added = data.GetChanges(DataRowState.Added);
			if (added != null)
				Application.CustomTables.Merge(added);
			Application.CustomTables.AcceptChanges();
			Application.CustomTables.WriteXml(Application.DataFile);
		}

		public void MenusUpdated()
		{
			Console.WriteLine("Menus updated");
		}
	}
}
