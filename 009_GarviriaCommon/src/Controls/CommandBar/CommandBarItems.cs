/*
 * Command-bar items and the context menu that shows them. A CommandBarItemCollection holds the
 * buttons a control builds once (AddButton) and hands to its menus; a CommandBarContextMenu raises
 * Popup so that its owner can fill Items, then shows one menu item per entry. Clicking a menu item
 * raises the button's Click with the button itself as sender, so handlers read its Text and Tag.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Garviria.Common.Controls.CommandBar
{
	public class CommandBarItem
	{
		private string fText = "";
		private object fTag = null;
		private bool fIsEnabled = true;

		public string Text
		{
			get { return fText; }
			set { fText = value; }
		}

		public object Tag
		{
			get { return fTag; }
			set { fTag = value; }
		}

		public bool IsEnabled
		{
			get { return fIsEnabled; }
			set { fIsEnabled = value; }
		}
	}

	public class CommandBarSeparator : CommandBarItem
	{
		public CommandBarSeparator()
		{
			Text = "-";
		}
	}

	public class CommandBarButtonBase : CommandBarItem
	{
		private Image fImage;
		private Keys fShortcut;

		public CommandBarButtonBase(Image image, string text, EventHandler click, Keys shortcut)
		{
			fImage = image;
			Text = text;
			fShortcut = shortcut;
			if (click != null) { Click += click; }
		}

		public event EventHandler Click;

		public Image Image
		{
			get { return fImage; }
		}

		public Keys Shortcut
		{
			get { return fShortcut; }
		}

		public void PerformClick()
		{
			if (IsEnabled && Click != null) { Click(this, EventArgs.Empty); }
		}
	}

	public class CommandBarItemCollection : CollectionBase
	{
		public CommandBarItem this[int index]
		{
			get { return (CommandBarItem)List[index]; }
		}

		public int Add(CommandBarItem item)
		{
			return List.Add(item);
		}

		public CommandBarButtonBase AddButton(Image image, string text, EventHandler click, Keys shortcut)
		{
			CommandBarButtonBase button = new CommandBarButtonBase(image, text, click, shortcut);
			Add(button);
			return button;
		}

		public CommandBarButtonBase AddButton(Image image, string text, EventHandler click)
		{
			return AddButton(image, text, click, Keys.None);
		}

		public CommandBarButtonBase AddButton(string text, EventHandler click)
		{
			return AddButton(null, text, click, Keys.None);
		}
	}

	public class CommandBarContextMenu : ContextMenu
	{
		private CommandBarItemCollection fItems = new CommandBarItemCollection();

		public CommandBarItemCollection Items
		{
			get { return fItems; }
		}

		/// <summary>
		/// Raises Popup first, so that its handlers can fill or enable Items, then rebuilds the
		/// menu items from Items.
		/// </summary>
		protected override void OnPopup(EventArgs e)
		{
			base.OnPopup(e);
			MenuItems.Clear();
			foreach (CommandBarItem item in fItems)
			{
				CommandBarButtonBase button = item as CommandBarButtonBase;
				MenuItem menuItem = new MenuItem(item.Text);
				menuItem.Enabled = item.IsEnabled;
				if (button != null)
				{
					if (button.Shortcut != Keys.None) { menuItem.Shortcut = (Shortcut)button.Shortcut; }
					menuItem.Click += delegate { button.PerformClick(); };
				}
				MenuItems.Add(menuItem);
			}
		}
	}
}
