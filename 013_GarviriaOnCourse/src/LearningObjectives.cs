/*
 * Holds learning objectives in list order, adds lookup by id, and reads and writes them as a
 * goc:learningobjectives element that wraps goc:objective children. Load builds a new list and
 * hands each child to LearningObjective.Load, then drops empty objectives; Save also leaves empty
 * ones out. GetUniqueId proposes an id for an objective that no other entry uses, with the private
 * CheckKey class supplying the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Garviria.OnCourse {
  /// <summary>
  /// List of LearningObjectives.
  /// </summary>
  public class LearningObjectives : List<LearningObjective> {
    /// <summary>
    /// Constructor.
    /// </summary>
    public LearningObjectives() {
    }

    /// <summary>
    /// Indexed by.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public LearningObjective this[string id] {
      get {
        // A linear, case-sensitive scan that returns the first objective whose Id matches exactly,
        // or null when none does.
        foreach (LearningObjective obj in this) {
          if (obj.Id == id) {
            return obj;
          }
        }
        return null;
      }
    } // this[string]

    /// <summary>
    /// Load item from xml.
    /// </summary>
    /// <param name="xml"></param>
    public static LearningObjectives Load(XmlReader xml) {
      LearningObjectives lol = new LearningObjectives();
      // The container's attributes are passed over unread.
      while (xml.MoveToNextAttribute()) {
      }
      xml.MoveToElement();
      if (!xml.IsEmptyElement) {
        xml.Read();
        XmlSerializer tosser = new XmlSerializer(typeof(LearningObjective));
        // Each branch consumes a whole node or element, so the loop stops at the container's end
        // tag, which the Read below steps past.
        while (xml.NodeType != System.Xml.XmlNodeType.EndElement && !xml.EOF) {
          if (xml.NodeType == XmlNodeType.Element) {
            switch (xml.Name) {
              case "goc:objective":
                lol.Add(LearningObjective.Load(xml));
                break;
              default:
                xml.Skip();
                break;
            }
          } else {
            xml.Skip();
          }
        }
        xml.Read();
      } else {
        // An empty container has no end tag, so a single Read moves past it.
        xml.Read();
      }
      lol.FilterEmpty();
      return lol;
    } // Load

    /// <summary>
    /// Remove empty learning objectives.
    /// </summary>
    void FilterEmpty() {
      for (int i = 0; i < Count; i++) {
        if (this[i].IsEmpty) {
          RemoveAt(i);
          // Steps back so the item that RemoveAt shifted into slot i is also checked.
          i--;
        }
      }
    } // FilterEmpty

    /// <summary>
    /// Save.
    /// </summary>
    /// <param name="xml"></param>
    public void Save(XmlWriter xml) {
      xml.WriteStartElement("goc:learningobjectives");
      for (int i = 0; i < Count; i++) {
        if (!this[i].IsEmpty) {
          this[i].Save(xml);
        }
      }
      xml.WriteEndElement();
    } // Save

    /// <summary>
    /// Get a unique Id for one of our objectives.
    /// </summary>
    /// <param name="objective"></param>
    /// <returns></returns>
    public string GetUniqueId(LearningObjective objective) {
      if (string.IsNullOrEmpty(objective.Id)) {
        // Get max int Id and add 1
        int last = 0;
        ForEach(delegate(LearningObjective lo) {
          int temp = 0;
          // Ids that don't parse as integers count as 0. For ids "3", "intro" and "7" the result
          // is "8", and a list with no numeric ids gives "1".
          int.TryParse(lo.Id, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out temp);
          last = Math.Max(temp, last);
        });
        last++;
        return last.ToString(System.Globalization.CultureInfo.CurrentCulture);
      } else {
        // Check for entry in the list with the same ID
        string testId = objective.Id;
        int i = 0;
        // Appends _1, _2 and so on until no other entry uses the candidate. If other entries
        // already use "A" and "A_1", an objective with id "A" gets "A_2". The objective itself is
        // excluded, so it keeps its own id when nothing else shares it.
        while (!this.TrueForAll(new CheckKey(testId, objective).Unique)) {
          testId = string.Format(
              System.Globalization.CultureInfo.CurrentCulture,
              "{0}_{1}", objective.Id, ++i);
        }
        return testId;
      }
    } // GetUniqueId

    /// <summary>
    /// A key checker.
    /// </summary>
    private class CheckKey {
      private string fTestKey;
      private LearningObjective fExclude;

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="testKey"></param>
      /// <param name="exclude"></param>
      public CheckKey(string testKey, LearningObjective exclude) {
        fTestKey = testKey;
        fExclude = exclude;
      } // CheckKey

      /// <summary>
      /// Is unique.
      /// </summary>
      /// <param name="test"></param>
      /// <returns></returns>
      private bool IsUnique(LearningObjective test) {
        // A reference comparison, so only the very instance being named is exempt.
        if (test == fExclude) {
          return true;
        } else if (test.Id == fTestKey) {
          return false;
        }
        return true;
      }

      public Predicate<LearningObjective> Unique {
        get {
          return new Predicate<LearningObjective>(IsUnique);
        }
      }
    } // class CheckKey
  } // class LearningObjectives
} // namespace Garviria.OnCourse
