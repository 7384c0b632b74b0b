/*
 * Holds one learning objective as an id and a description. It reads and writes them as the two
 * attributes of a goc:objective element, the element name that LearningObjectives.Load looks for.
 */
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Garviria.OnCourse {
  /// <summary>
  /// A single learning objective.
  /// </summary>
  public class LearningObjective {
    string fId;
    string fDescription;

    /// <summary>
    /// Constructor.
    /// </summary>
    public LearningObjective()
      : this(string.Empty, string.Empty) { }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="description"></param>
    public LearningObjective(string id, string description) {
      fId = id;
      fDescription = description;
    }

    /// <summary>
    /// Id.
    /// </summary>
    public string Id {
      get {
        return fId;
      }
      set {
        fId = value;
      }
    }

    /// <summary>
    /// Description.
    /// </summary>
    public string Description {
      get {
        return fDescription;
      }
      set {
        fDescription = value;
      }
    }
    
    /// <summary>
    /// Empty LearningObjectives are those that have no id nor description.
    /// </summary>
    public bool IsEmpty {
      get {
        // Both fields null or empty make an objective empty; LearningObjectives drops such entries
        // when it loads and saves.
        return string.IsNullOrEmpty(fId) && string.IsNullOrEmpty(fDescription);
      }
    }
    
    /// <summary>
    /// Print.
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      // For id "2" and description "Read notes" this gives "(2) Read notes".
      return string.Format("({0}) {1}", fId, fDescription);
    }

    internal static LearningObjective Load(XmlReader xml) {
      LearningObjective lo = new LearningObjective();
      // Unknown attributes are ignored, and a missing attribute leaves its field as the empty
      // string set by the default constructor.
      while (xml.MoveToNextAttribute()) {
        switch (xml.Name) {
          case "id":
            lo.Id = xml.Value;
            break;
          case "description":
            lo.Description = xml.Value;
            break;
        }
      }
      xml.MoveToElement();
      // Returns the reader to the element and skips it whole, children included, so the caller's
      // loop resumes at the next sibling.
      xml.Skip();
      return lo;
    } // Load

    internal void Save(XmlWriter xml) {
      xml.WriteStartElement("goc:objective");
      xml.WriteAttributeString("id", fId);
      xml.WriteAttributeString("description", fDescription);
      xml.WriteEndElement();
    } // Save
  } // LearningObjective
}  // Garviria.OnCourse
