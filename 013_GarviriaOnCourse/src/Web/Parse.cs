/*
 * The generic source parsing class that HtmlParser extends: a cursor over a source string with
 * peeking, advancing and whitespace skipping, and the attribute name/value scanner that fills
 * ParseName, ParseValue and ParseDelim and adds the result to the inherited attribute list.
 * Values may be quoted with ' or " (the quote becomes ParseDelim) or unquoted, ending at
 * whitespace or '>'; a name with no '=' after it gets a null value.
 */
using System;
using System.Runtime.CompilerServices;

// The course player's tests reach the tag parser, as the ink paste does.
[assembly: InternalsVisibleTo("CoursePlayer.Tests")]

namespace Garviria.OnCourse.Web
{
	/// <summary>
	/// Generic source parsing class
	/// </summary>
	internal class Parse : AttributeList
	{
		private string fSource = string.Empty;
		private int fIndex = 0;
		private bool fParseEntities = true;

		/// <summary>
		/// Name of the current tag
		/// </summary>
		protected string fTag = string.Empty;

		/// <summary>
		/// Name, value and delimiter of the attribute being parsed
		/// </summary>
		public string ParseName = string.Empty;
		public string ParseValue = string.Empty;
		public char ParseDelim = '\0';

		/// <summary>
		/// The text to parse; setting it starts again at its beginning.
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

		/// <summary>
		/// Position of the current character in Source
		/// </summary>
		public int Index
		{
			get { return fIndex; }
			set { fIndex = value; }
		}

		/// <summary>
		/// Whether character entities are decoded
		/// </summary>
		public bool ParseEntities
		{
			get { return fParseEntities; }
			set { fParseEntities = value; }
		}

		/// <summary>
		/// True once the whole source has been consumed
		/// </summary>
		public bool Eof()
		{
			return fIndex >= fSource.Length;
		}

		/// <summary>
		/// The current character, or '\0' past the end
		/// </summary>
		public char GetCurrentChar()
		{
			return GetCurrentChar(0);
		}

		/// <summary>
		/// The character peek places ahead of the current one, or '\0' past the end
		/// </summary>
		public char GetCurrentChar(int peek)
		{
			int i = fIndex + peek;
			return (i >= 0 && i < fSource.Length) ? fSource[i] : '\0';
		}

		public void Advance()
		{
			Advance(1);
		}

		public void Advance(int count)
		{
			fIndex = Math.Min(fIndex + count, fSource.Length);
		}

		/// <summary>
		/// Returns the current character and moves past it
		/// </summary>
		public char AdvanceCurrentChar()
		{
			char c = GetCurrentChar();
			Advance();
			return c;
		}

		public static bool IsWhiteSpace(char ch)
		{
			return ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n';
		}

		public void EatWhiteSpace()
		{
			while (!Eof() && IsWhiteSpace(GetCurrentChar()))
			{
				Advance();
			}
		}

		/// <summary>
		/// Reads an attribute name up to whitespace, '=' or '>', then skips the whitespace after it
		/// </summary>
		public void ParseAttributeName()
		{
			EatWhiteSpace();
			int start = fIndex;
			while (!Eof() && !IsWhiteSpace(GetCurrentChar()) && GetCurrentChar() != '=' && GetCurrentChar() != '>')
			{
				Advance();
			}
			ParseName = fSource.Substring(start, fIndex - start);
			EatWhiteSpace();
		}

		/// <summary>
		/// Reads the value after '=': quoted (ParseDelim holds the quote) or up to whitespace or '>'.
		/// Without '=' the value is null.
		/// </summary>
		public void ParseAttributeValue()
		{
			ParseDelim = '\0';
			if (GetCurrentChar() != '=')
			{
				ParseValue = null;
				return;
			}
			Advance();
			EatWhiteSpace();
			int start;
			char c = GetCurrentChar();
			if (c == '"' || c == '\'')
			{
				ParseDelim = c;
				Advance();
				start = fIndex;
				while (!Eof() && GetCurrentChar() != ParseDelim)
				{
					Advance();
				}
				ParseValue = fSource.Substring(start, fIndex - start);
				Advance();
			}
			else
			{
				start = fIndex;
				while (!Eof() && !IsWhiteSpace(GetCurrentChar()) && GetCurrentChar() != '>')
				{
					Advance();
				}
				ParseValue = fSource.Substring(start, fIndex - start);
			}
			EatWhiteSpace();
		}

		/// <summary>
		/// Adds the parsed name, value and delimiter to the attribute list
		/// </summary>
		public void AddAttribute()
		{
			Add(new Attribute(ParseName, ParseValue, ParseDelim));
		}
	}
}
