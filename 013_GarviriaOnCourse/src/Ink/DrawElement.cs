/*
 * Adds what painting needs on top of Element: an owning page, a list of flags shown as icons to
 * the left of the box or as a background highlight, and selection shading. Choosing the page also
 * chooses the lock: elements on a page with a document lock on that document, and all others lock
 * on themselves. Flag icons are laid out leftwards from the box edge, with a gap of FLAG_OFFSET
 * and then one FLAG_SIZE square per non-blank flag. Drawing, hit testing and the adornment bounds
 * all use this layout. Flags are saved inside a flags element and read back by LoadFlags.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Collections;

namespace Garviria.OnCourse.Ink
{
    /// <summary>
    /// DrawElement is a base class that defines the methods needed
    /// to paint an element onto a Graphics Device.
    /// </summary>
    public abstract class DrawElement : Element
    {
        private Page fPage;
        private Flags fFlags;

        #region Construction
        /// <summary>
        /// The Elements collection starts with a null root. SetPage in the last constructor then
        /// gives it and the element their real lock object.
        /// </summary>
        protected DrawElement(Page page, System.Drawing.Rectangle boundingBox) 
            : this ( page, boundingBox, new Elements( null, null ) )
        {
        }
        protected DrawElement(Page page, System.Drawing.Rectangle boundingBox, Type type) 
            : this ( page, boundingBox, new Elements( null, type ) )
        {
        }
        protected DrawElement(Page page, System.Drawing.Rectangle boundingBox, Elements elements) 
            : base( null, boundingBox, elements )
        {
            this.SetPage(page);
        }
        #endregion

        #region Drawing
        public abstract void Draw(DrawElementArgs args);
        #endregion

        #region Public
        public Page Page { get { return fPage; } }
        /// <summary>
        /// Without a page, or without a page document, the element locks on itself. The lock
        /// changes only when SetPage runs again.
        /// </summary>
        internal void SetPage(Page page)
        {
            if (page != null && page.Document != null)
            {
                this.SetSyncRoot(page.Document);
            }
            else
            {
                this.SetSyncRoot(this);
            }
            fPage = page;
        }

        /// <summary>
        /// Returns copies: each flag is cloned into a new collection, so editing the result leaves
        /// the stored flags unchanged until SetFlags is called. An element without flags yields an
        /// empty collection.
        /// </summary>
        public virtual Flags GetFlags()
        {
            lock (this.SyncRoot)
            {
                if (fFlags == null)
                {
                    return new Flags();
                }

                Flags flags = new Flags();
                foreach (Flag flag in fFlags)
                {
                    flags.Add((Flag)flag.Clone());
                }
                return flags;
            }
        }
        /// <summary>
        /// Replaces the stored list with a new collection filled from the argument, so later adds
        /// or removes on the caller's collection do not reach this element.
        /// </summary>
        public virtual void SetFlags(Flags flags)
        {
            lock (this.SyncRoot)
            {
                fFlags = new Flags();
                fFlags.AddRange(flags);
            }
        }

        public virtual bool HitTest(Point location)
        {
            return this.BoundingBox.Contains(location);
        }

        /// <summary>
        /// Walks the flags from last to first, the same order DrawFlags paints them, so the
        /// rectangle tested for each flag is where its icon appears. Blank-icon flags take no slot
        /// and cannot be hit. With the box at X 1000, the first slot spans X 323 to 746.
        /// </summary>
        public virtual Flag HitTestFlag(Point location)
        {
            lock (this.SyncRoot)
            {
                if (fFlags != null && fFlags.Count > 0)
                {
                    Rectangle rect = Rectangle.Empty;
                    rect.Location = this.BoundingBox.Location;
                    rect.Width = FLAG_SIZE;
                    rect.Height = FLAG_SIZE;
                    rect.Offset(-FLAG_OFFSET, 0);

                    for (int i = fFlags.Count - 1; i >= 0; --i)
                    {
                        Flag flag = fFlags[i];
                        if (flag.IconIndex != BlankIconIndex)
                        {
                            rect.Offset(-FLAG_SIZE, 0);
                            if (rect.Contains(location))
                            {
                                return flag;
                            }
                        }
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Returns one entry per flag in list order, with Rectangle.Empty for blank-icon flags, so
        /// indices line up with the flag list. Slots are assigned from the last flag to the first,
        /// moving leftwards, the same order DrawFlags paints them.
        /// </summary>
        public virtual Rectangle[] GetFlagBoundingBoxes()
        {
            ArrayList list = new ArrayList();
            lock (this.SyncRoot)
            {
                if (fFlags != null)
                {
                    Rectangle rect = Rectangle.Empty;
                    rect.Location = this.BoundingBox.Location;
                    rect.Height = FLAG_SIZE;
                    rect.Width = FLAG_SIZE;
                    rect.X -= FLAG_OFFSET;
                    for (int i = fFlags.Count - 1; i >= 0; --i)
                    {
                        Flag flag = fFlags[i];
                        if (flag.IconIndex != BlankIconIndex)
                        {
                            rect.X -= FLAG_SIZE;
                            list.Insert(0, rect);
                        }
                        else
                        {
                            list.Insert(0, Rectangle.Empty);
                        }
                    }
                }
            }
            return (Rectangle[])list.ToArray(typeof(Rectangle));
        }

        /// <summary>
        /// Covers the box plus the flag strip. When either part is empty, the other is returned as
        /// is, avoiding a union that would stretch to the origin.
        /// </summary>
        public virtual Rectangle BoundingBoxWithAdornments
        {
            get
            {
                lock (this.SyncRoot)
                {
                    Rectangle rect = this.BoundingBox;
                    Rectangle flagRect = this.GetFlagBoundingBox();
                    if (rect.IsEmpty) return flagRect;
                    if (flagRect.IsEmpty) return rect;
                    return Rectangle.Union(rect, flagRect);
                }
            }
        }

        /// <summary>
        /// Only DrawElement children are asked. The base adds no handles of its own.
        /// </summary>
        public virtual void UpdateSizeHandles(ArrayList sizeHandles)
        {
            foreach (Element element in this.Elements)
            {
                if (element is DrawElement)
                {
                    (element as DrawElement).UpdateSizeHandles(sizeHandles);
                }
            }
        }

        public virtual Rectangle GetSnapRectangle() { return this.BoundingBox; }

        #endregion

        #region Protected
        /// <summary>
        /// Computes the whole flag strip as one rectangle ending at the box's left edge. With two
        /// non-blank flags it is 254 + 2 × 423 = 1100 wide and starts 1100 left of the box. With no
        /// non-blank flags it stays empty. Its caller, BoundingBoxWithAdornments, already holds the
        /// lock.
        /// </summary>
        private Rectangle GetFlagBoundingBox()
        {
            Rectangle rect = Rectangle.Empty;
            if (fFlags != null)
            {
                int flagCount = 0;
                foreach (Flag flag in fFlags)
                {
                    flagCount += (flag.IconIndex != BlankIconIndex) ? 1 : 0;
                }

                if (flagCount > 0)
                {
                    rect.Location = this.BoundingBox.Location;
                    rect.Height = FLAG_SIZE;
                    int width = (FLAG_OFFSET + FLAG_SIZE * flagCount);
                    rect.Width = width;
                    rect.Offset(-width, 0);
                }
            }
            return rect;
        }
        /// <summary>
        /// Paints from the last flag to the first, so the last non-blank flag sits nearest the box.
        /// </summary>
        protected virtual void DrawFlags(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipRectangle)
        {
            if (fFlags != null && fFlags.Count > 0)
            {
                System.Drawing.Point location = this.BoundingBox.Location;
                location.X -= FLAG_OFFSET;

                for (int i = fFlags.Count - 1; i >= 0; --i)
                {
                    Flag flag = fFlags[i];
                    if (flag.IconIndex != BlankIconIndex)
                    {
                        location.X -= FLAG_SIZE;
                        this.DrawFlag(graphics, clipRectangle, flag, location);
                    }
                }
            }
        }
        /// <summary>
        /// A checked flag shows its CheckedIconIndex instead. If that index is blank, nothing is
        /// drawn even though the flag took a slot.
        /// </summary>
        protected virtual void DrawFlag(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipRectangle, Flag flag, System.Drawing.Point location)
        {
            int index = flag.IconIndex;
            if (flag.Checked) index = flag.CheckedIconIndex;

            if (index != BlankIconIndex)
            {
                Image image = FlagImages.GetImage(index);
                Rectangle rect = System.Drawing.Rectangle.Empty;
                rect.Location = location;
                rect.Height = FLAG_SIZE;
                rect.Width = FLAG_SIZE;
                graphics.DrawImage(image, rect);
            }
        }
        /// <summary>
        /// Blank-icon flags act as highlights: the first one found fills the whole bounding box
        /// with its BackColor, and any later blank flags are ignored.
        /// </summary>
        protected virtual void DrawHighlightFlags(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipRectangle)
        {
            if (fFlags != null && fFlags.Count > 0)
            {
                for (int i = 0; i < fFlags.Count; ++i)
                {
                    Flag flag = fFlags[i];
                    if (flag.IconIndex == BlankIconIndex)
                    {
                        using (System.Drawing.Brush brush = new SolidBrush(flag.BackColor))
                        {
                            graphics.FillRectangle(brush, this.BoundingBox);
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Shades only the part of the box inside the clip rectangle, using the color at alpha 100
        /// of 255 so the content underneath stays visible.
        /// </summary>
        protected virtual void DrawSelection(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipRectangle,
            Color color)
        {
            if (this.BoundingBox.IntersectsWith(clipRectangle))
            {
                using (System.Drawing.Brush brush = new SolidBrush(Color.FromArgb(100, color)))
                {
                    graphics.FillRectangle(brush, Rectangle.Intersect(this.BoundingBox, clipRectangle));
                }
            }
        }
        /// <summary>
        /// Decides whether this element is selected for the given kind of selection. A page
        /// selection counts if it contains this element's page, and an element selection counts if
        /// any of its pages lists this exact element. Any other selection is treated as a
        /// ScribbleSelection whose cursor element must be this one. A null selection draws nothing.
        /// </summary>
        protected virtual void DrawSelection(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipRectangle, 
            Selection selection, Color color)
        {
            if (selection == null) return;
            bool selected = false;
            if (selection is PageSelection)
            {
                foreach (Page page in selection as PageSelection)
                {
                    if (page == this.Page)
                    {
                        selected = true;
                        break;
                    }
                }
            }
            else if (selection is ElementSelection)
            {
                foreach (ElementSelectionPage page in selection as ElementSelection)
                {
                    foreach (ElementSelectionElement element in page)
                    {
                        if (element.Element == this)
                        {
                            selected = true;
                            break;
                        }
                    }
                    if (selected) break;
                }
            }
            else
            {
                ScribbleSelection scribbleSelection = selection as ScribbleSelection;
                if (scribbleSelection.CursorElement == this) selected = true;
            }
            if (!selected) return;
            DrawSelection(graphics, clipRectangle, color);
        }
        /// <summary>
        /// Nothing is written when flags were never set. An empty but set list still writes an
        /// empty flags element.
        /// </summary>
        protected virtual void SaveFlags(XmlWriter xml)
        {
            if (fFlags != null)
            {
                xml.WriteStartElement("flags");
                foreach (Flag flag in fFlags)
                {
                    flag.Save(xml);
                }
                xml.WriteEndElement();
            }
        }
        /// <summary>
        /// Expects the reader on the flags element. It reads each flag child through Flag.Load and
        /// skips any other node, then the final Read steps past the closing tag, or past the
        /// element itself when it is empty. If the reader is not on a flags element, an empty
        /// collection is returned and the reader still moves one node.
        /// </summary>
        protected static Flags LoadFlags(XmlReader xml)
        {
            Flags flags = new Flags();
            if (xml.Name == "flags" && !xml.IsEmptyElement)
            {
                xml.Read();
                while (xml.NodeType != XmlNodeType.EndElement)
                {
                    if (xml.NodeType == XmlNodeType.Element && xml.Name == "flag")
                    {
                        flags.Add(Flag.Load(xml));
                    }
                    else
                    {
                        xml.Skip();
                    }
                }
            }
            xml.Read();
            return flags;
        }
        #endregion

        #region Flag Constants properties

        // Flag layout measurements.
        internal const int FLAG_OFFSET = 254;
        /// <summary>
        /// These sizes are in the same units as BoundingBox, since they are subtracted directly
        /// from its coordinates.
        /// </summary>
        internal const int FLAG_SIZE = 423;

        // Icon index of a flag that has no icon.
        private const int BlankIconIndex = 80;

        #endregion

    }
}
