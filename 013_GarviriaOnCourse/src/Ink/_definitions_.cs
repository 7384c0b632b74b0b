/*
 * These are the value types and internal holders the editor uses for positions, selections,
 * formatting and copied text. TextIndex pairs an index with an offset, and CursorRange pairs a
 * cursor with a length and compares by value. TextAttributes bundles formatting and stores line
 * spacing as an ascent part and a descent part, splitting any total 75/25. TextRange,
 * CharacterRange and ParagraphRange keep the ArrayLists they are given by reference, so they share
 * them with the caller.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Garviria.OnCourse.Ink {
    /// <summary>
    /// This is a mutable struct, so setting Index or Offset on a copy read from a property or a
    /// collection leaves the original unchanged.
    /// </summary>
    public struct TextIndex {
        private int fIndex;
        private int fOffset;

        public TextIndex(int index, int offset) {
            fIndex = index;
            fOffset = offset;
        }

        public int Index {
            get { return fIndex; }
            set { fIndex = value; }
        }

        public int Offset {
            get { return fOffset; }
            set { fOffset = value; }
        }
    }

    public struct CursorRange {
        private int fCursor;
        private int fLength;

        public CursorRange(int cursor, int length) {
            fCursor = cursor;
            fLength = length;
        }

        public int Cursor {
            get { return fCursor; }
            set { fCursor = value; }
        }

        public int Length {
            get { return fLength; }
            set { fLength = value; }
        }

        /// <summary>
        /// Only a boxed CursorRange can match, and both cursor and length must be equal; any other
        /// type returns false.
        /// </summary>
        public override bool Equals(object obj) {
            if(obj is CursorRange) {
                CursorRange cr = (CursorRange)obj;
                return (cr.fCursor == fCursor && cr.fLength == fLength);
            }
            return false;
        }

        /// <summary>
        /// Both operators pass b to Equals, so b is boxed on every comparison.
        /// </summary>
        public static bool operator ==(CursorRange a, CursorRange b) {
            return a.Equals(b);
        }

        public static bool operator !=(CursorRange a, CursorRange b) {
            return !a.Equals(b);
        }

        /// <summary>
        /// The cursor is shifted left 16 bits and ORed with the length, so cursor 1 and length 3
        /// hash to 65539. A length wider than 16 bits overlaps the cursor bits, but Equals still
        /// decides equality.
        /// </summary>
        public override int GetHashCode() {
            return (fCursor << 16 | fLength);
        }
    }

    public struct TextAttributes {
        /// <summary>
        /// The LineSpacing setter and the seven-argument constructor both use these fractions to
        /// split a total.
        /// </summary>
        internal const float LineSpacingAscentPercent = 0.75f;
        internal const float LineSpacingDescentPercent = 0.25f;

        private Font fFont;
        private Color fColor;
        private string fLink;
        private Baseline fBaseline;
        private Alignment fAlignment;
        private ListFormat fListFormat;
        private int fLineSpacingAscent;
        private int fLineSpacingDescent;

        public Font Font {
            get { return fFont; }
            set { fFont = value; }
        }

        public Color Color {
            get { return fColor; }
            set { fColor = value; }
        }

        public string Link {
            get { return fLink; }
            set { fLink = value; if(value == null) { fLink = String.Empty; } }
        }

        public Baseline Baseline {
            get { return fBaseline; }
            set { fBaseline = value; }
        }

        public Alignment Alignment {
            get { return fAlignment; }
            set { fAlignment = value; }
        }

        public ListFormat ListFormat {
            get { return fListFormat; }
            set { fListFormat = value; }
        }

        /// <summary>
        /// The getter returns the sum of the stored parts. The setter truncates the ascent and
        /// gives the remainder to the descent, so the parts always add back to the value: 10 gives
        /// ascent 7 and descent 3.
        /// </summary>
        public int LineSpacing {
            get { return fLineSpacingAscent + fLineSpacingDescent; }
            set {
                fLineSpacingAscent = (int)(value * LineSpacingAscentPercent);
                fLineSpacingDescent = value - fLineSpacingAscent;
            }
        }

        /// <summary>
        /// Setting either part directly changes the LineSpacing total, and no 75/25 ratio is
        /// enforced.
        /// </summary>
        public int LineSpacingAscent {
            get { return fLineSpacingAscent; }
            set { fLineSpacingAscent = value; }
        }

        public int LineSpacingDescent {
            get { return fLineSpacingDescent; }
            set { fLineSpacingDescent = value; }
        }

        /// <summary>
        /// These prototype constructors replace only the font, or the font and the colour. They
        /// copy the ascent and descent unchanged rather than re-splitting their sum.
        /// </summary>
        public TextAttributes(TextAttributes prototype, Font font) : this(font, prototype.Color, prototype.Link, prototype.Baseline, prototype.Alignment, prototype.ListFormat, prototype.LineSpacingAscent, prototype.LineSpacingDescent) { }

        public TextAttributes(TextAttributes prototype, Font font, Color color) : this(font, color, prototype.Link, prototype.Baseline, prototype.Alignment, prototype.ListFormat, prototype.LineSpacingAscent, prototype.LineSpacingDescent) { }

        /// <summary>
        /// Every attribute other than the font, or the font and colour, comes from Default,
        /// including zero line spacing.
        /// </summary>
        public TextAttributes(Font font) : this(Default, font) { }

        public TextAttributes(Font font, Color color) : this(Default, font, color) { }

        /// <summary>
        /// This uses the same split as the LineSpacing setter, so 15 becomes ascent 11 and descent
        /// 4.
        /// </summary>
        public TextAttributes(Font font, Color color, string link, Baseline baseline, Alignment alignment, ListFormat listFormat, int lineSpacing) : this(font, color, link, baseline, alignment, listFormat, (int)(lineSpacing * LineSpacingAscentPercent), (lineSpacing - (int)(lineSpacing * LineSpacingAscentPercent))) { }

        public TextAttributes(Font font, Color color, string link, Baseline baseline, Alignment alignment, ListFormat listFormat, int lineSpacingAscent, int lineSpacingDescent) {
            fFont = font;
            fColor = color;
            fLink = link;
            // A null link is stored as the empty string, as the Link setter does.
            if(link == null) { fLink = String.Empty; }
            fBaseline = baseline;
            fAlignment = alignment;
            fListFormat = listFormat;
            fLineSpacingAscent = lineSpacingAscent;
            fLineSpacingDescent = lineSpacingDescent;
        }

        /// <summary>
        /// Each read builds a new instance with a new 10-point Font, black text, an empty link, a
        /// normal baseline, left alignment, no list format and zero line spacing.
        /// </summary>
        public static TextAttributes Default {
            get { return new TextAttributes(
                      new Font("Tahoma", 10, Format.GetSafeFontStyle(new FontFamily("Arial"), FontStyle.Regular), GraphicsUnit.Point), // Font
                      Color.FromKnownColor(KnownColor.Black), // Color
                      null, // Link
                      Baseline.Normal, // Baseline
                      Alignment.Left, // Alignment
                      ListFormat.None, // List Format
                      0,
                      0
                 ); }
        }
    }

    internal class TextRange {
        private string fText;
        private ArrayList fCharacters;
        private ArrayList fParagraphs;

        internal TextRange(string text, ArrayList characters, ArrayList paragraphs) {
            fText = text;
            fCharacters = characters;
            fParagraphs = paragraphs;
        }

        /// <summary>
        /// This counts the raw string, not the result of PlainText, and it throws if the text is
        /// null.
        /// </summary>
        internal int Length {
            get { return fText.Length; }
        }

        internal string RawText {
            get { return fText; }
        }

        /// <summary>
        /// The conversion runs again on every read and nothing is cached.
        /// </summary>
        internal string PlainText {
            get { return TextElement.RawTextToPlainText(fText); }
        }

        internal ArrayList Characters {
            get { return fCharacters; }
        }

        internal ArrayList Paragraphs {
            get { return fParagraphs; }
        }
    }

    /// <summary>
    /// The parameterless constructor gives an empty list with cursor and length zero. The other
    /// constructor keeps the caller's list, so later changes to that list show through Characters.
    /// </summary>
    internal class CharacterRange {
        private ArrayList fCharacters = new ArrayList();
        private int fCursor = 0;
        private int fLength = 0;

        internal CharacterRange() { }

        internal CharacterRange(ArrayList characters, int cursor, int length) {
            fCharacters = characters;
            fCursor = cursor;
            fLength = length;
        }

        internal ArrayList Characters {
            get { return fCharacters; }
        }

        internal int Cursor {
            get { return fCursor; }
        }

        internal int Length {
            get { return fLength; }
        }
    }

    /// <summary>
    /// This follows the same pattern as CharacterRange, but for paragraph runs. The properties are
    /// read-only, so a new instance is needed to change the cursor or the length.
    /// </summary>
    internal class ParagraphRange {
        private ArrayList fParagraphs = new ArrayList();
        private int fCursor = 0;
        private int fLength = 0;

        internal ParagraphRange() { }

        internal ParagraphRange(ArrayList paragraphs, int cursor, int length) {
            fParagraphs = paragraphs;
            fCursor = cursor;
            fLength = length;
        }

        internal ArrayList Paragraphs {
            get { return fParagraphs; }
        }

        internal int Cursor {
            get { return fCursor; }
        }

        internal int Length {
            get { return fLength; }
        }
    }
}
