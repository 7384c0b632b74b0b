/*
 * Holds the shared settings and string logic for access keys: which letters may be keys, which
 * keys are reserved as standard keys for given captions, and which marker style to write.
 * SelectHotKey picks a letter for a caption. It tries the first letters of its words, then any
 * letter in it, then the first free letter of the valid set, always skipping letters already used
 * and every standard key. ApplyHotKey strips any marker in the chosen style with RemoveHotKey and
 * then writes the new one with AddHotKey. All state is static, so a change made through a setter
 * or AddStandardHotKey affects every later assignment.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Garviria.OnCourse
{
  /// <summary>
  /// Styles for writing a key into a caption. Culture is resolved to a concrete style by
  /// HotKeyAssignment.CultureFormat, and AddHotKey and RemoveHotKey leave the text unchanged if
  /// they are given Culture itself.
  /// </summary>
  public enum HotKeyFormat
  {
    Culture,
    /// <summary>
    /// An ampersand goes before the first word starting with the key, else before the first
    /// occurrence of the letter, else " (&amp;X)" is appended.
    /// </summary>
    Embedded,
    /// <summary>
    /// Like Embedded but without the word search, so the ampersand goes before the first occurrence
    /// of the letter.
    /// </summary>
    SimpleEmbedded,
    /// <summary>
    /// "Open (O)", with no ampersand written.
    /// </summary>
    BracketedSuffix,
    BracketedSuffixEmbedded,
    /// <summary>
    /// "(O) Open", with no ampersand written.
    /// </summary>
    BracketedPrefix,
    BracketedPrefixEmbedded
  }
  internal class HotKeyAssignmentBase
  {
    /// <summary>
    /// Returned by the selection and lookup methods to mean "no key"; callers compare against it.
    /// </summary>
    protected const char NullChar = '\0';

    /// <summary>
    /// The letters that may become keys, in the order GetNextUnusedHotKey tries them. IsValidHotKey
    /// upper-cases the candidate first, so it only matches upper-case entries.
    /// </summary>
    private static char[] sValidHotKeys = new char[] {
            'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O',
            'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z'};

    /// <summary>
    /// With Culture, HotKeyAssignment.CultureFormat picks the style from the UI language on every
    /// read.
    /// </summary>
    private static HotKeyFormat sFormat = HotKeyFormat.Culture;

    /// <summary>
    /// Starts empty, so no caption gets a standard key and no letter is reserved until entries are
    /// added.
    /// </summary>
    private static StandardHotKey[] sStandardHotKeys = new StandardHotKey[0];

    /// <summary>
    /// Setting this replaces the whole list. The Add methods build a new array each time rather
    /// than altering the current one.
    /// </summary>
    public static StandardHotKey[] StandardHotKeys
    {
      get
      {
        return sStandardHotKeys;
      }
      set
      {
        sStandardHotKeys = value;
      }
    }

    /// <summary>
    /// Appends a key for captions equal to text, ignoring case. The key letter is stored exactly as
    /// given, not upper-cased.
    /// </summary>
    public static void AddStandardHotKey(char hotKey, string text)
    {
      // Convert the standard hot key array to an ArrayList
      ArrayList array = new ArrayList(sStandardHotKeys);

      // Add the new standard hot key to the standard hot key ArrayList
      array.Add(new StandardHotKey(hotKey, text));

      // Convert the standard hot key ArrayList back to an array
      sStandardHotKeys = (StandardHotKey[])array.ToArray(typeof(StandardHotKey));
    }

    /// <summary>
    /// Appends a key with null Text. It matches no caption, but StandardHotKeyIndexOf still finds
    /// it, so the letter is withheld from automatic selection.
    /// </summary>
    public static void AddStandardHotKey(char hotKey)
    {
      // Convert the standard hot key array to an ArrayList
      ArrayList array = new ArrayList(sStandardHotKeys);

      // Add the new standard hot key to the standard hot key ArrayList
      array.Add(new StandardHotKey(hotKey));

      // Convert the standard hot key ArrayList back to an array
      sStandardHotKeys = (StandardHotKey[])array.ToArray(typeof(StandardHotKey));
    }

    public static void AddStandardHotKey(StandardHotKey standardHotKey)
    {
      // Convert the standard hot key array to an ArrayList
      ArrayList array = new ArrayList(sStandardHotKeys);

      // Add the new standard hot key to the standard hot key ArrayList
      array.Add(standardHotKey);

      // Convert the standard hot key ArrayList back to an array
      sStandardHotKeys = (StandardHotKey[])array.ToArray(typeof(StandardHotKey));
    }

    /// <summary>
    /// Parses a semicolon-separated list where each entry is a single key or "key:caption". For
    /// example, "O:OK;C:Cancel;H" adds keys for OK and Cancel and reserves H alone. Empty entries,
    /// such as the one after a trailing semicolon, are skipped. Entries are added as soon as they
    /// are parsed, so a bad entry throws after earlier ones are already in the list.
    /// </summary>
    public static void AddStandardHotKeys(string standardHotKeysList)
    {
      // Get the individual standard hot keys and text
      string[] standardHotKeys = standardHotKeysList.Split(';');

      // Add each standard hot key
      foreach (string standardHotKey in standardHotKeys)
      {
        // Ignore any empty elements
        if (standardHotKey == null || standardHotKey == string.Empty)
          continue;

        // Declare the variables we will need to parse
        // each element in the split array
        char hotKey;
        // Stays null unless characters follow the colon, and this decides which overload is called
        // at the end.
        string text = null;

        // Locate the position of the colon
        int colonIndex = standardHotKey.IndexOf(":");

        // No colon present; there is a single hot key
        // with optional text
        if (colonIndex == -1)
        {
          // Confirm the hot key is length 1
          if (standardHotKey.Length == 1)
          {
            hotKey = standardHotKey[0];
          }
          else
          {
            // An entry such as "OK", with no colon, is longer than one character and is rejected.
            throw new System.ArgumentException();
          }
        }
        // A colon was found
        else
        {
          // Confirm the colon is the first index, since
          // hot keys must be length 1, while text can
          // be anything.
          if (colonIndex == 1)
          {
            // An entry of just "a:" has length 2, so text stays null and the key is added only as
            // a reservation.
            hotKey = standardHotKey[0];

            // Grab the text if it exists
            if (standardHotKey.Length > 2)
            {
              // Text follows the colon, so ignore the first
              // two indexes, the hot key and the colon (ex. "a:OK")
              text = standardHotKey.Substring(2);
            }
          }
          else
          {
            // Rejects ":OK" (colon at index 0) and "OK:x" (colon at index 2).
            throw new System.ArgumentException();
          }
        }

        // Add the standard hot key now that we have parsed
        // all of the information
        if (text == null)
          AddStandardHotKey(hotKey);
        else
          AddStandardHotKey(hotKey, text);
      }
    }

    /// <summary>
    /// Returns the key of the first entry whose text equals the caption under invariant
    /// upper-casing, so "ok" matches an entry for "OK". List order decides between duplicates, and
    /// entries without text never match. The caption is compared whole, including any ampersand it
    /// contains.
    /// </summary>
    protected static char SelectStandardHotKey(string text)
    {
      // Look for a match on each standard hot key
      foreach (StandardHotKey standardHotKey in sStandardHotKeys)
      {
        // Ignore any empty string.
        if (standardHotKey.Text != null && standardHotKey.Text != string.Empty)
        {
          // If the text matches, we found a match.
          if (standardHotKey.Text.ToUpper(CultureInfo.InvariantCulture) == text.ToUpper(CultureInfo.InvariantCulture))
          {
            return standardHotKey.HotKey;
          }
        }
      }

      // No hot keys could be assigned with the standard
      // hot keys, so return the null char.
      return NullChar;
    }

    /// <summary>
    /// Returns the position of the first entry whose key equals hotKey exactly, case included.
    /// Callers only test the result against -1 to see whether a letter is reserved.
    /// </summary>
    protected static int StandardHotKeyIndexOf(char hotKey)
    {
      int index = 0;

      // Search for the index of the standard hot key
      // matching the specified hot key.
      foreach (StandardHotKey standardHotKey in sStandardHotKeys)
      {
        // If it matches, we found the index
        if (standardHotKey.HotKey == hotKey)
        {
          return index;
        }

        // Otherwise, keep track of the location
        index++;
      }

      // No match was found
      return -1;
    }

    /// <summary>
    /// Replacing this changes both which characters count as valid and the order in which
    /// GetNextUnusedHotKey tries them.
    /// </summary>
    public static char[] ValidHotKeys
    {
      get
      {
        return sValidHotKeys;
      }
      set
      {
        sValidHotKeys = value;
      }
    }

    public static HotKeyFormat Format
    {
      get
      {
        return sFormat;
      }
      set
      {
        sFormat = value;
      }
    }

    /// <summary>
    /// Upper-cases with the invariant culture first, so "e" is valid whenever "E" is in the table.
    /// </summary>
    protected static bool IsValidHotKey(char hotKey)
    {
      hotKey = Char.ToUpper(hotKey, CultureInfo.InvariantCulture);
      return (Array.IndexOf(sValidHotKeys, hotKey) > -1);
    }

    /// <summary>
    /// Picks a letter in three passes, each skipping letters in assignedCharacters and all standard
    /// keys. Example: "Save As" with S used gives A from the word starts; with S and A used, the
    /// character scan gives V. If no letter of the caption is free, the first free valid key is
    /// returned even though it is not in the text. The result is upper case, or NullChar for a
    /// blank caption or when every key is taken.
    /// </summary>
    protected static char SelectHotKey(string text, ArrayList assignedCharacters)
    {
      // If the string is empty, return null char.
      if (text.Trim().Length == 0)
      {
        return NullChar;
      }

      // First see if the first character of any word can be
      // assigned as the hot key.  Start at the beginning of
      // the string.
      string[] words = text.Split(new char[] { ' ', ',', '.', '/', ':', ';' });
      // Consecutive separators, as in "File, Open", produce empty words, which are skipped.
      foreach (string word in words)
      {
        // Skip empty strings
        if (String.IsNullOrEmpty(word))
        {
          continue;
        }

        // Get the character to see if it can be assigned
        char hotKey = Char.ToUpper(word[0], CultureInfo.InvariantCulture);

        // If the hot key is valid, has not yet been assigned, is not assigned
        // by the standard hot keys, then we have found an unused hot key.
        if (IsValidHotKey(hotKey) && assignedCharacters.IndexOf(hotKey) == -1 && StandardHotKeyIndexOf(hotKey) == -1)
        {
          // Returned upper case, matching how assignedCharacters is filled.
          return hotKey;
        }
      }

      // Next, look for any character inside the string that could be
      // assigned as the hot key.  Start at the beginning of
      // the string.
      foreach (char ch in text)
      {
        // Get the character to see if it can be assigned
        char hotKey = Char.ToUpper(ch, CultureInfo.InvariantCulture);

        // If the hot key is valid, has not yet been assigned, is not assigned
        // by the standard hot keys, then we have found an unused hot key.
        if (IsValidHotKey(hotKey) && assignedCharacters.IndexOf(hotKey) == -1 && StandardHotKeyIndexOf(hotKey) == -1)
        {
          return hotKey;
        }
      }

      // No potential hot key was found, so return the
      // next available hot key.
      return GetNextUnusedHotKey(assignedCharacters);
    }

    /// <summary>
    /// Walks ValidHotKeys in table order and returns the first letter neither used nor reserved.
    /// With A and B used and no standard keys the result is C; once all letters are taken it is
    /// NullChar.
    /// </summary>
    protected static char GetNextUnusedHotKey(ArrayList assignedCharacters)
    {
      // If there are no more valid hot keys, return the null char.
      foreach (char hotKey in ValidHotKeys)
      {
        // If the current hot key isn't already assigned or reserved by
        // a standard hot key, then we can return it as the next hot key.
        if (assignedCharacters.IndexOf(hotKey) == -1 && StandardHotKeyIndexOf(hotKey) == -1)
        {
          return hotKey;
        }
      }

      return NullChar;
    }

    /// <summary>
    /// Strips any marker already written in this style before adding the new one. Re-keying
    /// "&amp;File" with F in Embedded style gives "&amp;File"; without the strip, the word search
    /// fails on "&amp;File" and the letter search gives "&amp;&amp;File".
    /// </summary>
    protected static string ApplyHotKey(string text, char hotKey, HotKeyFormat format)
    {
      text = RemoveHotKey(text, format);
      return AddHotKey(text, hotKey, format);
    }

    /// <summary>
    /// Removes one marker in the given style and returns the rest. Text without a recognisable
    /// marker, and the Culture style, come back unchanged.
    /// </summary>
    protected static string RemoveHotKey(string text, HotKeyFormat format)
    {
      switch (format)
      {
        case HotKeyFormat.BracketedPrefix:
          // Locate the string "(_) "
          if (text.Length > 3 && text[0] == '(' && text[2] == ')')
          {
            // Example "(O) Open": the first three characters are dropped, and TrimStart with an
            // empty array trims the leading whitespace, giving "Open".
            text = text.Substring(3).TrimStart(new char[0]);
          }
          break;
        case HotKeyFormat.BracketedPrefixEmbedded:
          // Locate the string "(&_) "
          if (text.Length > 4 && text[0] == '(' && text[1] == '&' && text[3] == ')')
          {
            // Example "(&O) Open": four characters are dropped, then the leading space is trimmed.
            text = text.Substring(4).TrimStart(new char[0]);
          }
          break;
        case HotKeyFormat.BracketedSuffix:
          // Locate the string " (_)"
          if (text.Length > 3 && text[text.Length - 3] == '(' && text[text.Length - 1] == ')')
          {
            // Example "Open (O)": the last three characters are removed, and TrimEnd drops the
            // space before them, giving "Open".
            text = text.Substring(0, text.Length - 3).TrimEnd(new char[0]);
          }
          break;
        case HotKeyFormat.BracketedSuffixEmbedded:
          // Locate the string " (&_)"
          if (text.Length > 4 && text[text.Length - 4] == '(' && text[text.Length - 3] == '&' && text[text.Length - 1] == ')')
          {
            // Example "Open (&O)": the last four characters and the trailing space are removed.
            text = text.Substring(0, text.Length - 4).TrimEnd(new char[0]);
          }
          break;
        // Only the first ampersand that marks a key is removed. Doubled ampersands, a final one
        // and one before a space are kept. Example "A && B &Cd": the pair at 2 and 3 is passed
        // over and the one before C is removed, giving "A && B Cd".
        case HotKeyFormat.Embedded:
        case HotKeyFormat.SimpleEmbedded:
          // Locate first valid '&'
          int startIndex = 0;
          int ampersandPos;

          // Keep doing this until nothing is found.
          while ((ampersandPos = text.IndexOf("&", startIndex)) > -1)
          {
            // Make sure we aren't at the end of the string, and that
            // the next character isn't another ampersand, which is the
            // escape character for an ampersand.
            if (ampersandPos < text.Length - 1 && text[ampersandPos + 1] != '&' && ((ampersandPos == 0) || text[ampersandPos - 1] != '&'))
            {
              // We don't want to count a false ampersand that is
              // not part of a hot key sequence.  We confirm this by
              // checking to see if the next character is a space.
              // An ampersand can be the hot key if it's used like "C&#", or
              // a control sequence.  If an ampersand appears in the text
              // by mistake, like "Fruit & Nut" it won't be counted, since
              // the dev really wanted them to be adjacent.
              if (text[ampersandPos + 1] != ' ')
              {
                // Remove the ampersand and return the modified string
                return string.Concat(text.Substring(0, ampersandPos), text.Substring(ampersandPos + 1));
              }
            }

            // Increment the start index to the next character
            startIndex = ampersandPos + 1;
          }
          break;
      }

      return text;
    }

    /// <summary>
    /// Writes the marker for hotKey in the given style. hotKey is expected in upper case, since the
    /// Embedded search compares it against upper-cased text. Culture matches no case, so the text
    /// is returned unchanged.
    /// </summary>
    protected static string AddHotKey(string text, char hotKey, HotKeyFormat format)
    {
      bool added;

      switch (format)
      {
        case HotKeyFormat.Embedded:
        case HotKeyFormat.SimpleEmbedded:
          added = false;

          // Microsoft style the character somewhere
          // within the first word that begins with the
          // character, if possible.
          if (format == HotKeyFormat.Embedded)
          {
            // Example "Save As" with A: Embedded marks the word "As" to give "Save &As".
            // SimpleEmbedded skips this step and marks the first A found, giving "S&ave As".
            string[] words = text.Split(new char[] { ' ', ',', '.', '/', ':', ';' });
            int wordStart = 0;
            foreach (string word in words)
            {
              int wordIndex = wordStart;
              wordStart += word.Length + 1;
              if (string.IsNullOrEmpty(word))
              {
                continue;
              }

              char firstChar = Char.ToUpper(word[0], CultureInfo.InvariantCulture);

              // If the current word begins with the character, then
              // insert the ampersand before that word.
              if (firstChar == hotKey)
              {
                int index = wordIndex;
                text = string.Concat(text.Substring(0, index), "&", text.Substring(index));
                added = true;
                break;
              }
            }
          }

          // Always reached for SimpleEmbedded, and for Embedded when no word starts with the key.
          if (!added)
          {
            // Microsoft style the hot key by inserting the ampersand
            // before the next occuring character, or if we can't avoid
            // the embedded strategy, place a bracketed suffix at the end
            // with the embedded ampersand.
            int hotKeyIndex = text.ToUpper(CultureInfo.InvariantCulture).IndexOf(hotKey);

            // Place the " (&_)" string at the end of the original text
            if (hotKeyIndex == -1)
            {
              // Example "Print" with Q: the text has no Q, so the result is "Print (&Q)".
              text = string.Concat(text, " (&", hotKey, ")");
            }
            // Insert the ampersand before the character
            else
            {
              text = string.Concat(text.Substring(0, hotKeyIndex), "&", text.Substring(hotKeyIndex));
            }
          }

          break;

        // Example "Open" with O gives "Open (O)"; BracketedSuffixEmbedded below gives "Open (&O)".
        case HotKeyFormat.BracketedSuffix:
          // Put the "(_)" string at the end of the text
          text = string.Concat(text, " (", hotKey, ")");
          break;

        case HotKeyFormat.BracketedSuffixEmbedded:
          // Put the "(&_)" string at the end of the text
          text = string.Concat(text, " (&", hotKey, ")");
          break;

        // Example "Open" with O gives "(O) Open"; the embedded variant below gives "(&O) Open".
        case HotKeyFormat.BracketedPrefix:
          // Put the "(_) " string at the beginning of the text
          text = string.Concat("(", hotKey, ") ", text);
          break;

        case HotKeyFormat.BracketedPrefixEmbedded:
          // Put the "(&_) " string at the beginning of the text
          text = string.Concat("(&", hotKey, ") ", text);
          break;
      }

      return text;
    }
  }
}
