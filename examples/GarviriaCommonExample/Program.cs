/*
 * Example of 009: a window with the tab strip, a flag image and a command-bar context menu. It
 * selects a tab, pops the menu up, clicks its first item and prints what each control did, then
 * closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garviria.Common;
using Garviria.Common.Controls;
using Garviria.Common.Controls.CommandBar;

class Program
{
	[STAThread]
	static void Main()
	{
		Form form = new Form();
		form.Text = "GarviriaCommon example";
		Tabs tabs = new Tabs();
		tabs.Dock = DockStyle.Top;
		tabs.SelectionChanged += delegate { Console.WriteLine("Tabs: selected tab {0} \"{1}\"", tabs.Selection, tabs.Selection < 0 ? "" : tabs.GetTabLabel(tabs.Selection)); };
		form.Controls.Add(tabs);
		PictureBox flag = new PictureBox();
		flag.Image = FlagImages.GetImage(0);
		flag.Location = new Point(10, 60);
		form.Controls.Add(flag);

		CommandBarItemCollection commands = new CommandBarItemCollection();
		commands.AddButton(FlagImages.GetImage(1), "Mark Completed", delegate(object sender, EventArgs e) { Console.WriteLine("Menu: clicked \"{0}\"", ((CommandBarButtonBase)sender).Text); });
		CommandBarContextMenu menu = new CommandBarContextMenu();
		menu.Popup += delegate
		{
			if (menu.Items.Count == 0) { menu.Items.Add(commands[0]); menu.Items.Add(new CommandBarSeparator()); }
			Console.WriteLine("Menu: popped up with {0} items", menu.Items.Count);
		};
		form.ContextMenu = menu;

		form.Shown += delegate
		{
			tabs.AddTab("Notes", Color.LightBlue);
			tabs.AddTab("Tasks", Color.LightGreen);
			tabs.Selection = 1;
			Console.WriteLine("Flags: {0} images of {1}", FlagImages.ImagesAcross * FlagImages.ImagesDown, flag.Image.Size);
			Timer click = new Timer();
			click.Interval = 500;
			click.Tick += delegate { click.Stop(); menu.MenuItems[0].PerformClick(); Environment.Exit(0); };
			click.Start();
			menu.Show(form, new Point(20, 20));
		};
		Application.Run(form);
	}
}
