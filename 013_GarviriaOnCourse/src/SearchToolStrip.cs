/*
 * Toolbar split button that runs the search typed in an attached SearchToolStripComboBox, plus the
 * types used to fill its drop-down. Each time the drop-down opens it is rebuilt. The old items and
 * their images are disposed, and a plain search entry is added. The static DroppingDown event then
 * lets any subscriber add SearchDropDownFilter entries, whose context is kept in the item Tag.
 * Clear entries end the list. The button and filters act only through the combo box, so they do
 * nothing until ComboBox is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using Garviria.OnCourse.Properties;

namespace Garviria.OnCourse
{
    public class SearchToolStripSplitButton : ToolStripSplitButton
    {
        private SearchToolStripComboBox fCombo = null;

        private IContainer components = null;

        public SearchToolStripSplitButton()
        {
            InitializeComponent();

            Image = Resources.view;
            Text = Resources.Search;
            DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            base.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        }

        /// <summary>
        /// Static, so it is shared by every button: a handler subscribed once is called for each
        /// button's drop-down.
        /// </summary>
        private static SearchDropDownEventHandler du;

        /// <exclude />
        public static event SearchDropDownEventHandler DroppingDown
        {
            // Synchronized on a static accessor locks on the type, so concurrent subscribe and
            // unsubscribe calls cannot lose a handler.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                du += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                du -= value;
            }
        }

        /// <exclude />
        protected void OnDroppingDown(SearchDropDownEventArgs e)
        {
            if (du != null)
            {
                du(this, e);
            }
        }

        /// <summary>
        /// The setter ignores the value given and always assigns Resources.view, so the icon cannot
        /// be changed.
        /// </summary>
        public override Image Image
        {
            get
            {
                return base.Image;
            }
            set
            {
                base.Image = Resources.view;
            }
        }

        /// <summary>
        /// The setter ignores the value given and always assigns Resources.Search.
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = Resources.Search;
            }
        }

        [DefaultValue(System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText)]
        public override System.Windows.Forms.ToolStripItemDisplayStyle DisplayStyle
        {
            get
            {
                return base.DisplayStyle;
            }
            // Assigns the current style back to itself, so the value given has no effect and the
            // style stays ImageAndText from the constructor.
            set
            {
                base.DisplayStyle = base.DisplayStyle;
            }
        }

        /// <exclude />
        [DefaultValue(null)]
        public SearchToolStripComboBox ComboBox
        {
            get
            {
                return fCombo;
            }
            set
            {
                fCombo = value;
            }
        }

        /// <exclude />
        protected override void OnButtonClick(EventArgs e)
        {
            base.OnButtonClick(e);

            if (fCombo != null)
            {
                fCombo.PerformSearch();
            }
        }

        protected override void OnDropDownShow(EventArgs e)
        {
            base.OnDropDownShow(e);
            // Items are copied out before Clear so each can be disposed afterwards; each image is
            // read before its item is disposed.
            ToolStripItem[] oldItems = new ToolStripItem[DropDown.Items.Count];
            DropDown.Items.CopyTo(oldItems, 0);
            DropDown.Items.Clear();
            foreach (ToolStripItem oldItem in oldItems)
            {
                Image oldImage = oldItem.Image;
                oldItem.Dispose();
                if (oldImage != null)
                {
                    oldImage.Dispose();
                }
            }
            Image image = Resources.view;
            Image sourceImage = image;
            // A 16x16 thumbnail is used together with ImageScaling None, so the menu shows the
            // icon at that size without scaling.
            image = image.GetThumbnailImage(16, 16, new System.Drawing.Image.GetThumbnailImageAbort(GetThumbnailAbort), IntPtr.Zero);
            sourceImage.Dispose();
            ToolStripItem item = DropDown.Items.Add(Resources.SearchMenu, image, new EventHandler(Search_Click));
            item.ImageScaling = ToolStripItemImageScaling.None;

            SearchDropDownEventArgs e2 = new SearchDropDownEventArgs();
            OnDroppingDown(e2);

            // Each filter image is thumbnailed into a new image, which the next rebuild disposes;
            // the filter's own image is not disposed here.
            foreach (SearchDropDownFilter filter in e2.Filters)
            {
                image = filter.Image;

                if (image != null)
                {
                    image = image.GetThumbnailImage(16, 16,
                        new System.Drawing.Image.GetThumbnailImageAbort(GetThumbnailAbort), IntPtr.Zero);
                }

                item = DropDown.Items.Add(filter.DisplayText, image, new EventHandler(Filter_Click));
                // The context stored in Tag is read back by Filter_Click.
                item.Tag = filter.Context;
                item.ImageScaling = ToolStripItemImageScaling.None;
            }

            // In a drop-down menu a "-" entry becomes a separator.
            DropDown.Items.Add("-");
            DropDown.Items.Add(Resources.ClearSearchMenu, null, new EventHandler(ClearSearch_Click));
            DropDown.Items.Add(Resources.ClearSearchHistoryMenu, null, new EventHandler(ClearSearchHistory_Click));

        }

        /// <summary>
        /// Callback that GetThumbnailImage requires; returning false means thumbnailing is never
        /// aborted.
        /// </summary>
        private bool GetThumbnailAbort()
        {
            return false;
        }

        private void Search_Click(object sender, EventArgs e)
        {
            // Takes the same path as clicking the button.
            OnButtonClick(e);
        }

        private void ClearSearch_Click(object sender, EventArgs e)
        {
            if (fCombo != null)
            {
                fCombo.Text = string.Empty;
            }
        }

        private void ClearSearchHistory_Click(object sender, EventArgs e)
        {
            Searcher.ClearQueryHistory();
        }

        private void Filter_Click(object sender, EventArgs e)
        {
            // Only filter items use this handler, and each has its context in Tag.
            string context = (sender as ToolStripItem).Tag.ToString();

            if (fCombo != null)
            {
                fCombo.PerformSearch(context);
            }
        }

        #region Component Designer generated code

        /// <exclude />
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchToolStripSplitButton));
        }

        #endregion
    }

    /// <summary>
    /// One drop-down entry supplied by a DroppingDown subscriber: menu text, an optional image, and
    /// the context string passed to the search when it is chosen.
    /// </summary>
    public class SearchDropDownFilter
    {
        public Image Image = null;
        public string DisplayText = string.Empty;
        public string Context = string.Empty;

        public SearchDropDownFilter()
        {
        }

        public SearchDropDownFilter(string displayText, Image image, string context)
        {
            DisplayText = displayText;
            Image = image;
            Context = context;
        }
    }

    /// <summary>
    /// A new instance is raised on every drop-down, so subscribers add their filters each time the
    /// menu opens.
    /// </summary>
    public class SearchDropDownEventArgs : EventArgs
    {
        public List<SearchDropDownFilter> Filters
        {
            get
            {
                return fFilters;
            }
        }
        List<SearchDropDownFilter> fFilters = new List<SearchDropDownFilter>();
    }
}
