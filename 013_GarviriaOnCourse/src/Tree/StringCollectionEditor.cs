/*
 * Design-time collection editor for lists of strings.
 */
using System;
using System.ComponentModel.Design;

namespace Garviria.OnCourse.Tree {
    public class StringCollectionEditor : CollectionEditor {
        public StringCollectionEditor( Type type )
            : base( type ) {
        }

        protected override Type CreateCollectionItemType() {
            return typeof( string );
        }

        /// <summary>
        /// Every added item starts as an empty string, whatever itemType is passed in.
        /// </summary>
        protected override object CreateInstance( Type itemType ) {
            return "";
        }
    }
}
