/*
 * Splits RTF markup, read from a stream or a string, into tokens, returning one per call to
 * nextToken. Each call first skips NUL, CR, LF and tab characters and then looks at the next
 * character. A brace gives a group start or a group end, and a backslash hands off to parseKeyword
 * for a control word or symbol. Anything else starts a text run, which parseText collects. The
 * reader is the only shared state; at end of input an EOF token is returned.
 */
using System;
using System.IO;
using System.Text ;
using System.Globalization;

namespace Garviria.OnCourse.Ink.Converters.RtfParser
{
	internal class RtfLex
	{
		public RtfLex(System.IO.StreamReader rtffile)
		{
			rtf = rtffile;
		}

		public RtfLex(StringReader rtftext)
		{
			rtf = rtftext;
		}

		public RtfToken nextToken()
		{
			int aux;
			RtfToken token =new RtfToken();

			//skipping blanks, tabs, ..., etc
			for (	aux=rtf.Read()	;	aux==0
				||	aux==13
				||	aux==10
				||	aux==9			;	aux=rtf.Read()	);

			if(aux!=-1)
				switch (aux)
				{
						//{ -> GroupStart
					case 123:
						token.type=TOKEN_TYPE.GROUP_START;
						break;
						//} -> GroupEnd
					case 125:
						token.type=TOKEN_TYPE.GROUP_END;
						break;

						//\ -> keyworg or control symbol
					case 92:
						parseKeyword(token);
						break;

						//else, text
					default:
						token.type=TOKEN_TYPE.TEXT;
						parseText(aux,token);
						break;
				}
			else
				token.type=TOKEN_TYPE.EOF;

			return token;
		}

		const int EOF=-1;
		TextReader rtf;

		void parseKeyword(RtfToken token)
		{
			String key="";
			String parametro="";
			int parametroint=0;
			int car;
			bool negativo=false;
			// Peek chooses the branch without consuming anything; a non-letter after the backslash
			// is a one-character control symbol.
			car=rtf.Peek();
			if(!isLetter(car))
			{
				rtf.Read();
				token.type=TOKEN_TYPE.CONTROL;
				token.key =((char)car).ToString();
				if(token.key=="'")
				{
					// The control symbol \' carries two hex digits, so \'e9 gives the parameter
					// 233.
					String hex="";
					hex+=(char)rtf.Read();
					hex+=(char)rtf.Read();
					token.hasParam=true;
					token.param=Convert.ToInt32(hex,16);
				}
			}
			else
			{
				car=rtf.Peek();
		
				while(isLetter(car))
				{
					rtf.Read();
					key+=(char)car;
					car=rtf.Peek();
				}

				token.type=TOKEN_TYPE.KEYWORD ;
				token.key =key;

				// A digit or minus after the letters is the numeric parameter; \fs-24 gives key fs
				// and param -24.
				if(isDigit(car) || 	car==45)//45 ->'-'
				{
					token.hasParam =true;
					if(car==45)
					{
						negativo=true;
						rtf.Read();
					}
					car=rtf.Peek();
					while(isDigit(car))
					{
						rtf.Read();
						parametro+=(char)car;
						car=rtf.Peek();
					}
					
					parametroint=Convert.ToInt32(parametro, CultureInfo.InvariantCulture);
					
					if(negativo) parametroint=-parametroint;

					token.param=parametroint;
				}

				// One space after a control word only delimits it, so it is consumed and not kept
				// as text.
				if(car==32) //32-> ' '
					rtf.Read();
			}
		}

		void parseText(int car,RtfToken token)
		{
			int aux=car;
			StringBuilder str=new StringBuilder(((char)aux).ToString());

			// Peek leaves the stopping backslash or brace unread, so the next call returns it as
			// its own token.
			for(aux=rtf.Peek();aux!=92 && aux!=125 && aux!= 123 && aux!=EOF;aux=rtf.Peek())
			{
				rtf.Read();
				if(aux!=0 && aux!=13 && aux!=10 && aux!=9)
					str.Append((char)aux);
			}
			token.key =str.ToString();
		}
		
		bool isLower(int c)
		{
			return (c>=97 && c<=122);
		}

		bool isUpper(int c)
		{
			return (c>=65 && c<=90);
		}

		bool isLetter(int c)
		{
			return (isLower(c) || isUpper(c));
		}

		bool isDigit(int c)
		{
			return (c>=48 && c<=57);
		}
		/// <summary>
		/// Maps the Latin-1 codes of accented vowels and N with tilde to their characters; any
		/// other code gives an empty string.
		/// </summary>
		private string translateAnsiCode(int cod)
		// traduce los valores ansi que aparecen precedidos por \'
		{
			string res="";
			switch (cod){
				case 193: res="Á"; break;
				case 201: res="É"; break;
				case 205: res="Í"; break;
				case 209: res="Ñ"; break;
				case 211: res="Ó"; break;
				case 218: res="Ú"; break;
				case 225: res="á"; break;
				case 233: res="é"; break;
				case 237: res="í"; break;
				case 243: res="ó"; break;
				case 250: res="ú"; break;
				case 241: res="ñ"; break;
			}
			return res;
		}

	}
}
