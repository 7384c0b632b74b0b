/*
 * Hosts a RichTextBox with a font-name combo, a font-size combo and a toolbar, and saves edits
 * through the IxdedorProjectBox passed to the constructor. Toolbar clicks and combo picks go
 * through tb_ButtonClick and the Change methods. These restyle the caret position directly or, for
 * a longer selection, restyle a copy of the selected RTF in the scratch box rtbTemp and paste it
 * back. Every caret or selection move calls UpdateToolbar, so the toggle buttons and combos mirror
 * the font at the caret. A 30-second timer calls SavePreviewInformation whenever the box's
 * Modified flag is set and then clears the flag; the RichText setter also clears it after loading.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using NordeRixSuiteAddIn;

namespace NordeRixSuiteForms.Outliner
{
	/// <summary>
    /// Summary description for ProjectPreviewNotes.
	/// </summary>
	public class ProjectPreviewNotes : UserControl
	{
        /// <summary>
        /// Step, in pixels, by which the indent buttons change RichTextBox.SelectionIndent; the
        /// decrease button clamps the result at 0.
        /// </summary>
        private const int INDENT_UNIT = 10;
        /// <summary>
        /// Owner whose SavePreviewInformation is called by the save timer; it is set once in the
        /// constructor and never replaced.
        /// </summary>
        private IxdedorProjectBox m_projectBox;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread and can read and reset
        /// rtbNotes.Modified directly; it is configured and started at the end of the constructor.
        /// </summary>
        private Timer m_saveTimer = new Timer();
		private Panel panel1;
        private ToolBar tb2;
        private ToolBarButton tbbBold;
        private ToolBarButton tbbItalic;
        private ToolBarButton tbbUnderline;
        private ToolBarButton tbbSeparator2;
        private ToolBarButton tbbBullet;
        private ToolBarButton tbbIncreaseIndent;
        private ToolBarButton tbbDecreaseIndent;
        private ComboBox fNameCombo;
        private ComboBox fSizeCombo;
        private RichTextBox rtbNotes;
        /// <summary>
        /// Context menu items in a fixed order: 0 Undo, 1 separator, 2 Cut, 3 Copy, 4 Paste.
        /// EditBox_ContextMenuOnPopup enables them by these indices, so reordering the array means
        /// updating that handler too.
        /// </summary>
        private MenuItem[] ami;
        private ToolBarButton tbbSeperator1;
        private ToolBarButton tbbColor;
        private ToolBarButton tbbSeperator3;
        private ToolBarButton tbbStamp;
        /// <summary>
        /// Scratch box, never added to Controls, that holds a copy of the selected RTF while
        /// ChangeFont, ChangeFontStyle and ChangeFontSize restyle it one character at a time; its
        /// contents are overwritten on every such call.
        /// </summary>
        private RichTextBox rtbTemp = new RichTextBox();       
                                               
	
        private System.ComponentModel.Container components = null;

        public ProjectPreviewNotes(IxdedorProjectBox projectBox)
        {
            // Kept for m_saveTimer_Tick, which saves through it.
            m_projectBox = projectBox;
            InitializeComponent();
            EventHandler cutHandler = new EventHandler(ContextMenuCut);
            EventHandler copyHandler = new EventHandler(ContextMenuCopy);
            EventHandler pasteHandler = new EventHandler(ContextMenuPaste);
            EventHandler undoHandler = new EventHandler(ContextMenuUndo);
            // Initiailze the context menu for the text box            
            this.ami = new MenuItem[]{new MenuItem("&Undo", undoHandler, Shortcut.CtrlZ),
									  new MenuItem("-"),
                                      new MenuItem("Cu&t", cutHandler, Shortcut.CtrlX),
									  new MenuItem("&Copy", copyHandler, Shortcut.CtrlC),
									  new MenuItem("&Paste", pasteHandler, Shortcut.CtrlV)};

            // Attaching the menu to rtbNotes exposes its Popup event, subscribed below. Enabled
            // states are recomputed on every popup rather than kept up to date continuously.
            this.rtbNotes.ContextMenu = new ContextMenu(this.ami);

            this.rtbNotes.ContextMenu.Popup += new EventHandler(EditBox_ContextMenuOnPopup);

            // Set up a handler for a change in the selection region. The selection change
            // indicates where styles need to be updated.
            this.rtbNotes.SelectionChanged += new EventHandler(rtbNotes_SelectionChanged);

            // Without this line, when the user clicks on another form, the highlighted selection
            // in this text box will disappear, which is not the behavior we want.
            this.rtbNotes.HideSelection = false;

            // Initialize the toolbar with images and readable text
            InitializeToolbar();

            // Update the toolbar based on the current caret position
            UpdateToolbar();

            // Get a list of fonts currently installed on the system
            System.Drawing.Text.InstalledFontCollection installedFontCollection = new System.Drawing.Text.InstalledFontCollection();
           
            // For each font, add it to the combo box.         
            foreach (FontFamily fontFamily in installedFontCollection.Families)
            {                               
                // Each installed family name becomes a choice; fNameCombo_SelectionChangeCommitted
                // passes the picked name straight to ChangeFont.
                this.fNameCombo.Items.Add(fontFamily.Name);
            }

            // Set up handlers for when the user changes the font name
            this.fNameCombo.SelectionChangeCommitted += new EventHandler(fNameCombo_SelectionChangeCommitted);
            // Sizes are stored as strings because the size handler casts SelectedItem to string
            // and runs it through float.Parse. Every entry parses to a positive whole number,
            // which ChangeFontSize requires.
            this.fSizeCombo.Items.AddRange(new object[] { "8", "9", "10", "11", "12", "14", "16", "18", "20", "22", "24", "26", "28", "36", "48", "72" });

            this.fSizeCombo.SelectionChangeCommitted += new EventHandler(fSizeCombo_SelectionChangeCommitted);

			// 30000 ms, so edits are saved at most once every 30 seconds, however many are made in
			// between.
			this.m_saveTimer.Interval = 30000;

			this.m_saveTimer.Tick += new EventHandler(m_saveTimer_Tick);

			// The timer runs from construction onward, even before RichText has been set.
			this.m_saveTimer.Start();
        }


        // This property gets or sets the rich text of the text box. This is used by the style dialog class
        // to get the current values in the text box, and it is used to set the default values of the 
        // rich text buffer before deferring to styling dialog.
        public string RichText
        {
            get
            {
                return this.rtbNotes.Rtf;
            }
            set
            {
                try
                {
                    this.rtbNotes.Rtf = value;
					// Clearing the flag right after a load means the timer saves only once the
					// user has edited the loaded notes.
					this.rtbNotes.Modified = false;
                }
                catch
                {
                    // If the RTF isn't initialized, then this exception will occur, 
                    // so instead just use the plain old text
                    this.rtbNotes.Text = value;
                }
            }
        }

        /// <summary>
        /// Reports edits made since the last successful RTF load or timer save, since both reset
        /// Modified; the plain-text fallback in the RichText setter does not reset it.
        /// </summary>
        public bool RichTextChanged
        {
            get
            {
                return this.rtbNotes.Modified;
            }            
        }


        /// <summary>
        /// While rtbNotes is disabled, the timestamp button also does nothing, because
        /// tb_ButtonClick checks Enabled before inserting.
        /// </summary>
        public bool RichTextBoxEnabled
        {
            get
            {
                return this.rtbNotes.Enabled;
            }
            set
            {
                this.rtbNotes.Enabled = value;
            }
        }

        /// <summary>
        /// Gives each button its image by casting a ToolbarButtons value to an index into the
        /// shared SmallImages list, then routes every button click to tb_ButtonClick; it is called
        /// once from the constructor.
        /// </summary>
        private void InitializeToolbar()
        {
            // Add the list of small images to the toolbar            
            this.tb2.ImageList = NordeRixSuiteAddIn.Images.ToolbarImages.SmallImages;

            // Update the toolbar buttons with the indices into the image list
            this.tbbColor.ImageIndex = (int) NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgColors;
            this.tbbBold.ImageIndex = (int) NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgBold;
            this.tbbItalic.ImageIndex = (int) NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgItalic;
            this.tbbUnderline.ImageIndex = (int) NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgUnderline;
            this.tbbBullet.ImageIndex = (int) NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgBullets;
            this.tbbIncreaseIndent.ImageIndex = (int) NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgIncreaseIndent;
            this.tbbDecreaseIndent.ImageIndex = (int) NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgDecreaseIndent;
			this.tbbStamp.ImageIndex = (int) NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex.ImgStamp;			

            // Set up a handler routine for when the buttons are clicked
            tb2.ButtonClick += new ToolBarButtonClickEventHandler(tb_ButtonClick);

        }

        /// <summary>
        /// Runs on every right-click. Undo follows CanUndo, Cut and Copy need a non-empty
        /// selection, and Paste needs text on the clipboard.
        /// </summary>
        private void EditBox_ContextMenuOnPopup(object obj, EventArgs ea)
        {
            // Does the box have the ability to undo? Allow the state to determine that.
            this.rtbNotes.ContextMenu.MenuItems[0].Enabled = this.rtbNotes.CanUndo;

            // Is there any selection in the box? If so, we may be able to do something in the menu             
            this.rtbNotes.ContextMenu.MenuItems[2].Enabled = this.rtbNotes.SelectionLength > 0;
            this.rtbNotes.ContextMenu.MenuItems[3].Enabled = this.rtbNotes.SelectionLength > 0;

            // What's in the clipboard? If the clipboard has text, enable the paste button
            // Mono's Clipboard.GetDataObject() gives null for an empty clipboard, where Windows gives an empty data object.
            System.Windows.Forms.IDataObject clipboard = Clipboard.GetDataObject();
            this.rtbNotes.ContextMenu.MenuItems[4].Enabled = clipboard != null && clipboard.GetDataPresent(DataFormats.Text);
        }

        /// <summary>
        /// The menu handlers forward straight to the RichTextBox's own undo and clipboard
        /// operations.
        /// </summary>
        private void ContextMenuUndo(object obj, System.EventArgs ea)
        {
            this.rtbNotes.Undo();
        }

        private void ContextMenuCut(object obj, System.EventArgs ea)
        {
            this.rtbNotes.Cut();
        }

        private void ContextMenuCopy(object obj, System.EventArgs ea)
        {
            this.rtbNotes.Copy();
        }

        private void ContextMenuPaste(object obj, System.EventArgs ea)
        {
            this.rtbNotes.Paste();
        }

        private void EditBox_SelectionChanged(object sender, System.EventArgs e)
        {
            UpdateToolbar();
        }

        /// <summary>
        /// SelectionChangeCommitted fires only when the user picks from the list, not when
        /// UpdateToolbar sets Text, so syncing the combo never restyles any text.
        /// </summary>
        private void fNameCombo_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            // Change the current font to the selected one
            ChangeFont((string)this.fNameCombo.SelectedItem);

            // Return the focus to the rich text box
            this.rtbNotes.Focus();
        }

        /// <summary>
        /// The picked entry, for example "14", becomes 14f and is applied through ChangeFontSize,
        /// after which focus returns to the text.
        /// </summary>
        private void fSizeCombo_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Change the current font size to the selected one.            
            ChangeFontSize (float.Parse((string)this.fSizeCombo.SelectedItem));

            // Return the focus to the rich text box
            this.rtbNotes.Focus();
        }

        // This method changes the font of the selected text.
        #region Change font to selected font
        public void ChangeFont(string fontFamily)
        {   
            // Get current caret position
            int startPosition = this.rtbNotes.SelectionStart;

            // Get the current font in the box. It is possible that a selection contains different
            // font types and sizes, but this is a very difficult case to deal with, so I punt.
            // Now, the rich text box is funny in that it's a mixture of really complex internal
            // representations for fonts that you can't access, and the Font class. What I do is
            // use the current caret position, grab the current font, and modify it's type.
            
            int selectionLength = this.rtbNotes.SelectionLength;
            // Zero because rtbTemp holds only the selected text, so its first character is at 0
            // wherever the selection sits in rtbNotes.
            int selectionStart = 0;
            // A length of 0 or 1 sets SelectionFont directly. With 0 it sets the font for the next
            // typed text; with 1 it restyles that one character. The family changes while size and
            // style come from GetFontDetails. When GetFontDetails returns null, the per-character
            // path below runs instead.
            if ( selectionLength <= 1 && FontHelper.GetFontDetails(rtbNotes) != null )
            {
                // No selection. Just change the caret position font. This will then change
                // what is displayed next
                this.rtbNotes.SelectionFont = 
                    FontHelper.CreateFont(fontFamily, FontHelper.GetFontDetails(rtbNotes).Size, FontHelper.GetFontDetails(rtbNotes).Style);
            }
            else
            {                
                // else, there is a selection. This gets complicated because you can't do things
                // like use SelectionFont combinded with Find. So what we do is get an RTB, fill it
                // in with rtf, and then iterate through it, getting the current style, then setting
                // the little bits to bold or not.                
                Cursor.Current = Cursors.WaitCursor;
                // Only the selection is copied into the scratch box, where each character is read
                // and rewritten, so mixed sizes and styles within it are each kept.
                this.rtbTemp.Rtf = this.rtbNotes.SelectedRtf;

                for (int i = 0; i < selectionLength; i++)
                {
                    // Select the current character
                    rtbTemp.Select(selectionStart + i, 1);
                    // Get the font of the current character
                    Font currentFont = FontHelper.GetFontDetails(this.rtbTemp);
                    // Set the font of the current character
                    rtbTemp.SelectionFont = 
                        FontHelper.CreateFont(fontFamily, 
                                       currentFont.Size, 
                                       currentFont.Style);
                }

                // After we're done, take all the selected text and replace in the main RTF
                this.rtbTemp.Select(selectionStart, selectionLength);
                // Writing SelectedRtf replaces the original selection with the restyled copy.
                // Example: 5 characters selected at 20 sit in rtbTemp at 0 to 4, each gets the new
                // family with its own size and style, the range replaces 20 to 24 in rtbNotes, and
                // Select(20, 5) reselects it.
                this.rtbNotes.SelectedRtf = rtbTemp.SelectedRtf;

                // Restore the original selection in the main RTF
                this.rtbNotes.Select(startPosition, selectionLength);
                // The wait cursor set before the loop is reset only here, after the selection is
                // restored.
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion

        // This method changes the font style of the selected text. They are applied additively.
        // Bold to italic text will be bold italic, etc.
        #region change font syle
        public void ChangeFontStyle(FontStyle style, bool add)
        {
            // Check the parameters
            if (style != FontStyle.Bold && 
                style != FontStyle.Italic && 
                style != FontStyle.Underline)
            {
                // Exactly one of the three styles is accepted; a combined value such as Bold |
                // Italic fails this check, as does Strikeout.
                throw new System.InvalidProgramException("Invalid style parameter to ChangeFontStyle");
            }

            // Get current caret position
            int startPosition = this.rtbNotes.SelectionStart;


            // Get the current font in the box. It is possible that a selection contains different
            // font types and sizes, but this is a very difficult case to deal with, so I punt.
            // Now, the rich text box is funny in that it's a mixture of really complex internal
            // representations for fonts that you can't access, and the Font class. What I do is
            // use the current caret position, grab the current font, and modify it's type.
            
            int selectionLength = this.rtbNotes.SelectionLength;
            // Zero for the same reason as in ChangeFont: rtbTemp starts with the first selected
            // character.
            int selectionStart = 0;
            // Same split as ChangeFont: the caret or a single character is set directly, and
            // longer selections go through rtbTemp.
            if ( selectionLength <= 1 && FontHelper.GetFontDetails(rtbNotes) != null)
            {
                // No selection. Just change the caret position font. This will then change
                // what is displayed next
                if (add)
                {
                    // Adding ORs the style in, so italic text made bold becomes Bold | Italic.
                    this.rtbNotes.SelectionFont = 
                        FontHelper.CreateFont(FontHelper.GetFontDetails(rtbNotes), FontHelper.GetFontDetails(rtbNotes).Style | style);
                }
                else
                {
                    // Removing masks the bit out, so Bold | Underline with Bold removed leaves
                    // Underline, and removing an absent style changes nothing.
                    this.rtbNotes.SelectionFont = 
                        FontHelper.CreateFont(FontHelper.GetFontDetails(rtbNotes), FontHelper.GetFontDetails(rtbNotes).Style & ~style);
                }
            }
            else
            {                
                // else, there is a selection. This gets complicated because you can't do things
                // like use SelectionFont combined with Find. So what we do is get an RTB, fill it
                // in with rtf, and then iterate through it, getting the current style, then setting
                // the little bits to bold or not.                
                Cursor.Current = Cursors.WaitCursor;
                this.rtbTemp.Rtf = this.rtbNotes.SelectedRtf;

                for (int i = 0; i < selectionLength; i++)
                {
                    // Select the current character
                    rtbTemp.Select(selectionStart + i, 1);
                    // Get the font of the current character
                    Font currentFont = FontHelper.GetFontDetails(rtbTemp);
                    // Set the font of the current character based on whether we're adding or
                    // subtracting the given style
                    if (add)
                    {
                        // Applied per character, so a selection mixing italic and plain text keeps
                        // that difference after bold is added.
                        rtbTemp.SelectionFont = 
                            FontHelper.CreateFont(currentFont, currentFont.Style | style);
                    }
                    else
                    {
                        rtbTemp.SelectionFont = 
                            FontHelper.CreateFont(currentFont, currentFont.Style & ~style);
                    }
                }

                // After we're done, take all the selected text and replace in the main RTF
                this.rtbTemp.Select(selectionStart, selectionLength);
                // Replaces the selection in rtbNotes with the restyled copy, after which the old
                // start and length are reselected.
                this.rtbNotes.SelectedRtf = rtbTemp.SelectedRtf;

                // Restore the original selection in the main RTF
                this.rtbNotes.Select(startPosition, selectionLength);
                Cursor.Current = Cursors.Default;
            }

        }
        #endregion

        // Changing font size affects the selected text. If there's no selection, then it affects
        // the position of the caret
        #region Change font size
        public void ChangeFontSize(float fontSize)
        {
            // Check the parameters
            if (fontSize <= 0)
            {
                // Zero or negative sizes are rejected before any text is touched; the size combo
                // only offers 8 to 72.
                throw new System.InvalidProgramException("Invalid font size parameter to ChangeFontSize");
            }

            // Get current caret position
            int startPosition = this.rtbNotes.SelectionStart;

            // Get the current font in the box. It is possible that a selection contains different
            // font types and sizes, but this is a very difficult case to deal with, so I punt.
            // Now, the rich text box is funny in that it's a mixture of really complex internal
            // representations for fonts that you can't access, and the Font class. What I do is
            // use the current caret position, grab the current font, and modify it's type.
            
            int selectionLength = this.rtbNotes.SelectionLength;
            int selectionStart = 0;
            // For the caret or a single character, the font is rebuilt by family name with the new
            // size and the existing style.
            if ( selectionLength <= 1 && FontHelper.GetFontDetails(rtbNotes) != null)
            {
                // No selection. Just change the caret position font. This will then change
                // what is displayed next
                this.rtbNotes.SelectionFont = 
                    FontHelper.CreateFont(FontHelper.GetFontDetails(rtbNotes).FontFamily.Name, fontSize, FontHelper.GetFontDetails(rtbNotes).Style);
            }
            else
            {                
                // else, there is a selection. This gets complicated because you can't do things
                // like use SelectionFont combinded with Find. So what we do is get an RTB, fill it
                // in with rtf, and then iterate through it, getting the current style, then setting
                // the little bits to bold or not.                
                Cursor.Current = Cursors.WaitCursor;
                this.rtbTemp.Rtf = this.rtbNotes.SelectedRtf;

                // Each character keeps its own family and style and only the size changes, so a
                // mix of 10-point bold and 12-point plain text all becomes the picked size.
                for (int i = 0; i < selectionLength; i++)
                {
                    // Select the current character
                    rtbTemp.Select(selectionStart + i, 1);
                    // Get the font of the current character
                    Font currentFont = FontHelper.GetFontDetails(this.rtbTemp);
                    // Set the font of the current character
                    rtbTemp.SelectionFont = 
                        FontHelper.CreateFont(currentFont.FontFamily.Name, 
                                       fontSize, 
                                       currentFont.Style);
                }

                // After we're done, take all the selected text and replace in the main RTF
                this.rtbTemp.Select(selectionStart, selectionLength);
                // Same write-back and reselect as in the other Change methods.
                this.rtbNotes.SelectedRtf = rtbTemp.SelectedRtf;

                // Restore the original selection in the main RTF
                this.rtbNotes.Select(startPosition, selectionLength);
                Cursor.Current = Cursors.Default;
            }

        }

        #endregion

        // Changing font color affects the indicated color of the selected text or the caret position
        // at the next keystroke
        #region Change Font Color
        public void ChangeFontColor(Color newColor)
        {
            // Get current caret position
            int startPosition = this.rtbNotes.SelectionStart;
            // Saved so the same range can be reselected afterwards. Colour needs no per-character
            // pass because it replaces the existing colour rather than combining with it.
            int selectionLength = this.rtbNotes.SelectionLength;

            // Use a slightly more simple way of changing the color. It will affect the selection
            // positions in the text
            this.rtbNotes.SelectionColor = newColor;

            // reset the selection 
            this.rtbNotes.Select(startPosition, selectionLength);
        }

        #endregion

        // After the caret moves, we need to query the rtb about where the caret is and what style
        // the text ahead of it has. We have to alter the toolbar to look right.
        #region update toolbar
        public void UpdateToolbar()
        {
            // Get the font and style of the font so we can see what to do with the toolbar buttons
            Font current = FontHelper.GetFontDetails(rtbNotes);
            if (current == null)
            {
                return;
            }
            FontStyle aggregateStyle = current.Style;

            // Set the boldedness
            this.tbbBold.Pushed = current.Bold;
            // Each toggle's Pushed state is what tb_ButtonClick later reads to decide between
            // adding and removing a style.
            this.tbbItalic.Pushed = current.Italic;
            this.tbbUnderline.Pushed = current.Underline;
            // Bullets are per paragraph and are read from SelectionBullet rather than from the
            // font.
            this.tbbBullet.Pushed = this.rtbNotes.SelectionBullet;

            // Set the font name and size
            this.fNameCombo.Text = current.FontFamily.Name;
            // Shown through float.ToString in the current culture, so 12 appears as "12" and 10.5
            // as "10.5" with a dot separator. Setting Text raises no SelectionChangeCommitted, so
            // no restyling follows.
            this.fSizeCombo.Text = current.Size.ToString();
        }
        #endregion

        // What to do when someone clicks a 
        #region ToolBar Button Click handler
        private void tb_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            ColorDialog cd;
            string dateAndTime;

            // Store the current state before even looking at what's been pressed.
            // It'll just make logic simpler below for adding or subtracting a character
            // style (bold, italic, underline)
            bool currentState = e.Button.Pushed;


            // Buttons are told apart by their lower-cased Tag, set in InitializeComponent, so a
            // changed tag must be matched here too.
            switch (e.Button.Tag.ToString().ToLower())
            {
                case "color":
                    // Change color
                    cd = new ColorDialog();
                    // See which color is in the selection just to start out with the right 
                    // place in the color picker.
                    cd.Color = this.rtbNotes.SelectionColor;
                    cd.AnyColor = false;
                    cd.AllowFullOpen = false; // We want colored colors, not basic Win 3.1 colors.
                    cd.SolidColorOnly = true;
                    // Colour is applied only when the dialog returns OK; cancelling leaves the
                    // text unchanged.
                    if (cd.ShowDialog() == DialogResult.OK)
                    {                        
                        this.rtbNotes.SelectionColor = cd.Color;
                    }

                    break;

                // Example: Bold is unpushed and the user clicks it; when this runs, Pushed is
                // already true, so currentState is true and bold is added. Clicking again gives
                // false, and bold is removed.
                case "bold":
                    // Make the texts bold. The current state of the button doesn't matter
                    // because it's toggled before we get here, so if we know what it was
                    // when we started, whwther the button was pressed or not, it affects how 
                    // we will change the text
                    ChangeFontStyle(FontStyle.Bold, currentState);
                    break;

                case "italic":
                    // Make the text Italics. 
                    ChangeFontStyle(FontStyle.Italic, currentState );
                    break;

                case "underline":
                    // Underline the text.
                    ChangeFontStyle(FontStyle.Underline, currentState );
                    break;

                case "bullet":
                    // Make the text bulleted. This is done for paragraphs, not characters:
                    // the bulleting of the current selection is simply toggled.
                    this.rtbNotes.SelectionBullet = (!this.rtbNotes.SelectionBullet) ? true : false;
                    break;

                case "increaseindent":
                    // Example: an indent of 20 becomes 30; no upper limit is applied.
                    this.rtbNotes.SelectionIndent = this.rtbNotes.SelectionIndent + INDENT_UNIT;
                    break;

                case "decreaseindent":
                    int selectionIndent = this.rtbNotes.SelectionIndent;
                    // Example: 15 becomes 5, while 5 becomes -5, which the check below clamps to
                    // 0.
                    selectionIndent -= INDENT_UNIT;

                    if (selectionIndent < 0)
                    {
                        selectionIndent = 0;
                    }

                    this.rtbNotes.SelectionIndent = selectionIndent;
                    break;
                
                case "edit stamp":
                    if(this.rtbNotes.Enabled == false)
                        return;

                    // Short date, a space, short time and a trailing space, all in the current
                    // culture's formats, so typing can continue right after the stamp.
                    dateAndTime = 
						(DateTime.Now.ToShortDateString() 
						+ " " + DateTime.Now.ToShortTimeString()) + " ";

                    // Assigning SelectedText replaces any selected text with the stamp, or inserts
                    // it at the caret when nothing is selected.
                    this.rtbNotes.SelectedText = dateAndTime;
                    this.rtbNotes.Focus();
					break;

                case "undo":
                    this.rtbNotes.Undo();
                    break;

                case "redo":                  
                    this.rtbNotes.Redo();
                    break;

                case "cut":
                    // Cut and Copy act only when text is selected, so an empty selection leaves
                    // the clipboard as it was.
                    if( this.rtbNotes.SelectedText.Length > 0  )
                    {
                        this.rtbNotes.Cut();
                    }

                    break;

                case "copy":
                    if( this.rtbNotes.SelectedText.Length > 0 )
                    {
                        this.rtbNotes.Copy();
                    }
                    
                    break;


                case "paste":
                    // Any failure during paste is reported in a message box instead of propagating
                    // out of the click handler.
                    try
                    {
                        this.rtbNotes.Paste();
                    }
                    catch
                    {
                        MessageBox.Show("Paste Failed");
                    }
                    break;
            } // end switch
        }
        #endregion

		///////////////////////////////// IDesign Created Stuff Below! ////////////////////////////////////
        #region IDesign stuff

		protected override void Dispose( bool disposing )
		{
			// The container is released only on an explicit dispose, not from the finalizer path.
			if( disposing )
			{
				this.m_saveTimer.Stop();
				this.m_saveTimer.Dispose();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.panel1 = new System.Windows.Forms.Panel();
            this.tb2 = new System.Windows.Forms.ToolBar();
            this.tbbColor = new System.Windows.Forms.ToolBarButton();
            this.tbbSeperator1 = new System.Windows.Forms.ToolBarButton();
            this.tbbBold = new System.Windows.Forms.ToolBarButton();
            this.tbbItalic = new System.Windows.Forms.ToolBarButton();
            this.tbbUnderline = new System.Windows.Forms.ToolBarButton();
            this.tbbSeparator2 = new System.Windows.Forms.ToolBarButton();
            this.tbbBullet = new System.Windows.Forms.ToolBarButton();
            this.tbbIncreaseIndent = new System.Windows.Forms.ToolBarButton();
            this.tbbDecreaseIndent = new System.Windows.Forms.ToolBarButton();
            this.tbbSeperator3 = new System.Windows.Forms.ToolBarButton();
            this.tbbStamp = new System.Windows.Forms.ToolBarButton();
            this.fNameCombo = new System.Windows.Forms.ComboBox();
            this.fSizeCombo = new System.Windows.Forms.ComboBox();
            this.rtbNotes = new System.Windows.Forms.RichTextBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(233)))), ((int)(((byte)(233)))));
            this.panel1.Controls.Add(this.tb2);
            this.panel1.Controls.Add(this.fNameCombo);
            this.panel1.Controls.Add(this.fSizeCombo);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(208, 56);
            this.panel1.TabIndex = 0;
            // 
            // tb2
            // 
            this.tb2.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.tb2.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.tbbColor,
            this.tbbSeperator1,
            this.tbbBold,
            this.tbbItalic,
            this.tbbUnderline,
            this.tbbSeparator2,
            this.tbbBullet,
            this.tbbIncreaseIndent,
            this.tbbDecreaseIndent,
            this.tbbSeperator3,
            this.tbbStamp});
            this.tb2.ButtonSize = new System.Drawing.Size(16, 16);
            this.tb2.Divider = false;
            this.tb2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tb2.DropDownArrows = true;
            this.tb2.Location = new System.Drawing.Point(0, 30);
            this.tb2.Name = "tb2";
            this.tb2.ShowToolTips = true;
            this.tb2.Size = new System.Drawing.Size(208, 26);
            this.tb2.TabIndex = 4;
            // 
            // tbbColor
            // 
            this.tbbColor.Name = "tbbColor";
            this.tbbColor.Tag = "color";
            this.tbbColor.ToolTipText = "Text Color";
            // 
            // tbbSeperator1
            // 
            this.tbbSeperator1.Name = "tbbSeperator1";
            this.tbbSeperator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // tbbBold
            // 
            this.tbbBold.Name = "tbbBold";
            this.tbbBold.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tbbBold.Tag = "bold";
            this.tbbBold.ToolTipText = "Bold";
            // 
            // tbbItalic
            // 
            this.tbbItalic.Name = "tbbItalic";
            this.tbbItalic.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tbbItalic.Tag = "italic";
            this.tbbItalic.ToolTipText = "Italic";
            // 
            // tbbUnderline
            // 
            this.tbbUnderline.Name = "tbbUnderline";
            this.tbbUnderline.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tbbUnderline.Tag = "underline";
            this.tbbUnderline.ToolTipText = "Underline";
            // 
            // tbbSeparator2
            // 
            this.tbbSeparator2.Name = "tbbSeparator2";
            this.tbbSeparator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // tbbBullet
            // 
            this.tbbBullet.Name = "tbbBullet";
            this.tbbBullet.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tbbBullet.Tag = "bullet";
            this.tbbBullet.ToolTipText = "Bullet";
            // 
            // tbbIncreaseIndent
            // 
            this.tbbIncreaseIndent.Name = "tbbIncreaseIndent";
            this.tbbIncreaseIndent.Tag = "increaseindent";
            this.tbbIncreaseIndent.ToolTipText = "Increase Indent";
            // 
            // tbbDecreaseIndent
            // 
            this.tbbDecreaseIndent.Name = "tbbDecreaseIndent";
            this.tbbDecreaseIndent.Tag = "decreaseindent";
            this.tbbDecreaseIndent.ToolTipText = "Decrease Indent";
            // 
            // tbbSeperator3
            // 
            this.tbbSeperator3.Name = "tbbSeperator3";
            this.tbbSeperator3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // tbbStamp
            // 
            this.tbbStamp.Name = "tbbStamp";
            this.tbbStamp.Tag = "edit stamp";
            this.tbbStamp.ToolTipText = "Insert Timestamp";
            // 
            // fNameCombo
            // 
            this.fNameCombo.DropDownWidth = 230;
            this.fNameCombo.ItemHeight = 13;
            this.fNameCombo.Location = new System.Drawing.Point(0, 8);
            this.fNameCombo.MaxDropDownItems = 12;
            this.fNameCombo.Name = "fNameCombo";
            this.fNameCombo.Size = new System.Drawing.Size(152, 21);
            this.fNameCombo.TabIndex = 5;
            // 
            // fSizeCombo
            // 
            this.fSizeCombo.Location = new System.Drawing.Point(152, 8);
            this.fSizeCombo.Name = "fSizeCombo";
            this.fSizeCombo.Size = new System.Drawing.Size(56, 21);
            this.fSizeCombo.TabIndex = 6;
            // 
            // rtbNotes
            // 
            this.rtbNotes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbNotes.Location = new System.Drawing.Point(0, 56);
            this.rtbNotes.Name = "rtbNotes";
            this.rtbNotes.Size = new System.Drawing.Size(208, 244);
            this.rtbNotes.TabIndex = 1;
            this.rtbNotes.Text = "";
            this.rtbNotes.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.rtbNotes_PreviewKeyDown);
            // 
            // ProjectPreviewNotes
            // 
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.Controls.Add(this.rtbNotes);
            this.Controls.Add(this.panel1);
            this.Name = "ProjectPreviewNotes";
            this.Size = new System.Drawing.Size(208, 300);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
		#endregion

        /// <summary>
        /// Fires on every caret move and selection change, keeping the bold, italic, underline and
        /// bullet buttons and both font combos in step with the text at the caret.
        /// </summary>
        private void rtbNotes_SelectionChanged(object sender, EventArgs e)
        {
            UpdateToolbar();
        }

		// Save no more often than once every 30 seconds
		private void m_saveTimer_Tick(object sender, System.EventArgs e)
		{
			// Modified is set by user edits and cleared after saving, so an idle box saves nothing
			// and a burst of typing is saved once, at the next tick.
			if (this.rtbNotes.Modified == true)
			{
				this.m_projectBox.SavePreviewInformation();
				// Cleared only after the save call returns, so edits made before this tick are not
				// saved a second time.
				this.rtbNotes.Modified = false;
			}
		}

        private void rtbNotes_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
        }
	}
}
