/*
 * Models one item node of a course organization tree and reads and writes it as XML. Load reads an
 * item element's attributes and children from an XmlReader, building nested child items
 * recursively, and Save writes them back in a fixed element order. Setters raise PropertyChanged
 * only when a value really changes, and the item forwards Description and learning-resource-type
 * changes from its current Metadata so bound views refresh. The assignment, gradable and hidden
 * flags are strings kept in Metadata.LearningResourceTypes, and "hidden in memory" is a pair of
 * in-memory sequencing precondition rules. The visible-index helpers skip children that are
 * invisible or hidden in memory, so a view can map the positions it shows to real child indexes.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Specialized;

namespace Garviria.OnCourse.Scorm {
    [DebuggerDisplay("Id = {fId}")]
    public class Item : INotifyPropertyChanged {
        private string fId = string.Empty;
        private Item fParent = null;
        private string fTitle = string.Empty;
        private bool fIsVisible = true;
        private string fParameters = string.Empty;
        private Sequencing fSequencing = new Sequencing();
        private ObservableCollection<Item> fItems = new ObservableCollection<Item>();
        /// <summary>
        /// Filled from the identifierref attribute during Load; Save never writes this field and
        /// writes fResource.Id instead.
        /// </summary>
        internal string fIdentifierRef = string.Empty;
        private Resource fResource = null;
        private Metadata fMetadata = null;
        private string fDataFromLMS;
        private TimeLimitAction fTimeLimitAction = new TimeLimitAction();
        /// <summary>
        /// NaN means no completion threshold is set; Save omits the completionThreshold element
        /// while it is NaN.
        /// </summary>
        private float fCompletionThreshold = float.NaN;
        private Presentation fPresentation = new Presentation();
        private Resource fAssignmentTemplate = null;

        /// <summary>
        /// Assigning through the Metadata property, not the field, subscribes the change handlers;
        /// IsAssignment, IsGradable, IsHiddenFromStudent and AssignmentTemplate dereference
        /// fMetadata and depend on it being non-null.
        /// </summary>
        public Item() {
            Metadata = new Metadata();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName) {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// A null property name, which under INotifyPropertyChanged means every property changed,
        /// is also passed on as a Description change.
        /// </summary>
        private void fMetadata_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName == null || e.PropertyName == "Description") {
                NotifyPropertyChanged("Description");
            }
        }

        /// <summary>
        /// All three flags are computed from this collection, so any add, remove or reset may
        /// change any of them and all three are raised.
        /// </summary>
        private void LearningResourceTypes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            NotifyPropertyChanged("IsHiddenFromStudent");
            NotifyPropertyChanged("IsGradable");
            NotifyPropertyChanged("IsAssignment");
        }

        /// <summary>
        /// Expects the reader on an item start element and leaves it just past that element's end.
        /// A bad attribute value is traced and skipped so parsing goes on: isvisible="yes" makes
        /// XmlConvert.ToBoolean throw a FormatException, which is logged, and fIsVisible keeps its
        /// default of true.
        /// </summary>
        internal void Load(XmlReader xml) {
            for(; xml.MoveToNextAttribute();) {
                try {
                    switch(xml.Name) {
                        case "identifier":
                            fId = xml.Value;
                            break;
                        case "identifierref":
                            fIdentifierRef = xml.Value;
                            break;
                        case "isvisible":
                            fIsVisible = XmlConvert.ToBoolean(xml.Value);
                            break;
                        case "parameters":
                            fParameters = xml.Value;
                            break;
                    }
                } catch(FormatException fe) {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", new object[] { xml.ToString(), fe }));
                } catch(ArgumentException ae) {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", new object[] { xml.ToString(), ae }));
                }
            }
            // Returns from the last attribute to the element node, so IsEmptyElement below refers
            // to the element itself.
            xml.MoveToElement();
            if(!xml.IsEmptyElement) {
                xml.Read();
                // Children go into a fresh collection that replaces fItems only when at least one
                // was read, so an item without child items keeps its existing collection; a
                // replacement is a new instance, and handlers attached to the earlier Items
                // collection are not carried over.
                ObservableCollection<Item> items = new ObservableCollection<Item>();
                // Each case consumes its whole element (by a nested Load or by Skip), so this loop
                // sees only direct children and stops at the item's own end tag; whitespace and
                // comments fall to the else branch.
                for(; (xml.NodeType != XmlNodeType.EndElement) && !xml.EOF;) {
                    if(xml.NodeType == XmlNodeType.Element) {
                        switch(xml.Name) {
                            case "title":
                                // For non-empty titles, Read moves onto the text node,
                                // ReadContentAsString consumes the text up to the end tag, and
                                // Skip steps past that end tag; an empty title element is skipped
                                // and fTitle keeps its value.
                                if(!xml.IsEmptyElement) {
                                    xml.Read();
                                    fTitle = xml.ReadContentAsString();
                                    xml.Skip();
                                    break;
                                }
                                xml.Skip();
                                break;
                            case "metadata":
                                // The new Metadata goes through the property setter so the change
                                // handlers move from the old metadata to it.
                                Metadata metadata = new Metadata();
                                metadata.Load(xml);
                                Metadata = metadata;
                                break;
                            case "item":
                                Item child = new Item();
                                child.Load(xml);
                                items.Add(child);
                                break;
                            case "resource":
                                // A resource element nested inside the item is parsed straight
                                // into fResource.
                                Resource resource = new Resource();
                                resource.Load(xml);
                                fResource = resource;
                                break;
                            // Both spellings of the element name are accepted; the same holds for
                            // dataFromLMS below.
                            case "adlcp:timelimitaction":
                            case "adlcp:timeLimitAction":
                                TimeLimitAction timeLimitAction = new TimeLimitAction();
                                timeLimitAction.Load(xml);
                                fTimeLimitAction = timeLimitAction;
                                break;
                            case "adlcp:datafromlms":
                            case "adlcp:dataFromLMS":
                                if(!xml.IsEmptyElement) {
                                    xml.Read();
                                    fDataFromLMS = xml.ReadContentAsString();
                                }
                                xml.Skip();
                                break;
                            case "adlcp:completionThreshold":
                                xml.Read();
                                // ReadContentAsFloat parses the text as an XML float, for example
                                // "0.75".
                                fCompletionThreshold = xml.ReadContentAsFloat();
                                xml.Skip();
                                break;
                            case "imsss:sequencing":
                                Sequencing sequencing = new Sequencing();
                                sequencing.Load(xml);
                                fSequencing = sequencing;
                                break;
                            case "adlnav:presentation":
                                Presentation presentation = new Presentation();
                                presentation.Load(xml);
                                fPresentation = presentation;
                                break;
                            default:
                                xml.Skip();
                                break;
                        }
                    } else {
                        xml.Skip();
                    }
                }
                if(items.Count > 0) {
                    fItems = items;
                }
                // Consumes the item's end tag so the caller's loop resumes at the next sibling.
                xml.Read();
            } else {
                // An empty element has no end tag, so one Read moves past it.
                xml.Read();
            }
            // One all-properties notification after the whole load instead of one per field.
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Writes children in this order: title, metadata, timeLimitAction, dataFromLMS,
        /// completionThreshold, nested items, sequencing, presentation; canonical is passed on to
        /// the metadata and to every child item.
        /// </summary>
        internal void Save(XmlTextWriter writer, bool canonical) {
            writer.WriteStartElement("item");
            writer.WriteAttributeString("identifier", fId);
            // identifierref is written only for a leaf item with a resource, and parameters only
            // together with it, so an item that has both children and a resource writes neither.
            if(fResource != null && fItems.Count == 0) {
                writer.WriteAttributeString("identifierref", fResource.Id);
                if(!String.IsNullOrEmpty(fParameters)) {
                    writer.WriteAttributeString("parameters", fParameters);
                }
            }
            // Visible is the default, so the attribute appears only when it is false.
            if(!fIsVisible) {
                writer.WriteAttributeString("isvisible", "false");
            }
            writer.WriteElementString("title", fTitle);
            if(fMetadata != null) {
                fMetadata.Save(writer, canonical);
            }
            if(fTimeLimitAction != null) {
                fTimeLimitAction.Save(writer);
            }
            if(!String.IsNullOrEmpty(fDataFromLMS)) {
                writer.WriteElementString("adlcp:dataFromLMS", fDataFromLMS);
            }
            if(!Single.IsNaN(fCompletionThreshold)) {
                // InvariantCulture keeps the decimal point, so 0.8 is written as "0.8" in every
                // locale.
                writer.WriteElementString("adlcp:completionThreshold", fCompletionThreshold.ToString(CultureInfo.InvariantCulture));
            }
            foreach(Item item in fItems) {
                item.Save(writer, canonical);
            }
            if(fSequencing != null) {
                fSequencing.Save(writer);
            }
            if(fPresentation != null) {
                fPresentation.Save(writer);
            }
            writer.WriteEndElement();
        }

        public string Id {
            get {
                return fId;
            }
            set {
                if(fId != value) {
                    fId = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        public Item Parent {
            get {
                return fParent;
            }
            set {
                if(fParent != value) {
                    fParent = value;
                    NotifyPropertyChanged("Parent");
                }
            }
        }

        public string Title {
            get {
                return fTitle;
            }
            set {
                if(fTitle != value) {
                    fTitle = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Reads as an empty string when there is no metadata; the setter first creates metadata
        /// through the Metadata property so the handlers are attached.
        /// </summary>
        public string Description {
            get {
                if(fMetadata != null) {
                    return fMetadata.Description;
                } else {
                    return string.Empty;
                }
            }
            set {
                if(fMetadata == null) {
                    Metadata = new Metadata();
                }
                if(fMetadata.Description != value) {
                    fMetadata.Description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public bool IsVisible {
            get {
                return fIsVisible;
            }
            set {
                if(fIsVisible != value) {
                    fIsVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        public string Parameters {
            get {
                return fParameters;
            }
            set {
                if(fParameters != value) {
                    fParameters = value;
                    NotifyPropertyChanged("Parameters");
                }
            }
        }

        public Resource Resource {
            get {
                return fResource;
            }
            set {
                if(fResource != value) {
                    fResource = value;
                    NotifyPropertyChanged("Resource");
                }
            }
        }

        public Sequencing Sequencing {
            get {
                return fSequencing;
            }
            set {
                if(fSequencing != value) {
                    fSequencing = value;
                    NotifyPropertyChanged("Sequencing");
                }
            }
        }

        public ObservableCollection<Item> Items {
            get {
                return fItems;
            }
        }

        /// <summary>
        /// The setter detaches both handlers from the old metadata before attaching them to the new
        /// one, so the item listens to exactly one metadata object; value must be non-null because
        /// the subscription lines dereference it.
        /// </summary>
        public Metadata Metadata {
            get {
                return fMetadata;
            }
            set {
                if(fMetadata != value) {
                    if(fMetadata != null) {
                        fMetadata.PropertyChanged -= new PropertyChangedEventHandler(fMetadata_PropertyChanged);
                        fMetadata.LearningResourceTypes.CollectionChanged -= new NotifyCollectionChangedEventHandler(LearningResourceTypes_CollectionChanged);
                    }
                    fMetadata = value;
                    fMetadata.PropertyChanged += new PropertyChangedEventHandler(fMetadata_PropertyChanged);
                    fMetadata.LearningResourceTypes.CollectionChanged += new NotifyCollectionChangedEventHandler(LearningResourceTypes_CollectionChanged);
                    NotifyPropertyChanged("Metadata");
                }
            }
        }

        public TimeLimitAction TimeLimitAction {
            get {
                return fTimeLimitAction;
            }
            set {
                if(fTimeLimitAction != value) {
                    fTimeLimitAction = value;
                    NotifyPropertyChanged("TimeLimitAction");
                }
            }
        }

        public string DataFromLMS {
            get {
                return fDataFromLMS;
            }
            set {
                if(fDataFromLMS != value) {
                    fDataFromLMS = value;
                    NotifyPropertyChanged("DataFromLMS");
                }
            }
        }

        /// <summary>
        /// Values outside 0.0 to 1.0 throw an ArgumentException, so 1.5 is rejected while 0.0 and
        /// 1.0 are accepted.
        /// </summary>
        public float CompletionThreshold {
            get {
                return fCompletionThreshold;
            }
            set {
                if(value < 0.0 || value > 1.0) {
                    throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "The CompletionThreshold must be between 0.0 and 1.0: {0}", new object[] { value }), "value");
                }
                if(fCompletionThreshold != value) {
                    fCompletionThreshold = value;
                    NotifyPropertyChanged("CompletionThreshold");
                }
            }
        }

        public Presentation Presentation {
            get {
                return fPresentation;
            }
            set {
                if(fPresentation != value) {
                    fPresentation = value;
                    NotifyPropertyChanged("Presentation");
                }
            }
        }

        /// <summary>
        /// Tag strings stored in Metadata.LearningResourceTypes to mark the three flags below.
        /// </summary>
        private static readonly string ASSIGNMENT_TYPE = "assignment";
        private static readonly string GRADABLE_TYPE = "gradable";
        private static readonly string HIDDEN_FROM_STUDENT_TYPE = "hidden";

        /// <summary>
        /// The setter adds the tag only when it is absent and removes it only when it is present,
        /// so the collection never holds it twice; listeners learn of the change through
        /// LearningResourceTypes_CollectionChanged, not through a direct notification here.
        /// </summary>
        public bool IsAssignment {
            get { return fMetadata.LearningResourceTypes.Contains(ASSIGNMENT_TYPE); }
            set {
                if(value && !fMetadata.LearningResourceTypes.Contains(ASSIGNMENT_TYPE)) {
                    fMetadata.LearningResourceTypes.Add(ASSIGNMENT_TYPE);
                } else if(!value && fMetadata.LearningResourceTypes.Contains(ASSIGNMENT_TYPE)) {
                    fMetadata.LearningResourceTypes.Remove(ASSIGNMENT_TYPE);
                }
            }
        }

        /// <summary>
        /// Same add-if-absent, remove-if-present pattern as IsAssignment, using the gradable tag.
        /// </summary>
        public bool IsGradable {
            get { return fMetadata.LearningResourceTypes.Contains(GRADABLE_TYPE); }
            set {
                if(value && !fMetadata.LearningResourceTypes.Contains(GRADABLE_TYPE)) {
                    fMetadata.LearningResourceTypes.Add(GRADABLE_TYPE);
                } else if(!value && fMetadata.LearningResourceTypes.Contains(GRADABLE_TYPE)) {
                    fMetadata.LearningResourceTypes.Remove(GRADABLE_TYPE);
                }
            }
        }

        /// <summary>
        /// Same pattern again, using the hidden tag.
        /// </summary>
        public bool IsHiddenFromStudent {
            get { return fMetadata.LearningResourceTypes.Contains(HIDDEN_FROM_STUDENT_TYPE); }
            set {
                if(value && !fMetadata.LearningResourceTypes.Contains(HIDDEN_FROM_STUDENT_TYPE)) {
                    fMetadata.LearningResourceTypes.Add(HIDDEN_FROM_STUDENT_TYPE);
                } else if(!value && fMetadata.LearningResourceTypes.Contains(HIDDEN_FROM_STUDENT_TYPE)) {
                    fMetadata.LearningResourceTypes.Remove(HIDDEN_FROM_STUDENT_TYPE);
                }
            }
        }

        /// <summary>
        /// True when the first child is invisible, which is the child IsStub reports as a stub.
        /// </summary>
        public bool HasStub {
            get {
                return (Items.Count > 0) && !Items[0].IsVisible;
            }
        }

        /// <summary>
        /// A stub is an invisible item in first position under its parent; an item without a Parent
        /// counts as a stub whenever it is invisible. Parent.Items[0] assumes this item is inside
        /// its parent's Items.
        /// </summary>
        public bool IsStub {
            get {
                if(Parent != null) {
                    return !IsVisible && (Parent.Items[0] == this);
                } else {
                    return !IsVisible;
                }
            }
        }

        /// <summary>
        /// Tests only IsVisible, not IsStub, so any invisible item, even one that is not its
        /// parent's first child, reports its parent's title, or organizationTitle at the top level.
        /// </summary>
        public string GetLogicalTitle(string organizationTitle) {
            if(!IsVisible) {
                if(fParent != null) {
                    return fParent.Title;
                } else {
                    return organizationTitle;
                }
            }
            return Title;
        }

        /// <summary>
        /// Unlike GetLogicalTitle, this checks IsStub, so an invisible item that is not its
        /// parent's first child keeps its own Id.
        /// </summary>
        public string GetLogicalId(string organizationId) {
            if(IsStub) {
                if(fParent != null) {
                    return fParent.Id;
                } else {
                    return organizationId;
                }
            }
            return Id;
        }

        /// <summary>
        /// For a top-level stub there is no parent item, so a temporary Item is built from the
        /// organization's id, title, description, metadata and items; other items are returned as
        /// they are.
        /// </summary>
        public Item GetLogicalItem(Organization organization) {
            if(IsStub) {
                if(fParent != null) {
                    return fParent;
                } else {
                    Item temp = new Item();
                    temp.Id = organization.Id;
                    temp.Title = organization.Title;
                    temp.Description = organization.Metadata.Description;
                    // Assigning the field directly bypasses the Metadata setter, so the temporary
                    // item shares the organization's metadata without subscribing to its events.
                    temp.fMetadata = organization.Metadata;
                    ItemCollectionUtil.ItemsAddRange(temp.Items, organization.Items);
                    return temp;
                }
            }
            return this;
        }

        /// <summary>
        /// The template's Href is mirrored in Metadata.Locations: the setter removes the old
        /// template's href (only when Locations is not empty) and adds the new one, so setting the
        /// same template twice ends with one entry.
        /// </summary>
        public Resource AssignmentTemplate {
            get {
                return fAssignmentTemplate;
            }
            set {
                if(fAssignmentTemplate != null && fMetadata.Locations.Count > 0) {
                    fMetadata.Locations.Remove(fAssignmentTemplate.Href);
                }
                fAssignmentTemplate = value;
                if(fAssignmentTemplate != null) {
                    fMetadata.Locations.Add(fAssignmentTemplate.Href);
                }
            }
        }

        /// <summary>
        /// Appends the item's parameters as a query string. With fParameters "?a=1" the leading '?'
        /// and '&amp;' are stripped to "a=1", so "page.html" becomes "page.html?a=1" and
        /// "page.html?x=2" becomes "page.html?x=2&amp;a=1". Parameters starting with '#' are
        /// appended only when the URL has neither '#' nor '?', giving "page.html?#top"; otherwise
        /// the uri is returned unchanged.
        /// </summary>
        public Uri AddParameters(Uri uri) {
            if(!String.IsNullOrEmpty(fParameters)) {
                string parameters = fParameters;
                while((parameters.Length > 0 && (parameters[0] == '?' || parameters[0] == '&'))) {
                    parameters = parameters.Substring(1);
                }
                if(parameters.Length > 0) {
                    string url = uri.OriginalString;
                    if((parameters[0] != '#') || (!url.Contains("#") && !url.Contains("?"))) {
                        if(url.Contains("?")) {
                            url = url + "&";
                        } else {
                            url = url + "?";
                        }
                        url = url + parameters;
                        uri = new Uri(url, UriKind.RelativeOrAbsolute);
                    }
                }
            }
            return uri;
        }

        /// <summary>
        /// Returns false when id matches this item's id or any descendant's, ignoring case, so
        /// "ITEM1" clashes with "Item1"; true means the id is free.
        /// </summary>
        public bool IsValidId(string id) {
            return IsValidId(id, true);
        }

        /// <summary>
        /// With recursive false only this item's own id is compared; with true the whole subtree
        /// below it is searched too.
        /// </summary>
        public bool IsValidId(string id, bool recursive) {
            string lowerId = fId.ToLowerInvariant();
            if(lowerId == id.ToLowerInvariant()) {
                return false;
            }
            if(recursive && (fItems.Count > 0)) {
                return IsValidId(id, fItems);
            }
            return true;
        }

        /// <summary>
        /// Checks a whole item tree depth first and returns false at the first item whose id
        /// clashes.
        /// </summary>
        public static bool IsValidId(string id, ObservableCollection<Item> items) {
            List<string> usedIds = new List<string>();
            return IsValidId(id, items, usedIds);
        }

        private static bool IsValidId(string id, ObservableCollection<Item> items, List<string> usedIds) {
            foreach(Item item in items) {
                if(!item.IsValidId(id, false)) {
                    return false;
                }
                usedIds.Add(item.Id.ToLowerInvariant());
                if(item.Items.Count > 0) {
                    if(!IsValidId(id, item.Items, usedIds)) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Counts children that are visible and not hidden in memory, the same test the two index
        /// helpers below use, so these three must be changed together.
        /// </summary>
        public int VisibleChildCount {
            get {
                int count = 0;

                for (int i = 0; i < fItems.Count; i++)
                {
                    if (fItems[i].IsVisible && !fItems[i].GetIsHiddenInMemory()) count++;
                }

                return count;
            }
        }

        /// <summary>
        /// Finds the actual child index from a visible index.
        /// </summary>
        /// <param name="i">Visible index</param>
        /// <returns>Actual child index</returns>
        public int GetChildIndexFromVisibleIndex(int i) {
            // Walks the children, counting only eligible ones until the count reaches i. For
            // children [hidden, shown, shown] and i = 1, j = 1 gives visibleIndex 0 and j = 2
            // gives 1, so 2 is returned; a negative i or one past the last eligible child runs the
            // loop out and gives -1.
            int j = 0;
            int visibleIndex = -1;
            while (j < fItems.Count) {
                if (fItems[j].IsVisible && !fItems[j].GetIsHiddenInMemory())
                {
                    visibleIndex++;
                    if (visibleIndex == i) break;
                }
                j++;
            }
            if (j == fItems.Count) {
                return -1;
            }
            return j;
        }

        /// <summary>
        /// Searches forward from i, including i itself, for the first eligible child. For children
        /// [shown, hidden, shown], i = 1 returns 2 and i = 0 returns 0; -1 comes back when nothing
        /// from i onward is eligible or i is past the end.
        /// </summary>
        public int GetNextVisibleChildIndexFrom(int i)
        {
            int outIndex = -1;

            if (i < 0) return outIndex; // Nothing currently selected, can't do anything.

            for (int j = i; j < fItems.Count; j++)
            {
                if (fItems[j].IsVisible && !fItems[j].GetIsHiddenInMemory())
                {
                    outIndex = j;
                    break;
                }
            }

            return outIndex;
        }

        /// <summary>
        /// Gets whether the item is hidden in memory or not.
        /// </summary>
        /// <returns>Whether the item is hidden in memory or not.</returns>
        public bool GetIsHiddenInMemory()
        {
            // Sequencing must be non-null here; Load and the constructor always set one.
            List < SequencingRule > rules = this.Sequencing.Rules;

            bool skip = false;
            bool hide = false;

            foreach (SequencingRule rule in rules)
            {
                if(rule.InMemory && rule.Type == SequencingRuleType.PreCondition)
                {
                    if(rule.Action == RuleAction.Skip)
                    {
                        skip = true;
                    } else if (rule.Action == RuleAction.HiddenFromChoice)
                    {
                        hide = true;
                    }
                }
            }

            // Only the pair counts: a lone in-memory Skip or a lone in-memory HiddenFromChoice
            // precondition leaves the item shown, and rules without InMemory are ignored.
            return skip && hide;
        }

        /// <summary>
        /// Sets the item to be hidden in memory.
        /// </summary>
        public void SetIsHiddenInMemory()
        {
            // The guard stops repeated calls from adding another pair when both rules are already
            // present.
            if (!GetIsHiddenInMemory())
            {
                // An always-true precondition that skips the item; InMemory marks it as one of the
                // rules GetIsHiddenInMemory looks for.
                SequencingRule skipRule = new SequencingRule(SequencingRuleType.PreCondition);
                skipRule.InMemory = true;
                skipRule.Action = RuleAction.Skip;

                RuleCondition ruleCondition = new RuleCondition();
                ruleCondition.Condition = ActualRuleCondition.Always;

                skipRule.Conditions.Add(ruleCondition);

                this.Sequencing.Rules.Add(skipRule);

                // The matching always-true precondition that hides the item from choice; together
                // with the skip rule it makes GetIsHiddenInMemory return true.
                SequencingRule hideRule = new SequencingRule(SequencingRuleType.PreCondition);
                hideRule.InMemory = true;
                hideRule.Action = RuleAction.HiddenFromChoice;

                ruleCondition = new RuleCondition();
                ruleCondition.Condition = ActualRuleCondition.Always;

                hideRule.Conditions.Add(ruleCondition);

                this.Sequencing.Rules.Add(hideRule);
            }

        }
    }
}
