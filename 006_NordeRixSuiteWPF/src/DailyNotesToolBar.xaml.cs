/*
 * Drives a formatting and day-navigation toolbar for whatever rich text box is assigned through
 * the RichTextBox dependency property. When that property changes, the toolbar moves its selection
 * and text handlers from the old box to the new one. Every selection or text change then runs
 * UpdateButtons, which reads the selection's formatting into the toggles and combo boxes. Font and
 * size picks flow the other way and are applied to the selection, with fUpdatingButtons keeping
 * the two directions from feeding each other. Date is bound two-way to the date picker, so the day
 * buttons and the picker always move together.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using NordeRixSuiteAddIn.Images;
using NordeRixSuiteWPF.HelperClasses;

namespace NordeRixSuiteWPF
{
    /// <summary>
    /// Interaction logic for DailyNotesToolBar.xaml
    /// </summary>
    public partial class DailyNotesToolBar
    {
        /// <summary>
        /// The box whose events are currently subscribed; it is kept so the handlers can be
        /// detached again when the RichTextBox property moves to another box or to null.
        /// </summary>
        private RichTextBox fOldRichText;
        /// <summary>
        /// True while UpdateButtons is writing to the controls; setting a combo box's selected item
        /// raises its SelectionChanged, and this flag stops that echo from being applied back to
        /// the text.
        /// </summary>
        private bool fUpdatingButtons;

        public DailyNotesToolBar()
        {
            InitializeComponent();

            // Image sources
            fPreviousDayImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgMoveBranchLeft);
            fNextDayImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgMoveBranchRight);
            fColorImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgColors);
            fBoldImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgBold);
            fItalicImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgItalic);
            fUnderlineImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgUnderline);
            fBulletsImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgBullets);
            fNumberingImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgNumbering);
            fLeftAlignImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgAlignLeft);
            fCenterAlignImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgAlignCenter);
            fRightAlignImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgAlignRight);
            fTimestampImage.Source = ImageHelper.GetImage(ToolbarImages.ImageIndex.ImgStamp);

            // Every installed font family is listed; a selection font that is not among them is
            // appended later by UpdateButtons.
            foreach (FontFamily item in Fonts.SystemFontFamilies)
            {
                fFontName.Items.Add(item);
            }
            fFontName.SelectionChanged += FontName_SelectionChanged;

            // Preset sizes in device-independent units; a selection size outside them, such as 13,
            // is appended after 72 rather than sorted into place.
            double[] commonFontSizes = new double[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
            foreach (double item in commonFontSizes)
            {
                fFontSize.Items.Add(item);
            }
            fFontSize.SelectionChanged += FontSize_SelectionChanged;

            // Binding between Date property and DateTimePickerWrapper control
            Binding binding = new Binding
            {
                Source = fDateTimePicker,
                Path = new PropertyPath("Value"),
                Mode = BindingMode.TwoWay
            };
            // Two-way, so setting Date moves the picker and picking a day updates Date; the
            // previous and next day buttons rely on this.
            SetBinding(DateProperty, binding);
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Needed for 4.0 and later when using the roundcorner control.
            // This class instance seems to steal the mouse focus and
            // doesn't pass it along to rich text box
            e.Handled = true;
        }

        // DialogMonitor.
        public event EventHandler DialogOpening;
        public event EventHandler DialogClosed;

        /// <summary>
        /// Raised before the colour dialog and paired with OnDialogClosed; listeners receive both
        /// events even when no rich text box is attached and no dialog is shown.
        /// </summary>
        protected virtual void OnDialogOpening()
        {
            if (DialogOpening != null)
            {
                DialogOpening(this, EventArgs.Empty);
            }
        }

        protected virtual void OnDialogClosed()
        {
            if (DialogClosed != null)
            {
                DialogClosed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Get or set the target RichTextBox
        /// </summary>
        public RichTextBox RichTextBox
        {
            get { return (RichTextBox)GetValue(RichTextBoxProperty); }
            set { SetValue(RichTextBoxProperty, value); }
        }

        public static readonly DependencyProperty RichTextBoxProperty =
            DependencyProperty.Register("RichTextBox", typeof(RichTextBox), typeof(DailyNotesToolBar),
                new UIPropertyMetadata(null, OnRichTextBoxChanged));

        private static void OnRichTextBoxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DailyNotesToolBar toolBar = d as DailyNotesToolBar;
            if (toolBar != null)
            {
                // Detach from the previous box first, so a box that has been swapped out no longer
                // drives the toolbar.
                if (toolBar.fOldRichText != null)
                {
                    toolBar.fOldRichText.SelectionChanged -= toolBar.RichText_SelectionChanged;
                    toolBar.fOldRichText.TextChanged -= toolBar.RichTextBox_TextChanged;
                    toolBar.fOldRichText = null;
                }

                if (toolBar.RichTextBox != null)
                {
                    toolBar.fOldRichText = toolBar.RichTextBox;
                    toolBar.RichTextBox.SelectionChanged += toolBar.RichText_SelectionChanged;
                    toolBar.RichTextBox.TextChanged += toolBar.RichTextBox_TextChanged;
                }

                // Refresh even when the new value is null, so the toolbar disables itself.
                toolBar.UpdateButtons();
            }
        }

        private void RichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtons();
        }

        private void RichText_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// Update the status of the controls to reflect the current 
        /// contents and selection of the rich text box
        /// </summary>
        private void UpdateButtons()
        {
            // Returns at once if a refresh is already running, so nested calls never interleave
            // with the writes below.
            if (fUpdatingButtons) return;
            fUpdatingButtons = true;

            if (RichTextBox != null)
            {
                IsEnabled = true;

                // Check boldness of selection
                object valBold = RichTextBox.Selection.GetPropertyValue(System.Windows.Documents.FlowDocument.FontWeightProperty);
                // When the selection mixes weights, GetPropertyValue returns
                // DependencyProperty.UnsetValue rather than a FontWeight, so the type test leaves
                // Bold unchecked; the same pattern governs italic, alignment, font and size below.
                fBold.IsChecked = valBold is FontWeight && (FontWeight)valBold == FontWeights.Bold;

                object valItalic = RichTextBox.Selection.GetPropertyValue(System.Windows.Documents.FlowDocument.FontStyleProperty);
                fItalic.IsChecked = valItalic is FontStyle && (FontStyle)valItalic == FontStyles.Italic;

                TextDecorationCollection valDecoration = RichTextBox.Selection.GetPropertyValue(System.Windows.Documents.Inline.TextDecorationsProperty) as TextDecorationCollection;

                fUnderline.IsChecked = valDecoration != null && valDecoration == TextDecorations.Underline;

                // The cast to a nullable yields null for a mixed or unset alignment, which leaves
                // all three alignment toggles unchecked.
                System.Windows.TextAlignment? valAlign = RichTextBox.Selection.GetPropertyValue(System.Windows.Documents.FlowDocument.TextAlignmentProperty) as System.Windows.TextAlignment?;
                fLeftAlign.IsChecked = valAlign == System.Windows.TextAlignment.Left;
                fCenterAlign.IsChecked = valAlign == System.Windows.TextAlignment.Center;
                fRightAlign.IsChecked = valAlign == System.Windows.TextAlignment.Right;

                // Check selection font family and size
                object valFont = RichTextBox.Selection.GetPropertyValue(System.Windows.Documents.FlowDocument.FontFamilyProperty);
                if (valFont is FontFamily)
                {
                    FontFamily family = valFont as FontFamily;
                    if (!fFontName.Items.Contains(family))
                    {
                        // If selection font is not in the list of commons fonts, add it
                        fFontName.Items.Add(family);
                    }
                    // Setting SelectedItem raises FontName_SelectionChanged, which the flag turns
                    // into a no-op instead of reapplying the font to the text.
                    fFontName.SelectedItem = family;
                }
                else
                {
                    // Null clears the font box when the selection spans several families.
                    fFontName.SelectedItem = null;
                }

                object valFontSize = RichTextBox.Selection.GetPropertyValue(System.Windows.Documents.FlowDocument.FontSizeProperty);
                if (valFontSize is double)
                {
                    double fontSize = (double)valFontSize;
                    // The sizes are boxed doubles, so Contains matches by value; a selection of
                    // 12.0 finds the preset 12 instead of adding a second entry.
                    if (!fFontSize.Items.Contains(fontSize))
                    {
                        // If selection font size is not in the list of commons sizes, add it
                        fFontSize.Items.Add(fontSize);
                    }
                    fFontSize.SelectedItem = fontSize;
                }
                else
                {
                    fFontSize.SelectedItem = null;
                }
            }
            else
            {
                IsEnabled = false;
            }
            fUpdatingButtons = false;
        }

        /// <summary>
        /// Only picks made by the user act here; changes that UpdateButtons makes itself are
        /// filtered out by the flag.
        /// </summary>
        private void FontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!fUpdatingButtons)
            {
                if (RichTextBox != null)
                {
                    // The type test skips a null SelectedValue, as when the box has been cleared
                    // for a mixed-size selection.
                    object item = fFontSize.SelectedValue;
                    if (item is double)
                    {
                        double size = (double)item;

                        // Change selection font size property
                        RichTextBox.Selection.ApplyPropertyValue(System.Windows.Documents.FlowDocument.FontSizeProperty, item);

                        // If selection is empty, focus can be lost on the rich text box, so regain it
                        if (RichTextBox.Selection.IsEmpty) RichTextBox.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Applies the chosen FontFamily object, exactly as listed in the combo box, to the
        /// selection.
        /// </summary>
        private void FontName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!fUpdatingButtons)
            {
                if (RichTextBox != null)
                {
                    // Change selection font name
                    RichTextBox.Selection.ApplyPropertyValue(System.Windows.Documents.FlowDocument.FontFamilyProperty, fFontName.SelectedItem);

                    // If selection is empty, focus can be lost on the rich text box, so regain it
                    if (RichTextBox.Selection.IsEmpty) RichTextBox.Focus();
                }
            }
        }

        private void Color_Click(object sender, RoutedEventArgs e)
        {
            OnDialogOpening();

            using (System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog())
            {
                if (RichTextBox != null)
                {
                    // The dialog is seeded only when the selection has a single solid brush; a
                    // mixed or non-solid foreground leaves the dialog at its default colour.
                    Brush brush = RichTextBox.Selection.GetPropertyValue(System.Windows.Documents.FlowDocument.ForegroundProperty) as Brush;
                    if (brush is SolidColorBrush)
                    {
                        SolidColorBrush scb = brush as SolidColorBrush;
                        Color color = scb.Color;
                        // The three-argument FromArgb makes the colour fully opaque, so any
                        // transparency in the current brush is not carried into the dialog.
                        System.Drawing.Color dc = System.Drawing.Color.FromArgb(color.R, scb.Color.G, scb.Color.B);
                        colorDialog.Color = dc;
                    }
                    colorDialog.SolidColorOnly = true;
                    if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The Windows Forms colour reaches WPF through its HTML form, a colour
                        // name or #RRGGBB, which ColorConverter parses back into a Color.
                        Color newColor = (Color)(ColorConverter.ConvertFromString(System.Drawing.ColorTranslator.ToHtml(colorDialog.Color)));
                        // With an empty selection, applying the brush sets the colour for text
                        // typed next at the caret.
                        RichTextBox.Selection.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, new SolidColorBrush(newColor));
                    }
                }
            }
            OnDialogClosed();
        }

        private void fPreviousDay_Click(object sender, RoutedEventArgs e)
        {
            // AddDays keeps the time of day and crosses month and year boundaries; the binding
            // then carries the new value to the picker.
            Date = Date.AddDays(-1);
        }

        private void fNextDay_Click(object sender, RoutedEventArgs e)
        {
            Date = Date.AddDays(+1);
        }

        /// <summary>
        /// Replaces the selection, or inserts at the caret when nothing is selected, with the
        /// current short time in the current culture's format followed by a space.
        /// </summary>
        private void fTimestamp_Click(object sender, RoutedEventArgs e)
        {
            // Insert time
            RichTextBox.Selection.Text = DateTime.Now.ToShortTimeString() + " ";

            // Set caret to end of inserted text
            RichTextBox.CaretPosition = RichTextBox.Selection.End;
        }

        /// <summary>
        /// Get or set date
        /// </summary>
        public DateTime Date
        {
            get { return (DateTime)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so until the picker binding supplies a value, Date reads as
        /// default(DateTime).
        /// </summary>
        public static readonly DependencyProperty DateProperty =
            DependencyProperty.Register("Date", typeof(DateTime), typeof(DailyNotesToolBar));
    }
}
