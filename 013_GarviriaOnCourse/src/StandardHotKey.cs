/*
 * Pairs a reserved key letter with the caption text it applies to. Text is null when only a key is
 * given, and both values can be changed after construction.
 */
namespace Garviria.OnCourse
{
  internal class StandardHotKey
  {
    private char fHotKey;
    private string fText;

    // Constructors
    public StandardHotKey(char hotKey, string text)
    {
      fHotKey = hotKey;
      fText = text;
    }
    public StandardHotKey(char hotKey)
    {
      fHotKey = hotKey;
    }

    // Properties
    public char HotKey
    {
      get
      {
        return fHotKey;
      }
      set
      {
        fHotKey = value;
      }
    }
    public string Text
    {
      get
      {
        return fText;
      }
      set
      {
        fText = value;
      }
    }
  }
}
