using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Host = RSObjectModel.Application;

public class Tests
{
	private readonly string dataFile = Path.GetTempFileName();
	private readonly List<string> messages = new List<string>();

	public Tests()
	{
		// Overwrite must be true: GetTempFileName has already created the file, so a plain Copy
		// would throw.
		File.Copy("sample.xml", dataFile, true);
		Host.Load(dataFile);
		new ImportSkills.ImportSkillsPlugin();
	}

	/// <summary>
	/// Raises the host's OnClick for item and answers each form that comes to the top in turn,
	/// as a user would; a form beyond the answers is closed. Returns the titles of the forms.
	/// </summary>
	private static List<string> Click(RSObjectModel.MainMenuItem item, params Action<Form>[] answers)
	{
		List<string> seen = new List<string>();
		Form answered = null;
		// A Windows Forms timer ticks on the UI thread, so it fires only while a modal dialog's
		// message loop runs inside the Click call below.
		Timer timer = new Timer { Interval = 100 };
		timer.Tick += (sender, e) => {
			Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
			// A form stays visible until its queued answer runs, so the last answered form is
			// skipped rather than answered twice.
			if (top == null || top == answered)
				return;
			answered = top;
			seen.Add(top.Text);
			// With three answers, forms one to three get answers[0] to answers[2], and a fourth
			// form is closed.
			Action<Form> answer = seen.Count <= answers.Length ? answers[seen.Count - 1] : f => f.Close();
			// BeginInvoke runs the answer after this tick returns, because pressing a button may
			// open another modal dialog that would block the tick.
			top.BeginInvoke(answer, top);
		};
		timer.Start();
		Host.MainMenuItems.Click(item, null);
		timer.Stop();
		return seen;
	}

	private static void Press(Form form, string button)
	{
		form.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
	}

	private static Action<Form> Choose(string file)
	{
		return f => {
			// The exact type and the DropDown style single out the editable file-name box among
			// the dialog's combo boxes.
			f.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path.GetFullPath(file);
			Press(f, "Open");
		};
	}

	private static Action<Form> SheetName(string name)
	{
		return f => {
			f.Controls.OfType<TextBox>().Single().Text = name;
			Press(f, "OK");
		};
	}

	private void ReadMessage(Form box)
	{
		// The message text is read by reflection from the message box form's private field
		// msgbox_text.
		messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
		Press(box, "OK");
	}

	private static string Output(Action run)
	{
		StringWriter output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try {
			run();
		} finally {
			// Restoring in finally keeps a failing run from leaving the console redirected for
			// later tests.
			Console.SetOut(console);
		}
		return output.ToString();
	}

	[Fact]
	public void MenuItemOpensTheImportDialogAndCloseClosesIt()
	{
		RSObjectModel.MainMenuItem item = Host.MainMenuItems.Single();
		Assert.Equal(Host.Menus[0].Tag, item.Tag);
		// A click on an item the plug-in did not add must open no form at all.
		Assert.Empty(Click(new RSObjectModel.MainMenuItem("Other", "Other", item.Tag, null)));

		string text = null;
		Assert.Equal(new[] { "RS Skills Import" }, Click(item, f => {
			text = f.Controls.OfType<Label>().Single().Text;
			Press(f, "Close");
		}));
		foreach (string part in new[] { ".xls", "\"Skill\"", "\"Label\"", "blank", "already exist", "sector", "Sheet1", "close and re-open" })
			Assert.Contains(part, text);
	}

	[Fact]
	public void ImportAddsNewSkillsAndLabelsAndSavesThem()
	{
		// The forms come in this order: the import dialog, the file dialog, the sheet-name prompt,
		// the completion message, and the import dialog again to close it.
		string output = Output(() => Click(Host.MainMenuItems[0], f => Press(f, "Run"), Choose("skills.xls"), SheetName("Sheet1"), ReadMessage, f => Press(f, "Close")));
		Assert.Equal(new[] { "Completed - Close and re-open RS to see changes" }, messages);
		Assert.Contains("Menus updated", output);

		Host.Load(dataFile);
		DataRow[] rows = Host.CustomTables.Tables["Skills"].Select("", "Skill");
		Func<int, string[]> names = type => rows.Where(r => (int)r["SkillType"] == type).Select(r => (string)r["Skill"]).ToArray();
		Func<string, DataRow> row = name => rows.Single(r => (string)r["Skill"] == name);
		Assert.Equal(new[] { "360", "Bricklaying", "First Aid", "Joinery", "Nursing", "Soldering", "Welding" }, names(0));
		Assert.Equal(new[] { "Care", "construction", "Metalwork" }, names(2));
		Assert.Equal("SEC-CON", row("construction")["SkillId"]);
		Assert.Equal("SEC-CON", row("Bricklaying")["SectorId"]);
		Assert.Equal("SEC-CON", row("360")["SectorId"]);
		Assert.Equal(row("Metalwork")["SkillId"], row("Soldering")["SectorId"]);
		Assert.Equal(row("Care")["SkillId"], row("Nursing")["SectorId"]);
		Assert.Equal(row("Care")["SkillId"], row("First Aid")["SectorId"]);

		string[] keys = new[] { "Care", "Bricklaying", "Soldering", "Nursing", "First Aid" }.Select(name => (string)row(name)["SkillId"]).ToArray();
		// New keys take the form of six digits, a dash and four digits, and they must not repeat.
		Assert.All(keys, key => Assert.Matches(@"^\d{6}-\d{4}$", key));
		Assert.Equal(keys.Length, keys.Distinct().Count());
	}

	[Fact]
	public void CancelEmptySheetNameAndWrongSheetNameSaveNothing()
	{
		string before = File.ReadAllText(dataFile);
		// The three runs are a cancelled file dialog, an empty sheet name and an unknown sheet.
		// Only the last one shows a message, and none of them writes the file.
		string output = Output(() => Click(Host.MainMenuItems[0],
			f => Press(f, "Run"), f => Press(f, "Cancel"),
			f => Press(f, "Run"), Choose("skills.xls"), SheetName(""),
			f => Press(f, "Run"), Choose("skills.xls"), SheetName("Sheet9"), ReadMessage,
			f => Press(f, "Close")));
		Assert.Equal(new[] { "Error reading spreadsheet - Check the WorkSheet name " }, messages);
		Assert.DoesNotContain("Menus updated", output);
		Assert.Equal(before, File.ReadAllText(dataFile));
		Assert.Equal(3, Host.CustomTables.Tables["Skills"].Rows.Count);
	}
}
