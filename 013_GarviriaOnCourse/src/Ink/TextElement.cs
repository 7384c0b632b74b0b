/*
 * A box of typed text on a page. The raw text uses '\r' to end a paragraph and '\f' to break a
 * line inside one, and it always ends with one '\r' that Length does not count. Every character
 * keeps its own TextAttributes; every paragraph keeps its outline level, its column, its
 * alignment and list format and its flags. A paragraph whose column is greater than the one before
 * it sits on the same row, to the right, so that columns make a table. The formatter lays the
 * paragraphs out in ink units (HIMETRIC): lines wrap at the column width unless the box grows
 * with its text (AutoWidth), and the box is as tall as its lines. Cursors are positions between
 * characters, from 0 to Length.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Garviria.OnCourse.Ink
{
	/// <summary>
	/// Holds text in three parallel stores: the raw characters ending in one paragraph mark, one
	/// attributes entry per character, and one ParagraphInfo per mark, plus any column widths set
	/// by hand. Every edit ends by calling Format, which, unless SuspendFormatter holds it back,
	/// rebuilds the cached lines and paragraph boxes and resizes the bounding box. Caret placement,
	/// hit tests, selection painting and drawing read those cached lines. Ranges copied out by the
	/// Get methods are written back by the matching Apply methods, and Save and FromXml keep the
	/// same stores in XML.
	/// </summary>
	public class TextElement : DrawElement
	{
		#region Constants
		/// <summary>
		/// There are 2540 ink units to the inch and 72 points to the inch, so one point is about
		/// 35.28 units and a 10-point em is about 353 units.
		/// </summary>
		private const float HIMETRIC_PER_POINT = 2540f / 72f;
		/// <summary>
		/// 635 units is a quarter inch of indent for each outline level.
		/// </summary>
		internal const int LEVEL_INDENT = 635;
		/// <summary>
		/// 423 units, about a sixth of an inch, is the room a bullet or number takes before the
		/// text.
		/// </summary>
		internal const int BULLET_INDENT = 423;
		/// <summary>
		/// Half an inch; no column is laid out narrower than this.
		/// </summary>
		internal const int MINIMUM_COLUMN_WIDTH = 1270;
		internal const char ParagraphBreak = '\r';
		internal const char LineBreak = '\f';
		#endregion

		#region Types
		/// <summary>What a paragraph keeps besides its characters.</summary>
		internal sealed class ParagraphInfo : ICloneable
		{
			public int Level;
			public int Column;
			public Alignment Alignment;
			public ListFormat ListFormat;
			public Flags Flags = new Flags();

			public ParagraphInfo() {}

			/// <summary>
			/// Alignment and list format are copied from the attributes when the paragraph is made;
			/// after that, layout and drawing read the paragraph's own values.
			/// </summary>
			public ParagraphInfo(int column, int level, TextAttributes attributes)
			{
				Column = column;
				Level = level;
				Alignment = attributes.Alignment;
				ListFormat = attributes.ListFormat;
			}

			public object Clone()
			{
				// MemberwiseClone would leave both copies sharing one Flags list. A new list of
				// cloned flags replaces it, so changing a copy's flags leaves the original alone.
				ParagraphInfo info = (ParagraphInfo)MemberwiseClone();
				info.Flags = new Flags();
				foreach (Flag flag in Flags)
				{
					info.Flags.Add((Flag)flag.Clone());
				}
				return info;
			}
		}

		/// <summary>One laid out line: characters Start to End (its break excluded), in ink units.</summary>
		private sealed class Line
		{
			/// <summary>
			/// Start and End are cursors, and End is the break or wrap point. The next wrapped line
			/// starts at End; a line after a line break starts at End + 1.
			/// </summary>
			public int Start;
			public int End;
			public int Paragraph;
			/// <summary>
			/// X and Top are absolute ink coordinates, with the box position, column, indent and
			/// alignment shift already added.
			/// </summary>
			public int X;
			public int Top;
			public int Ascent;
			public int Descent;
			/// <summary>
			/// Offsets[k] is the x of cursor Start + k, measured from X. It starts at 0 and has one
			/// more entry than the characters laid out, so its last entry is the line's width.
			/// </summary>
			public float[] Offsets;

			public int Baseline { get { return Top + Ascent; } }
			public int Height { get { return Ascent + Descent; } }
			public int Width { get { return (int)Math.Ceiling(Offsets[Offsets.Length - 1]); } }
		}
		#endregion

		#region Fields
		/// <summary>
		/// The single mark is the final mark, so a new element has Length 0 and one paragraph.
		/// </summary>
		private StringBuilder fText = new StringBuilder("\r");
		/// <summary>
		/// Parallel to fText: entry i holds the attributes of character i, the final mark included.
		/// </summary>
		private ArrayList fCharacters = new ArrayList();
		/// <summary>
		/// One entry per mark in fText, in order; EnsureFinalMark restores that count after edits.
		/// </summary>
		private ArrayList fParagraphs = new ArrayList();
		/// <summary>
		/// Widths set by SetColumnWidth. A 0 means the width is not set, so ColumnWidths measures
		/// the column's text instead.
		/// </summary>
		private ArrayList fColumnWidths = new ArrayList();
		private bool fAutoWidth;
		private bool fSuspendFormatter;
		/// <summary>
		/// Given to a final mark that is appended when no character is left to copy attributes
		/// from.
		/// </summary>
		private TextAttributes fDefaultAttributes;
		/// <summary>
		/// Rebuilt only by Format; every cursor, geometry and drawing method reads it.
		/// </summary>
		private ArrayList fLines = new ArrayList();
		/// <summary>
		/// One box per paragraph, the union of its lines' boxes, filled in by Format.
		/// </summary>
		private Rectangle[] fParagraphBoxes = new Rectangle[0];
		/// <summary>
		/// Shared by all instances for measuring text, and made on first use.
		/// </summary>
		private static Graphics sMeasure;
		/// <summary>
		/// Character widths in ink units, shared by all instances and keyed by font family, size,
		/// style, baseline and character. It gains one entry for each new key.
		/// </summary>
		private static readonly Hashtable sWidths = new Hashtable();
		#endregion

		#region Construction
		/// <summary>An empty text box at (x, y); a width of 0 makes the box grow with its text.</summary>
		public TextElement(Page page, int x, int y, int width, TextAttributes attributes)
			: base(page, new Rectangle(x, y, width, 0))
		{
			fDefaultAttributes = attributes;
			// A width of zero or less makes the element grow with its text.
			fAutoWidth = width <= 0;
			// One attributes entry and one paragraph for the mark the text starts with.
			fCharacters.Add(attributes);
			fParagraphs.Add(new ParagraphInfo(0, 0, attributes));
			// Gives the empty box the height of one line.
			Format();
		}
		#endregion

		#region Properties
		public int Length
		{
			// The final mark is not counted, but the indexer below can still read it at index
			// Length.
			get { lock (SyncRoot) { return fText.Length - 1; } }
		}

		public char this[int index]
		{
			get { lock (SyncRoot) { return fText[index]; } }
		}

		public bool IsEmpty
		{
			get { return Length == 0; }
		}

		public int Paragraphs
		{
			get { lock (SyncRoot) { return fParagraphs.Count; } }
		}

		public int Lines
		{
			get { lock (SyncRoot) { return fLines.Count; } }
		}

		/// <summary>The characters, counted as cursor steps: the final paragraph mark is one of them.</summary>
		public int Characters
		{
			get { lock (SyncRoot) { return fText.Length; } }
		}

		public int Columns
		{
			get
			{
				lock (SyncRoot)
				{
					// The larger of the count of set widths and one more than the highest
					// paragraph column. For example, paragraphs in columns 0 and 2 with no set
					// widths give 3, and column 1 is then laid out at the minimum width.
					int columns = fColumnWidths.Count;
					foreach (ParagraphInfo info in fParagraphs)
					{
						columns = Math.Max(columns, info.Column + 1);
					}
					return columns;
				}
			}
		}

		public bool AutoWidth
		{
			get { return fAutoWidth; }
			// The wrap limit depends on this flag, so the text is laid out again.
			set { fAutoWidth = value; Format(); }
		}

		/// <summary>While true, edits do not lay the text out again; setting it back to false does.</summary>
		public bool SuspendFormatter
		{
			get { return fSuspendFormatter; }
			set { fSuspendFormatter = value; if (!value) Format(); }
		}

		public int LineSpacingAscent
		{
			// Read from the first character only.
			get { return ((TextAttributes)fCharacters[0]).LineSpacingAscent; }
		}

		public int LineSpacingDescent
		{
			get { return ((TextAttributes)fCharacters[0]).LineSpacingDescent; }
		}

		public override Rectangle BoundingBox
		{
			get { return base.BoundingBox; }
			set
			{
				base.BoundingBox = value;
				// Format may then change the height, and the width under AutoWidth, so the box
				// read back can differ from the one set.
				Format();
			}
		}

		public override Rectangle BoundingBoxWithAdornments
		{
			get
			{
				Rectangle box = base.BoundingBoxWithAdornments;
				// Flag icons stand to the left of their paragraphs, so the adorned box grows
				// leftwards over them.
				for (int p = 0; p < Paragraphs; p++)
				{
					foreach (Rectangle flag in GetParagraphFlagBoundingBoxes(p))
					{
						if (!flag.IsEmpty) box = Rectangle.Union(box, flag);
					}
				}
				return box;
			}
		}
		#endregion

		#region Text ranges
		internal static TextRange CreateTextRangeFromRawText(string rawText, TextAttributes attributes, int column, int level)
		{
			ArrayList characters = new ArrayList();
			ArrayList paragraphs = new ArrayList();
			foreach (char c in rawText)
			{
				// Every character takes the same attributes.
				characters.Add(attributes);
				if (c == ParagraphBreak)
				{
					// One ParagraphInfo per break, which is the count Insert takes from a range.
					// Text with no break adds characters to the cursor's paragraph only.
					paragraphs.Add(new ParagraphInfo(column, level, attributes));
				}
			}
			return new TextRange(rawText, characters, paragraphs);
		}

		/// <summary>Plain text: CR LF, LF and CR end paragraphs, vertical tab breaks a line.</summary>
		internal static TextRange CreateTextRangeFromPlainText(string plainText, TextAttributes attributes, int column, int level)
		{
			return CreateTextRangeFromRawText(PlainTextToRawText(plainText), attributes, column, level);
		}

		/// <summary>A copy of the range with every paragraph's column and level moved by the given amounts.</summary>
		internal static TextRange CreateRelativeRange(TextRange range, int column, int level)
		{
			ArrayList paragraphs = new ArrayList();
			foreach (ParagraphInfo info in range.Paragraphs)
			{
				ParagraphInfo copy = (ParagraphInfo)info.Clone();
				// Columns and levels are clamped at 0: a level of 1 moved by -3 becomes 0.
				copy.Column = Math.Max(0, copy.Column + column);
				copy.Level = Math.Max(0, copy.Level + level);
				paragraphs.Add(copy);
			}
			return new TextRange(range.RawText, new ArrayList(range.Characters), paragraphs);
		}

		/// <summary>
		/// For example, a, CR, LF, b becomes a, paragraph mark, b. Vertical tab and form feed
		/// become line breaks, and other control characters except tab are dropped.
		/// </summary>
		internal static string PlainTextToRawText(string plainText)
		{
			StringBuilder raw = new StringBuilder(plainText.Length);
			for (int i = 0; i < plainText.Length; i++)
			{
				char c = plainText[i];
				if (c == '\r')
				{
					raw.Append(ParagraphBreak);
					// Skips the LF of a CR LF pair, so the pair makes one paragraph and not two.
					if (i + 1 < plainText.Length && plainText[i + 1] == '\n') i++;
				}
				else if (c == '\n')
				{
					raw.Append(ParagraphBreak);
				}
				else if (c == '\v' || c == '\f')
				{
					raw.Append(LineBreak);
				}
				else if (c >= ' ' || c == '\t')
				{
					raw.Append(c);
				}
			}
			return raw.ToString();
		}

		public static string RawTextToPlainText(string rawText)
		{
			// Each paragraph mark becomes CR LF and each line break becomes LF.
			return rawText.Replace("\r", "\r\n").Replace("\f", "\n");
		}

		internal static string GetPlainTextFromTextRange(TextRange range)
		{
			return range.PlainText;
		}

		/// <summary>Every character, the final paragraph mark too: a selection that runs to the end of the text ends before it.</summary>
		public string GetRawText()
		{
			lock (SyncRoot) { return fText.ToString(); }
		}

		public string GetRawText(int cursor, int length)
		{
			lock (SyncRoot) { Clip(ref cursor, ref length); return fText.ToString(cursor, length); }
		}

		public string GetPlainText()
		{
			// Reads up to Length, so the final mark is left out.
			return RawTextToPlainText(GetRawText(0, Length));
		}

		public string GetPlainText(int cursor, int length)
		{
			return RawTextToPlainText(GetRawText(cursor, length));
		}

		private void Clip(ref int cursor, ref int length)
		{
			// For example, with fText.Length 5, cursor 3 and length 10 become 3 and 2, and a
			// negative length becomes 0. A cursor equal to fText.Length gives an empty span.
			cursor = Math.Max(0, Math.Min(cursor, fText.Length));
			length = Math.Max(0, Math.Min(length, fText.Length - cursor));
		}

		/// <summary>The text, attributes and paragraphs (those each '\r' in it starts) of a span.</summary>
		internal TextRange GetTextRange(int cursor, int length)
		{
			lock (SyncRoot)
			{
				Clip(ref cursor, ref length);
				ArrayList paragraphs = new ArrayList();
				// p starts at the cursor's paragraph and each mark in the span moves it on, so the
				// info saved for a break is that of the paragraph the break starts.
				int p = GetCursorParagraph(cursor).Index;
				for (int i = cursor; i < cursor + length; i++)
				{
					if (fText[i] == ParagraphBreak)
					{
						p++;
						// A span that holds the final mark moves p past the last paragraph, and
						// the last paragraph's info is taken for that break.
						paragraphs.Add(((ParagraphInfo)(p < fParagraphs.Count ? fParagraphs[p] : fParagraphs[fParagraphs.Count - 1])).Clone());
					}
				}
				// New lists are made here, so later edits of the element do not change the range's
				// lists.
				return new TextRange(fText.ToString(cursor, length), new ArrayList(fCharacters.GetRange(cursor, length)), paragraphs);
			}
		}

		/// <summary>Inserts a range at the cursor and returns the cursor after it.</summary>
		internal int Insert(int cursor, TextRange range)
		{
			lock (SyncRoot)
			{
				// Unlike Clip, this keeps a cursor equal to fText.Length, which lies after the
				// final mark.
				cursor = Math.Max(0, Math.Min(cursor, fText.Length));
				// GetCursorParagraph clamps to Length, so the position after the final mark is
				// given the last paragraph directly.
				int p = cursor == fText.Length ? fParagraphs.Count - 1 : GetCursorParagraph(cursor).Index;
				string raw = range.RawText;
				fText.Insert(cursor, raw);
				fCharacters.InsertRange(cursor, range.Characters);
				int next = 0;
				for (int i = 0; i < raw.Length; i++)
				{
					if (raw[i] == ParagraphBreak)
					{
						// The k-th break of the range takes the range's k-th paragraph, or a copy
						// of the cursor's paragraph when the range has fewer.
						ParagraphInfo info = next < range.Paragraphs.Count ? (ParagraphInfo)((ParagraphInfo)range.Paragraphs[next]).Clone() : (ParagraphInfo)((ParagraphInfo)fParagraphs[p]).Clone();
						next++;
						// True only when the range went in after the final mark.
						if (cursor == fText.Length - raw.Length)
						{
							// After the final mark: the inserted breaks end the paragraphs that follow it.
							fParagraphs.Add(info);
						}
						else
						{
							// The paragraph before the cursor keeps its info, and each break's
							// info goes to the paragraph that break starts. Inserting two breaks
							// into paragraph 2 puts their infos at 3 and 4, and the text after the
							// cursor ends up in paragraph 4 with the range's last info.
							fParagraphs.Insert(p + next, info);
						}
					}
				}
				// Adds a final mark if the range left text after the old one, then matches the
				// paragraph count to the marks.
				EnsureFinalMark();
				Format();
				// The cursor just past the inserted text: cursor 4 and a 3-character range give 7.
				return cursor + raw.Length;
			}
		}

		/// <summary>Inserts plain text with one set of attributes at the cursor's paragraph column and level.</summary>
		public int Insert(int cursor, string text, TextAttributes attributes)
		{
			// Clamped to Length because the paragraph is looked up before Insert does its own
			// clamping.
			int p = GetCursorParagraph(Math.Min(cursor, Length)).Index;
			return Insert(cursor, CreateTextRangeFromPlainText(text, attributes, GetParagraphColumn(p), GetParagraphLevel(p)));
		}

		/// <summary>Removes a span; each removed paragraph mark joins the paragraph after it to this one.</summary>
		public void Delete(int cursor, int length)
		{
			lock (SyncRoot)
			{
				Clip(ref cursor, ref length);
				int p = GetCursorParagraph(cursor).Index;
				for (int i = cursor; i < cursor + length; i++)
				{
					// For each removed mark, the info after p is removed, so the span's first
					// paragraph keeps its info for the joined text. Deleting the mark between
					// paragraphs 1 and 2 removes info 2. The guard stops removals once only p is
					// left, as when the final mark is deleted.
					if (fText[i] == ParagraphBreak && p + 1 < fParagraphs.Count)
					{
						fParagraphs.RemoveAt(p + 1);
					}
				}
				fText.Remove(cursor, length);
				fCharacters.RemoveRange(cursor, length);
				// A span may take the final mark; it is put back here.
				EnsureFinalMark();
				Format();
			}
		}

		private void EnsureFinalMark()
		{
			// Empty text, or text not ending in a mark, gets a final mark with the attributes of
			// the last character or the default ones.
			if (fText.Length == 0 || fText[fText.Length - 1] != ParagraphBreak)
			{
				fText.Append(ParagraphBreak);
				fCharacters.Add(fCharacters.Count > 0 ? fCharacters[fCharacters.Count - 1] : fDefaultAttributes);
			}
			// The paragraph list is then padded with copies of its last entry, or cut from the
			// end, until there is one entry per mark.
			int marks = 0;
			for (int i = 0; i < fText.Length; i++)
			{
				if (fText[i] == ParagraphBreak) marks++;
			}
			while (fParagraphs.Count < marks) fParagraphs.Add(((ParagraphInfo)fParagraphs[fParagraphs.Count - 1]).Clone());
			while (fParagraphs.Count > marks) fParagraphs.RemoveAt(fParagraphs.Count - 1);
		}
		#endregion

		#region Cursors
		public TextIndex GetCursorParagraph(int cursor)
		{
			lock (SyncRoot)
			{
				// Clamped to 0..Length, so a cursor after the final mark is placed before it.
				cursor = Math.Max(0, Math.Min(cursor, fText.Length - 1));
				// The index counts the marks before the cursor, and the offset is the distance
				// from the character after the last of them. In "ab", mark, "cd", mark, cursor 4
				// gives paragraph 1, offset 1, and cursor 3 gives paragraph 1, offset 0.
				int p = 0, start = 0;
				for (int i = 0; i < cursor; i++)
				{
					if (fText[i] == ParagraphBreak) { p++; start = i + 1; }
				}
				return new TextIndex(p, cursor - start);
			}
		}

		public int GetStartOfParagraphCursor(int paragraph)
		{
			lock (SyncRoot)
			{
				// Returns the first index after the paragraph'th mark. Paragraph 0 gives 0, and a
				// paragraph past the last gives Length.
				int p = 0;
				for (int i = 0; i < fText.Length; i++)
				{
					if (p == paragraph) return i;
					if (fText[i] == ParagraphBreak) p++;
				}
				return fText.Length - 1;
			}
		}

		/// <summary>The cursor before the paragraph's mark.</summary>
		public int GetEndOfParagraphCursor(int paragraph)
		{
			lock (SyncRoot)
			{
				// Returns the index of the paragraph's own mark; a paragraph out of range gives
				// Length.
				int p = 0;
				for (int i = 0; i < fText.Length; i++)
				{
					if (fText[i] == ParagraphBreak)
					{
						if (p == paragraph) return i;
						p++;
					}
				}
				return fText.Length - 1;
			}
		}

		public int GetParagraphLength(int paragraph)
		{
			// The mark is not counted: "ab" followed by a mark gives 2.
			return GetEndOfParagraphCursor(paragraph) - GetStartOfParagraphCursor(paragraph);
		}

		public TextIndex GetCursorLine(int cursor)
		{
			lock (SyncRoot)
			{
				for (int l = 0; l < fLines.Count; l++)
				{
					Line line = (Line)fLines[l];
					// Both ends are inclusive, so a cursor at a wrap point, which is the End of
					// one line and the Start of the next, belongs to the earlier line.
					if (cursor >= line.Start && cursor <= line.End)
					{
						return new TextIndex(l, cursor - line.Start);
					}
				}
				// A cursor on no line goes to the start of the last line.
				return new TextIndex(Math.Max(0, fLines.Count - 1), 0);
			}
		}

		public int GetStartOfLineCursor(int line)
		{
			// Line numbers out of range are clamped to the first or last line.
			lock (SyncRoot) { return ((Line)fLines[Math.Max(0, Math.Min(line, fLines.Count - 1))]).Start; }
		}

		public int GetEndOfLineCursor(int line)
		{
			lock (SyncRoot) { return ((Line)fLines[Math.Max(0, Math.Min(line, fLines.Count - 1))]).End; }
		}

		/// <summary>Characters are the raw characters: character c runs from cursor c to c + 1.</summary>
		public TextIndex GetCursorCharacter(int cursor)
		{
			cursor = Math.Max(0, cursor);
			// A cursor at or past Characters is reported as the end (offset 1) of the last
			// character, the final mark.
			return cursor < Characters ? new TextIndex(cursor, 0) : new TextIndex(Characters - 1, 1);
		}

		public int GetStartOfCharacterCursor(int character)
		{
			return character;
		}

		public int GetEndOfCharacterCursor(int character)
		{
			return character + 1;
		}

		/// <summary>The word (letters and digits, or a run of other non-blank characters, or one break) at the cursor.</summary>
		public CursorRange GetCursorWord(int cursor)
		{
			lock (SyncRoot)
			{
				// length is Length here. at is the character after the cursor, or the one before
				// it at the end of the text.
				int length = fText.Length - 1;
				cursor = Math.Max(0, Math.Min(cursor, length));
				int at = cursor < length ? cursor : cursor - 1;
				// Happens only with empty text, where there is no character to take a word from.
				if (at < 0)
				{
					return new CursorRange(cursor, 0);
				}
				if (IsBreak(fText[at]))
				{
					// A paragraph or line break is a word of its own, so a walk by words moves on.
					return new CursorRange(at, 1);
				}
				int kind = Kind(fText[at]);
				// Grows both ways over characters of the same kind. In "don't stop." cursor 2
				// gives "don't" (the apostrophe counts as a letter) plus the blank after it, range
				// (0, 6); a cursor on the final '.' gives (10, 1).
				int start = at, end = at + 1;
				while (start > 0 && Kind(fText[start - 1]) == kind) start--;
				while (end < length && Kind(fText[end]) == kind) end++;
				if (kind != 0)
				{
					// A word takes the blanks after it, as a double click selects them too.
					while (end < length && Kind(fText[end]) == 0 && !IsBreak(fText[end])) end++;
				}
				return new CursorRange(start, end - start);
			}
		}

		private static bool IsBreak(char c)
		{
			return c == ParagraphBreak || c == LineBreak;
		}

		private static int Kind(char c)
		{
			// Kind 0 is blanks and breaks, 1 is letters, digits, '_' and apostrophe, and 2 is
			// anything else.
			if (char.IsWhiteSpace(c) || IsBreak(c)) return 0;
			return char.IsLetterOrDigit(c) || c == '_' || c == '\'' ? 1 : 2;
		}
		#endregion

		#region Attributes and format
		/// <summary>The attributes typing at the cursor takes: those of the character before it.</summary>
		public TextAttributes GetCursorAttributes(int cursor)
		{
			lock (SyncRoot)
			{
				// The character before the cursor, clamped to the list.
				int index = Math.Max(0, Math.Min(cursor - 1, fCharacters.Count - 1));
				// At the start of a paragraph, the character before is the previous mark, so the
				// paragraph's first character is used instead. Cursor 0 already clamps to
				// character 0.
				if (cursor > 0 && index < fText.Length && fText[index] == ParagraphBreak && cursor < fCharacters.Count)
				{
					index = cursor;
				}
				TextAttributes attributes = (TextAttributes)fCharacters[index];
				ParagraphInfo info = (ParagraphInfo)fParagraphs[GetCursorParagraph(cursor).Index];
				// The returned value's alignment and list format are the paragraph's, whatever the
				// character holds.
				attributes.Alignment = info.Alignment;
				attributes.ListFormat = info.ListFormat;
				return attributes;
			}
		}

		public Format GetCharacterFormat(int index)
		{
			lock (SyncRoot)
			{
				// Clamped, so the final mark's format can be read.
				index = Math.Max(0, Math.Min(index, fCharacters.Count - 1));
				Format format = new Format();
				SetFormat(format, (TextAttributes)fCharacters[index]);
				ParagraphInfo info = (ParagraphInfo)fParagraphs[GetCursorParagraph(index).Index];
				format.Alignment = info.Alignment;
				format.ListFormat = info.ListFormat;
				return format;
			}
		}

		private static void SetFormat(Format format, TextAttributes attributes)
		{
			// A null font leaves the format's font as it was.
			if (attributes.Font != null)
			{
				format.Font = attributes.Font;
			}
			format.Color = attributes.Color;
			format.Link = attributes.Link;
			format.Baseline = attributes.Baseline;
		}

		/// <summary>The format common to a span: a property that differs inside it is left not valid.</summary>
		public Format GetCursorFormat(int start, int length)
		{
			lock (SyncRoot)
			{
				// An empty span reports the format that typing at the caret would take.
				if (length <= 0)
				{
					TextAttributes attributes = GetCursorAttributes(start);
					Format caret = new Format();
					SetFormat(caret, attributes);
					caret.Alignment = attributes.Alignment;
					caret.ListFormat = attributes.ListFormat;
					return caret;
				}
				Format format = GetCharacterFormat(start);
				// Each later character is compared with the first. A property that differs clears
				// its bit in the mask, while the values kept are the first character's. With bold
				// "a" then plain "b", only the Bold bit is cleared.
				for (int i = start + 1; i < Math.Min(start + length, fCharacters.Count); i++)
				{
					Format other = GetCharacterFormat(i);
					FormatFlags mask = format.Mask;
					if (format.FontName != other.FontName) mask &= ~FormatFlags.FontName;
					if (format.FontSize != other.FontSize) mask &= ~FormatFlags.FontSize;
					if (format.Bold != other.Bold) mask &= ~FormatFlags.Bold;
					if (format.Italic != other.Italic) mask &= ~FormatFlags.Italic;
					if (format.Underline != other.Underline) mask &= ~FormatFlags.Underline;
					if (format.Strikeout != other.Strikeout) mask &= ~FormatFlags.Strikeout;
					if (format.Color != other.Color) mask &= ~FormatFlags.Color;
					if (format.Link != other.Link) mask &= ~FormatFlags.Link;
					if (format.Baseline != other.Baseline) mask &= ~FormatFlags.Baseline;
					if (format.Alignment != other.Alignment) mask &= ~FormatFlags.Alignment;
					if (format.ListFormat != other.ListFormat) mask &= ~FormatFlags.ListFormat;
					format.Mask = mask;
				}
				return format;
			}
		}

		internal CharacterRange GetCharacterRange(int start, int length)
		{
			lock (SyncRoot)
			{
				Clip(ref start, ref length);
				// The attributes go into a new list; ApplyCharacterRange writes them back at the
				// same start.
				return new CharacterRange(new ArrayList(fCharacters.GetRange(start, length)), start, length);
			}
		}

		/// <summary>The span's character attributes with the valid properties of the format applied.</summary>
		internal CharacterRange GetCharacterRange(int start, int length, Format format)
		{
			lock (SyncRoot)
			{
				Clip(ref start, ref length);
				ArrayList characters = new ArrayList(length);
				for (int i = start; i < start + length; i++)
				{
					characters.Add(ApplyFormat((TextAttributes)fCharacters[i], format));
				}
				return new CharacterRange(characters, start, length);
			}
		}

		internal static TextAttributes ApplyFormat(TextAttributes attributes, Format format)
		{
			Font font = attributes.Font ?? TextAttributes.Default.Font;
			// A property that is not valid keeps the character's own value, and a size of 0 or
			// less is ignored.
			string name = format.FontNameValid ? format.FontName : font.FontFamily.Name;
			float size = format.FontSizeValid && format.FontSize > 0 ? format.FontSize : font.SizeInPoints;
			FontStyle style = font.Style;
			if (format.BoldValid) style = format.Bold ? style | FontStyle.Bold : style & ~FontStyle.Bold;
			if (format.ItalicValid) style = format.Italic ? style | FontStyle.Italic : style & ~FontStyle.Italic;
			if (format.UnderlineValid) style = format.Underline ? style | FontStyle.Underline : style & ~FontStyle.Underline;
			if (format.StrikeoutValid) style = format.Strikeout ? style | FontStyle.Strikeout : style & ~FontStyle.Strikeout;
			// A new font is made only when the name, size or style changed, so characters whose
			// font is unchanged keep their font object.
			if (name != font.FontFamily.Name || size != font.SizeInPoints || style != font.Style)
			{
				FontFamily family;
				try { family = new FontFamily(name); }
				catch (ArgumentException) { family = font.FontFamily; }
				attributes.Font = new Font(family, size, Garviria.OnCourse.Ink.Format.GetSafeFontStyle(family, style), GraphicsUnit.Point);
			}
			if (format.ColorValid) attributes.Color = format.Color;
			if (format.LinkValid) attributes.Link = format.Link;
			if (format.BaselineValid) attributes.Baseline = format.Baseline;
			if (format.AlignmentValid) attributes.Alignment = format.Alignment;
			if (format.ListFormatValid) attributes.ListFormat = format.ListFormat;
			return attributes;
		}

		internal void ApplyCharacterRange(CharacterRange range)
		{
			lock (SyncRoot)
			{
				for (int i = 0; i < range.Length && range.Cursor + i < fCharacters.Count; i++)
				{
					// Entries past the end of the text are dropped.
					fCharacters[range.Cursor + i] = range.Characters[i];
				}
				Format();
			}
		}

		private int[] ParagraphSpan(int start, int length)
		{
			// The last paragraph is the one holding the span's end cursor, so a span that ends
			// exactly at a paragraph's start includes that paragraph. In "ab", mark, "cd", mark,
			// start 0 with length 3 gives paragraphs 0 to 1.
			int first = GetCursorParagraph(start).Index;
			int last = GetCursorParagraph(start + Math.Max(0, length)).Index;
			return new int[] { first, Math.Max(first, last) };
		}

		private ParagraphRange CopyParagraphs(int start, int length, ParagraphChange change)
		{
			lock (SyncRoot)
			{
				int[] span = ParagraphSpan(start, length);
				ArrayList paragraphs = new ArrayList();
				for (int p = span[0]; p <= span[1]; p++)
				{
					ParagraphInfo info = (ParagraphInfo)((ParagraphInfo)fParagraphs[p]).Clone();
					// The change is made to the copy; the element's paragraphs stay untouched
					// until ApplyParagraphRange.
					if (change != null) change(info);
					paragraphs.Add(info);
				}
				// The range's cursor is the first paragraph's index and its length is the
				// paragraph count, not character positions.
				return new ParagraphRange(paragraphs, span[0], span[1] - span[0] + 1);
			}
		}

		private delegate void ParagraphChange(ParagraphInfo info);

		internal ParagraphRange GetParagraphRange(int start, int length)
		{
			return CopyParagraphs(start, length, null);
		}

		internal ParagraphRange GetParagraphRange(int start, int length, Format format)
		{
			return CopyParagraphs(start, length, delegate(ParagraphInfo info)
			{
				// Only alignment and list format belong to paragraphs; the format's character
				// properties are ignored here.
				if (format.AlignmentValid) info.Alignment = format.Alignment;
				if (format.ListFormatValid) info.ListFormat = format.ListFormat;
			});
		}

		/// <summary>The paragraphs with the flag of the same kind set to the checked state (added when missing).</summary>
		internal ParagraphRange GetParagraphRange(int start, int length, Flag flag, bool checkedState)
		{
			return CopyParagraphs(start, length, delegate(ParagraphInfo info)
			{
				// Flags of the same type are removed first, so afterwards the paragraph holds
				// exactly one flag of this type.
				RemoveFlag(info, flag);
				Flag copy = (Flag)flag.Clone();
				copy.Checked = checkedState;
				info.Flags.Add(copy);
			});
		}

		internal ParagraphRange GetParagraphRangeWithFlag(int start, int length, Flag flag)
		{
			return CopyParagraphs(start, length, delegate(ParagraphInfo info)
			{
				RemoveFlag(info, flag);
				info.Flags.Add((Flag)flag.Clone());
			});
		}

		internal ParagraphRange GetParagraphRangeWithoutFlag(int start, int length, Flag flag)
		{
			return CopyParagraphs(start, length, delegate(ParagraphInfo info) { RemoveFlag(info, flag); });
		}

		private static void RemoveFlag(ParagraphInfo info, Flag flag)
		{
			// Walks backwards so that removing an entry does not skip the one after it.
			for (int i = info.Flags.Count - 1; i >= 0; i--)
			{
				if (info.Flags[i].TypeName == flag.TypeName)
				{
					info.Flags.RemoveAt(i);
				}
			}
		}

		/// <summary>Puts the paragraphs of a range (cursor = first paragraph, length = count) back.</summary>
		internal void ApplyParagraphRange(ParagraphRange range)
		{
			lock (SyncRoot)
			{
				for (int i = 0; i < range.Paragraphs.Count && range.Cursor + i < fParagraphs.Count; i++)
				{
					// Clones are stored, so the range's paragraphs are not shared with the element
					// and the range can be applied again.
					fParagraphs[range.Cursor + i] = ((ParagraphInfo)range.Paragraphs[i]).Clone();
				}
				Format();
			}
		}

		public int GetParagraphLevel(int paragraph)
		{
			lock (SyncRoot) { return ((ParagraphInfo)fParagraphs[Bound(paragraph)]).Level; }
		}

		public int GetParagraphColumn(int paragraph)
		{
			lock (SyncRoot) { return ((ParagraphInfo)fParagraphs[Bound(paragraph)]).Column; }
		}

		public Flags GetParagraphFlags(int paragraph)
		{
			// The flags of a clone are returned, so changing the returned list leaves the
			// paragraph alone.
			lock (SyncRoot) { return ((ParagraphInfo)((ParagraphInfo)fParagraphs[Bound(paragraph)]).Clone()).Flags; }
		}

		private int Bound(int paragraph)
		{
			// Paragraph numbers out of range read the first or last paragraph.
			return Math.Max(0, Math.Min(paragraph, fParagraphs.Count - 1));
		}

		/// <summary>Moves the outline level of the paragraphs of a span by delta (not below 0).</summary>
		public void ShiftLevel(int cursor, int length, int delta)
		{
			lock (SyncRoot)
			{
				int[] span = ParagraphSpan(cursor, length);
				for (int p = span[0]; p <= span[1]; p++)
				{
					ParagraphInfo info = (ParagraphInfo)fParagraphs[p];
					// The level never goes below 0: level 1 with delta -3 becomes 0.
					info.Level = Math.Max(0, info.Level + delta);
				}
				Format();
			}
		}

		/// <summary>Moves the column of the paragraphs of a span by delta (not below 0).</summary>
		public void ShiftColumn(int cursor, int length, int delta)
		{
			lock (SyncRoot)
			{
				int[] span = ParagraphSpan(cursor, length);
				for (int p = span[0]; p <= span[1]; p++)
				{
					ParagraphInfo info = (ParagraphInfo)fParagraphs[p];
					// The column never goes below 0; paragraphs moved to a higher column than the
					// one before them join its row.
					info.Column = Math.Max(0, info.Column + delta);
				}
				Format();
			}
		}

		public int GetColumnWidth(int column)
		{
			lock (SyncRoot)
			{
				int[] widths = ColumnWidths();
				// A column beyond those in use reports the minimum width.
				return column >= 0 && column < widths.Length ? widths[column] : MINIMUM_COLUMN_WIDTH;
			}
		}

		public void SetColumnWidth(int column, int width)
		{
			lock (SyncRoot)
			{
				while (fColumnWidths.Count <= column) fColumnWidths.Add(0);
				fColumnWidths[column] = Math.Max(MINIMUM_COLUMN_WIDTH, width);
				Format();
			}
		}

		/// <summary>A GDI font for a device context at the given ink-to-pixel scale.</summary>
		public static IntPtr CreateFont(IntPtr hdc, Font font, float scaleX, float scaleY)
		{
			// The pixel size is points times 35.28 times the y scale: 10 points at a scale of
			// 96/2540 give about 13.3 pixels. The handle ToHfont returns is a GDI object the
			// caller owns.
			float size = Math.Max(1f, font.SizeInPoints * HIMETRIC_PER_POINT * scaleY);
			using (Font scaled = new Font(font.FontFamily, size, font.Style, GraphicsUnit.Pixel))
			{
				return scaled.ToHfont();
			}
		}
		#endregion

		#region Layout
		private static Graphics Measure
		{
			get
			{
				if (sMeasure == null)
				{
					sMeasure = Graphics.FromImage(new Bitmap(1, 1));
					// One pixel is taken as one ink unit. InkFont sizes the font in HIMETRIC, so
					// measured widths come out in ink units.
					sMeasure.PageUnit = GraphicsUnit.Pixel;
					sMeasure.TextRenderingHint = TextRenderingHint.AntiAlias;
				}
				return sMeasure;
			}
		}

		/// <summary>The font scaled to ink units (one unit = one HIMETRIC), super- and subscript made smaller.</summary>
		internal static Font InkFont(TextAttributes attributes, GraphicsUnit unit)
		{
			Font font = attributes.Font ?? TextAttributes.Default.Font;
			float size = font.SizeInPoints * HIMETRIC_PER_POINT;
			// 12 points give about 423 units, or about 279 as superscript or subscript.
			if (attributes.Baseline != Baseline.Normal) size *= 0.66f;
			return new Font(font.FontFamily, Math.Max(1f, size), font.Style, unit);
		}

		private static float CharWidth(TextAttributes attributes, char c)
		{
			// Breaks take no width.
			if (IsBreak(c)) return 0f;
			Font font = attributes.Font ?? TextAttributes.Default.Font;
			// Everything that changes the measured width is part of the key, so characters with
			// the same font and baseline share entries across all elements.
			string key = font.FontFamily.Name + "|" + font.SizeInPoints.ToString(CultureInfo.InvariantCulture) + "|" + (int)font.Style + "|" + (int)attributes.Baseline + "|" + c;
			lock (sWidths)
			{
				object width = sWidths[key];
				if (width == null)
				{
					using (Font ink = InkFont(attributes, GraphicsUnit.Pixel))
					using (StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone())
					{
						// Without this flag, a lone space would measure as zero width.
						format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
						// A tab is measured as four spaces. Each character is measured on its own,
						// so the widths add up without kerning.
						string s = c == '\t' ? "    " : c.ToString();
						width = Measure.MeasureString(s, ink, PointF.Empty, format).Width;
					}
					sWidths[key] = width;
				}
				return (float)width;
			}
		}

		private static void Metrics(TextAttributes attributes, out int ascent, out int descent)
		{
			Font font = attributes.Font ?? TextAttributes.Default.Font;
			FontFamily family = font.FontFamily;
			// A style the family lacks falls back to Regular for the metrics.
			FontStyle style = family.IsStyleAvailable(font.Style) ? font.Style : FontStyle.Regular;
			float size = font.SizeInPoints * HIMETRIC_PER_POINT;
			float em = family.GetEmHeight(style);
			// The ascent is the font's cell ascent scaled to the ink size and rounded up, and the
			// descent is the rest of the line spacing; each then gets the attributes' extra
			// spacing. With an em of 1000, a cell ascent of 900, a line spacing of 1150 and 10
			// points (about 352.8 units), that gives 318 and 89.
			ascent = (int)Math.Ceiling(size * family.GetCellAscent(style) / em) + attributes.LineSpacingAscent;
			descent = (int)Math.Ceiling(size * (family.GetLineSpacing(style) - family.GetCellAscent(style)) / em) + attributes.LineSpacingDescent;
		}

		private int LayoutHeight()
		{
			// Tops are absolute, so this is the bottom of the lowest line in page coordinates, not
			// a height.
			int bottom = 0;
			foreach (Line line in fLines)
			{
				bottom = Math.Max(bottom, line.Top + line.Height);
			}
			return bottom;
		}

		/// <summary>Natural (unwrapped) width of each column, or the width set for it.</summary>
		private int[] ColumnWidths()
		{
			int columns = Columns;
			int[] widths = new int[columns];
			int[] natural = new int[columns];
			int p = 0;
			float width = 0f;
			int indent = 0;
			// First pass: for each stretch between breaks, add up the character widths plus the
			// paragraph's indent; each column keeps its widest stretch.
			for (int i = 0; i < fText.Length; i++)
			{
				// Clamped so that characters after the last counted mark still find a paragraph.
				ParagraphInfo info = (ParagraphInfo)fParagraphs[Math.Min(p, fParagraphs.Count - 1)];
				indent = Indent(info);
				if (fText[i] == ParagraphBreak || fText[i] == LineBreak)
				{
					natural[info.Column] = Math.Max(natural[info.Column], indent + (int)Math.Ceiling(width));
					width = 0f;
					// p moves on after the width is stored, so a paragraph's last stretch is
					// charged to its own column.
					if (fText[i] == ParagraphBreak) p++;
				}
				else
				{
					width += CharWidth((TextAttributes)fCharacters[i], fText[i]);
				}
			}
			int boxWidth = base.BoundingBox.Width;
			int used = 0;
			for (int c = 0; c < columns; c++)
			{
				int set = c < fColumnWidths.Count ? (int)fColumnWidths[c] : 0;
				// A set width wins. Otherwise the column gets its natural width plus 100 units,
				// but no less than the minimum.
				widths[c] = set > 0 ? set : Math.Max(MINIMUM_COLUMN_WIDTH, natural[c] + 100);
				// The last column without a set width takes what is left of the box. With a box of
				// 10000 and column 0 at 3100, column 1 gets 6900; with one column, it takes the
				// whole box width.
				if (c == columns - 1 && !fAutoWidth && set <= 0)
				{
					widths[c] = Math.Max(MINIMUM_COLUMN_WIDTH, boxWidth - used);
				}
				used += widths[c];
			}
			return widths;
		}

		private static int Indent(ParagraphInfo info)
		{
			// Level 2 with a bullet indents 2 × 635 + 423 = 1693 units.
			return info.Level * LEVEL_INDENT + (info.ListFormat != ListFormat.None ? BULLET_INDENT : 0);
		}

		/// <summary>Lays the text out again and sets the box height (and width, when it grows with its text).</summary>
		internal void Format()
		{
			if (fSuspendFormatter)
			{
				return;
			}
			lock (SyncRoot)
			{
				int[] widths = ColumnWidths();
				// The left edge of each column is a running sum of the widths: widths 3100 and
				// 6900 give 0, 3100 and 10000.
				int[] columnX = new int[widths.Length + 1];
				for (int c = 0; c < widths.Length; c++) columnX[c + 1] = columnX[c] + widths[c];
				Rectangle box = base.BoundingBox;
				ArrayList lines = new ArrayList();
				Rectangle[] paragraphBoxes = new Rectangle[fParagraphs.Count];
				int rowTop = 0, rowBottom = 0, previousColumn = -1;
				int start = 0;
				// The loop walks the text paragraph by paragraph, so it depends on there being one
				// ParagraphInfo per mark.
				for (int p = 0; p < fParagraphs.Count; p++)
				{
					ParagraphInfo info = (ParagraphInfo)fParagraphs[p];
					int end = start;
					while (end < fText.Length && fText[end] != ParagraphBreak) end++;
					// A paragraph whose column is not to the right of the previous paragraph's
					// starts a new row below everything so far. A paragraph in a higher column
					// shares the row's top, which is how columns form table cells.
					if (info.Column <= previousColumn || p == 0)
					{
						rowTop = p == 0 ? 0 : rowBottom;
					}
					previousColumn = info.Column;
					// A column index past the widths is laid out in the last column.
					int left = columnX[Math.Min(info.Column, widths.Length - 1)] + Indent(info);
					// AutoWidth never wraps. Otherwise the limit is the column width less the
					// indent, and never under 200 units.
					int limit = fAutoWidth ? int.MaxValue : Math.Max(200, widths[Math.Min(info.Column, widths.Length - 1)] - Indent(info));
					int top = rowTop;
					int lineStart = start;
					Rectangle pbox = Rectangle.Empty;
					while (true)
					{
						Line line = LayoutLine(lineStart, end, limit, p);
						// With AutoWidth there is no free space, so alignment has no effect.
						int free = limit == int.MaxValue ? 0 : limit - line.Width;
						// The free space shifts the line: with a limit of 5000 and a width of
						// 3000, a centred line moves by 1000 and a right-aligned one by 2000.
						line.X = box.X + left + (info.Alignment == Alignment.Center ? free / 2 : info.Alignment == Alignment.Right ? free : 0);
						line.Top = box.Y + top;
						lines.Add(line);
						// The paragraph box starts at the indent, not at the aligned x, and is at
						// least 1 unit wide.
						Rectangle lbox = new Rectangle(box.X + left, line.Top, Math.Max(line.Width, 1), line.Height);
						pbox = pbox.IsEmpty ? lbox : Rectangle.Union(pbox, lbox);
						top += line.Height;
						if (line.End < end && fText[line.End] == LineBreak)
						{
							// After a line break, the next line starts past the break character.
							lineStart = line.End + 1;
						}
						else if (line.End >= end)
						{
							break;
						}
						else
						{
							// A wrapped line keeps its trailing blanks, so the next line starts at
							// its End.
							lineStart = line.End;
						}
					}
					paragraphBoxes[p] = pbox;
					// The row's bottom is that of its tallest paragraph, so the next row clears
					// every cell.
					rowBottom = Math.Max(rowBottom, top);
					// Moves past the paragraph's mark.
					start = end + 1;
				}
				fLines = lines;
				fParagraphBoxes = paragraphBoxes;
				int width = fAutoWidth ? columnX[widths.Length] : box.Width;
				// With AutoWidth, the width is the right edge of the widest line, measured from
				// the box's left, plus 100, and at least 635 units; otherwise the width stays as
				// it is.
				if (fAutoWidth)
				{
					width = 0;
					foreach (Line line in lines) width = Math.Max(width, line.X - box.X + line.Width);
					width = Math.Max(width + 100, MINIMUM_COLUMN_WIDTH / 2);
				}
				// The height is the bottom of the last row, at least 1.
				Rectangle sized = new Rectangle(box.X, box.Y, width, Math.Max(rowBottom, 1));
				// Set only when it changes, and through the base setter, so the override that
				// calls Format is not entered again.
				if (sized != box)
				{
					base.BoundingBox = sized;
				}
			}
		}

		/// <summary>One line from start: up to a line break, the paragraph end, or the last blank that fits the limit.</summary>
		private Line LayoutLine(int start, int end, int limit, int paragraph)
		{
			// Example: characters 100 units wide, a limit of 350 and the text "ab cd". The
			// characters a, b and the blank reach 300, and c would reach 400, so the line ends
			// after the blank with End 3 and offsets 0, 100, 200, 300; "cd" starts the next line.
			Line line = new Line();
			line.Start = start;
			line.Paragraph = paragraph;
			ArrayList offsets = new ArrayList();
			offsets.Add(0f);
			float x = 0f;
			int lastBlank = -1;
			int i = start;
			for (; i < end; i++)
			{
				char c = fText[i];
				// A line break ends the line and adds no offset.
				if (c == LineBreak) break;
				float w = CharWidth((TextAttributes)fCharacters[i], c);
				// The first character of a line is kept even when it is wider than the limit, so
				// each line takes at least one character or break. A blank past the limit does not
				// break the line.
				if (x + w > limit && i > start && !char.IsWhiteSpace(c))
				{
					// If there was a blank earlier in the line, the break goes after it and the
					// offsets are cut back to the characters kept. Otherwise the word is split
					// before the character that does not fit.
					if (lastBlank > start)
					{
						i = lastBlank;
						offsets.RemoveRange(i - start + 1, offsets.Count - (i - start + 1));
					}
					break;
				}
				x += w;
				offsets.Add(x);
				// lastBlank is the cursor after the blank.
				if (char.IsWhiteSpace(c)) lastBlank = i + 1;
			}
			line.End = i;
			line.Offsets = (float[])offsets.ToArray(typeof(float));
			int ascent = 0, descent = 0;
			// The metrics include the character at End, the break or the first character of the
			// next line, so an empty line takes its height from its mark.
			for (int k = start; k <= Math.Min(i, fCharacters.Count - 1); k++)
			{
				int a, d;
				Metrics((TextAttributes)fCharacters[k], out a, out d);
				ascent = Math.Max(ascent, a);
				descent = Math.Max(descent, d);
				if (k == i) break;
			}
			line.Ascent = ascent;
			line.Descent = descent;
			return line;
		}
		#endregion

		#region Geometry
		public Rectangle GetLineBoundingBox(int line)
		{
			lock (SyncRoot)
			{
				Line l = (Line)fLines[Math.Max(0, Math.Min(line, fLines.Count - 1))];
				// At least 1 unit wide, so an empty line still has a box.
				return new Rectangle(l.X, l.Top, Math.Max(l.Width, 1), l.Height);
			}
		}

		public int GetLineAscent(int line)
		{
			lock (SyncRoot) { return ((Line)fLines[Math.Max(0, Math.Min(line, fLines.Count - 1))]).Ascent; }
		}

		public int GetLineDescent(int line)
		{
			lock (SyncRoot) { return ((Line)fLines[Math.Max(0, Math.Min(line, fLines.Count - 1))]).Descent; }
		}

		public Rectangle GetParagraphBoundingBox(int paragraph)
		{
			// Empty before the first layout; paragraph numbers are clamped.
			lock (SyncRoot) { return fParagraphBoxes.Length == 0 ? Rectangle.Empty : fParagraphBoxes[Bound(paragraph)]; }
		}

		public Rectangle GetParagraphBoundingBoxWithAdornments(int paragraph)
		{
			Rectangle box = GetParagraphBoundingBox(paragraph);
			foreach (Rectangle flag in GetParagraphFlagBoundingBoxes(paragraph))
			{
				if (!flag.IsEmpty) box = Rectangle.Union(box, flag);
			}
			return box;
		}

		/// <summary>Flag icons of a paragraph, leftwards from the paragraph's left edge (empty for a highlight flag).</summary>
		public Rectangle[] GetParagraphFlagBoundingBoxes(int paragraph)
		{
			lock (SyncRoot)
			{
				Flags flags = ((ParagraphInfo)fParagraphs[Bound(paragraph)]).Flags;
				Rectangle[] boxes = new Rectangle[flags.Count];
				Rectangle pbox = GetParagraphBoundingBox(paragraph);
				// Icons are laid out right to left from the paragraph box's left edge. A flag
				// without an icon keeps an empty rectangle at its index and takes no room, so
				// index i still matches flags[i].
				int x = pbox.X - FLAG_OFFSET;
				for (int i = 0; i < flags.Count; i++)
				{
					if (flags[i].IconIndex != Flag.NoImage)
					{
						x -= FLAG_SIZE;
						boxes[i] = new Rectangle(x, pbox.Y, FLAG_SIZE, FLAG_SIZE);
					}
				}
				return boxes;
			}
		}

		public Flag HitTestParagraphFlag(int paragraph, Point point)
		{
			Rectangle[] boxes = GetParagraphFlagBoundingBoxes(paragraph);
			Flags flags = ((ParagraphInfo)fParagraphs[Bound(paragraph)]).Flags;
			for (int i = 0; i < boxes.Length; i++)
			{
				// Empty boxes belong to flags without icons and are never hit.
				if (!boxes[i].IsEmpty && boxes[i].Contains(point))
				{
					return flags[i];
				}
			}
			return null;
		}

		/// <summary>Where the caret stands at the cursor: x, the baseline y, and the line's ascent and descent.</summary>
		public CaretPlacement GetCursorCaret(int cursor, float scaleX, float scaleY)
		{
			lock (SyncRoot)
			{
				Line line = (Line)fLines[GetCursorLine(cursor).Index];
				// Clamped to the line's offsets, so a cursor past them stands at the line's end.
				int offset = Math.Max(0, Math.Min(cursor - line.Start, line.Offsets.Length - 1));
				return new CaretPlacement(line.X + (int)Math.Round(line.Offsets[offset]), line.Baseline, line.Ascent, line.Descent);
			}
		}

		/// <summary>The cursor nearest to a point: on the line under it (or nearest to it), at the nearest character edge.</summary>
		public int GetPointCursor(Point point, float scaleX, float scaleY)
		{
			lock (SyncRoot)
			{
				Line best = null;
				int bestDistance = int.MaxValue;
				foreach (Line line in fLines)
				{
					int dy = point.Y < line.Top ? line.Top - point.Y : point.Y >= line.Top + line.Height ? point.Y - (line.Top + line.Height) + 1 : 0;
					int dx = point.X < line.X ? line.X - point.X : point.X > line.X + line.Width ? point.X - line.X - line.Width : 0;
					int distance = dy * 4 + dx;
					if (distance < bestDistance)
					{
						bestDistance = distance;
						best = line;
					}
				}
				if (best == null) return 0;
				float x = point.X - best.X;
				for (int i = 0; i + 1 < best.Offsets.Length; i++)
				{
					// The cursor goes before character i when x falls left of that character's
					// middle; if x is right of every middle, the cursor goes to the line's end.
					if (x < (best.Offsets[i] + best.Offsets[i + 1]) / 2f)
					{
						return best.Start + i;
					}
				}
				return best.Start + best.Offsets.Length - 1;
			}
		}

		/// <summary>The link of the character under the point, or null.</summary>
		public string GetPointLink(Point point, float scaleX, float scaleY)
		{
			lock (SyncRoot)
			{
				foreach (Line line in fLines)
				{
					// Only lines under the point in y are checked, and the first character whose
					// span holds x decides.
					if (point.Y < line.Top || point.Y >= line.Top + line.Height) continue;
					float x = point.X - line.X;
					for (int i = 0; i + 1 < line.Offsets.Length; i++)
					{
						if (x >= line.Offsets[i] && x < line.Offsets[i + 1])
						{
							string link = ((TextAttributes)fCharacters[line.Start + i]).Link;
							// An empty link counts as none.
							return string.IsNullOrEmpty(link) ? null : link;
						}
					}
				}
				return null;
			}
		}

		public override bool HitTest(Point location)
		{
			// Flag icons outside the box are not hit here; HitTestParagraphFlag handles them.
			return this.BoundingBox.Contains(location);
		}
		#endregion

		#region Drawing
		public override void Draw(DrawElementArgs args)
		{
			Graphics graphics = args.Graphics;
			lock (SyncRoot)
			{
				// Skipped only when neither the box nor the box with flag icons meets the clip.
				if (!this.BoundingBox.IntersectsWith(args.ClipRectangle) && !BoundingBoxWithAdornments.IntersectsWith(args.ClipRectangle))
				{
					return;
				}
				if (args.DrawFlags)
				{
					DrawHighlightFlags(graphics, args.ClipRectangle);
					DrawFlags(graphics, args.ClipRectangle);
				}
				// The selection is painted after the flags and before the text, so the text draws
				// over both.
				DrawSelectedRanges(args);
				// Saved so that the caller's settings can be restored after the text.
				SmoothingMode smoothing = graphics.SmoothingMode;
				TextRenderingHint hint = graphics.TextRenderingHint;
				graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				// number counts numbered paragraphs in a row at one level. Any other list format
				// resets it, and a change of level restarts it at 1: numbered paragraphs at levels
				// 0, 0, 1, 0 show 1, 2, 1, 1.
				int number = 0, numberLevel = -1, previous = -1;
				foreach (Line line in fLines)
				{
					ParagraphInfo info = (ParagraphInfo)fParagraphs[line.Paragraph];
					// Runs once per paragraph and before the clip test, so the numbering also
					// counts paragraphs out of view.
					if (line.Paragraph != previous)
					{
						previous = line.Paragraph;
						DrawParagraphFlags(graphics, args, line.Paragraph);
						if (info.ListFormat == ListFormat.Numbered)
						{
							number = numberLevel == info.Level ? number + 1 : 1;
							numberLevel = info.Level;
						}
						else
						{
							numberLevel = -1;
						}
						if (info.ListFormat != ListFormat.None && line.Start < fCharacters.Count)
						{
							string bullet = info.ListFormat == ListFormat.Bullet ? "\u2022" : number.ToString(CultureInfo.CurrentCulture) + ".";
							// Drawn in the indent gap left of the line, with the attributes of the
							// paragraph's first character.
							DrawRun(graphics, bullet, (TextAttributes)fCharacters[line.Start], line.X - BULLET_INDENT, line.Baseline);
						}
					}
					// Only the text of lines outside the clip is skipped.
					if (line.Top > args.ClipRectangle.Bottom || line.Top + line.Height < args.ClipRectangle.Top)
					{
						continue;
					}
					int runStart = line.Start;
					for (int i = line.Start; i <= line.End; i++)
					{
						// Runs split where the look changes. i reaches End so that the last run is
						// drawn, and the character at End itself is never drawn.
						bool endOfRun = i == line.End || !SameLook((TextAttributes)fCharacters[i], (TextAttributes)fCharacters[runStart]);
						if (endOfRun && i > runStart)
						{
							string text = fText.ToString(runStart, i - runStart);
							DrawRun(graphics, text, (TextAttributes)fCharacters[runStart], line.X, line.Baseline, line.Offsets, runStart - line.Start);
							runStart = i;
						}
						else if (endOfRun)
						{
							// An empty run at a look change only moves the run's start.
							runStart = i;
						}
					}
				}
				graphics.TextRenderingHint = hint;
				graphics.SmoothingMode = smoothing;
			}
		}

		private static bool SameLook(TextAttributes a, TextAttributes b)
		{
			// Alignment, list format and spacing do not change drawing, so they do not split runs.
			return a.Font == b.Font && a.Color == b.Color && a.Baseline == b.Baseline && a.Link == b.Link;
		}

		private static void DrawRun(Graphics graphics, string text, TextAttributes attributes, float x, int baseline)
		{
			DrawRun(graphics, text, attributes, x, baseline, null, 0);
		}

		/// <summary>
		/// With offsets, each character is drawn at x plus its laid out offset (from index first), so that
		/// carets, selections and find boxes fall on it whatever the glyphs' widths at this scale; a tab is
		/// laid out four spaces wide and draws nothing. The run is filled as outlines: Mono's print surface puts
		/// DrawString's text at the device pixels of its place taken as points, which scatters a printed page's text.
		/// </summary>
		private static void DrawRun(Graphics graphics, string text, TextAttributes attributes, float x, int baseline, float[] offsets, int first)
		{
			using (Font font = InkFont(attributes, GraphicsUnit.World))
			using (Brush brush = new SolidBrush(attributes.Color.IsEmpty ? Color.Black : attributes.Color))
			using (GraphicsPath path = new GraphicsPath())
			{
				FontFamily family = font.FontFamily;
				FontStyle style = family.IsStyleAvailable(font.Style) ? font.Style : FontStyle.Regular;
				// The cell ascent of the reduced font in world units; y is the top of the text
				// cell, so the glyphs' baseline falls on baseline.
				float ascent = font.Size * family.GetCellAscent(style) / family.GetEmHeight(style);
				float y = baseline - ascent;
				// Superscript is raised by half that ascent and subscript lowered by a third.
				if (attributes.Baseline == Baseline.Superscript) y -= ascent / 2f;
				else if (attributes.Baseline == Baseline.Subscript) y += ascent / 3f;
				if (offsets == null)
				{
					path.AddString(text, family, (int)font.Style, font.Size, new PointF(x, y), StringFormat.GenericTypographic);
				}
				else
				{
					for (int k = 0; k < text.Length; k++)
					{
						// Tabs take their laid-out width but draw nothing.
						if (text[k] != '\t')
						{
							path.AddString(text[k].ToString(), family, (int)font.Style, font.Size, new PointF(x + offsets[first + k], y), StringFormat.GenericTypographic);
						}
					}
				}
				graphics.FillPath(brush, path);
			}
		}

		private void DrawParagraphFlags(Graphics graphics, DrawElementArgs args, int paragraph)
		{
			if (!args.DrawFlags) return;
			Flags flags = ((ParagraphInfo)fParagraphs[paragraph]).Flags;
			Rectangle[] boxes = GetParagraphFlagBoundingBoxes(paragraph);
			for (int i = 0; i < flags.Count; i++)
			{
				// A flag without an icon fills the whole paragraph box with its back colour; a
				// flag with an icon is drawn at its box.
				if (boxes[i].IsEmpty)
				{
					using (Brush brush = new SolidBrush(flags[i].BackColor))
					{
						graphics.FillRectangle(brush, GetParagraphBoundingBox(paragraph));
					}
				}
				else
				{
					DrawFlag(graphics, args.ClipRectangle, flags[i], boxes[i].Location);
				}
			}
		}

		private void DrawSelectedRanges(DrawElementArgs args)
		{
			ElementSelection selection = args.Selection as ElementSelection;
			if (selection == null) return;
			using (Brush brush = new SolidBrush(args.HighlightElementColor))
			{
				foreach (ElementSelectionPage page in selection)
				{
					foreach (ElementSelectionElement element in page)
					{
						if (element.Element != this) continue;
						foreach (ElementSelectionRange range in element)
						{
							// Anchor and cursor may come in either order.
							int from = Math.Min(range.Anchor, range.Cursor), to = Math.Max(range.Anchor, range.Cursor);
							foreach (Line line in fLines)
							{
								// A line's span reaches one past End, covering its break or wrap
								// point, except at the final mark.
								int a = Math.Max(from, line.Start), b = Math.Min(to, line.End + (line.End < fText.Length - 1 ? 1 : 0));
								if (a >= b) continue;
								float x0 = line.Offsets[Math.Min(a - line.Start, line.Offsets.Length - 1)];
								// A span that runs past the last offset is drawn 150 units beyond
								// the line's end.
								float x1 = b - line.Start < line.Offsets.Length ? line.Offsets[b - line.Start] : line.Offsets[line.Offsets.Length - 1] + 150;
								// At least 50 units wide.
								args.Graphics.FillRectangle(brush, line.X + x0, line.Top, Math.Max(x1 - x0, 50), line.Height);
							}
						}
					}
				}
			}
		}
		#endregion

		#region Persistence
		public override object Clone()
		{
			lock (SyncRoot)
			{
				Rectangle box = BoundingBox;
				// The constructor may turn AutoWidth off because of the width, so AutoWidth is
				// copied below, and the constructor's empty text is replaced.
				TextElement copy = new TextElement(Page, box.X, box.Y, box.Width, fDefaultAttributes);
				// Suspended so that the replaced stores are laid out only once, at the end.
				copy.fSuspendFormatter = true;
				copy.fAutoWidth = fAutoWidth;
				copy.fText = new StringBuilder(fText.ToString());
				copy.fCharacters = new ArrayList(fCharacters);
				copy.fParagraphs = new ArrayList();
				// The paragraphs are cloned one by one, so flag changes on the copy do not reach
				// this element.
				foreach (ParagraphInfo info in fParagraphs) copy.fParagraphs.Add(info.Clone());
				copy.fColumnWidths = new ArrayList(fColumnWidths);
				copy.SetFlags(GetFlags());
				copy.fSuspendFormatter = false;
				copy.Format();
				return copy;
			}
		}

		/// <summary>
		/// Writes &lt;text x y width autoWidth&gt; with a columns list, its ranges (runs of
		/// characters with the same attributes) and its paragraphs.
		/// </summary>
		public override void Save(XmlWriter xml)
		{
			lock (SyncRoot)
			{
				Rectangle box = BoundingBox;
				xml.WriteStartElement("text");
				xml.WriteAttributeString("x", box.X.ToString(CultureInfo.InvariantCulture));
				xml.WriteAttributeString("y", box.Y.ToString(CultureInfo.InvariantCulture));
				xml.WriteAttributeString("width", box.Width.ToString(CultureInfo.InvariantCulture));
				xml.WriteAttributeString("autoWidth", fAutoWidth ? "true" : "false");
				SaveFlags(xml);
				// Only widths set by SetColumnWidth are written, 0 entries included, so unset
				// columns stay unset when read back.
				foreach (int width in fColumnWidths)
				{
					xml.WriteStartElement("column");
					xml.WriteAttributeString("width", width.ToString(CultureInfo.InvariantCulture));
					xml.WriteEndElement();
				}
				// Paragraphs are written before runs, though FromXml reads them in any order.
				SaveParagraphs(xml, fParagraphs);
				SaveRuns(xml, fText.ToString(), fCharacters);
				xml.WriteEndElement();
			}
		}

		public static TextElement FromXml(Page page, XmlReader xml)
		{
			int x = XmlInt(xml, "x"), y = XmlInt(xml, "y"), width = XmlInt(xml, "width");
			bool autoWidth = xml.GetAttribute("autoWidth") == "true";
			// At least 1, so the constructor does not turn AutoWidth on because of the width; the
			// autoWidth attribute sets it instead.
			TextElement text = new TextElement(page, x, y, Math.Max(width, 1), TextAttributes.Default);
			// Suspended while the stores are replaced, then laid out once at the end.
			text.fSuspendFormatter = true;
			text.fAutoWidth = autoWidth;
			StringBuilder raw = new StringBuilder();
			ArrayList characters = new ArrayList();
			ArrayList paragraphs = new ArrayList();
			Flags flags = null;
			// Moves back from the attributes to the element, so IsEmptyElement refers to it.
			xml.MoveToElement();
			if (!xml.IsEmptyElement)
			{
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement)
				{
					// Text and other non-element nodes between the children are skipped.
					if (xml.NodeType != XmlNodeType.Element) { xml.Skip(); continue; }
					switch (xml.Name)
					{
						case "flags": flags = LoadFlags(xml); break;
						// The width comes from the attribute, and then Skip moves past the
						// element.
						case "column": text.fColumnWidths.Add(XmlInt(xml, "width")); xml.Skip(); break;
						case "paragraph": paragraphs.Add(LoadParagraph(xml)); break;
						case "run": LoadRun(xml, raw, characters); break;
						default: xml.Skip(); break;
					}
				}
			}
			// Moves past the end tag, or past the empty element.
			xml.Skip();
			// With no runs, the element keeps its constructor content: empty text, one paragraph
			// and the default attributes.
			if (raw.Length > 0)
			{
				text.fText = raw;
				text.fCharacters = characters;
				// Paragraph entries replace the default list only when there are some;
				// EnsureFinalMark then pads or cuts them to the number of marks.
				if (paragraphs.Count > 0) text.fParagraphs = paragraphs;
				text.EnsureFinalMark();
				// The first run's attributes become the ones given to a final mark appended when
				// no character is left.
				text.fDefaultAttributes = (TextAttributes)characters[0];
			}
			if (flags != null) text.SetFlags(flags);
			text.fSuspendFormatter = false;
			text.Format();
			return text;
		}

		internal static void SaveTextRange(XmlWriter xml, TextRange range)
		{
			xml.WriteStartElement("textrange");
			SaveParagraphs(xml, range.Paragraphs);
			SaveRuns(xml, range.RawText, range.Characters);
			xml.WriteEndElement();
		}

		internal static TextRange LoadTextRange(XmlReader xml)
		{
			StringBuilder raw = new StringBuilder();
			ArrayList characters = new ArrayList();
			ArrayList paragraphs = new ArrayList();
			// Steps over whitespace and declarations to the element itself.
			xml.MoveToContent();
			if (!xml.IsEmptyElement)
			{
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement)
				{
					if (xml.NodeType == XmlNodeType.Element && xml.Name == "paragraph") paragraphs.Add(LoadParagraph(xml));
					else if (xml.NodeType == XmlNodeType.Element && xml.Name == "run") LoadRun(xml, raw, characters);
					else xml.Skip();
				}
			}
			xml.Skip();
			return new TextRange(raw.ToString(), characters, paragraphs);
		}

		private static void SaveParagraphs(XmlWriter xml, ArrayList paragraphs)
		{
			foreach (ParagraphInfo info in paragraphs)
			{
				xml.WriteStartElement("paragraph");
				xml.WriteAttributeString("level", info.Level.ToString(CultureInfo.InvariantCulture));
				xml.WriteAttributeString("column", info.Column.ToString(CultureInfo.InvariantCulture));
				// Enums are written by name and numbers in invariant culture, the way
				// LoadParagraph reads them.
				xml.WriteAttributeString("align", info.Alignment.ToString());
				xml.WriteAttributeString("list", info.ListFormat.ToString());
				if (info.Flags.Count > 0)
				{
					xml.WriteStartElement("flags");
					foreach (Flag flag in info.Flags) flag.Save(xml);
					xml.WriteEndElement();
				}
				xml.WriteEndElement();
			}
		}

		private static ParagraphInfo LoadParagraph(XmlReader xml)
		{
			ParagraphInfo info = new ParagraphInfo();
			info.Level = XmlInt(xml, "level");
			info.Column = XmlInt(xml, "column");
			try
			{
				// A missing attribute reads as Left or None. An unknown name throws, and the catch
				// leaves that field, and the list format after it, at their defaults.
				info.Alignment = (Alignment)Enum.Parse(typeof(Alignment), xml.GetAttribute("align") ?? "Left");
				info.ListFormat = (ListFormat)Enum.Parse(typeof(ListFormat), xml.GetAttribute("list") ?? "None");
			}
			catch (ArgumentException)
			{
			}
			xml.MoveToElement();
			if (!xml.IsEmptyElement)
			{
				xml.Read();
				while (xml.NodeType != XmlNodeType.EndElement)
				{
					// A flags child replaces the new paragraph's empty list.
					if (xml.NodeType == XmlNodeType.Element && xml.Name == "flags") info.Flags = LoadFlags(xml);
					else xml.Skip();
				}
			}
			xml.Skip();
			return info;
		}

		/// <summary>Runs of characters with the same attributes; the text keeps its breaks as escapes.</summary>
		private static void SaveRuns(XmlWriter xml, string raw, ArrayList characters)
		{
			int start = 0;
			// i runs to raw.Length so that the last run is written too. A run ends at the first
			// character whose attributes differ from the run's first.
			for (int i = 1; i <= raw.Length; i++)
			{
				if (i < raw.Length && SameAttributes((TextAttributes)characters[i], (TextAttributes)characters[start])) continue;
				TextAttributes a = (TextAttributes)characters[start];
				Font font = a.Font ?? TextAttributes.Default.Font;
				xml.WriteStartElement("run");
				xml.WriteAttributeString("font", font.FontFamily.Name);
				xml.WriteAttributeString("size", font.SizeInPoints.ToString(CultureInfo.InvariantCulture));
				xml.WriteAttributeString("style", ((int)font.Style).ToString(CultureInfo.InvariantCulture));
				// The colour is written as a signed ARGB integer, which LoadRun reads back with
				// FromArgb.
				xml.WriteAttributeString("color", a.Color.ToArgb().ToString(CultureInfo.InvariantCulture));
				if (!string.IsNullOrEmpty(a.Link)) xml.WriteAttributeString("link", a.Link);
				xml.WriteAttributeString("baseline", a.Baseline.ToString());
				xml.WriteAttributeString("align", a.Alignment.ToString());
				xml.WriteAttributeString("list", a.ListFormat.ToString());
				xml.WriteAttributeString("spacing", a.LineSpacingAscent.ToString(CultureInfo.InvariantCulture) + "," + a.LineSpacingDescent.ToString(CultureInfo.InvariantCulture));
				// For example, "ab" followed by a paragraph mark is written as a, b, backslash, r.
				xml.WriteString(Escape(raw.Substring(start, i - start)));
				xml.WriteEndElement();
				start = i;
			}
		}

		private static bool SameAttributes(TextAttributes a, TextAttributes b)
		{
			return SameLook(a, b) && a.Alignment == b.Alignment && a.ListFormat == b.ListFormat
				&& a.LineSpacingAscent == b.LineSpacingAscent && a.LineSpacingDescent == b.LineSpacingDescent;
		}

		private static void LoadRun(XmlReader xml, StringBuilder raw, ArrayList characters)
		{
			// Starts from the default attributes; each attribute read overwrites one field.
			TextAttributes a = TextAttributes.Default;
			FontFamily family;
			try { family = new FontFamily(xml.GetAttribute("font") ?? "Arial"); }
			catch (ArgumentException) { family = new FontFamily(GenericFontFamilies.SansSerif); }
			float size = float.Parse(xml.GetAttribute("size") ?? "10", CultureInfo.InvariantCulture);
			// XmlInt gives 0 for a missing style, which is FontStyle.Regular.
			FontStyle style = (FontStyle)XmlInt(xml, "style");
			a.Font = new Font(family, size, Garviria.OnCourse.Ink.Format.GetSafeFontStyle(family, style), GraphicsUnit.Point);
			a.Color = Color.FromArgb(XmlInt(xml, "color"));
			a.Link = xml.GetAttribute("link");
			try
			{
				a.Baseline = (Baseline)Enum.Parse(typeof(Baseline), xml.GetAttribute("baseline") ?? "Normal");
				a.Alignment = (Alignment)Enum.Parse(typeof(Alignment), xml.GetAttribute("align") ?? "Left");
				a.ListFormat = (ListFormat)Enum.Parse(typeof(ListFormat), xml.GetAttribute("list") ?? "None");
			}
			catch (ArgumentException)
			{
			}
			// Spacing is written as "ascent,descent"; a missing attribute gives 0,0.
			string[] spacing = (xml.GetAttribute("spacing") ?? "0,0").Split(',');
			a.LineSpacingAscent = int.Parse(spacing[0], CultureInfo.InvariantCulture);
			a.LineSpacingDescent = spacing.Length > 1 ? int.Parse(spacing[1], CultureInfo.InvariantCulture) : 0;
			xml.MoveToElement();
			string text = string.Empty;
			if (xml.IsEmptyElement)
			{
				xml.Skip();
			}
			else
			{
				text = Unescape(xml.ReadElementString());
			}
			raw.Append(text);
			// Every character of the run gets the same attributes.
			for (int i = 0; i < text.Length; i++) characters.Add(a);
		}

		/// <summary>Breaks and tabs are written as backslash escapes, which XML keeps as they are.</summary>
		private static string Escape(string text)
		{
			// Backslashes are doubled first, so a backslash followed by r in the text comes back
			// as those two characters and not as a break.
			return text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\f", "\\f").Replace("\n", "\\n").Replace("\t", "\\t");
		}

		private static string Unescape(string text)
		{
			StringBuilder builder = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					char n = text[++i];
					// An unknown escape gives the character after the backslash, so a doubled
					// backslash gives one. A backslash at the very end is kept.
					builder.Append(n == 'r' ? '\r' : n == 'f' ? '\f' : n == 'n' ? '\n' : n == 't' ? '\t' : n);
				}
				else
				{
					builder.Append(c);
				}
			}
			return builder.ToString();
		}

		private static int XmlInt(XmlReader xml, string name)
		{
			string value = xml.GetAttribute(name);
			int result;
			// A missing or non-integer attribute reads as 0.
			return value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
		}
		#endregion
	}
}
