/*
 * Designer collection editor for node controls that offers exactly six control types when a new
 * item is added.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Garviria.OnCourse.Tree.NodeControls
{
    internal class NodeControlCollectionEditor : CollectionEditor
    {
        private Type[] _types;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeControlCollectionEditor"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public NodeControlCollectionEditor(Type type)
            : base(type)
        {
            // Built once per editor, in the order in which the types are listed here.
            _types = new Type[]
                         {
                             typeof (NodeTextBox), typeof (NodeComboBox), typeof (NodeCheckBox),
                             typeof (NodeStateIcon), typeof (NodeIcon), typeof (NodeNumericUpDown)
                         };
        }

        /// <summary>
        /// Overrides the default, which would offer only the collection's item type.
        /// </summary>
        protected override Type[] CreateNewItemTypes()
        {
            return _types;
        }
    }
}
