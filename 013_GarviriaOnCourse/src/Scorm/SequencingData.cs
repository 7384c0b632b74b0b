/*
 * Maps the sequencing block of a course manifest to editable objects and back again.
 * Sequencing.Load walks an XmlReader positioned on the sequencing element and hands each known
 * child element to the Load routine of the matching part (ControlMode, DeliveryControls, Objective
 * and the others). Each routine consumes exactly its own element and leaves the reader just past
 * it. Save writes the parts back through an XmlTextWriter and leaves out every part whose values
 * all equal the defaults. ControlMode and DeliveryControls record which attributes were present in
 * the source, and their static Merge methods use that record so that a second block overrides a
 * first only where it stated a value. Objective and rule lists are concatenated rather than
 * merged.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics;

namespace Garviria.OnCourse.Scorm
{
    /// <summary>
    /// Holds one sequencing block: two identifiers, one instance of each single-valued part, and
    /// lists of objectives and rules. Every part field starts as a default instance, so Save and
    /// IsEmpty call into the parts without null checks unless a caller assigns null through a
    /// setter.
    /// </summary>
    public class Sequencing
    {
        #region Declarations

        /// <summary>
        /// Written as the ID attribute; when empty the attribute is left out on save.
        /// </summary>
        private String fId = String.Empty;
        internal String fIdRef = String.Empty;
        private ControlMode fControlMode = new ControlMode();
        private DeliveryControls fDeliveryControls = new DeliveryControls();
        private ConstrainedChoiceConsiderations fConstrainedChoiceConsiderations = new ConstrainedChoiceConsiderations();
        private LimitConditions fLimitConditions = new LimitConditions();
        private RandomizationControls fRandomizationControls = new RandomizationControls();
        private List<Objective> fObjectives = new List<Objective>();
        private List<SequencingRule> fSequencingRules = new List<SequencingRule>();
        private RollupRules fRollupRules = new RollupRules();
        private RollupConsiderations fRollupConsiderations = new RollupConsiderations();

        #endregion

        #region Constructor

        public Sequencing()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a new block from two, with second acting as the overriding layer. Id comes from
        /// second even when second's Id is empty, and ReferenceId is not copied, so the result's
        /// ReferenceId stays empty. Each single-valued part is combined by its own Merge.
        /// Objectives and rules are concatenated, first's entries before second's, with no
        /// de-duplication. The same instances are shared with the inputs, so editing an objective
        /// in the result also edits it in first or second. Neither argument may be null.
        /// </summary>
        public static Sequencing Merge(Sequencing first, Sequencing second)
        {
            Sequencing sequencing = new Sequencing();

            sequencing.Id = second.Id;

            sequencing.ControlMode = ControlMode.Merge(first.ControlMode, second.ControlMode);
            sequencing.DeliveryControls = DeliveryControls.Merge(first.DeliveryControls, second.DeliveryControls);
            sequencing.ConstrainedChoiceConsiderations = ConstrainedChoiceConsiderations.Merge(first.ConstrainedChoiceConsiderations, second.ConstrainedChoiceConsiderations);
            sequencing.LimitConditions = LimitConditions.Merge(first.LimitConditions, second.LimitConditions);
            sequencing.RandomizationControls = RandomizationControls.Merge(first.RandomizationControls, second.RandomizationControls);

            sequencing.RollupRules = RollupRules.Merge(first.RollupRules, second.RollupRules);
            sequencing.RollupConsiderations = RollupConsiderations.Merge(first.RollupConsiderations, second.RollupConsiderations);

            // If both inputs carry a primary objective, the result holds two of them, and
            // PrimaryObjective returns first's because it scans in list order.
            sequencing.Objectives.AddRange(first.Objectives);
            sequencing.Objectives.AddRange(second.Objectives);

            sequencing.Rules.AddRange(first.Rules);
            sequencing.Rules.AddRange(second.Rules);

            return sequencing;
        }

        /// <summary>
        /// Reads an objectives container element and returns its primary and ordinary objectives in
        /// document order. The reader must start on the container's start tag, and it is left on
        /// the node after the container's end tag. The caller's loop relies on that position to
        /// continue without an extra Skip. Unknown child elements are skipped and dropped.
        /// </summary>
        static internal List<Objective> LoadObjectives(XmlReader xml)
        {
            List<Objective> objectives = new List<Objective>();

            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                    }
                }
                catch (FormatException fe)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), fe));
                }
                catch (ArgumentException ae)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), ae));
                }
            }

            // MoveToNextAttribute leaves the reader on an attribute, where IsEmptyElement is
            // always false. Moving back to the element is required so that an empty container is
            // recognised and not read as if it had content.
            xml.MoveToElement();

            if (!xml.IsEmptyElement)
            {
                // Steps onto the first child node. The loop below stops at this element's end tag,
                // or at end of input for a truncated document.
                xml.Read();

                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    // Each child's Load or Skip moves past its whole element, so the loop never
                    // reads the same node twice.
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "imsss:primaryObjective":
                                {
                                    // Only the element name decides whether the objective is
                                    // primary, and Save turns the flag back into the same element
                                    // name.
                                    Objective objective = new Objective(true);
                                    objective.Load(xml);
                                    objectives.Add(objective);
                                }
                                break;

                            case "imsss:objective":
                                {
                                    Objective objective = new Objective(false);
                                    objective.Load(xml);
                                    objectives.Add(objective);
                                }
                                break;

                            default:
                                // Skip passes over the entire unknown subtree, so its content is
                                // lost and is not written back on save.
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        // On whitespace, comments and text, Skip behaves like Read and moves one
                        // node forward.
                        xml.Skip();
                    }
                }

                // Consumes the container's end tag so the caller resumes at the next sibling.
                xml.Read();
            }
            else
            {
                // An empty element has no end tag, so a single Read moves past it.
                xml.Read();
            }

            return objectives;
        }

        /// <summary>
        /// Uses the same walk as LoadObjectives, for the rules container. The three rule element
        /// names map to the three SequencingRuleType values. Rules keep document order whatever
        /// their type, so pre-condition, exit and post-condition rules can be interleaved in the
        /// returned list.
        /// </summary>
        static internal List<SequencingRule> LoadSequencingRules(XmlReader xml)
        {
            List<SequencingRule> rules = new List<SequencingRule>();

            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                    }
                }
                catch (FormatException fe)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), fe));
                }
                catch (ArgumentException ae)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), ae));
                }
            }

            xml.MoveToElement();

            if (!xml.IsEmptyElement)
            {
                xml.Read();

                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "imsss:preConditionRule":
                                {
                                    SequencingRule rule = new SequencingRule(SequencingRuleType.PreCondition);
                                    rule.Load(xml);
                                    rules.Add(rule);
                                }
                                break;

                            case "imsss:exitConditionRule":
                                {
                                    SequencingRule rule = new SequencingRule(SequencingRuleType.ExitCondition);
                                    rule.Load(xml);
                                    rules.Add(rule);
                                }
                                break;

                            case "imsss:postConditionRule":
                                {
                                    SequencingRule rule = new SequencingRule(SequencingRuleType.PostCondition);
                                    rule.Load(xml);
                                    rules.Add(rule);
                                }
                                break;

                            default:
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        xml.Skip();
                    }
                }

                xml.Read();
            }
            else
            {
                xml.Read();
            }

            return rules;
        }

        /// <summary>
        /// Fills this block from the sequencing element under the reader, using the same pattern as
        /// the list loaders: read attributes, enter the element, dispatch on each child, then
        /// consume the end tag. Each recognised child replaces the matching field with a freshly
        /// loaded instance, so if an element appears twice, the last one wins. Parts missing from
        /// the XML keep whatever this instance already held.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                        case "ID":
                            // ID and IDRef are taken verbatim as text; no other attribute of the
                            // element is kept.
                            fId = xml.Value;
                            break;

                        case "IDRef":
                            fIdRef = xml.Value;
                            break;
                    }
                }
                catch (FormatException fe)
                {
                    // A malformed attribute is only traced. The field keeps its previous value and
                    // parsing continues with the next attribute instead of aborting the load.
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), fe));
                }
                catch (ArgumentException ae)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), ae));
                }
            }

            xml.MoveToElement();

            if (!xml.IsEmptyElement)
            {
                xml.Read();

                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "imsss:controlMode":
                                {
                                    // The part is loaded into a new instance and assigned
                                    // afterwards, so if an exception escapes Load, the field still
                                    // holds the previous part.
                                    ControlMode controlMode = new ControlMode();
                                    controlMode.Load(xml);
                                    fControlMode = controlMode;
                                }
                                break;

                            case "imsss:sequencingRules":
                                // The list loader consumes the whole container itself, so no Skip
                                // follows here.
                                fSequencingRules = LoadSequencingRules(xml);
                                break;

                            case "imsss:limitConditions":
                                {
                                    LimitConditions limitConditions = new LimitConditions();
                                    limitConditions.Load(xml);
                                    fLimitConditions = limitConditions;
                                }
                                break;

                            case "imsss:auxiliaryResources":
                                // Auxiliary resources are not modelled, so the element is dropped
                                // and is missing from the saved output.
                                xml.Skip();
                                break;

                            case "imsss:rollupRules":
                                {
                                    RollupRules rollupRules = new RollupRules();
                                    rollupRules.Load(xml);
                                    fRollupRules = rollupRules;
                                }
                                break;

                            case "imsss:objectives":
                                {
                                    // Replaces any objectives already held; it does not add to
                                    // them.
                                    List<Objective> objectives = LoadObjectives(xml);
                                    fObjectives = objectives;
                                }
                                break;

                            case "imsss:randomizationControls":
                                {
                                    RandomizationControls randomizationControls = new RandomizationControls();
                                    randomizationControls.Load(xml);
                                    fRandomizationControls = randomizationControls;
                                }
                                break;

                            case "imsss:deliveryControls":
                                {
                                    DeliveryControls deliveryControls = new DeliveryControls();
                                    deliveryControls.Load(xml);
                                    fDeliveryControls = deliveryControls;
                                }
                                break;

                            case "adlseq:constrainedChoiceConsiderations":
                                {
                                    ConstrainedChoiceConsiderations constrainedChoiceConsiderations = new ConstrainedChoiceConsiderations();
                                    constrainedChoiceConsiderations.Load(xml);
                                    fConstrainedChoiceConsiderations = constrainedChoiceConsiderations;
                                }
                                break;

                            case "adlseq:rollupConsiderations":
                                {
                                    RollupConsiderations rollupConsiderations = new RollupConsiderations();
                                    rollupConsiderations.Load(xml);
                                    fRollupConsiderations = rollupConsiderations;
                                }
                                break;

                            default:
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        xml.Skip();
                    }
                }

                xml.Read();
            }
            else
            {
                xml.Read();
            }
        }

        /// <summary>
        /// True when the block has no identifiers, no objectives or rules, and every single-valued
        /// part is at its defaults.
        /// This is the test that makes Save write nothing at all.
        /// </summary>
        internal bool IsEmpty()
        {
            return
                String.IsNullOrEmpty(fId) &&
                String.IsNullOrEmpty(fIdRef) &&
                fControlMode.IsEmpty() &&
                fDeliveryControls.IsEmpty() &&
                fConstrainedChoiceConsiderations.IsEmpty() &&
                fLimitConditions.IsEmpty() &&
                fRandomizationControls.IsEmpty() &&
                fRollupConsiderations.IsEmpty() &&
                fRollupRules.IsEmpty() &&
                fObjectives.Count == 0 &&
                fSequencingRules.Count == 0
                ;
        }

        /// <summary>
        /// Writes the block as one sequencing element, or writes nothing when IsEmpty holds. Each
        /// part's Save decides for itself whether to emit an element, so only non-default parts
        /// appear. The write order is fixed here and does not follow the order the parts were read
        /// in, so a load and save can reorder child elements.
        /// </summary>
        internal void Save(XmlTextWriter writer)
        {
            if (!IsEmpty())
            {
                writer.WriteStartElement("imsss:sequencing");
                if (!String.IsNullOrEmpty(fId))
                {
                    // Attributes must be written before any child element is started, which is why
                    // the identifiers come first.
                    writer.WriteAttributeString("ID", fId);
                }
                if (!string.IsNullOrEmpty(fIdRef))
                {
                    writer.WriteAttributeString("IDRef", fIdRef);
                }
                fControlMode.Save(writer);
                fDeliveryControls.Save(writer);
                fConstrainedChoiceConsiderations.Save(writer);
                fLimitConditions.Save(writer);
                fRandomizationControls.Save(writer);
                fRollupConsiderations.Save(writer);
                fRollupRules.Save(writer);

                // The objectives container is written only for a non-empty list. Each Objective
                // inside can still leave itself out if it is at its defaults.
                if (fObjectives.Count > 0)
                {
                    writer.WriteStartElement("imsss:objectives");
                    foreach (Objective objective in fObjectives)
                    {
                        objective.Save(writer);
                    }
                    writer.WriteEndElement();
                }

                if (fSequencingRules.Count > 0)
                {
                    // The container is opened only if at least one rule has InMemory false. If
                    // every rule has InMemory true, no sequencingRules element is written.
                    bool bHaveNormalRules = false;
                    foreach (SequencingRule rule in fSequencingRules)
                    {
                        if (rule.InMemory == false)
                        {
                            bHaveNormalRules = true;
                            break;
                        }
                    }
                    if (bHaveNormalRules)
                    {
                        writer.WriteStartElement("imsss:sequencingRules");
                        // Once the container is open, every rule is passed to Save, whatever its
                        // InMemory value.
                        foreach (SequencingRule rule in fSequencingRules)
                        {
                            rule.Save(writer);
                        }
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();
            }
        }
        #endregion

        #region Properties

        public String Id
        {
            get { return fId; }
            set { fId = value; }
        }
        public String ReferenceId
        {
            get { return fIdRef; }
            set { fIdRef = value; }
        }
        public ControlMode ControlMode
        {
            get { return fControlMode; }
            set { fControlMode = value; }
        }
        public DeliveryControls DeliveryControls
        {
            get { return fDeliveryControls; }
            set { fDeliveryControls = value; }
        }
        public ConstrainedChoiceConsiderations ConstrainedChoiceConsiderations
        {
            get { return fConstrainedChoiceConsiderations; }
            set { fConstrainedChoiceConsiderations = value; }
        }
        public LimitConditions LimitConditions
        {
            get { return fLimitConditions; }
            set { fLimitConditions = value; }
        }
        public RandomizationControls RandomizationControls
        {
            get { return fRandomizationControls; }
            set { fRandomizationControls = value; }
        }
        /// <summary>
        /// Returns the live list, not a copy. Objectives added through it are saved and merged like
        /// loaded ones.
        /// </summary>
        public List<Objective> Objectives
        {
            get { return fObjectives; }
        }
        /// <summary>
        /// Scans the objectives in list order and returns the first one flagged primary, or null
        /// when there is none. The result is found again on every call, not cached.
        /// </summary>
        public Objective PrimaryObjective
        {
            get
            {
                foreach (Objective objective in fObjectives)
                {
                    if (objective.Primary)
                    {
                        return objective;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Returns the live list, as Objectives does. The order of this list is the order in which
        /// rules are written on save.
        /// </summary>
        public List<SequencingRule> Rules
        {
            get { return fSequencingRules; }
        }
        public RollupRules RollupRules
        {
            get { return fRollupRules; }
            set { fRollupRules = value; }
        }
        public RollupConsiderations RollupConsiderations
        {
            get { return fRollupConsiderations; }
            set { fRollupConsiderations = value; }
        }
        #endregion
    }

    /// <summary>
    /// Holds the navigation flags with their defaults: choice, choiceExit and both
    /// useCurrentAttempt flags default to true, while flow and forwardOnly default to false. Beside
    /// each value, a Loaded flag records whether the attribute was present in the XML. Only Merge
    /// reads the Loaded flags.
    /// </summary>
    public class ControlMode
    {
        public ControlMode()
        {
        }

        /// <summary>
        /// Starts from first's values and takes second's value for a flag only when second's XML
        /// stated it. Example: first has Choice false. If second was loaded with choice="true", the
        /// result has true. If second only holds the default true because the attribute was absent,
        /// the result keeps false. The second != first test does not change the outcome. The
        /// result's own Loaded flags are all false. Since the flags are set only by Load, an
        /// instance built through setters or returned by Merge lets nothing through when passed as
        /// second.
        /// </summary>
        public static ControlMode Merge(ControlMode first, ControlMode second)
        {
            ControlMode controlMode = new ControlMode();

            controlMode.Choice = first.Choice;
            if (second.fChoiceLoaded && second.Choice != first.Choice)
                controlMode.Choice = second.Choice;

            controlMode.ChoiceExit = first.ChoiceExit;
            if (second.fChoiceExitLoaded && second.ChoiceExit != first.ChoiceExit)
                controlMode.ChoiceExit = second.ChoiceExit;

            controlMode.Flow = first.Flow;
            if (second.fFlowLoaded && second.Flow != first.Flow)
                controlMode.Flow = second.Flow;

            controlMode.ForwardOnly = first.ForwardOnly;
            if (second.fForwardOnlyLoaded && second.ForwardOnly != first.ForwardOnly)
                controlMode.ForwardOnly = second.ForwardOnly;

            controlMode.UseCurrentAttemptObjectiveInfo = first.UseCurrentAttemptObjectiveInfo;
            if (second.fUseCurrentAttemptObjectiveInfoLoaded && second.UseCurrentAttemptObjectiveInfo != first.UseCurrentAttemptObjectiveInfo)
                controlMode.UseCurrentAttemptObjectiveInfo = second.UseCurrentAttemptObjectiveInfo;

            controlMode.UseCurrentAttemptProgressInfo = first.UseCurrentAttemptProgressInfo;
            if (second.fUseCurrentAttemptProgressInfoLoaded && second.UseCurrentAttemptProgressInfo != first.UseCurrentAttemptProgressInfo)
                controlMode.UseCurrentAttemptProgressInfo = second.UseCurrentAttemptProgressInfo;

            return controlMode;
        }

        /// <summary>
        /// Resets every value and every Loaded flag first, so reloading an instance carries no
        /// state over from an earlier element. XmlConvert.ToBoolean accepts true, false, 1 and 0,
        /// and throws FormatException on any other text. When it throws, the line that sets the
        /// Loaded flag never runs, so that flag stays at its default and counts as not loaded.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            fChoice = true;
            fChoiceExit = true;
            fFlow = false;
            fForwardOnly = false;
            fUseCurrentAttemptObjectiveInfo = true;
            fUseCurrentAttemptProgressInfo = true;

            fChoiceLoaded = false;
            fChoiceExitLoaded = false;
            fFlowLoaded = false;
            fForwardOnlyLoaded = false;
            fUseCurrentAttemptObjectiveInfoLoaded = false;
            fUseCurrentAttemptProgressInfoLoaded = false;

            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                        case "choice":
                            fChoice = XmlConvert.ToBoolean(xml.Value);
                            fChoiceLoaded = true;
                            break;

                        case "choiceExit":
                            fChoiceExit = XmlConvert.ToBoolean(xml.Value);
                            fChoiceExitLoaded = true;
                            break;

                        case "flow":
                            fFlow = XmlConvert.ToBoolean(xml.Value);
                            fFlowLoaded = true;
                            break;

                        case "forwardOnly":
                            fForwardOnly = XmlConvert.ToBoolean(xml.Value);
                            fForwardOnlyLoaded = true;
                            break;

                        case "useCurrentAttemptObjectiveInfo":
                            fUseCurrentAttemptObjectiveInfo = XmlConvert.ToBoolean(xml.Value);
                            fUseCurrentAttemptObjectiveInfoLoaded = true;
                            break;

                        case "useCurrentAttemptProgressInfo":
                            fUseCurrentAttemptProgressInfo = XmlConvert.ToBoolean(xml.Value);
                            fUseCurrentAttemptProgressInfoLoaded = true;
                            break;
                    }
                }
                catch (FormatException fe)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), fe));
                }
                catch (ArgumentException ae)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), ae));
                }
            }

            // Returns to the element node so that IsEmptyElement reflects the element rather than
            // an attribute.
            xml.MoveToElement();

            if (!xml.IsEmptyElement)
            {
                xml.Read();

                // No child elements are modelled. Any content is skipped so the reader still ends
                // past the end tag, as the caller expects.
                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            default:
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        xml.Skip();
                    }
                }

                xml.Read();
            }
            else
            {
                xml.Read();
            }
        }

        /// <summary>
        /// True exactly when all six flags equal their defaults, whether or not they were loaded.
        /// An element that states a default explicitly, such as choice="true", is therefore not
        /// written back.
        /// </summary>
        internal bool IsEmpty()
        {
            return
                fChoice &&
                fChoiceExit &&
                !fFlow &&
                !fForwardOnly &&
                fUseCurrentAttemptObjectiveInfo &&
                fUseCurrentAttemptProgressInfo;
        }

        /// <summary>
        /// Writes only the flags that differ from their defaults, so each attribute can only ever
        /// have one literal value. Example: Choice false and Flow true produce a controlMode
        /// element carrying choice="false" and flow="true" and nothing else.
        /// </summary>
        internal void Save(XmlTextWriter writer)
        {
            if (!IsEmpty())
            {
                writer.WriteStartElement("imsss:controlMode");
                if (!fChoice)
                {
                    writer.WriteAttributeString("choice", "false");
                }
                if (!fChoiceExit)
                {
                    writer.WriteAttributeString("choiceExit", "false");
                }
                if (fFlow)
                {
                    writer.WriteAttributeString("flow", "true");
                }
                if (fForwardOnly)
                {
                    writer.WriteAttributeString("forwardOnly", "true");
                }
                if (!fUseCurrentAttemptObjectiveInfo)
                {
                    writer.WriteAttributeString("useCurrentAttemptObjectiveInfo", "false");
                }
                if (!fUseCurrentAttemptProgressInfo)
                {
                    writer.WriteAttributeString("useCurrentAttemptProgressInfo", "false");
                }
                writer.WriteEndElement();
            }
        }

        private bool fChoice = true;
        public bool Choice
        {
            get { return fChoice; }
            set { fChoice = value; }
        }

        private bool fChoiceExit = true;
        public bool ChoiceExit
        {
            get { return fChoiceExit; }
            set { fChoiceExit = value; }
        }

        private bool fFlow = false;
        public bool Flow
        {
            get { return fFlow; }
            set { fFlow = value; }
        }

        private bool fForwardOnly = false;
        public bool ForwardOnly
        {
            get { return fForwardOnly; }
            set { fForwardOnly = value; }
        }

        private bool fUseCurrentAttemptObjectiveInfo = true;
        public bool UseCurrentAttemptObjectiveInfo
        {
            get { return fUseCurrentAttemptObjectiveInfo; }
            set { fUseCurrentAttemptObjectiveInfo = value; }
        }

        private bool fUseCurrentAttemptProgressInfo = true;
        public bool UseCurrentAttemptProgressInfo
        {
            get { return fUseCurrentAttemptProgressInfo; }
            set { fUseCurrentAttemptProgressInfo = value; }
        }

        /// <summary>
        /// These flags are set only by Load, never by the property setters, and Merge reads them
        /// only on its second argument.
        /// </summary>
        private bool fChoiceLoaded = false;
        private bool fChoiceExitLoaded = false;
        private bool fFlowLoaded = false;
        private bool fForwardOnlyLoaded = false;
        private bool fUseCurrentAttemptObjectiveInfoLoaded = false;
        private bool fUseCurrentAttemptProgressInfoLoaded = false;
    }

    /// <summary>
    /// Follows the ControlMode pattern for three delivery flags: tracked defaults to true, while
    /// completionSetByContent and objectiveSetByContent default to false.
    /// </summary>
    public class DeliveryControls
    {
        public DeliveryControls()
        {
        }

        /// <summary>
        /// Applies the same rule as ControlMode.Merge: second overrides a flag only if its XML
        /// contained that attribute. Example: first has Tracked false. If second was loaded with
        /// tracked="true", the result has true. If second was created with new and never loaded,
        /// the result keeps false.
        /// </summary>
        public static DeliveryControls Merge(DeliveryControls first, DeliveryControls second)
        {
            DeliveryControls deliveryControls = new DeliveryControls();

            deliveryControls.Tracked = first.Tracked;
            if (second.fTrackedLoaded && second.Tracked != first.Tracked)
                deliveryControls.Tracked = second.Tracked;

            deliveryControls.CompletionSetByContent = first.CompletionSetByContent;
            if (second.fCompletionSetByContentLoaded && second.CompletionSetByContent != first.CompletionSetByContent)
                deliveryControls.CompletionSetByContent = second.CompletionSetByContent;

            deliveryControls.ObjectiveSetByContent = first.ObjectiveSetByContent;
            if (second.fObjectiveSetByContentLoaded && second.ObjectiveSetByContent != first.ObjectiveSetByContent)
                deliveryControls.ObjectiveSetByContent = second.ObjectiveSetByContent;

            return deliveryControls;
        }

        /// <summary>
        /// Resets the values and Loaded flags before reading. A value that fails to parse keeps its
        /// default, and its Loaded flag stays false.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            fTracked = true;
            fCompletionSetByContent = false;
            fObjectiveSetByContent = false;

            fTrackedLoaded = false;
            fCompletionSetByContentLoaded = false;
            fObjectiveSetByContentLoaded = false;

            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                        case "tracked":
                            fTracked = XmlConvert.ToBoolean(xml.Value);
                            fTrackedLoaded = true;
                            break;

                        case "completionSetByContent":
                            fCompletionSetByContent = XmlConvert.ToBoolean(xml.Value);
                            fCompletionSetByContentLoaded = true;
                            break;

                        case "objectiveSetByContent":
                            fObjectiveSetByContent = XmlConvert.ToBoolean(xml.Value);
                            fObjectiveSetByContentLoaded = true;
                            break;
                    }
                }
                catch (FormatException fe)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), fe));
                }
                catch (ArgumentException ae)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), ae));
                }
            }

            xml.MoveToElement();

            if (!xml.IsEmptyElement)
            {
                xml.Read();

                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            default:
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        xml.Skip();
                    }
                }

                xml.Read();
            }
            else
            {
                xml.Read();
            }
        }

        /// <summary>
        /// When all three flags are at their defaults, Save writes nothing.
        /// </summary>
        internal bool IsEmpty()
        {
            return
                fTracked &&
                !fCompletionSetByContent &&
                !fObjectiveSetByContent;
        }

        /// <summary>
        /// Example: Tracked false with the other two flags at their defaults writes a
        /// deliveryControls element carrying only tracked="false".
        /// </summary>
        internal void Save(XmlTextWriter writer)
        {
            if (!IsEmpty())
            {
                writer.WriteStartElement("imsss:deliveryControls");
                if (!fTracked)
                {
                    writer.WriteAttributeString("tracked", "false");
                }
                if (fCompletionSetByContent)
                {
                    writer.WriteAttributeString("completionSetByContent", "true");
                }
                if (fObjectiveSetByContent)
                {
                    writer.WriteAttributeString("objectiveSetByContent", "true");
                }
                writer.WriteEndElement();
            }
        }

        private bool fTracked = true;
        public bool Tracked
        {
            get { return fTracked; }
            set { fTracked = value; }
        }

        private bool fCompletionSetByContent = false;
        public bool CompletionSetByContent
        {
            get { return fCompletionSetByContent; }
            set { fCompletionSetByContent = value; }
        }

        private bool fObjectiveSetByContent = false;
        public bool ObjectiveSetByContent
        {
            get { return fObjectiveSetByContent; }
            set { fObjectiveSetByContent = value; }
        }

        private bool fTrackedLoaded = false;
        private bool fCompletionSetByContentLoaded = false;
        private bool fObjectiveSetByContentLoaded = false;
    }

    /// <summary>
    /// Holds one primary or ordinary objective: an identifier, satisfiedByMeasure, a minimum
    /// normalized measure defaulting to 1.0, and a list of MapInfo entries. The debugger shows the
    /// identifier.
    /// </summary>
    [DebuggerDisplay("Id = {fId}")]
    public class Objective
    {
        /// <summary>
        /// Callers pass true for a primaryObjective element and false for an objective element. The
        /// flag then selects the element name on save.
        /// </summary>
        public Objective(bool primary)
        {
            fPrimary = primary;
        }

        private bool fPrimary = false;
        public bool Primary
        {
            get { return fPrimary; }
            set { fPrimary = value; }
        }

        /// <summary>
        /// Clears the map infos first, so loading into an existing instance does not append to old
        /// entries. The two attributes are read as in the other parts. The minNormalizedMeasure
        /// child is read from its element text, and each mapInfo child is loaded and appended in
        /// document order.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            fMapInfos.Clear();

            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                        case "satisfiedByMeasure":
                            fSatisfiedByMeasure = XmlConvert.ToBoolean(xml.Value);
                            break;

                        case "objectiveID":
                            fId = xml.Value;
                            break;
                    }
                }
                catch (FormatException fe)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), fe));
                }
                catch (ArgumentException ae)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), ae));
                }
            }

            xml.MoveToElement();

            if (!xml.IsEmptyElement)
            {
                xml.Read();

                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            case "imsss:minNormalizedMeasure":
                                // Steps from the start tag onto the text node. ReadContentAsFloat
                                // then parses the text as an XML float and stops on the end tag,
                                // and Skip moves past that end tag.
                                xml.Read();
                                fMinNormalizedMeasure = xml.ReadContentAsFloat();
                                xml.Skip();
                                break;

                            case "imsss:mapInfo":
                                {
                                    MapInfo mapInfo = new MapInfo();
                                    mapInfo.Load(xml);
                                    fMapInfos.Add(mapInfo);
                                }
                                break;

                            default:
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        xml.Skip();
                    }
                }

                xml.Read();
            }
            else
            {
                xml.Read();
            }
        }

        /// <summary>
        /// A primary objective is never empty, so one is always written, even when every other
        /// value is at its default. The measure is compared exactly against 1.0F, so any other
        /// stored value, such as 0.99, counts as non-default.
        /// </summary>
        internal bool IsEmpty()
        {
            return
                !fPrimary &&
                !fSatisfiedByMeasure &&
                String.IsNullOrEmpty(fId) &&
                fMinNormalizedMeasure == 1.0F &&
                fMapInfos.Count == 0;
        }

        /// <summary>
        /// Example: a non-primary objective with Id "obj1" and MinNormalizedMeasure 0.6 writes an
        /// objective element with objectiveID="obj1", then a minNormalizedMeasure child with text
        /// 0.6, followed by its mapInfo children.
        /// </summary>
        internal void Save(XmlTextWriter writer)
        {
            if (!IsEmpty())
            {
                if (fPrimary)
                {
                    writer.WriteStartElement("imsss:primaryObjective");
                }
                else
                {
                    writer.WriteStartElement("imsss:objective");
                }

                if (!String.IsNullOrEmpty(fId))
                {
                    writer.WriteAttributeString("objectiveID", fId);
                }
                if (fSatisfiedByMeasure)
                {
                    writer.WriteAttributeString("satisfiedByMeasure", "true");
                }

                if (fMinNormalizedMeasure != 1.0F)
                {
                    // XmlConvert formats with invariant rules, so the decimal separator is a
                    // period whatever the user's culture.
                    writer.WriteElementString("imsss:minNormalizedMeasure", XmlConvert.ToString(fMinNormalizedMeasure));
                }

                foreach (MapInfo mapInfo in fMapInfos)
                {
                    mapInfo.Save(writer);
                }

                writer.WriteEndElement();
            }
        }

        private bool fSatisfiedByMeasure = false;
        public bool SatisfiedByMeasure
        {
            get { return fSatisfiedByMeasure; }
            set { fSatisfiedByMeasure = value; }
        }

        private String fId = String.Empty;
        public String Id
        {
            get { return fId; }
            set { fId = value; }
        }

        /// <summary>
        /// The value 1.0 is the default both here and in the IsEmpty and Save tests. Changing one
        /// without the others would make Save write or drop the measure when it should not.
        /// </summary>
        private float fMinNormalizedMeasure = 1.0F;
        public float MinNormalizedMeasure
        {
            get { return fMinNormalizedMeasure; }
            set { fMinNormalizedMeasure = value; }
        }

        private List<MapInfo> fMapInfos = new List<MapInfo>();
        /// <summary>
        /// Returns the live list. Only Load clears it.
        /// </summary>
        public List<MapInfo> MapInfos
        {
            get { return fMapInfos; }
        }
    }
}
