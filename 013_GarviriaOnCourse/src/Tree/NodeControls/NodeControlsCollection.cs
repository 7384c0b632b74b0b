/*
 * Holds the node controls of one TreeViewAdv and keeps each control's Parent in step with
 * membership. Inserting takes the control out of any other tree's collection first and then
 * assigns this tree; removing clears the parent. Each change calls FullUpdate on the tree, and
 * multi-step operations wrap their work in BeginUpdate and EndUpdate.
 */
using System;
using System.Collections.ObjectModel;

namespace Garviria.OnCourse.Tree.NodeControls
{
    /// <summary>
    /// Represents a internal collection of <see cref="NodeControl"/> objects. 
    /// </summary>
    internal class NodeControlsCollection : Collection<NodeControl>
    {
        private TreeViewAdv _tree;


        /// <summary>
        /// Initializes a new instance of the <see cref="NodeControlsCollection"/> class.
        /// </summary>
        /// <param name="tree">The tree.</param>
        public NodeControlsCollection(TreeViewAdv tree)
        {
            _tree = tree;
        }


        /// <summary>
        /// Removes all <see cref="NodeControl"/> objects from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            // Removing one control at a time from the end sends each through RemoveItem, so every
            // control loses its parent; EndUpdate runs in finally even if a removal throws.
            _tree.BeginUpdate();
            try
            {
                while (Count != 0)
                    RemoveAt(Count - 1);
            }
            finally
            {
                _tree.EndUpdate();
            }
        }

        /// <summary>
        /// Inserts the specified <paramref name="item"/> into the collection.
        /// </summary>
        /// <param name="index">The index at which to insert the <paramref name="item"/>.</param>
        /// <param name="item">The <see cref="NodeControl"/> to insert into the collection.</param>
        protected override void InsertItem(int index, NodeControl item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // A control already in this tree is ignored, so it is never listed twice, and the
            // index is not used in that case.
            if (item.Parent != _tree)
            {
                if (item.Parent != null)
                {
                    // Removing it from its old tree's collection clears its parent there before it
                    // is attached here.
                    item.Parent.NodeControls.Remove(item);
                }
                base.InsertItem(index, item);
                item.AssignParent(_tree);

                _tree.FullUpdate();
            }
        }

        /// <summary>
        /// Removes the item at the specified <paramref name="index"/> from the collection.
        /// </summary>
        /// <param name="index">The index at which the <see cref="NodeControl"/> to remove from 
        /// the collection is located.</param>
        protected override void RemoveItem(int index)
        {
            NodeControl item = this[index];
            item.AssignParent(null);
            base.RemoveItem(index);

            _tree.FullUpdate();
        }

        /// <summary>
        /// Replaces the <see cref="NodeControl"/> at the specified <paramref name="index"/>
        /// with the specified <paramref name="item"/>.
        /// </summary>
        /// <param name="index">The index at which the item to replace is located.</param>
        /// <param name="item">The new <see cref="NodeControl"/>.</param>
        protected override void SetItem(int index, NodeControl item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            _tree.BeginUpdate();
            try
            {
                // Done as remove then insert so that parent links go through RemoveItem and
                // InsertItem; if the new item already belongs to this tree, InsertItem skips it,
                // so the slot is removed and the collection ends up one shorter.
                RemoveAt(index);
                InsertItem(index, item);
            }
            finally
            {
                _tree.EndUpdate();
            }
        }
    }
}
