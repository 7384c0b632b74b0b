/*
 * The generic source parsing class that HtmlParser extends: a cursor over a source string with
 * single-character look-ahead, white-space skipping, and the parsing of one attribute (a name, then
 * an optional quoted, unquoted or white-space delimited value) into the attribute list it is.
 * Past the end of the source the current character reads as '>', so an unterminated tag ends there.
 */
using System;

namespace Garviria.OnCourse.Web
{
	internal class Parse : AttributeList
	{
		private string fSource = string.Empty;
		private int fIndex;
		private bool fParseEntities = true;

		protected string fTag = string.Empty;

		public string ParseName = string.Empty;
		public string ParseValue = string.Empty;
		public char ParseDelim = '\0';

		/// <summary>
		/// The text being parsed; setting it starts again at its beginning.
		/// </summary>
		public string Source
		{
			get { return fSource; }
			set
			{
				fSource = value ?? string.Empty;
				fIndex = 0;
			}
		}

		public int Index
		{
			get { return fIndex; }
			set { fIndex = value; }
		}

		public bool ParseEntities
		{
			get { return fParseEntities; }
			set { fParseEntities = value; }
		}

		public bool Eof()
		{
			return fIndex >= fSource.Length;
		}

		public char GetCurrentChar()
		{
			return GetCurrentChar(0);
		}

		public char GetCurrentChar(int peek)
		{
			if (fIndex + peek < fSource.Length)
			{
				return fSource[fIndex + peek];
			}
			return '>';
		}

		public void Advance()
		{
			Advance(1);
		}

		public void Advance(int count)
		{
			fIndex = Math.Min(fIndex + count, fSource.Length);
		}

		public char AdvanceCurrentChar()
		{
			char ch = GetCurrentChar();
			Advance();
			return ch;
		}

		public static bool IsWhiteSpace(char ch)
		{
			return "\t\n\r ".IndexOf(ch) != -1;
		}

		public void EatWhiteSpace()
		{
			while (!Eof() && IsWhiteSpace(GetCurrentChar()))
			{
				Advance();
			}
		}

		/// <summary>
		/// Reads a name up to white space, '=' or '>' (a lone '/' before '>' is skipped).
		/// </summary>
		public void ParseAttributeName()
		{
			EatWhiteSpace();
			while (!Eof() && !IsWhiteSpace(GetCurrentChar()) && GetCurrentChar() != '=' && GetCurrentChar() != '>')
			{
				if (GetCurrentChar() != '/' || GetCurrentChar(1) != '>')
				{
					ParseName += GetCurrentChar();
				}
				Advance();
			}
			EatWhiteSpace();
		}

		/// <summary>
		/// After '=', reads a value delimited by quotes (ParseDelim is the quote) or by white
		/// space or '>' (ParseDelim stays '\0'). Without '=', the attribute has no value.
		/// </summary>
		public void ParseAttributeValue()
		{
			if (GetCurrentChar() != '=')
			{
				ParseValue = null;
				return;
			}
			Advance();
			EatWhiteSpace();
			char ch = GetCurrentChar();
			if (ch == '"' || ch == '\'')
			{
				ParseDelim = ch;
				Advance();
				while (!Eof() && GetCurrentChar() != ParseDelim)
				{
					ParseValue += AdvanceCurrentChar();
				}
				Advance();
			}
			else
			{
				while (!Eof() && !IsWhiteSpace(GetCurrentChar()) && GetCurrentChar() != '>')
				{
					ParseValue += AdvanceCurrentChar();
				}
			}
			EatWhiteSpace();
		}

		public void AddAttribute()
		{
			if (ParseName.Length > 0)
			{
				Add(new Attribute(ParseName, ParseValue, ParseDelim));
			}
		}
	}
}
