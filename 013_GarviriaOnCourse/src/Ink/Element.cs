/*
 * Forms a tree of page content: each element owns a bounding box and an Elements collection of
 * children. All nodes of a tree share one synchronization object, which guards reads and writes of
 * the box. Moving or resizing a box through BoundingBox carries the children along proportionally,
 * recursing through each child's own setter. Static helpers write and read long strings as wrapped
 * XML text, and CompareTo orders elements in reading order, top to bottom and then left to right.
 */
using System;
using System.Xml;
using System.Drawing;

namespace Garviria.OnCourse.Ink
{
    /// <summary>
    /// Element is a basic unit of functionality that contains the
    /// physical bounding rectangle and the child elements of
    /// what a user has written and marked up.
    /// </summary>
	public abstract class Element : ICloneable, IComparable
	{
        #region Fields
        /// <summary>
        /// Lock object shared across the tree. SetSyncRoot replaces it here and in the child
        /// collection together.
        /// </summary>
        private object fRoot;
        private Rectangle fBoundingBox;
        private Elements fElements;
        #endregion

        #region Public
        public abstract void Save(System.Xml.XmlWriter xml);
        public abstract Object Clone();
        #endregion

        #region Internal
        protected Element(Object root, Rectangle boundingBox, Type type )
            : this(root, boundingBox, new Elements(root, type))
        {
        }
        protected Element(Object root, Rectangle boundingBox, Elements elements)
        {
            fRoot = root;
            fBoundingBox = boundingBox;
            fElements = elements;
        }
        /// <summary>
        /// Keeps the element and its child collection locking on the same object.
        /// </summary>
        internal void SetSyncRoot(Object root)
        {
            fRoot = root;
            fElements.SetSyncRoot(root);
        }
        #endregion

        #region Public properties
        public object SyncRoot { get { return fRoot; } }

        public virtual System.Drawing.Rectangle BoundingBox
        {
            get
            {
                lock (fRoot) 
                { 
                    return fBoundingBox; 
                }
            }
            // Children are repositioned relative to the old box before the new box is stored, so
            // BoundingBox inside the loop still reads the old value. The lock is entered again by
            // those reads and by each child's setter, which Monitor allows on the same thread. For
            // a pure resize from (0,0,100,100) to (0,0,200,50), widthScale is 2 and heightScale is
            // 0.5, and a child at (50,40,20,10) becomes (100,20,40,5). Results are truncated to
            // whole units.
            set
            {
                lock (fRoot)
                {
                     if (this.Elements.Count > 0)
                    {
                        double widthScale = (double)value.Width / (double)BoundingBox.Width;
                        double heightScale = (double)value.Height / (double)BoundingBox.Height;
                        int xOffset = value.X - BoundingBox.X;
                        int yOffset = value.Y - BoundingBox.Y;
 
                        foreach (Element element in this.Elements)
                        {
                            System.Drawing.Rectangle rect = element.BoundingBox;
                            rect.Offset(xOffset, yOffset);

                            if (widthScale != 1.0 || heightScale != 1.0)
                            {
                                int x = rect.X - value.X;
                                int y = rect.Y - value.Y;
                                rect.Offset((int)(-x * (1.0 - widthScale)), (int)(-y * (1.0 - heightScale)));
                                rect.Width = (int)(rect.Width * widthScale);
                                rect.Height = (int)(rect.Height * heightScale);
                            }

                            // Assigning through the child's property repeats this scaling for the
                            // child's own children, so the whole subtree follows.
                            element.BoundingBox = rect;
                        }
                    }
                    fBoundingBox = value;
                }
            }
        }
        public Elements Elements { get { return fElements; } }
		#endregion

        #region Self persistence
        /// <summary>
        /// The base version only forwards inkIds to every child, so an override that calls it
        /// reaches the whole subtree.
        /// </summary>
        internal virtual void Reconstitute(InkIds inkIds)
        {
            foreach (Element childElement in this.Elements)
            {
                childElement.Reconstitute(inkIds);
            }
        }
        #endregion

        #region Static Save/Load Helpers

        /// <summary>
        /// A 170-character value is written as 80 characters, a line break, 80 more, a line break
        /// and the last 10. No break follows the final chunk, and an empty value writes an empty
        /// element.
        /// </summary>
        internal static void WriteLongString(XmlWriter xml, String localName, String value)
        {
            // Write a long string as chunks of 80 characters separated by line breaks.
            xml.WriteStartElement(localName);
            for (int i = 0; i < value.Length; i += 80)
            {
                int length = Math.Min(80, (value.Length - i));
                xml.WriteString(value.Substring(i, length));
                if (i + length < value.Length)
                {
                    xml.WriteWhitespace("\r\n");
                }
            }
            xml.WriteEndElement();
        }
        internal static String ReadLongString(XmlReader xml, String localName)
        {
            // Read long string, by reading the chunks written by the method above
            // and removing the line breaks introduced by the writer.
            String s = xml.ReadElementString(localName);
            s = s.Replace("\r\n", ""); 
            return s;
        }
        #endregion

        #region IComparable Implementation

        /// <summary>
        /// Throws ArgumentException for anything that is not an Element, including null, since a
        /// null reference fails the is test.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is Element))
            {
                throw new ArgumentException("obj is not the same type as this instance.");
            }
            Element element = obj as Element;

            // Boxes that do not overlap vertically are ordered by height alone, the one entirely
            // above sorting first. Only when they share some vertical band does horizontal
            // position decide, the one entirely to the left sorting first.
            if (BoundingBox.Bottom <= element.BoundingBox.Top)
            {
                return -1;
            }
            if (element.BoundingBox.Bottom <= BoundingBox.Top)
            {
                return 1;
            }
            if (BoundingBox.Right <= element.BoundingBox.Left)
            {
                return -1;
            }
            if (element.BoundingBox.Right <= BoundingBox.Left)
            {
                return 1;
            }

            if (BoundingBox.Top < element.BoundingBox.Top)
            {
                return -1;
            }
            if (element.BoundingBox.Top < BoundingBox.Top)
            {
                return 1;
            }
            if (BoundingBox.Left < element.BoundingBox.Left)
            {
                return -1;
            }
            if (element.BoundingBox.Left < BoundingBox.Left)
            {
                return 1;
            }
            return 0;
        }

        #endregion
    }
}
