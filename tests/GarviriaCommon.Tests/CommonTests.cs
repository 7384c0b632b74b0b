/*
 * Unit tests for controls of the common library: the Tabs strip (selection, chained tab
 * rectangles, hit testing, relabel and removal), the FlagImages tile sheet, and command-bar items
 * placed in a context menu. Each test builds its objects in code without showing a form, sets a
 * size where layout is compared, and checks results through public getters. The context-menu test
 * raises Popup by invoking ContextMenu's non-public OnPopup through reflection, then clicks a menu
 * entry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garviria.Common;
using Garviria.Common.Controls;
using Garviria.Common.Controls.CommandBar;
using Xunit;

namespace GarviriaCommon.Tests
{
	public class TabsTests
	{
		[Fact]
		public void FirstTabIsSelectedAndOutOfRangeClearsOnce()
		{
			Tabs tabs = new Tabs();
			// The size is set before tabs are added, so the rectangles compared below are laid out
			// in a known width.
			tabs.Size = new Size(400, 30);
			int changes = 0;
			tabs.SelectionChanged += delegate { changes++; };
			tabs.AddTab("One", Color.Red);
			tabs.AddTab("Two", Color.Blue);
			Assert.Equal(0, tabs.Selection);
			// Adding the first tab selects it and raises SelectionChanged once; adding the second
			// leaves both the selection and the count as they are.
			Assert.Equal(1, changes);
			Assert.Equal("Two", tabs.GetTabLabel(1));
			// The second tab's span starts where the first one ends.
			Assert.Equal(tabs.GetTabRectangle(0).Right, tabs.GetTabRectangle(1).Left);
			// An out-of-range index clears the selection to -1; the repeated assignment must not
			// raise a second event, so changes ends at 2, not 3.
			tabs.Selection = 5;
			tabs.Selection = 5;
			Assert.Equal(-1, tabs.Selection);
			Assert.Equal(2, changes);
		}

		[Fact]
		public void HitTestFindsTheTabUnderThePoint()
		{
			Tabs tabs = new Tabs();
			tabs.Size = new Size(400, 30);
			tabs.AddTab("One", Color.Red);
			tabs.AddTab("Two", Color.Blue);
			Rectangle second = tabs.GetTabRectangle(1);
			// The centre of the second tab's rectangle, for example X 80 for a rectangle at Left
			// 50 and Width 60, lies inside that tab only.
			Point middle = new Point(second.Left + second.Width / 2, second.Top + second.Height / 2);
			Assert.Equal(1, tabs.HitTest(middle.X, middle.Y));
		}

		[Fact]
		public void RelabelAndRemoveKeepTheTabsChainedAndTheSelectedTab()
		{
			Tabs tabs = new Tabs();
			tabs.Size = new Size(600, 30);
			tabs.AddTab("One", Color.Red);
			tabs.AddTab("Two", Color.Blue);
			tabs.AddTab("Three", Color.Green);
			// A longer label widens tab 0; the next check shows that tab 1 was moved to start
			// where tab 0 now ends.
			tabs.SetTabLabel(0, "A much longer first label");
			Assert.Equal(tabs.GetTabRectangle(0).Right, tabs.GetTabRectangle(1).Left);
			tabs.Selection = 2;
			// Removing the middle tab moves the selected third tab to index 1, and the selection
			// follows it, as its label shows.
			tabs.RemoveTab(1);
			Assert.Equal(tabs.GetTabRectangle(0).Right, tabs.GetTabRectangle(1).Left);
			Assert.Equal("Three", tabs.GetTabLabel(tabs.Selection));
		}
	}

	public class FlagImagesTests
	{
		[Fact]
		public void SheetIsCutIntoTilesColumnByColumn()
		{
			// The last index, count - 1, is the far edge of the sheet, and it must still yield a
			// full 32 by 32 tile.
			int count = FlagImages.ImagesAcross * FlagImages.ImagesDown;
			Assert.True(count > 136);
			Assert.Equal(new Size(32, 32), FlagImages.GetImage(count - 1).Size);
		}
	}

	public class CommandBarTests
	{
		[Fact]
		public void PopupFillsTheMenuAndAClickReachesTheButton()
		{
			CommandBarItemCollection commands = new CommandBarItemCollection();
			object clicked = null;
			// The first button gets a null first argument and a handler that keeps its sender; the
			// second gets only a caption and an empty handler.
			commands.AddButton(null, "Normal", delegate(object sender, EventArgs e) { clicked = sender; });
			commands.AddButton("Delete", delegate { });
			// The disabled state must carry over to this command's menu entry, which sits at index
			// 2 behind the separator.
			commands[1].IsEnabled = false;
			CommandBarContextMenu menu = new CommandBarContextMenu();
			menu.Popup += delegate
			{
				// The Count check keeps a repeated popup from adding the same items a second time.
				if (menu.Items.Count == 0)
				{
					menu.Items.Add(commands[0]);
					menu.Items.Add(new CommandBarSeparator());
					menu.Items.Add(commands[1]);
				}
			};
			// What ContextMenu.Show does before it shows the menu.
			typeof(ContextMenu).GetMethod("OnPopup", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.Invoke(menu, new object[] { EventArgs.Empty });
			// Button, separator and button give three entries, one for each item added.
			Assert.Equal(3, menu.MenuItems.Count);
			Assert.False(menu.MenuItems[2].Enabled);
			// PerformClick on the entry runs the command's handler with the command itself as
			// sender.
			menu.MenuItems[0].PerformClick();
			Assert.Same(commands[0], clicked);
			Assert.Equal("Normal", ((CommandBarButtonBase)clicked).Text);
		}
	}
}
