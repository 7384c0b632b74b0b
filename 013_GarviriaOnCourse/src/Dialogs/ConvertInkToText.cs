/*
 * Builds the dialog's rich text from recognized ink words and typed text elements, and keeps a
 * list of Mapping records that tie each ink word to its span of characters in the text box. The
 * constructors fill the box through BuildStringFromSelection or BuildStringFromElements, which
 * recurse through element trees, and then trim whitespace and save the text in fLastText. A timer
 * is the only caller of Text_SelectionChanged, which uses the mappings to show the strokes and
 * alternates of the word under the caret. Text_TextChanged shifts spans after edits, and
 * Alternates_SelectedIndexChanged swaps in a guess. Two ignore flags stop handlers from reacting
 * to the dialog's own edits.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using Microsoft.Ink;

using Garviria.OnCourse.Ink;

namespace Garviria.OnCourse.Dialogs {
    public class ConvertInkToText : Form {
        private const string Tab = "\t";
        private const string NewLine = "\r\n";

        private Label label1;
        private Label label2;
        private Label label3;
        private ListBox fAlternates;
        private Button fCancel;
        private Button fCopy;
        private RichTextBox fText;
        /// <summary>
        /// Text box contents as of the last handled change, which Text_TextChanged compares
        /// against; it stays null until a constructor finishes building, so edits made while
        /// building are not compared.
        /// </summary>
        private string fLastText;
        private Scribble fScribble;
        /// <summary>
        /// Drawing whose selection follows the word under the caret; when null, no strokes are
        /// highlighted or restored.
        /// </summary>
        private Doodle fDoodle;
        /// <summary>
        /// Selection the drawing had when the dialog opened, put back when it closes.
        /// </summary>
        private Selection fOldSelection;
        /// <summary>
        /// Polls the caret; each tick reruns the selection handler, which returns early if nothing
        /// moved.
        /// </summary>
        private System.Windows.Forms.Timer fSelectionTimer;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Mapping records in text order, one per ink word, with inclusive spans into fText; -1
        /// marks a word whose text was cut off the end.
        /// </summary>
        private System.Collections.ArrayList fMap = new System.Collections.ArrayList();
        /// <summary>
        /// Maps a typed text element to its selection entry when only parts of it are selected, so
        /// only those ranges are copied.
        /// </summary>
        private System.Collections.Hashtable fRangeHash = new System.Collections.Hashtable();
        /// <summary>
        /// Set while the dialog edits fText itself, so Text_TextChanged and Text_SelectionChanged
        /// skip those edits.
        /// </summary>
        private bool fIgnoreTextChange = false;
        /// <summary>
        /// Set while the list is moved to match the text, so Alternates_SelectedIndexChanged does
        /// not write that alternate back.
        /// </summary>
        private bool fIgnoreAlternateChange = false;
        private Panel fInkPanel;
        private Panel fBorderPanel;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        /// <summary>
        /// Last caret start and length seen; they start at -1 so the first tick always does its
        /// work.
        /// </summary>
        private int fLastSelectionStart = -1;
        private int fLastSelectionLength = -1;
        /// <summary>
        /// Strokes of the word under the caret, drawn by InkPanel_Paint; null leaves the panel
        /// blank.
        /// </summary>
        private Strokes fWordStrokes = null;
        /// <summary>
        /// Serif fonts for ink words, one per style, made once and kept: the text box holds on to
        /// the font it is given (Mono's draws its text with it), so none is disposed.
        /// </summary>
        private static System.Collections.Hashtable sWordFonts = new System.Collections.Hashtable();

        /// <summary>
        /// Opens on the ink words that own any of the given strokes; doodle may be null, and then
        /// no drawing selection is shown or restored.
        /// </summary>
        public ConvertInkToText(Strokes strokes, Elements elements, Doodle doodle) {
            InitializeComponent();
            I18N.LocalizeControl(this);

            // Prunes the tree to the paragraphs, lines and words that touch the strokes before any
            // text is built.
            Elements wordElementsFromStrokes = GetElementsFromStrokes(elements, strokes);

            BuildStringFromElements(wordElementsFromStrokes.ToArray());

            // Runs while fLastText is still null, so Text_TextChanged returns early for these
            // deletions.
            Trim(fText);
            fText.Focus();
            // Setting the snapshot here arms Text_TextChanged for later edits by the user.
            fLastText = fText.Text;
            fDoodle = doodle;
            if (fDoodle != null) {
                fOldSelection = fDoodle.Selection;
            }
        }

        /// <summary>
        /// The scribble is also used as the drawing that tracks the caret only when showSelection
        /// is true.
        /// </summary>
        public ConvertInkToText(ScribbleSelection selection, Scribble scribble, bool showSelection) {
            InitializeComponent();
            I18N.LocalizeControl(this);

            fScribble = scribble;
            BuildStringFromSelection(selection);

            Trim(fText);
            fText.Focus();
            fLastText = fText.Text;

            if (showSelection) {
                fDoodle = scribble;
                fOldSelection = fDoodle.Selection;
            }
        }

        /// <summary>
        /// The spans in map must index into text; no drawing is highlighted.
        /// </summary>
        internal ConvertInkToText(string text, System.Collections.ArrayList map) {
            InitializeComponent();
            I18N.LocalizeControl(this);

            fText.Text = text;
            fMap = map;

            fText.Focus();
            fLastText = fText.Text;
            fDoodle = null;
        }

        public string ConvertedText {
            get {
                return fText.Text;
            }
        }

        public string ConvertedRtf {
            get {
                return fText.Rtf;
            }
        }

        /// <summary>
        /// Appends elements depth first, so children come before the element's own output. Ink
        /// words are split by one space and given a Mapping and their first stroke's color and
        /// style, typed text keeps its formatting, and each ink line ends in a line break. Example:
        /// a line with words "to" and "do" appends "to" and " do", records spans 0-1 and 3-4, and
        /// then adds a line break.
        /// </summary>
        private void BuildStringFromElements(Element[] elements) {
            foreach ( Element element in elements ) {
                BuildStringFromElements(element.Elements.ToArray());
                if ( element is InkWordElement ) {
                    if ( fText.Text.Length > 0 && !char.IsWhiteSpace(fText.Text[fText.Text.Length - 1]) ) {
                        fText.AppendText(" ");
                    }
                    InkWordElement word = element as InkWordElement;
                    Mapping map = new Mapping();
                    map.Word = word;
                    string text = word.Text;
                    if ( text.Length == 0 ) {
                        // An empty recognition result shows as a question mark, so the word still
                        // has a one-character span the caret can land on.
                        text = "?";
                    }
                    map.StartIndex = fText.Text.Length;
                    // EndIndex is inclusive, so a word of length n covers StartIndex through
                    // StartIndex + n - 1.
                    map.EndIndex = map.StartIndex + text.Length - 1;
                    fMap.Add(map);

                    Strokes strokes = word.GetStrokes();
                    if ( strokes.Count > 0 ) {
                        // Only the first stroke sets the word's color and bold or italic style;
                        // the selection formatting set here applies to the text appended next.
                        Stroke stroke = strokes[0];
                        FontStyle style = FontStyle.Regular;
                        FormatFlags flags = Format.GetStyle(stroke.DrawingAttributes);
                        if ( (flags & FormatFlags.Bold) == FormatFlags.Bold ) {
                            style |= FontStyle.Bold;
                        }
                        if ( (flags & FormatFlags.Italic) == FormatFlags.Italic ) {
                            style |= FontStyle.Italic;
                        }
                        fText.SelectionColor = stroke.DrawingAttributes.Color;
                        System.Drawing.Font font = sWordFonts[style] as System.Drawing.Font;
                        if ( font == null ) {
                            System.Drawing.FontFamily family = new System.Drawing.FontFamily(System.Drawing.Text.GenericFontFamilies.Serif);
                            font = new System.Drawing.Font(family, 10, Format.GetSafeFontStyle(family, style));
                            sWordFonts[style] = font;
                        }
                        fText.SelectionFont = font;
                    }
                    fText.AppendText(text);
                }
                else if ( element is TextElement ) {
                    TextElement textElement = element as TextElement;
                    // A hit means only parts of this element were selected; each range is copied
                    // with its ends put in ascending order, because the cursor may lie before the
                    // anchor.
                    ElementSelectionElement selectionElement = fRangeHash[element] as ElementSelectionElement;
                    if ( selectionElement != null ) {
                        foreach ( ElementSelectionRange range in selectionElement ) {
                            AddTextRange(element as TextElement, Math.Min(range.Cursor, range.Anchor), Math.Max(range.Cursor, range.Anchor));
                        }
                    } else {
                        // With no partial selection, the whole element, from cursor 0 to its
                        // length, is copied.
                        AddTextRange(element as TextElement, 0, textElement.Length);
                    }
                }
                else if ( element is InkLineElement ) {
                    fText.AppendText(NewLine);
                }
            }
        }

        /// <summary>
        /// Copies text between two cursors one run at a time, applying each run's color, font,
        /// alignment and baseline before its text. A line break is added whenever a run reaches its
        /// paragraph's end. The loop continues while cursor is at most endCursor, and each run is
        /// cut off at endCursor, so a run beginning at endCursor copies nothing.
        /// </summary>
        private void AddTextRange(TextElement textElement, int cursor, int endCursor) {
            do {
                int p = textElement.GetCursorParagraph(cursor).Index;
                int pCursor = textElement.GetStartOfParagraphCursor(p);
                int pEndCursor = textElement.GetEndOfParagraphCursor(p);

                int c = textElement.GetCursorCharacter(cursor).Index;
                int cCursor = textElement.GetStartOfCharacterCursor(c);
                int cEndCursor = textElement.GetEndOfCharacterCursor(c);

                // Moves the cursor forward to the start of its paragraph or character if it lies
                // before either.
                cursor = Math.Max(Math.Max(pCursor, cCursor), cursor);
                // The run stops at whichever end, or endCursor, comes first; for example, with the
                // paragraph ending at 12 and the character ending at 7, the end is min(12, 8), so
                // from cursor 5 the length is 3.
                int length = Math.Min(Math.Min(pEndCursor, cEndCursor + 1), Math.Max(endCursor, cursor)) - cursor;

                // A zero-length run is skipped by stepping one cursor forward; the int.MaxValue
                // check keeps the increment from overflowing.
                if ( length == 0 && cursor < int.MaxValue ) {
                    cursor++;
                    continue;
                }

                // Attributes are read one past the run's start cursor.
                TextAttributes attributes = textElement.GetCursorAttributes(cursor + 1);
                fText.SelectionColor = attributes.Color;
                fText.SelectionFont = attributes.Font;
                switch ( attributes.Alignment ) {
                    case Alignment.Center:
                        fText.SelectionAlignment = HorizontalAlignment.Center;
                        break;
                    case Alignment.Right:
                        fText.SelectionAlignment = HorizontalAlignment.Right;
                        break;
                    case Alignment.Left:
                    default:
                        fText.SelectionAlignment = HorizontalAlignment.Left;
                        break;
                }

                switch ( attributes.Baseline ) {
                    case Baseline.Superscript:
                        // Superscript and subscript become a raised or lowered character offset of
                        // 5 pixels.
                        fText.SelectionCharOffset = 5;
                        break;
                    case Baseline.Subscript:
                        fText.SelectionCharOffset = -5;
                        break;
                    case Baseline.Normal:
                    default:
                        fText.SelectionCharOffset = 0;
                        break;
                }

                // Markers are written only when a run starts its paragraph, so a paragraph split
                // into several runs gets one marker.
                if ( (attributes.ListFormat != ListFormat.None) && (cursor == pCursor) ) {
                    // The nesting level becomes that many leading tabs.
                    int level = textElement.GetParagraphLevel(p);

                    for ( int i = 0; i < level; ++i ) {
                        fText.AppendText(Tab);
                    }

                    // The number is 1 plus each earlier numbered paragraph at the same level; for
                    // example, two numbered level-0 paragraphs before this one give "3. ".
                    int paragraph = 1;
                    for ( int i = 0; i < p; ++i ) {
                        if ( textElement.GetParagraphLevel(i) == level ) {
                            int paragraphCursor = textElement.GetStartOfParagraphCursor(i);
                            TextAttributes paragraphAttributes = textElement.GetCursorAttributes(paragraphCursor);
                            if ( paragraphAttributes.ListFormat == ListFormat.Numbered ) {
                                paragraph++;
                            }
                        }
                    }

                    string marker = String.Format(CultureInfo.CurrentCulture, "{0}.", paragraph);
                    fText.AppendText(marker + " ");
                }

                fText.AppendText(textElement.GetPlainText(cursor, length));

                cursor += length;
                // A run that ends at its paragraph's end closes the line.
                if ( cursor == pEndCursor ) {
                    fText.AppendText(NewLine);
                }
            }
            while ( cursor <= endCursor );

            // Ends the copied text with a line break unless it already ends in whitespace, so
            // following content does not run into it.
            if ( fText.Text.Length > 0 && !char.IsWhiteSpace(fText.Text[fText.Text.Length - 1]) ) {
                fText.AppendText(NewLine);
            }
        }

        /// <summary>
        /// Turns a selection into text page by page, with a line break between pages. A page
        /// selection is first widened into an element selection covering every stroke and draw
        /// element of each page. Selections of any other type leave the text empty.
        /// </summary>
        private void BuildStringFromSelection(ScribbleSelection selection) {
            ElementSelection elementSelection = selection as ElementSelection;
            if ( elementSelection == null ) {
                PageSelection pageSelection = selection as PageSelection;
                if ( pageSelection == null ) {
                    return;
                }

                ArrayList pages = new ArrayList(pageSelection);
                // Pages are put into their sort order before text is built.
                pages.Sort();

                ArrayList selectionPages = new ArrayList();
                foreach ( Page page in pages ) {
                    ArrayList selectionElements = new ArrayList();
                    foreach ( DrawElement element in page.DrawElements ) {
                        selectionElements.Add(new ElementSelectionElement(element));
                    }
                    // Every draw element goes in whole and every stroke on the page is included,
                    // so the entire page converts.
                    selectionPages.Add(new ElementSelectionPage(page, page.InkIds.CreateStrokeIds(page.Ink.Strokes), (ElementSelectionElement[])selectionElements.ToArray(typeof(ElementSelectionElement))));
                }
                elementSelection = ElementSelection.CreateSelection(selection.CursorPage, (ElementSelectionPage[])selectionPages.ToArray(typeof(ElementSelectionPage)));
            }

            foreach ( ElementSelectionPage selectionPage in elementSelection ) {
                if ( fText.Text.Length > 0 ) {
                    fText.AppendText(NewLine);
                }

                ArrayList elements = new ArrayList();
                // Ink words are chosen from the page's ink elements by the selected strokes.
                elements.AddRange(GetElementsFromStrokes(selectionPage.Page.InkElements, selectionPage.GetStrokes()).ToArray());

                foreach ( ElementSelectionElement selectionElement in selectionPage ) {
                    elements.Add(selectionElement.Element);
                    // Only elements with selected ranges are recorded; any other element is copied
                    // whole by BuildStringFromElements.
                    if ( selectionElement.Count > 0 ) {
                        fRangeHash.Add(selectionElement.Element, selectionElement);
                    }
                }

                // Ink and typed elements are merged and sorted together by Element's own ordering,
                // so the text follows that order.
                elements.Sort();
                BuildStringFromElements((Element[])elements.ToArray(typeof(Element)));
            }
        }

        /// <summary>
        /// Returns a pruned copy of the tree that holds only paragraphs and lines with matching
        /// descendants, and the ink words that own at least one of the given strokes. Paragraphs
        /// and lines are rebuilt around their filtered children. Elements of any other type are
        /// dropped, even when they have matching children.
        /// </summary>
        private Elements GetElementsFromStrokes(Elements elements, Strokes strokes) {
            Elements wordElements = new Elements(elements.SyncRoot, typeof(InkElement));
            foreach ( Element element in elements ) {
                Elements childElements = GetElementsFromStrokes(element.Elements, strokes);
                // A container qualifies when any child does; a word is checked against its own
                // strokes only if no child qualifies.
                bool add = childElements.Count > 0;

                if ( !add && element is InkWordElement ) {
                    InkWordElement word = element as InkWordElement;
                    foreach ( Stroke stroke in strokes ) {
                        if ( word.GetStrokes().Contains(stroke) ) {
                            add = true;
                            break;
                        }
                    }
                }

                if ( add ) {
                    if ( element is InkParagraphElement ) {
                        InkParagraphElement paragraph = element as InkParagraphElement;
                        InkParagraphElement newParagraph = new InkParagraphElement(elements.SyncRoot, paragraph.BoundingBox, paragraph.InkIds, paragraph.Transform, childElements);
                        wordElements.Add(newParagraph);
                    } else if ( element is InkLineElement ) {
                        InkLineElement line = element as InkLineElement;
                        InkLineElement newLine = new InkLineElement(elements.SyncRoot, line.BoundingBox, line.InkIds, childElements);
                        wordElements.Add(newLine);
                    } else if ( element is InkWordElement ) {
                        wordElements.Add(element);
                    }
                }
            }
            return wordElements;
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConvertInkToText));
            this.fAlternates = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.fCancel = new System.Windows.Forms.Button();
            this.fCopy = new System.Windows.Forms.Button();
            this.fSelectionTimer = new System.Windows.Forms.Timer(this.components);
            this.fText = new System.Windows.Forms.RichTextBox();
            this.fInkPanel = new System.Windows.Forms.Panel();
            this.fBorderPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.fBorderPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // fAlternates
            // 
            this.fAlternates.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.fAlternates, "fAlternates");
            this.fAlternates.Name = "fAlternates";
            this.fAlternates.SelectedIndexChanged += new System.EventHandler(this.Alternates_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label3.Name = "label3";
            // 
            // fCancel
            // 
            resources.ApplyResources(this.fCancel, "fCancel");
            this.fCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.fCancel.Name = "fCancel";
            // 
            // fCopy
            // 
            resources.ApplyResources(this.fCopy, "fCopy");
            this.fCopy.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.fCopy.Name = "fCopy";
            // 
            // fSelectionTimer
            // 
            this.fSelectionTimer.Tick += new System.EventHandler(this.SelectionTimer_Tick);
            // 
            // fText
            // 
            resources.ApplyResources(this.fText, "fText");
            this.fText.Name = "fText";
            this.tableLayoutPanel2.SetRowSpan(this.fText, 3);
            this.fText.TextChanged += new System.EventHandler(this.Text_TextChanged);
            // 
            // fInkPanel
            // 
            this.fInkPanel.BackColor = System.Drawing.Color.White;
            this.fInkPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.fInkPanel, "fInkPanel");
            this.fInkPanel.Name = "fInkPanel";
            this.fInkPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.InkPanel_Paint);
            // 
            // fBorderPanel
            // 
            this.fBorderPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.fBorderPanel.Controls.Add(this.fAlternates);
            resources.ApplyResources(this.fBorderPanel, "fBorderPanel");
            this.fBorderPanel.Name = "fBorderPanel";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.fCopy, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.fCancel, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.label3, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.label1, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.fBorderPanel, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.fText, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.fInkPanel, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.label2, 1, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel1, 0, 1);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // ConvertInkToText
            // 
            this.AcceptButton = this.fCopy;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.fCancel;
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConvertInkToText";
            this.ShowInTaskbar = false;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ConvertInkToText_Closing);
            this.Load += new System.EventHandler(this.ConvertInkToText_Load);
            this.fBorderPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Starts caret polling; the timer is the only trigger for Text_SelectionChanged.
        /// </summary>
        private void ConvertInkToText_Load(object sender, EventArgs e) {
            fSelectionTimer.Start();
            fText.Focus();
        }

        private void SelectionTimer_Tick(object sender, EventArgs e) {
            fSelectionTimer.Stop();
            Text_SelectionChanged(fText, new EventArgs());
            fSelectionTimer.Start();
        }

        /// <summary>
        /// Finds the first mapped word whose span holds the whole caret selection. It selects that
        /// word's strokes in the drawing, lists its alternates and marks the one equal to its
        /// current text, then repaints the preview. When no single word matches, the list, preview
        /// and drawing selection are all cleared.
        /// </summary>
        private void Text_SelectionChanged(object sender, EventArgs e) {
            if ( fIgnoreTextChange ) {
                return;
            }

            // Polling calls this on every tick, so it returns unless the caret start or length
            // moved.
            if ( fLastSelectionStart == fText.SelectionStart && fLastSelectionLength == fText.SelectionLength ) {
                return;
            }
            fLastSelectionStart = fText.SelectionStart;
            fLastSelectionLength = fText.SelectionLength;

            fWordStrokes = null;
            fAlternates.Items.Clear();
            if ( fDoodle != null ) {
                fDoodle.SelectNone();
            }
            for ( int i = 0; i < fMap.Count; ++i ) {
                Mapping map = (Mapping)fMap[i];

                // A span matches if it starts at or before the selection and ends at or after it;
                // the +1 turns the inclusive end into an exclusive one. Example: span 3-4 matches
                // a caret at 3, 4 or 5, so a caret just after a word still finds it.
                if ( map.StartIndex >= 0 &&
                    map.StartIndex <= fText.SelectionStart &&
                    map.EndIndex + 1 >= fText.SelectionStart + fText.SelectionLength ) {

                    fWordStrokes = map.Word.GetStrokes();
                    
                    if ( fDoodle != null ) {
                        fDoodle.SelectStrokes(fWordStrokes);
                        fDoodle.EnsureSelectionVisible();
                    }

                    // Both ends are clamped to the last character in case edits left the span past
                    // the end.
                    int start = Math.Min(map.StartIndex, fText.Text.Length - 1);
                    int end = Math.Min(map.EndIndex, fText.Text.Length - 1);
                    string text = fText.Text.Substring(start, end - start + 1).Trim();
                    foreach ( Alternate alternate in map.Word.Alternates ) {
                        fAlternates.Items.Add(alternate.Text);
                        if ( alternate.Text == text ) {
                            // The flag stops setting SelectedItem from writing the same alternate
                            // back into the text.
                            fIgnoreAlternateChange = true;
                            fAlternates.SelectedItem = text;
                            fIgnoreAlternateChange = false;
                        }
                    }

                    break;
                }
            }
            fInkPanel.Invalidate();
        }

        /// <summary>
        /// Compares the new text with fLastText to find the first index that differs, then moves
        /// every span boundary at or after it by the change in length. A span that contains the
        /// change keeps its start and moves its end. Example: typing "x" at index 2 of "to do"
        /// gives a change at 2 and +1, so span 3-4 becomes 4-5 and span 0-1 stays.
        /// </summary>
        private void Text_TextChanged(object sender, EventArgs e) {
            if ( fIgnoreTextChange || fLastText == null ) {
                return;
            }

            int lengthChange = fText.Text.Length - fLastText.Length;
            int changeIndex = 0;
            for ( ; changeIndex < fText.Text.Length && changeIndex < fLastText.Length; ++changeIndex ) {
                if ( fText.Text[changeIndex] != fLastText[changeIndex] ) {
                    break;
                }
            }

            foreach ( Mapping map in fMap ) {
                if ( map.StartIndex >= fText.TextLength ) {
                    map.StartIndex = -1;
                    map.EndIndex = -1;
                    continue;
                }

                if ( map.StartIndex >= changeIndex ) {
                    map.StartIndex = map.StartIndex + lengthChange;
                }

                if ( map.EndIndex >= changeIndex ) {
                    map.EndIndex = map.EndIndex + lengthChange;
                    // The end is clamped to the last character.
                    if ( map.EndIndex >= fText.TextLength ) {
                        map.EndIndex = fText.TextLength - 1;
                    }
                }
            }
            fLastText = fText.Text;
        }

        /// <summary>
        /// Replaces the text of the word under the caret with the chosen alternate, selects the new
        /// text, and shifts later spans by the change in length. Example: swapping "do" at 3-4 for
        /// "done" gives +2, so the span becomes 3-6 and a next word at 6-9 moves to 8-11.
        /// </summary>
        private void Alternates_SelectedIndexChanged(object sender, EventArgs e) {
            if ( fAlternates.SelectedItem == null || fIgnoreAlternateChange ) {
                return;
            }

            string text = (string)fAlternates.SelectedItem;
            bool found = false;
            int lengthChange = 0;
            for ( int i = 0; i < fMap.Count; ++i ) {
                Mapping map = (Mapping)fMap[i];
                if ( map.StartIndex >= 0 &&
                    map.StartIndex <= fText.SelectionStart &&
                    map.EndIndex + 1 >= fText.SelectionStart + fText.SelectionLength ) {

                    found = true;
                    lengthChange = text.Length - (map.EndIndex - map.StartIndex + 1);

                    // Stops Text_TextChanged from reprocessing this replacement, since this method
                    // updates the spans and fLastText itself.
                    fIgnoreTextChange = true;
                    fText.SelectionStart = map.StartIndex;
                    fText.SelectionLength = map.EndIndex - map.StartIndex + 1;
                    fText.SelectedText = text;

                    map.EndIndex = map.StartIndex + text.Length - 1;
                    fLastText = fText.Text;
                    fText.SelectionStart = map.StartIndex;
                    fText.SelectionLength = text.Length;
                    fText.ScrollToCaret();
                    fText.Focus();
                    fIgnoreTextChange = false;
                }
                else if ( found && map.StartIndex > 0 ) {
                    map.StartIndex = map.StartIndex + lengthChange;
                    map.EndIndex = map.EndIndex + lengthChange;
                }
            }
        }

        /// <summary>
        /// Puts back the drawing selection saved when the dialog opened, undoing the word
        /// highlights.
        /// </summary>
        private void ConvertInkToText_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if ( fDoodle != null ) {
                fDoodle.Selection = fOldSelection;
            }
        }

        /// <summary>
        /// Draws the current word's strokes fitted to the panel. The panel size, less a one-pixel
        /// border on each side, is converted to ink space, and a scale factor of at most 1 fits the
        /// stroke bounds into it. The ink is then moved so the scaled strokes sit centered, which
        /// keeps small words at natural size instead of enlarging them.
        /// </summary>
        private void InkPanel_Paint(object sender, PaintEventArgs e) {
            if ( fWordStrokes != null ) {
                Microsoft.Ink.Renderer renderer = new Microsoft.Ink.Renderer();

                Rectangle bounds = fWordStrokes.GetBoundingBox();
                Point boundsDimensions = new Point(fInkPanel.ClientRectangle.Width - 2, fInkPanel.ClientRectangle.Height - 2);
                Point borderPadding = new Point(1, 1);

                renderer.PixelToInkSpace(e.Graphics, ref boundsDimensions);
                renderer.PixelToInkSpace(e.Graphics, ref borderPadding);

                float xFactor = (float)boundsDimensions.X / (float)bounds.Width;
                float yFactor = (float)boundsDimensions.Y / (float)bounds.Height;
                Point boundsPosition = bounds.Location;

                // Example: with room of 1000 by 400 ink units and bounds of 2000 by 200, the
                // factors are 0.5 and 2, so the factor is 0.5.
                float factor = Math.Min(1, Math.Min(xFactor, yFactor));
                // Half of the leftover space plus the border padding is taken off the origin, so
                // after the move the ink sits centered.
                boundsPosition.X -= (int)((boundsDimensions.X - bounds.Width * factor) / 2) + borderPadding.X;
                boundsPosition.Y -= (int)((boundsDimensions.Y - bounds.Height * factor) / 2) + borderPadding.Y;

                renderer.Move(-boundsPosition.X, -boundsPosition.Y);
                renderer.Scale(factor, factor);
                renderer.Draw(e.Graphics, fWordStrokes);
            }
        }

        /// <summary>
        /// Strips whitespace from both ends one character at a time by deleting through the
        /// selection, which leaves the remaining characters' formatting in place; the caret ends at
        /// the start.
        /// </summary>
        private void Trim(RichTextBox box) {
            while ( box.TextLength > 0 ) {
                box.SelectionStart = 0;
                box.SelectionLength = 1;
                if ( box.SelectionLength == 1 && char.IsWhiteSpace(box.SelectedText, 0) ) {
                    box.SelectedText = "";
                }
                else {
                    break;
                }
            }

            while ( box.TextLength > 0 ) {
                box.SelectionStart = box.TextLength - 1;
                box.SelectionLength = 1;
                if ( box.SelectionLength == 1 && char.IsWhiteSpace(box.SelectedText, 0) ) {
                    box.SelectedText = "";
                }
                else {
                    break;
                }
            }

            box.SelectionStart = 0;
            box.SelectionLength = 0;
        }
    }

    /// <summary>
    /// One ink word and the inclusive range of characters its text holds in the dialog's text box;
    /// both indexes are -1 once its text has been cut off the end.
    /// </summary>
    internal class Mapping {
        public InkWordElement Word;
        public int StartIndex;
        public int EndIndex;

        public Mapping() {
        }
    }
}
