/*
 * Splits text into tokens or search terms through the IEnumerator pattern: call MoveNext until it
 * returns false, and after each true call read the token or term and its position. TextTokenizer
 * cuts plain text at whitespace. HtmlTokenizer reads character nodes from an HtmlReader and
 * reports each word's position in the HTML source. TextTermParser cuts at any character that is
 * not a letter or digit and lowercases each term with the current culture.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

using Garviria.OnCourse.Web;

namespace Garviria.OnCourse
{
  /// <summary>
  /// This class is a simple tokenizer that splits a string into its white space separated 
  /// elements.
  /// </summary>
  public class TextTokenizer : ITokenizer, IEnumerator
  {
    private string fText;
    private string fToken;
    private int fStart;
    private int fEnd;
    
    /// <summary>
    /// Construct a TextTokenizer with the specified text.
    /// </summary>
    public TextTokenizer(string text)
    {
      fText = text;
      fStart = 0;
      fEnd = 0;
      fToken = string.Empty;
    }

    /// <summary>
    /// Gets the current token when used as an IEnumerator.
    /// </summary>
    public string Token
    {
      get { return fToken; }
    }

    /// <summary>
    /// Gets the index of the token within the text. 
    /// </summary>
    public int TokenIndex
    {
      get { return fStart; }
    }

    /// <summary>
    /// Gets the length of the token within the text.
    /// </summary>
    public int TokenLength
    {
      get { return fEnd - fStart; }
    }

    string[] ITokenizer.Alternates()
    {
      return null;
    }

    object IEnumerator.Current
    {
      get { return Token; }
    }

    /// <summary>
    /// Advance the token enumeration by one token.
    /// </summary>
    /// <returns>False, if there are no more tokens.</returns>
    public bool MoveNext()
    {
      // Resumes at the previous token's end, skips whitespace, then takes the next run of
      // non-whitespace. Example: for "  ab cd", the first token is "ab" at index 2 with length 2.
      // At the end it returns false with an empty token.
      fStart = fEnd;
      while(fStart < fText.Length && char.IsWhiteSpace(fText, fStart))
      {
        fStart++;
      }
      fEnd = fStart;
      while(fEnd < fText.Length && !char.IsWhiteSpace(fText, fEnd))
      {
        fEnd++;
      }

      fToken = fText.Substring(fStart, fEnd - fStart);
      return fToken.Length > 0;
    }

    /// <summary>
    /// Reset the token enumeration position back to the beginning.
    /// </summary>
    void IEnumerator.Reset()
    {
      fStart = 0;
      fEnd = 0;
      fToken = string.Empty;
    }
  }

  public class HtmlTokenizer : ITokenizer, IEnumerator
  {
    private string       fHtml;
    private HtmlReader   fReader;
    private int          fIndex;
    private int          fLength;
    private string       fToken;

    public HtmlTokenizer(string html)
    {
      fHtml = html;
      fReader = new HtmlReader(fHtml);
      fIndex = 0;
      fLength = 0;
      fToken = string.Empty;
    }
    
    public string Token
    {
      get { return fToken; }
    }

    public int TokenIndex
    {
      get { return fIndex; }
    }

    public int TokenLength
    {
      get { return fLength; }
    }

    string[] ITokenizer.Alternates()
    {
      return null;
    }

    object IEnumerator.Current
    {
      get { return Token; }
    }

    /// <summary>
    /// Appends Text and Entity characters until whitespace or any other node type ends the word.
    /// The node that ends the word is consumed. TokenIndex comes from the first node, and
    /// TokenLength sums NodeLength, so it can differ from Token.Length.
    /// </summary>
    public bool MoveNext()
    {
      StringBuilder sb = new StringBuilder();
      while(fReader.Read())
      {
        switch(fReader.NodeType)
        {
          case HtmlNodeType.Entity:
          case HtmlNodeType.Text:
            if (char.IsWhiteSpace(fReader.Char))
            {
              if(sb.Length > 0)
              {
                fToken = sb.ToString();
                return true;
              }
            }
            else
            {
              if(sb.Length == 0)
              {
                fIndex = fReader.NodeIndex;
                fLength = 0;
              }
              sb.Append(fReader.Char);
              fLength += fReader.NodeLength;
            }
            break;
          default:
            if(sb.Length > 0)
            {
              fToken = sb.ToString();
              return true;
            }
            break;
        }
      }

      // A word running to the end of the input is still returned.
      if(sb.Length > 0)
      {
        fToken = sb.ToString();
        return true;
      }

      return false;
    }

    void IEnumerator.Reset()
    {
      fReader = new HtmlReader(fHtml);
      fIndex = 0;
      fLength = 0;
      fToken = string.Empty;
    }
  }

  internal abstract class TermParser : IEnumerator
  {
    public abstract int TermIndex
    {
      get;
    }

    public abstract int TermLength
    {
      get;
    }

    public abstract string Term
    {
      get;
    }
    
    public abstract bool MoveNext();
    public abstract void Reset();

    /// <summary>
    /// Keeps only letters and digits, lowercased with the current culture. Example: "Don't!"
    /// becomes "dont".
    /// </summary>
    public static string Normalize(string term)
    {
      CultureInfo culture = CultureInfo.CurrentCulture;
      StringBuilder sb = new StringBuilder();
      for(int i = 0; i < term.Length; i++)
      {
        if(char.IsLetterOrDigit(term, i))
        {
          sb.Append(char.ToLower(term[i], culture));
        }
      }
      return sb.ToString();
    }

    public string[] Alternates()
    {
      return null;
    }

    object IEnumerator.Current
    {
      get { return Term; }
    }

    protected static string NormalizeNoCheck(string term)
    {
      return NormalizeNoCheck(term, CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Lowercases every character and removes nothing. Callers use it when the input is already
    /// only letters and digits.
    /// </summary>
    protected static string NormalizeNoCheck(string term, CultureInfo culture)
    {
      StringBuilder sb = new StringBuilder();
      for(int i = 0; i < term.Length; i++)
      {
        sb.Append(char.ToLower(term[i], culture));
      }
      return sb.ToString();
    }
  }

  internal class TextTermParser : TermParser
  {
    private string  fText;
    private int     fIndex;
    private int     fLength;
    private string  fTerm;

    public TextTermParser(string text)
    {
      fText = text;
      fIndex = 0;
      fLength = 0;
      fTerm = string.Empty;
    }

    public override int TermIndex
    {
      get { return fIndex; }
    }

    public override int TermLength
    {
      get { return fLength; }
    }

    public override string Term
    {
      get { return fTerm; }
    }

    /// <summary>
    /// Resumes after the previous term, skips characters that are not letters or digits, and takes
    /// the next alphanumeric run. Example: "Hello, World" yields "hello" (index 0, length 5), then
    /// "world" (index 7). At the end it returns false with an empty term.
    /// </summary>
    public override bool MoveNext()
    {
      int i = fIndex + fLength;
      while ( i < fText.Length && !char.IsLetterOrDigit(fText[i]) )
      {
        i++;
      }
      fIndex = i;
      while ( i < fText.Length && char.IsLetterOrDigit(fText[i]) )
      {
        i++;
      }
      fLength = i - fIndex;
      fTerm = NormalizeNoCheck(fText.Substring(fIndex, fLength), CultureInfo.CurrentCulture);
      return fTerm.Length > 0;
    }

    public override void Reset()
    {
      fIndex = 0;
      fLength = 0;
      fTerm = string.Empty;
    }
  }
}
