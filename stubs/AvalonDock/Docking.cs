/*
 * Stand-in for AvalonDock, a docking library that is not served: compile only. The custom home
 * page lays its panes out with these types and saves and restores the layout; here the panes are
 * plain content and items controls, and the layout file is left as it is.
 */
using System;
using System.Windows.Controls;

namespace AvalonDock
{
	public class DockingManager : ContentControl
	{
		public IntPtr OwnerHwnd { get; set; }

		public void RestoreLayout(string filename)
		{
		}

		public void SaveLayout(string filename)
		{
		}
	}

	public class ResizingPanel : StackPanel
	{
	}

	public class DockablePane : ItemsControl
	{
	}

	public class DockableContent : ContentControl
	{
		public string Title { get; set; }
	}
}
