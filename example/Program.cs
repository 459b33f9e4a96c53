/*
 * Example host: does the host program's part for the plug-in and no more. Loads the data file
 * named on the command line, creates the plug-in and shows the host's menus with their items.
 */
using System.Linq;
using System.Windows.Forms;
using Host = RSObjectModel.Application;

static class Program
{
	static void Main(string[] args)
	{
		Host.Load(args[0]);
		new ImportSkills.ImportSkillsPlugin();
		MenuStrip bar = new MenuStrip();
		foreach (RSObjectModel.Menu menu in Host.Menus) {
			ToolStripMenuItem top = new ToolStripMenuItem(menu.Tag);
			foreach (RSObjectModel.MainMenuItem item in Host.MainMenuItems.Where(i => i.Tag == menu.Tag))
				top.DropDownItems.Add(item.Text, null, (sender, e) => Host.MainMenuItems.Click(item, sender));
			bar.Items.Add(top);
		}
		Form main = new Form { Text = "RS", MainMenuStrip = bar };
		main.Controls.Add(bar);
		System.Windows.Forms.Application.Run(main);
	}
}
