/*
 * Stores text with embedded handwriting as one encoded string. In it, a backslash escapes the next
 * character, and an ink word is written as '{', then its recognised text, then '|' and serialized
 * ink, then '}'; extra '|' sections hold alternates. Factory methods build this string from plain
 * text, from text mixed with ink words, or from strokes run through a recogniser, scaling each
 * word's ink so its height maps to 500 ink units. The public constructor repairs ill-formed input
 * by escaping the characters that break the grammar. Drawing and measuring take a device context
 * from the Graphics, derive line metrics from the font and hand layout to InkTextFormatter, while
 * the term and word enumerators split the content into text runs and ink words.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Permissions;

using Microsoft.Win32;
using Microsoft.Ink;
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink
{
    /// <summary>
    /// An InkString holds a string of text that may be embedded with ink.
    /// </summary>
    public class InkString
    {
        /// <summary>
        /// These four characters form the encoding grammar; any literal use of one in text must be
        /// preceded by InkEscape.
        /// </summary>
        internal const char InkEscape = '\\';
        internal const char InkOpen = '{';
        internal const char InkClose = '}';
        internal const char InkSeparator = '|';

        /// <summary>
        /// States of the scanners: Text lies outside ink, InkRecognition runs between '{' and the
        /// first '|', InkData runs after a '|' until '}', and Error marks a character the grammar
        /// does not allow at that point.
        /// </summary>
        private enum State { Error, Text, InkRecognition, InkData };
        /// <summary>
        /// All four grammar characters; text that contains none of them needs no escaping or
        /// validation.
        /// </summary>
        private static char[] sSpecialChars;
        /// <summary>
        /// Only the characters that can start an ink word or hide one, which is all ContainsInk
        /// needs to look for.
        /// </summary>
        private static char[] sOpenChars;
        /// <summary>
        /// Transition table for the repair pass in Encode, indexed first by the current State and
        /// then by the column of '{', '|' or '}', in that order.
        /// </summary>
        private static State[][] sTransitions;
        /// <summary>
        /// Matches any single grammar character so that Escape can put a backslash in front of it.
        /// </summary>
        private static Regex sEscapeExpression;

        /// <summary>
        /// The encoded text; every public view of the string, as well as equality and hashing, is
        /// derived from it.
        /// </summary>
        private string fInkText;

        /// <summary>
        /// Shared instance with empty text, returned by FromStrokes when there are no strokes.
        /// </summary>
        public static readonly InkString Empty;

        /// <summary>
        /// DataFormats.GetFormat registers the name on first use, so every caller gets the same
        /// clipboard format, named after this type.
        /// </summary>
        public static string ClipboardFormat
        {
            get { return DataFormats.GetFormat(typeof(InkString).FullName).Name; }
        }

        public InkString()
        {
            fInkText = string.Empty;
        }

        /// <summary>
        /// Constructs an InkString from encoded text.
        /// </summary>
        /// <param name="inkText">The encoded text.</param>
        /// <remarks>
        /// If the text is not well-formed encoded text, the special characters 
        /// that break it are escaped by a backslash.
        /// You should use FromPlainText and FromTextAndInk to construct an InkString.
        /// </remarks>
        public InkString(string inkText)
        {
            if (inkText == null) throw new System.ArgumentNullException("inkText");
            // Text with no grammar characters is stored as it is. Otherwise Encode returns
            // well-formed text unchanged and escapes only the characters that break the grammar.
            if (HasSpecialChars(inkText))
            {
                fInkText = Encode(inkText);
            }
            else
            {
                fInkText = inkText;
            }
        }

        /// <summary>
        /// Stores the text without checking it; the flag only makes this overload distinct from the
        /// public constructor.
        /// </summary>
        private InkString(string inkText, bool fromInternal)
        {
            fInkText = inkText;
        }

        public static InkString FromPlainText(string plainText)
        {
            if (plainText == null) throw new System.ArgumentNullException("plainText");
            // Every grammar character is escaped, so plain text never turns into ink; for example
            // "a|b" is stored as "a\|b".
            if (HasSpecialChars(plainText))
            {
                return new InkString(Escape(plainText), true);
            }
            else
            {
                return new InkString(plainText, true);
            }
        }

        public static InkString FromEncodedText(string encodedText)
        {
            if (encodedText == null) throw new System.ArgumentNullException("encodedText");
            // The text is stored without the validation that the public constructor applies.
            return new InkString(encodedText, true);
        }

        /// <summary>
        /// Constructs an InkString from plain text and ink.
        /// </summary>
        /// <param name="elements">An array of strings and InkWordElement objects.</param>
        /// <param name="box">The bounding box of the ink.</param>
        /// <param name="baseline">The baseline of the ink.</param>
        /// <returns>An InkString</returns>
        public static InkString FromTextAndInk(object[] elements, Rectangle box, int baseline)
        {
            // The starting bounds are a band one quarter of the box tall that ends at the
            // baseline, so the height estimate never falls below that band, even for short ink.
            Rectangle inkBounds = new Rectangle(box.X, baseline - (box.Height / 4), box.Width, box.Height / 4);
            foreach (object element in elements)
            {
                if (element is InkWordElement)
                {
                    InkWordElement wordElement = element as InkWordElement;
                    // Word boxes are clipped to the given box before they are merged, so strokes
                    // outside it do not inflate the height.
                    Rectangle bounds = Rectangle.Intersect(box, wordElement.BoundingBox);
                    inkBounds = Rectangle.Union(bounds, inkBounds);
                }
            }

            // The part above the baseline is treated as three quarters of the full height and the
            // part below as one quarter, and the larger estimate is kept. Example: baseline 300
            // and merged bounds from 150 to 350 give max(150 * 4 / 3, 50 * 4) = 200, so the ink is
            // then scaled by 500 / 200 = 2.5.
            int inkHeight = Math.Max((baseline - inkBounds.Top) * 4 / 3, (inkBounds.Bottom - baseline) * 4);

            StringBuilder builder = new StringBuilder();
            // Same character set as sEscapeExpression: each grammar character in plain text or
            // recognised words gets a backslash in front of it.
            Regex escapeExpression = new Regex(@"([\\\{\}|])");

            foreach (object element in elements)
            {
                if (element is string)
                {
                    builder.Append(escapeExpression.Replace(element.ToString(), @"\$1"));
                }
                else if (element is InkWordElement)
                {
                    InkWordElement wordElement = element as InkWordElement;
                    builder.Append(InkOpen);
                    builder.Append(escapeExpression.Replace(wordElement.Text, @"\$1"));
                    builder.Append(InkSeparator);
                        Microsoft.Ink.Ink ink = new Microsoft.Ink.Ink();
                        Strokes strokes = wordElement.GetStrokes();
                        // The word's strokes are copied into a separate Ink object, so the moving
                        // and scaling below happen there rather than in the caller's ink.
                        IDataObject data = strokes.Ink.ClipboardCopy(strokes, InkClipboardFormats.InkSerializedFormat, InkClipboardModes.ExtractOnly);
                        // Pasting at the strokes' top minus the baseline puts the baseline at y =
                        // 0 in the new ink, so every word is stored relative to its own baseline.
                        ink.ClipboardPaste(new Point(0, strokes.GetBoundingBox().Top - baseline), data);
                        // After scaling, a word that spans the full estimated height is 500 units
                        // tall, whatever its original size.
                        ink.Strokes.Scale(500f / inkHeight, 500f / inkHeight);
                    byte[] inkData = ink.Save(PersistenceFormat.Base64InkSerializedFormat);
                    ink.Dispose();
                    // The saved bytes are base64 text, whose alphabet contains none of the grammar
                    // characters, so the ink section needs no escaping. The first seven bytes and
                    // the last byte are left out of what is appended.
                    builder.Append(Encoding.UTF8.GetString(inkData, 7, inkData.Length - 8));
                    builder.Append(InkClose);
                }
            }
            return new InkString(builder.ToString(), true);
        }

        public static InkString FromStrokes(Strokes strokes, RecognizerContext context)
        {
            // An empty stroke collection gives Empty rather than an ink word with zero height.
            if (strokes.Count == 0) return Empty;
            Rectangle box = strokes.GetBoundingBox();
            StringBuilder builder = new StringBuilder();
            RecognitionResult result = null;
            // With no context, or when recognition reports any error, result stays null and all
            // the strokes are stored as a single word recognised as '?'.
            if (context != null)
            {
                context.Strokes = strokes;
                RecognitionStatus status;
                result = context.Recognize(out status);
                if (status != RecognitionStatus.NoError)
                {
                    result = null;
                }
            }
            if (result != null)
            {
                int count = result.TopString.Length;
                // Walks the top string one segment at a time: GetAlternatesFromSelection returns
                // the alternate that covers the character at index, and index then advances by the
                // length of that alternate's text.
                for (int index = 0; index < count; )
                {
                    RecognitionAlternates selected = result.GetAlternatesFromSelection(index, 1, 1);
                    index += selected[0].ToString().Length;
                    // A segment with no strokes, such as the gap between words, becomes a single
                    // space in the encoded text.
                    if (selected[0].Strokes.Count == 0)
                    {
                        builder.Append(' ');
                    }
                    else
                    {
                        Line baseline = selected[0].Baseline;
                        Strokes subset = selected[0].Strokes;
                        Microsoft.Ink.Ink ink = new Microsoft.Ink.Ink();
                        IDataObject data = subset.Ink.ClipboardCopy(subset, InkClipboardFormats.InkSerializedFormat, InkClipboardModes.ExtractOnly);
                        ink.ClipboardPaste(new Point(0, box.Y - baseline.BeginPoint.Y), data);
                        // All segments share the whole box height as their scale, so relative word
                        // sizes are kept and the full box height maps to 500 units.
                        ink.Strokes.Scale(500f / box.Height, 500f / box.Height);
                        builder.Append(InkOpen);
                        builder.Append(Escape(selected[0].ToString()));
                        builder.Append(InkSeparator);
                        byte[] inkData = ink.Save(PersistenceFormat.Base64InkSerializedFormat);
                        ink.Dispose();
                        builder.Append(Encoding.UTF8.GetString(inkData, 7, inkData.Length - 8));
                        builder.Append(InkClose);
                    }
                }
            }
            else
            {
                Microsoft.Ink.Ink ink = new Microsoft.Ink.Ink();
                IDataObject data = strokes.Ink.ClipboardCopy(strokes, InkClipboardFormats.InkSerializedFormat, InkClipboardModes.ExtractOnly);
                // Pasting at minus the box height puts the bottom of the ink at y = 0, and that
                // bottom serves as its baseline.
                ink.ClipboardPaste(new Point(0, -box.Height), data);
                ink.Strokes.Scale(500f / box.Height, 500f / box.Height);
                builder.Append(InkOpen);
                builder.Append('?');
                builder.Append(InkSeparator);
                byte[] inkData = ink.Save(PersistenceFormat.Base64InkSerializedFormat);
                ink.Dispose();
                builder.Append(Encoding.UTF8.GetString(inkData, 7, inkData.Length - 8));
                builder.Append(InkClose);
            }
            return new InkString(builder.ToString(), true);
        }

        public override bool Equals(object obj)
        {
            if (obj is InkString)
            {
                // Equality is an ordinal comparison of the encoded text, so the same visible text
                // with different escaping or different ink data compares unequal.
                return fInkText.Equals((obj as InkString).fInkText);
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same field that Equals compares, which keeps the two consistent.
            return fInkText.GetHashCode();
        }

        public override string ToString()
        {
            return fInkText;
        }

        /// <summary>
        /// Gets the plain text of an InkString.
        /// </summary>
        /// <returns>The plain text.</returns>
        public string ToPlainText()
        {
            // Without any grammar character, the stored text is returned directly and the scan is
            // skipped.
            if (!HasSpecialChars(fInkText))
            {
                return fInkText;
            }
            else
            {
                StringBuilder builder = new StringBuilder();
                State state = State.Text;
                // Scans the text once with a three-state machine. Example: "a{cat|XYZ}b" gives
                // "acatb", because 'cat' is kept as the recognised word and the ink section up to
                // '}' is dropped.
                int index = 0;
                while (index < fInkText.Length)
                {
                    char ch = fInkText[index++];
                    switch (state)
                    {
                        case State.Text:
                            // An escaped character is copied without its backslash. A backslash at
                            // the very end has nothing to escape, so it falls through and is
                            // copied itself.
                            if (ch == InkEscape && index < fInkText.Length)
                            {
                                builder.Append(fInkText[index++]);
                            }
                            else if (ch == InkOpen)
                            {
                                state = State.InkRecognition;
                            }
                            else
                            {
                                builder.Append(ch);
                            }
                            break;
                        case State.InkRecognition:
                            if (ch == InkEscape && index < fInkText.Length)
                            {
                                builder.Append(fInkText[index++]);
                            }
                            else if (ch == InkSeparator)
                            {
                                // The first '|' ends the recognised text; later separators and
                                // alternates fall in InkData and are skipped along with the ink.
                                state = State.InkData;
                            }
                            else
                            {
                                builder.Append(ch);
                            }
                            break;
                        case State.InkData:
                            // Escapes are not processed in ink data; only '}' ends it.
                            if (ch == InkClose)
                            {
                                state = State.Text;
                            }
                            break;
                    }
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Gets the encoded text of an InkString.
        /// </summary>
        /// <returns>The encoded text.</returns>
        public string ToEncodedText()
        {
            return fInkText;
        }

        /// <summary>
        /// Draws the string at the specified point using the brush and font that 
        /// you specify.
        /// The string format is the default format.
        /// </summary>
        /// <param name="graphics">The Graphics object on which to draw the text.</param>
        /// <param name="font">The Font object that defines the text format.</param>
        /// <param name="color">Color of the text.</param>
        /// <param name="point">Point at which to display the text.</param>
        public void Draw(Graphics graphics, Font font, Color color, PointF point)
        {
            // The point overloads give the layout a rectangle as large as the virtual screen, so
            // the text wraps only at that width.
            Draw(graphics, font, color, new RectangleF(point, SystemInformation.VirtualScreen.Size), StringFormat.GenericDefault);
        }

        /// <summary>
        /// Draws the string in the specified rectangle using the brush and font that 
        /// you specify.
        /// The string format is the default format.
        /// </summary>
        /// <param name="graphics">The Graphics object on which to draw the text.</param>
        /// <param name="font">The Font object that defines the text format.</param>
        /// <param name="color">Color of the text.</param>
        /// <param name="layoutRectangle">RectangleF struct that specifies the area for text flow.</param>
        public void Draw(Graphics graphics, Font font, Color color, RectangleF layoutRectangle)
        {
            Draw(graphics, font, color, layoutRectangle, StringFormat.GenericDefault);
        }

        /// <summary>
        /// Draws the string at the specified point using the brush, font, and string format that 
        /// you specify.
        /// </summary>
        /// <param name="graphics">The Graphics object on which to draw the text.</param>
        /// <param name="font">The Font object that defines the text format.</param>
        /// <param name="color">Color of the text.</param>
        /// <param name="point">The point at which to display the text.</param>
        /// <param name="format">The StringFormat object that specifies the text formatting information, 
        /// such as line spacing and alignment.</param>
        public void Draw(Graphics graphics, Font font, Color color, PointF point, StringFormat format)
        {
            Draw(graphics, font, color, new RectangleF(point, SystemInformation.VirtualScreen.Size), format);
        }

        /// <summary>
        /// Draws the string in the specified rectangle using the brush, font, and string format that 
        /// you specify.
        /// </summary>
        /// <param name="graphics">The Graphics object on which to draw the text.</param>
        /// <param name="font">The Font object that defines the text format.</param>
        /// <param name="color">Color of the text.</param>
        /// <param name="layoutRectangle">RectangleF struct that specifies the area for text flow.</param>
        /// <param name="format">The StringFormat object that specifies the text formatting information, 
        /// such as line spacing and alignment.</param>
        public void Draw(Graphics graphics, Font font, Color color, RectangleF layoutRectangle, StringFormat format)
        {
            // GDI draws in device coordinates, so the layout rectangle, the clip bounds and the
            // transform's translation are first converted from page units; points[0] carries the
            // translation through the same conversion.
            Matrix m = graphics.Transform;
            PointF[] points = new PointF[3] { new PointF(m.OffsetX, m.OffsetY), new PointF(layoutRectangle.Left, layoutRectangle.Top), new PointF(layoutRectangle.Right, layoutRectangle.Bottom) };
            graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, points);
            layoutRectangle = new RectangleF(points[1].X, points[1].Y, points[2].X - points[1].X, points[2].Y - points[1].Y);
            RectangleF clipBounds = graphics.ClipBounds;
            points = new PointF[3] { new PointF(m.OffsetX, m.OffsetY), new PointF(clipBounds.Left, clipBounds.Top), new PointF(clipBounds.Right, clipBounds.Bottom) };
            graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, points);
            clipBounds = new RectangleF(points[1].X, points[1].Y, points[2].X - points[1].X, points[2].Y - points[1].Y);

            // The Graphics must not be used between GetHdc and ReleaseHdc. SaveDC and RestoreDC
            // keep the transform, clip and font changes made below from outliving this call.
            IntPtr dc = graphics.GetHdc();
            Win32.SaveDC(dc);
            Win32.SetGraphicsMode(dc, 2);
            Win32.XFORM xform = new Win32.XFORM();
            xform.eM11 = m.Elements[0];
            xform.eM12 = m.Elements[1];
            xform.eM21 = m.Elements[2];
            xform.eM22 = m.Elements[3];
            // With rotation or shear, the translation goes into the world transform; otherwise the
            // rectangles are shifted by it directly and the transform carries only scaling.
            if (xform.eM12 != 0 || xform.eM21 != 0)
            {
                xform.eDx = points[0].X;
                xform.eDy = points[0].Y;
            }
            else
            {
                layoutRectangle.Offset(points[0]);
                clipBounds.Offset(points[0]);
            }
            Win32.SetWorldTransform(dc, ref xform);
            bool wrapping = ((format.FormatFlags & StringFormatFlags.NoWrap) == 0);
            // Drawing is clipped to the part of the layout rectangle that lies inside the current
            // clip, rounded outward to whole pixels.
            clipBounds = RectangleF.Intersect(clipBounds, layoutRectangle);
            Rectangle clipRectangle = new Rectangle((int)Math.Floor(clipBounds.X), (int)Math.Floor(clipBounds.Y), (int)Math.Ceiling(clipBounds.Width), (int)Math.Ceiling(clipBounds.Height));
            // NoClip, or a layout rectangle with an empty size, leaves the clip untouched.
            if ((format.FormatFlags & StringFormatFlags.NoClip) == 0 &&
                !layoutRectangle.Size.IsEmpty)
            {
                Win32.IntersectClipRect(dc, clipRectangle.Left, clipRectangle.Top, clipRectangle.Right, clipRectangle.Bottom);
            }
            // The created font is selected into the DC, and the previous font is kept in hfont so
            // it can be reselected and the new one deleted afterwards.
            IntPtr hfont = Win32.SelectObject(dc, InkTextFormatter.CreateFont(dc, font));
            Win32.TEXTMETRIC metrics = new Win32.TEXTMETRIC();
            Win32.GetTextMetrics(dc, ref metrics);
            int baseline = metrics.tmAscent;
            int descent = Math.Max(metrics.tmDescent, baseline / 3);
            // Converts the line height to HIMETRIC ink units (2540 per inch) and divides by the
            // 500 units that stored ink uses for its full height. A 20-pixel line at 96 dpi is
            // about 529 units, a scale of about 1.06.
            float inkScale = (baseline + descent) * 2540 / InkTextFormatter.DpiY(dc) / 500f;
            // For a 20-pixel line, baseGap is round(2.0) = 2.
            int baseGap = (int)Math.Round((baseline + descent) * 0.1f);
            // Line spacing is 30% of the line height, rounded up to an even number: 20 gives 6,
            // and 17 gives round(5.1) = 5, which becomes 6.
            int lineGap = ((int)Math.Round((baseline + descent) * 0.3f) + 1) / 2 * 2;
            InkTextFormatter formatter = new InkTextFormatter(this, color, true, format.HotkeyPrefix);
            ArrayList lines = formatter.Format(dc, layoutRectangle, wrapping, inkScale, baseGap);
            // The total height has a gap between lines but none after the last one: three 20-pixel
            // lines with a gap of 6 make 26 * 3 - 6 = 72.
            int height = (baseline + descent + lineGap) * lines.Count - lineGap;
            // Vertical alignment applies only when the text is shorter than the rectangle; Near
            // keeps the text at the top.
            if (height < layoutRectangle.Height)
            {
                switch (format.LineAlignment)
                {
                    case StringAlignment.Center:
                        layoutRectangle.Y += (layoutRectangle.Height - height) / 2;
                        break;
                    case StringAlignment.Far:
                        // Far alignment leaves one pixel spare at the bottom.
                        layoutRectangle.Y += layoutRectangle.Height - height - 1;
                        break;
                }
            }
            formatter.Draw(dc, lines, layoutRectangle, inkScale, baseGap, baseline, descent, lineGap, format.Alignment, clipRectangle, 0, 0, true);
            // Reselects the original font and deletes the created one, then restores the saved DC
            // state before handing the DC back.
            Win32.DeleteObject(Win32.SelectObject(dc, hfont));
            Win32.RestoreDC(dc, -1);
            graphics.ReleaseHdc(dc);
        }

        /// <summary>
        /// Measures the bounding area of the string.
        /// </summary>
        /// <param name="graphics">The Graphics object on which to draw the text.</param>
        /// <param name="font">The Font object that defines the text format.</param>
        /// <returns>A SizeF that represents the height and width of the string.</returns>
        public SizeF Measure(Graphics graphics, Font font)
        {
            return Measure(graphics, font, new SizeF(0, 0), StringFormat.GenericDefault);
        }

        /// <summary>
        /// Measures the bounding area of the string.  If the string is wider than the given
        /// width, the string will flow over multiple lines, as if it were drawn with DrawString.
        /// </summary>
        /// <param name="graphics">The Graphics object on which to draw the text.</param>
        /// <param name="font">The Font object that defines the text format.</param>
        /// <param name="width">Width of the layout area</param>
        /// <returns>A SizeF that represents the height and width of the string.</returns>
        public SizeF Measure(Graphics graphics, Font font, int width)
        {
            return Measure(graphics, font, new SizeF(width, 0), StringFormat.GenericDefault);
        }

        /// <summary>
        /// Measures the bounding area of the string.  If the string is wider than the given
        /// width, the string will flow over multiple lines, as if it were drawn with DrawString.
        /// </summary>
        /// <param name="graphics">The Graphics object on which to draw the text.</param>
        /// <param name="font">The Font object that defines the text format.</param>
        /// <param name="width">Width of the layout area.</param>
        /// <param name="format">The StringFormat object that specifies the text formatting information, 
        /// such as line spacing and alignment.</param>
        /// <returns>A SizeF that represents the height and width of the string.</returns>
        public SizeF Measure(Graphics graphics, Font font, int width, StringFormat format)
        {
            return Measure(graphics, font, new SizeF(width, 0), format);
        }

        /// <summary>
        /// Measures the bounding area of the string.  If the string is too wide to fit in the
        /// given layout area, the string will flow over multiple lines, as if it were drawn
        /// with DrawString.
        /// </summary>
        /// <param name="graphics">The Graphics object on which to draw the text.</param>
        /// <param name="font">The Font object that defines the text format.</param>
        /// <param name="layoutArea">Layout area in which the string will be measured.</param>
        /// <returns>A SizeF that represents the height and width of the string.</returns>
        public SizeF Measure(Graphics graphics, Font font, SizeF layoutArea)
        {
            return Measure(graphics, font, layoutArea, StringFormat.GenericDefault);
        }

        /// <summary>
        /// Measures the bounding area of the string.  If the string is too wide to fit in the
        /// given layout area, the string will flow over multiple lines, as if it were drawn
        /// with DrawString.
        /// </summary>
        /// <param name="graphics">The Graphics object on which to draw the text.</param>
        /// <param name="font">The Font object that defines the text format.</param>
        /// <param name="layoutArea">Layout area in which the string will be measured.</param>
        /// <param name="format">The StringFormat object that specifies the text formatting information, 
        /// such as line spacing and alignment.</param>
        /// <returns>A SizeF that represents the height and width of the string.</returns>
        public SizeF Measure(Graphics graphics, Font font, SizeF layoutArea, StringFormat format)
        {
            // Uses the same metrics and formatter as Draw but sets no transform, clip or
            // alignment, so the size comes out in the DC's pixels.
            IntPtr dc = graphics.GetHdc();
            bool wrapping = ((format.FormatFlags & StringFormatFlags.NoWrap) == 0);
            IntPtr hfont = Win32.SelectObject(dc, InkTextFormatter.CreateFont(dc, font));
            Win32.TEXTMETRIC metrics = new Win32.TEXTMETRIC();
            Win32.GetTextMetrics(dc, ref metrics);
            int baseline = metrics.tmAscent;
            int descent = Math.Max(metrics.tmDescent, baseline / 3);
            float inkScale = (baseline + descent) * 2540 / InkTextFormatter.DpiY(dc) / 500f;
            int gap = (int)Math.Round((baseline + descent) * 0.1f);
            int lineGap = ((int)Math.Round((baseline + descent) * 0.3f) + 1) / 2 * 2;
            RectangleF layoutRectangle = new RectangleF(new PointF(0, 0), layoutArea);
            InkTextFormatter formatter = new InkTextFormatter(this, Color.Black, true, format.HotkeyPrefix);
            ArrayList lines = formatter.Format(dc, layoutRectangle, wrapping, inkScale, gap);
            SizeF size = SizeF.Empty;
            // Width is that of the widest line. Height sums each line with its gap and then
            // removes the gap after the last line, matching the height formula in Draw.
            foreach (InkTextLine line in lines)
            {
                size.Width = Math.Max(line.Width, size.Width);
                size.Height += baseline + descent + lineGap;
            }
            size.Height -= lineGap;
            Win32.DeleteObject(Win32.SelectObject(dc, hfont));
            graphics.ReleaseHdc(dc);
            size.Height += 1.0f;    // Account for subpixel baseline rendering.
            return size;
        }

        /// <summary>
        /// Gets an IEnumerator of the terms in the InkString.
        /// </summary>
        /// <returns>An IEnumerator</returns>
        /// <remarks>
        /// The values returned by IEnumerator.Current are strings that represent 
        /// the next term in the string.  The object returned supports multiple
        /// recognition alternates of a term.
        /// </remarks>
        public InkStringTermEnumerator GetTermEnumerator()
        {
            // The enumerator parses the encoded text once, when it is created.
            return new InkStringTermEnumerator(fInkText);
        }

        internal InkStringWordEnumerator GetWordEnumerator()
        {
            InkTextFormatter formatter = new InkTextFormatter(this, Color.Black, true);
            return new InkStringWordEnumerator(formatter);
        }

        /// <summary>
        /// Compares two InkString objects.  The result specifies whether the encoded texts of the two InkString objects are equal.
        /// </summary>
        /// <param name="x">The first InkString.</param>
        /// <param name="y">The second InkString.</param>
        /// <returns>true if x and y are equal; otherwise false.</returns>
        public static bool operator ==(InkString x, InkString y)
        {
            // Casting to object avoids calling this operator recursively. Two nulls compare equal,
            // and a single null compares unequal.
            if ((object)x == (object)y) return true;
            if ((object)x == null || (object)y == null) return false;
            return x.fInkText == y.fInkText;
        }

        /// <summary>
        /// Compares two InkString objects.  The result specifies whether the encoded texts of the two InkString objects are unequal.
        /// </summary>
        /// <param name="x">The first InkString.</param>
        /// <param name="y">The second InkString.</param>
        /// <returns>true if x and y are not equal; otherwise false.</returns>
        public static bool operator !=(InkString x, InkString y)
        {
            return !(x == y);
        }

        public bool ContainsInk
        {
            get
            {
                // Finds the first '{' that is not escaped. Example: in "\{a{", the backslash at 0
                // makes the search skip the '{' at 1 and resume at 2, where it finds the real '{'
                // at 3.
                int index = fInkText.IndexOfAny(sOpenChars);
                while (index != -1)
                {
                    if (fInkText[index] == InkEscape)
                    {
                        ++index;
                    }
                    else
                    {
                        return true;
                    }
                    index = fInkText.IndexOfAny(sOpenChars, index + 1);
                }
                return false;
            }
        }

        public bool IsEmpty
        {
            get { return fInkText.Length == 0; }
        }

        private static bool HasSpecialChars(string text)
        {
            // Lets ordinary text skip validation and escaping entirely.
            return text.IndexOfAny(sSpecialChars) != -1;
        }

        private static string Escape(string text)
        {
            // Puts a backslash before every grammar character, including existing backslashes, so
            // "a\b" becomes "a\\b".
            return sEscapeExpression.Replace(text, @"\$1");
        }

        private static string Encode(string text)
        {
            // First pass: checks the text against the grammar without building anything, updating
            // the state at each special character it meets.
            State state = State.Text;
            bool valid = true;
            // Find the special chars
            int index = text.IndexOfAny(sSpecialChars);
            while (valid && index != -1)
            {
                switch (text[index])
                {
                    case InkEscape:
                        // An escape is valid only when another grammar character follows it, and
                        // that following character is then skipped.
                        if (index == text.Length - 1 || text.IndexOfAny(sSpecialChars, index + 1, 1) == -1)
                            valid = false;
                        else
                            ++index;
                        break;
                    case InkOpen:
                        if (state != State.Text)
                            valid = false;
                        else
                            state = State.InkRecognition;
                        break;
                    case InkSeparator:
                        // A '|' is allowed after the recognised text and again inside ink data,
                        // where further sections follow.
                        if (state != State.InkRecognition && state != State.InkData)
                            valid = false;
                        else
                            state = State.InkData;
                        break;
                    case InkClose:
                        if (state != State.InkData)
                            valid = false;
                        else
                            state = State.Text;
                        break;
                }
                if (valid)
                {
                    index = text.IndexOfAny(sSpecialChars, index + 1);
                }
            }
            // Well-formed text that ends outside an ink word is returned unchanged.
            if (valid && state == State.Text)
            {
                return text;
            }
            // Second pass: copies the text between special characters and escapes the pending run
            // whenever a character breaks the grammar. Example: in "a}b" the '}' falls outside
            // ink, so Text moves to Error and the run "}" becomes "\}", giving "a\}b".
            StringBuilder builder = new StringBuilder();
            state = State.Text;
            int start = 0;
            index = text.IndexOfAny(sSpecialChars);
            while (index != -1)
            {
                if (state == State.Text)
                {
                    // Text before a special character is copied only when the scan is outside an
                    // ink word. Inside one, the text stays pending from start, so an unfinished
                    // word can be escaped as a whole.
                    builder.Append(text.Substring(start, index - start));
                    start = index;
                }
                if (text[index] == InkEscape)
                {
                    // A trailing backslash stops the scan in Error, so the remainder from start is
                    // escaped below: "ab\" becomes "ab\\".
                    if (index == text.Length - 1)
                    {
                        state = State.Error;
                        break;
                    }
                    // A backslash before an ordinary character is itself escaped: "a\b" becomes
                    // "a\\b".
                    if (text.IndexOfAny(sSpecialChars, index + 1, 1) == -1)
                    {
                        ++index;
                        builder.Append(Escape(text.Substring(start, index - start)));
                        state = State.Text;
                        start = index;
                    }
                    else
                    {
                        ++index;
                    }
                }
                else
                {
                    int ch = 0;
                    switch (text[index])
                    {
                        case InkOpen:
                            ch = 0;
                            break;
                        case InkSeparator:
                            ch = 1;
                            break;
                        case InkClose:
                            ch = 2;
                            break;
                    }
                    state = sTransitions[(int)state][ch];
                    // A character the grammar rejects is escaped together with the pending run
                    // that leads up to it, and scanning resumes in Text just after it.
                    if (state == State.Error)
                    {
                        builder.Append(Escape(text.Substring(start, index + 1 - start)));
                        state = State.Text;
                        start = index + 1;
                    }
                }
                if (index >= text.Length)
                {
                    break;
                }
                index = text.IndexOfAny(sSpecialChars, index + 1);
            }
            // Leftover text is escaped when the scan ended inside an ink word or in Error, so
            // "{abc" becomes "\{abc".
            if (start < text.Length)
            {
                if (state != State.Text)
                {
                    builder.Append(Escape(text.Substring(start)));
                }
                else
                {
                    builder.Append(text.Substring(start));
                }
            }
            return builder.ToString();
        }

        static InkString()
        {
            sSpecialChars = new char[] { InkEscape, InkOpen, InkClose, InkSeparator };
            sOpenChars = new char[] { InkEscape, InkOpen };
            // Rows follow the State order Error, Text, InkRecognition, InkData, and the Error row
            // sends every character back to Error.
            sTransitions = new State[][] {
            new State[] { State.Error, State.Error, State.Error },
            new State[] { State.InkRecognition, State.Error, State.Error },
            new State[] { State.Error, State.InkData, State.InkData },
            new State[] { State.Error, State.InkData, State.Text },
        };
            sEscapeExpression = new Regex(@"([\\\{\}\|])");
            Empty = new InkString();
        }

    }

    /// <summary>
    /// Enumerates the terms in an InkString.
    /// </summary>
    public class InkStringTermEnumerator : IEnumerator
    {
        /// <summary>
        /// Splits the encoded text into a list of entries: a TextTermParser for each run of plain
        /// text, and an ArrayList of normalised alternates for each ink word.
        /// </summary>
        internal InkStringTermEnumerator(string inkText)
        {
            fList = new ArrayList();
            if (inkText != null)
            {
                StringBuilder textBuilder = new StringBuilder();
                int index = 0;
                while (index < inkText.Length)
                {
                    char ch = inkText[index++];
                    // Escapes are resolved here, so the parsers see literal characters; a trailing
                    // backslash is dropped.
                    if (ch == InkString.InkEscape)
                    {
                        if (index < inkText.Length)
                        {
                            textBuilder.Append(inkText[index++]);
                        }
                    }
                    else if (ch == InkString.InkOpen)
                    {
                        // Text pending before an ink word becomes its own parser, so the terms
                        // keep their order.
                        if (textBuilder.Length > 0)
                        {
                            fList.Add(new TextTermParser(textBuilder.ToString()));
                            textBuilder = new StringBuilder();
                        }
                        ArrayList alternates = new ArrayList();
                        StringBuilder alternateBuilder = new StringBuilder();
                        // Reads up to the matching '}' or the end of the text, copying escaped
                        // characters, including '}', literally.
                        while (index < inkText.Length && (ch = inkText[index++]) != InkString.InkClose)
                        {
                            if (ch == InkString.InkEscape)
                            {
                                if (index < inkText.Length)
                                {
                                    alternateBuilder.Append(inkText[index++]);
                                }
                            }
                            else if (ch == InkString.InkSeparator)
                            {
                                // Each '|' closes one alternate, and empty ones are skipped. The
                                // section after the last '|' is the ink data, which is never added
                                // because '}' ends the loop. Example: "{cat|cut|XYZ}" yields the
                                // alternates for "cat" and "cut".
                                if (alternateBuilder.Length > 0)
                                {
                                    string alternate = alternateBuilder.ToString();
                                    alternates.Add(TermParser.Normalize(alternate));
                                    alternateBuilder = new StringBuilder();
                                }
                            }
                            else
                            {
                                alternateBuilder.Append(ch);
                            }
                        }
                        // The list is added even when it is empty; MoveNext then passes over it.
                        fList.Add(alternates);
                    }
                    else
                    {
                        textBuilder.Append(ch);
                    }
                }
                if (textBuilder.Length > 0)
                {
                    fList.Add(new TextTermParser(textBuilder.ToString()));
                }
            }
            // Term stays null until the first MoveNext.
            fIndex = 0;
            fTerm = null;
        }

        public string Term
        {
            get
            {
                return fTerm;
            }
        }

        /// <summary>
        /// Returns the current ink term's extra alternates as an array, or null for text terms and
        /// for ink terms without distinct alternates.
        /// </summary>
        public string[] Alternates()
        {
            return (string[])((fAlternates != null) ? fAlternates.ToArray(typeof(string)) : null);
        }

        // IEnumerator interface

        public void Reset()
        {
            fIndex = 0;
            fTerm = null;
        }

        object IEnumerator.Current
        {
            get
            {
                return Term;
            }
        }

        public bool MoveNext()
        {
            // Cleared on every call, so Alternates only ever describes the current term.
            fAlternates = null;
            while (fIndex < fList.Count)
            {
                if (fList[fIndex] is IEnumerator)
                {
                    IEnumerator parser = (IEnumerator)fList[fIndex];
                    // A parser stays at the same index until it is exhausted; results that are not
                    // strings are passed over by looping again.
                    if (parser.MoveNext())
                    {
                        if (parser.Current is string)
                        {
                            fTerm = (string)parser.Current;
                            return true;
                        }
                    }
                    else
                    {
                        ++fIndex;
                    }
                }
                else if (fList[fIndex] is ArrayList)
                {
                    // It's an InkTerm, give the list of alternatives.
                    ArrayList alternates = (ArrayList)fList[fIndex++];
                    if (alternates.Count > 0)
                    {
                        // The first alternate becomes the term, normalised again.
                        fTerm = TermParser.Normalize((string)alternates[0]);
                        fAlternates = new ArrayList();
                        foreach (string alternate in alternates)
                        {
                            // Each alternate is split into terms, and terms equal to the main term
                            // or already collected are left out, so the list holds only distinct
                            // other readings.
                            TextTermParser parser = new TextTermParser(alternate);
                            while (parser.MoveNext())
                            {
                                if (parser.Term == fTerm)
                                {
                                    continue;
                                }
                                bool found = false;
                                foreach (string element in fAlternates)
                                {
                                    if (parser.Term == element)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (found)
                                {
                                    continue;
                                }
                                fAlternates.Add(parser.Term);
                            }
                        }
                        if (fAlternates.Count == 0)
                        {
                            fAlternates = null;
                        }
                        return true;
                    }
                }
                else if (fList[fIndex] is string)
                {
                    fTerm = (string)fList[fIndex++];
                    return true;
                }
                else
                {
                    ++fIndex;
                }
            }
            return false;
        }

        // Implementation

        private ArrayList fList;
        private int fIndex;
        private string fTerm;
        private ArrayList fAlternates;
    }

    /// <summary>
    /// Enumerates the words in an InkTextFormatter.
    /// </summary>
    internal class InkStringWordEnumerator : IEnumerator
    {
        internal InkStringWordEnumerator(InkTextFormatter formatter)
        {
            fList = new ArrayList();
            string text = formatter.ToString();
            int index = 0;
            for (int pos = 0; pos < text.Length; pos++)
            {
                if (text[pos] == '\uffff')
                {
                    // A placeholder at the start, or one straight after another, adds no empty
                    // parser.
                    if (pos != index)
                    {
                        fList.Add(new TextTermParser(text.Substring(index, pos - index)));
                    }
                    index = pos + 1;
                    fList.Add(formatter.GetInkTextWord(pos).Ink);
                }
            }
            if (text.Length != index)
            {
                fList.Add(new TextTermParser(text.Substring(index)));
            }
            fIndex = 0;
            fTerm = null;
        }

        /// <summary>
        /// Either a string from a text run or a Microsoft.Ink.Ink object for an ink word; it is
        /// null before the first MoveNext.
        /// </summary>
        public object Term
        {
            get
            {
                return fTerm;
            }
        }

        // IEnumerator interface

        public void Reset()
        {
            fIndex = 0;
            fTerm = null;
        }

        object IEnumerator.Current
        {
            get
            {
                return Term;
            }
        }

        public bool MoveNext()
        {
            while (fIndex < fList.Count)
            {
                // Same walk as the term enumerator: a parser stays current until it is exhausted,
                // while an ink entry is returned once and then passed.
                if (fList[fIndex] is IEnumerator)
                {
                    IEnumerator parser = (IEnumerator)fList[fIndex];
                    if (parser.MoveNext())
                    {
                        if (parser.Current is string)
                        {
                            fTerm = (string)parser.Current;
                            return true;
                        }
                    }
                    else
                    {
                        ++fIndex;
                    }
                }
                else
                {
                    if (fList[fIndex] is Microsoft.Ink.Ink || fList[fIndex] is string)
                    {
                        fTerm = fList[fIndex++];
                        return true;
                    }
                    else
                    {
                        ++fIndex;
                    }
                }
            }
            return false;
        }

        // Implementation

        private ArrayList fList;
        private int fIndex;
        private object fTerm;
    }
}
