/*
 * Holds a tree view's columns and keeps each one tied to that view. Every insert, replace, remove
 * or clear sets or clears a column's TreeView and then calls UpdateColumns, so the view refreshes
 * its columns after each change.
 */
using System;

namespace Garviria.OnCourse.Tree
{
	internal class TreeColumnCollection: System.Collections.ObjectModel.Collection<TreeColumn>
	{
		TreeViewAdv _treeView;
		public TreeColumnCollection(TreeViewAdv treeView)
		{
			_treeView = treeView;
		}

		#region Notify TreeView

		protected override void InsertItem(int index, TreeColumn item)
		{
			base.InsertItem(index, item);
			item.Index = index;
			item.TreeView = _treeView;
			_treeView.UpdateColumns();
		}

		protected override void RemoveItem(int index)
		{
			base[index].TreeView = null;
			base.RemoveItem(index);
			_treeView.UpdateColumns();
		}

		protected override void SetItem(int index, TreeColumn item)
		{
			// The replaced column is detached before the new one takes its slot.
			base[index].TreeView = null;
			base.SetItem(index, item);
			item.Index = index;
			base[index].TreeView = _treeView;
			_treeView.UpdateColumns();
		}

		protected override void ClearItems()
		{
			foreach(TreeColumn c in this.Items)
				c.TreeView = null;
			
			this.Items.Clear();
			_treeView.UpdateColumns();
		}

		#endregion
	}
}
