/*
 * Tokenises HTML one step at a time. Parse returns each ordinary character and decodes character
 * entities when ParseEntities is set. At a tag start it returns '\0' after ParseTag has filled
 * fTag and the attribute list. GetTag copies that state into a standalone AttributeList and
 * BuildTag turns it back into text. Callers must read the tag right after Parse reports '\0',
 * since the next tag clears it.
 */
using System;
using System.Text;
using System.Globalization;

namespace Garviria.OnCourse.Web
{
	/// <summary>
	/// Html tag parsing class
	/// </summary>
	/// <remarks>This class extends the generic source parsing class by
	/// creating an enhanced version specifically designed for partial 
	/// HTML parsing. It correctly handles unquoted attributes and also
	/// recognizes whitespace as a valid value delimiter. Also, it 
	/// provides a method to rebuild a single HTML tag from its component parts.
	/// It also provides access to all the basic parsing methods from 
	/// within those classes.</remarks>
	internal class HtmlParser : Parse 
	{
		/// <summary>
		/// Low half of a numeric entity above 0xFFFF, which the next Parse returns; '\0' when none
		/// </summary>
		private char fLowSurrogate = '\0';

		/// <summary>
		/// True once the whole source has been consumed and no low surrogate is still due
		/// </summary>
		public new bool Eof()
		{
			return fLowSurrogate == '\0' && base.Eof();
		}

		/// <summary>
		/// Get a copy of the current Html tag
		/// </summary>
		/// <returns>Copy of the current tag</returns>
		public AttributeList GetTag() 
		{
			// The tag name goes into the list's inherited Name. The attributes are cloned, so
			// later parsing cannot change the copy.
			AttributeList tag = new AttributeList();
			tag.Name = fTag;
			foreach (Attribute attr in this.List) 
				tag.Add( (Attribute)attr.Clone() );
			return tag;
		}

		/// <summary>
		/// Build an HTML tag from internal values
		/// </summary>
		/// <returns>HTML tag string</returns>
		public string BuildTag() 
		{
			StringBuilder sb = new StringBuilder("<");
			sb.Append(fTag);
			int i = 0;
			// Stops at the first index for which the inherited indexer returns null.
			while (this[i] != null) 
			{
				sb.Append(" ");
				// A null value writes the name alone, wrapped in the delimiter if one is set.
				// Otherwise the output is name=value with the value wrapped; for example, name
				// href, value a.htm and delimiter '"' give href="a.htm".
				if (this[i].Value == null) 
				{
					if (this[i].Delim != '\0') sb.Append(this[i].Delim);
					sb.Append(this[i].Name);
					if (this[i].Delim != '\0') sb.Append(this[i].Delim);
				}
				else 
				{
					sb.Append(this[i].Name);
					if (this[i].Value != null) 
					{
						sb.Append("=");
						if (this[i].Delim != '\0') sb.Append(this[i].Delim);
						sb.Append(this[i].Value);
						if (this[i].Delim != '\0') sb.Append(this[i].Delim);
					}
				}
				i++;
			}
			sb.Append(">");
			return sb.ToString();
		}

		/// <summary>
		/// Parse tag information
		/// </summary>
		/// <remarks>This parser can handle unquoted attribute values and
		/// whitespace can be used as a valid delimiter.</remarks>
		protected void ParseTag()
		{
			// Called with the position just after '<'. The name and attributes left from the
			// previous tag are cleared first.
			fTag = "";
			Clear();
			// For a comment, everything from '!--' up to the closing '-->' becomes the tag text.
			// Then '--' is appended and the three closing characters are skipped, so <!--x-->
			// gives fTag "!--x--" and no attributes.
			if (GetCurrentChar() == '!' && GetCurrentChar(1) == '-' && GetCurrentChar(2) == '-')
			{
				while (!Eof()) 
				{
					if (GetCurrentChar() == '-' && GetCurrentChar(1) == '-' && GetCurrentChar(2) == '>')
					{
						break;
					}                    
					fTag += GetCurrentChar();
					Advance();
				}
				fTag+="--";
				Advance();
				Advance();
				Advance();
				ParseDelim = '\0';			
			}
			else
			{
				// The tag name runs to the first whitespace or '>', so a closing tag keeps its
				// slash, as in "/p".
				while (!Eof()) 
				{
					if (IsWhiteSpace(GetCurrentChar()) || GetCurrentChar() == '>') 
					{
						break;                
					}
            
					fTag += GetCurrentChar();
					Advance();
				}    
				EatWhiteSpace();
				// Each pass parses one attribute with ParseAttributeName and ParseAttributeValue
				// and then appends it with AddAttribute.
				while (!Eof() && !(GetCurrentChar() == '>')) 
				{
					// Clear for next pass
					ParseName = "";
					ParseValue = "";
					ParseDelim = '\0';
					// Parse attribute name
					ParseAttributeName();
					// A name that ends the tag is added without parsing a value, as in <input
					// checked>.
					if (GetCurrentChar() == '>') 
					{
						AddAttribute();
						break;
					}
					// Parse attribute value
					ParseAttributeValue();
					// Add attribute to list
					AddAttribute();
				}
				// Steps past the closing '>'.
				Advance();
			}
		}

		/// <summary>
		/// Parse the next character in the source string.
		/// </summary>
		/// <returns>Result of the parsing returned as a parsed
		/// character. An HTML tag is reported as a null character. 
		/// The Tag and AttributeList variables are set accordingly.</returns>
		public char Parse() 
		{
			if (fLowSurrogate != '\0')
			{
				char low = fLowSurrogate;
				fLowSurrogate = '\0';
				return low;
			}
			switch (GetCurrentChar()) 
			{
				case '<':
					// '<' starts a tag only when a letter, '!' or '/' follows it. Otherwise, as in
					// "a < b", it is returned as a plain character.
					char t = Char.ToUpper(GetCurrentChar(1), CultureInfo.InvariantCulture);
					if (t >='A' && t <= 'Z' || t == '!' || t == '/') 
					{
						// Moves past '<' so that ParseTag starts at the tag name. The returned
						// '\0' tells the caller that a tag was parsed.
						Advance(); 
						ParseTag();
						return '\0';
					}
					return AdvanceCurrentChar();
				case '&':
					if (ParseEntities) 
					{
						// "&&" is taken as an escaped ampersand: both characters are consumed and
						// a single '&' is returned.
						if (GetCurrentChar(1) == '&')
						{
							Advance(2);
							return '&';
						}
						// Collects up to eleven characters after '&' that are letters, digits or
						// '#', stopping at the end of the source. num keeps the leading '&', so
						// "&amp;x" gives "&amp".
						int ptr = Index+1;
						for (; ptr < Index+12 && ptr < Source.Length; ptr++) 
							if (Source[ptr] != '#' && !Char.IsLetterOrDigit(Source, ptr)) break;
						string num = Source.Substring(Index, ptr-Index);
						uint n;
						// The numeric form needs '&', '#' and at least one more character. The
						// optional ';' is skipped, then "&#x41" is parsed as hexadecimal 41 and
						// "&#65" as decimal 65.
						if (num.Length > 2 && num[1] == '#') 
						{
							Advance(num.Length);
							if (GetCurrentChar() == ';')
							{
								Advance();
							}
							num = num.Substring(2);
							bool parsed;
							if (num[0] == 'x' || num[0] == 'X')
							{
								parsed = System.UInt32.TryParse(num.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out n);
							}
							else
							{
								parsed = System.UInt32.TryParse(num, NumberStyles.Integer, CultureInfo.InvariantCulture, out n);
							}
							if (!parsed)
							{
								return '\uFFFD';
							}
							// Values below 256 are read as Windows-1252 bytes, so 128 to 159 map
							// to that code page's characters, not to control codes. Values up to
							// 0xFFFF are cast straight to a char; above it the high surrogate is
							// returned and the low one on the next call, past 0x10FFFF '\uFFFD'.
							if (n < 256)
							{
								return Encoding.GetEncoding(1252).GetString(new byte[]{(byte)n})[0];		
							}
							else if (n <= 0xFFFF)
							{
								return (char)n;
							}
							else if (n <= 0x10FFFF)
							{
								string pair = Char.ConvertFromUtf32((int)n);
								fLowSurrogate = pair[1];
								return pair[0];
							}
							else
							{
								return '\uFFFD';
							}
						}
						// It's a named character entity. Find the matching character.
						char ch;
						// Named entities are matched case-sensitively against num, which includes
						// its '&'. "&nbsp" yields an ordinary space (32), and both "&quot" and
						// "&quote" yield a double quote.
						switch (num) 
						{
							case "&lt"     : ch = '<'; break;
							case "&gt"     : ch = '>'; break;
							case "&amp"    : ch = '&'; break;
							case "&nbsp"   : ch = (char)32; break;
							case "&quot"   : ch = (char)34; break;
							case "&quote"  : ch = (char)34; break;
							case "&laquo"  : ch = (char)171; break;
							case "&raquo"  : ch = (char)187; break;
							case "&para"   : ch = (char)182; break;
							case "&acute"  : ch = (char)180; break;
							case "&cedil"  : ch = (char)184; break;
							case "&macr"   : ch = (char)175; break;
							case "&brvbar" : ch = (char)166; break;
							case "&sect"   : ch = (char)167; break;
							case "&frac14" : ch = (char)188; break;
							case "&frac12" : ch = (char)189; break;
							case "&frac34" : ch = (char)190; break;
							case "&sup1"   : ch = (char)185; break;
							case "&sup2"   : ch = (char)178; break;
							case "&sup3"   : ch = (char)179; break;
							case "&ordf"   : ch = (char)170; break;
							case "&ordm"   : ch = (char)186; break;
							case "&middot" : ch = (char)183; break;
							case "&deg"    : ch = (char)176; break;
							case "&cent"   : ch = (char)162; break;
							case "&pound"  : ch = (char)163; break;
							case "&curren" : ch = (char)164; break;
							case "&yen"    : ch = (char)165; break;
							case "&euro"   : ch = (char)8364; break;
							case "&reg"    : ch = (char)174; break;
							case "&copy"   : ch = (char)169; break;
							case "&not"    : ch = (char)172; break;
							case "&plusmn" : ch = (char)177; break;
							case "&times"  : ch = (char)215; break;
							case "&divide" : ch = (char)247; break;
							case "&agrave" : ch = (char)224; break;
							case "&aacute" : ch = (char)225; break;
							case "&acirc"  : ch = (char)226; break;
							case "&atilde" : ch = (char)227; break;
							case "&auml"   : ch = (char)228; break;
							case "&aring"  : ch = (char)229; break;
							case "&aelig"  : ch = (char)230; break;
							case "&uml"    : ch = (char)168; break;
							case "&shy"    : ch = (char)173; break;
							case "&ccedil" : ch = (char)231; break;
							case "&eth"    : ch = (char)240; break;
							case "&egrave" : ch = (char)232; break;
							case "&eacute" : ch = (char)233; break;
							case "&ecirc"  : ch = (char)234; break;
							case "&euml"   : ch = (char)235; break;
							case "&igrave" : ch = (char)236; break;
							case "&iacute" : ch = (char)237; break;
							case "&icirc"  : ch = (char)238; break;
							case "&iuml"   : ch = (char)239; break;
							case "&ntilde" : ch = (char)241; break;
							case "&ograve" : ch = (char)242; break;
							case "&oacute" : ch = (char)243; break;
							case "&ocirc"  : ch = (char)244; break;
							case "&otilde" : ch = (char)245; break;
							case "&ouml"   : ch = (char)246; break;
							case "&oslash" : ch = (char)248; break;
							case "&ugrave" : ch = (char)249; break;
							case "&uacute" : ch = (char)250; break;
							case "&ucirc"  : ch = (char)251; break;
							case "&uuml"   : ch = (char)252; break;
							case "&yacute" : ch = (char)253; break;
							case "&yuml"   : ch = (char)255; break;
							case "&Agrave" :	ch = 'À'; break;
							case "&Aacute" :	ch = 'Á'; break;
							case "&Acirc"  :	ch = 'Â'; break;
							case "&Atilde" :	ch = 'Ã'; break;
							case "&Auml"  :	ch = 'Ä'; break;
							case "&Aring" :	ch = '\u00C5'; break;
							case "&AElig" :	ch = (char)198; break;
							case "&Ccedil" :	ch = (char)199; break;
							case "&ETH"   :	ch = 'Ð'; break;
							case "&Egrave" :	ch = (char)200; break;
							case "&Eacute" :	ch = 'É'; break;
							case "&Ecirc" :	ch = (char)202; break;
							case "&Euml"  :	ch = 'Ë'; break;
							case "&Igrave" :	ch = (char)204; break;
							case "&Iacute" :	ch = 'Í'; break;
							case "&Icirc" :	ch = '\u00CE'; break;
							case "&Iuml"  :	ch = 'Ï'; break;
							case "&Ntilde" :	ch = 'Ñ'; break;
							case "&Ograve" :	ch = 'Ò'; break;
							case "&Oacute" :	ch = (char)211; break;
							case "&Ocirc" :	ch = 'Ô'; break;
							case "&Otilde" :	ch = 'Õ'; break;
							case "&Ouml"  :	ch = 'Ö'; break;
							case "&Oslash" :	ch = (char)216; break;
							case "&Ugrave" :	ch = 'Ù'; break;
							case "&Uacute" :	ch = (char)218; break;
							case "&Ucirc" :	ch = 'Û'; break;
							case "&Uuml"  :	ch = 'Ü'; break;
							case "&Yacute" :	ch = 'Ý'; break;
							case "&Yuml"  :	ch = '\u0178'; break; 
							case "&THORN" :	ch = 'Þ'; break;
							case "&thorn" :	ch = 'þ'; break;
							case "&szlig" :	ch = 'ß'; break;
							case "&iquest" :	ch = '¿'; break;
							case "&iexcl" :	ch = '¡'; break;
							// An unknown name falls back to the default path for the '&' alone, so
							// the letters after it come back as ordinary characters on later
							// calls.
							default: return AdvanceCurrentChar();
						}
						// Advance the parser and return the specified character
						Advance(num.Length);
						if (GetCurrentChar() == ';')
						{
							Advance();
						}
						return ch;
					}
					// With ParseEntities off, '&' is returned unchanged.
					return AdvanceCurrentChar();
			}   
			// default action
			return AdvanceCurrentChar();
		}
	}
}
