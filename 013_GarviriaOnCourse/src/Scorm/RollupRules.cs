/*
 * Reads, writes and merges an activity's rollup rule set together with each rule, its condition
 * set and its action. RollupRules.Load reads three attributes and records for each whether the
 * manifest actually supplied it, then hands every imsss:rollupRule child to a RollupRule. That
 * rule hands its imsss:rollupConditions child to RollupConditions and reads its imsss:rollupAction
 * child inline. Each nested Load consumes exactly its own element, so the parent loop always
 * resumes on the next sibling. Merge uses the recorded flags to let a second definition override a
 * first one only where the second set a value explicitly, and Save writes only non-default values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

namespace Garviria.OnCourse.Scorm
{
    /// <summary>
    /// Represents an imsss:rollupRules element in IMS Sequencing and Navigation.
    /// </summary>
    public class RollupRules
    {
        /// <summary>
        /// first supplies every value, and second replaces one only when its own Load read that
        /// attribute; e.g. first with weight 0.5 and second without the attribute gives 0.5, while
        /// second with objectiveMeasureWeight="1" gives 1.0. The result's loaded flags are all
        /// false because the property setters never set them, so a merge result passed as second
        /// overrides nothing. Neither argument may be null.
        /// </summary>
        public static RollupRules Merge(RollupRules first, RollupRules second)
        {
            RollupRules result = new RollupRules();

            result.RollupObjectiveSatisfied = first.RollupObjectiveSatisfied;
            if (second.fRollupObjectiveSatisfiedLoaded && second.RollupObjectiveSatisfied != first.RollupObjectiveSatisfied)
            {
                result.RollupObjectiveSatisfied = second.RollupObjectiveSatisfied;
            }

            result.RollupProgressCompletion = first.RollupProgressCompletion;
            if (second.fRollupProgressCompletionLoaded && second.RollupProgressCompletion != first.RollupProgressCompletion)
            {
                result.RollupProgressCompletion = second.RollupProgressCompletion;
            }

            result.ObjectiveMeasureWeight = first.ObjectiveMeasureWeight;
            if (second.fObjectiveMeasureWeightLoaded && second.ObjectiveMeasureWeight != first.ObjectiveMeasureWeight)
            {
                result.ObjectiveMeasureWeight = second.ObjectiveMeasureWeight;
            }

            // Rules are concatenated with first's before second's, and the same RollupRule
            // instances are shared with the inputs rather than copied, so editing a rule in the
            // result also changes it in its source.
            result.Rules.AddRange(first.Rules);
            result.Rules.AddRange(second.Rules);

            return result;
        }

        public RollupRules()
        { }

        /// <summary>
        /// Resets every value and loaded flag first so that reloading an instance starts from the
        /// defaults; the reader must be on imsss:rollupRules and, after a normal return, is on the
        /// node after it.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            fRollupObjectiveSatisfied = true;
            fRollupProgressCompletion = true;
            fObjectiveMeasureWeight = 1.0f;
            fRollupObjectiveSatisfiedLoaded = false;
            fRollupProgressCompletionLoaded = false;
            fObjectiveMeasureWeightLoaded = false;

            fRules.Clear();
            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                        case "rollupObjectiveSatisfied":
                            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other
                            // value throws FormatException before the loaded flag is set, so the
                            // field keeps its default and Merge treats the attribute as absent.
                            fRollupObjectiveSatisfied = XmlConvert.ToBoolean(xml.Value);
                            fRollupObjectiveSatisfiedLoaded = true;
                            break;
                        case "rollupProgressCompletion":
                            fRollupProgressCompletion = XmlConvert.ToBoolean(xml.Value);
                            fRollupProgressCompletionLoaded = true;
                            break;
                        case "objectiveMeasureWeight":
                            // Parsed as a double with XmlConvert's culture-independent rules and
                            // then narrowed to float, so "0.1" is stored as the nearest float
                            // value.
                            fObjectiveMeasureWeight = (float)XmlConvert.ToDouble(xml.Value);
                            fObjectiveMeasureWeightLoaded = true;
                            break;
                    }
                }
                catch (FormatException e)
                {
                    // Parse failures are only traced; the loop continues with the next attribute,
                    // and the failed value stays at its default.
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}",
                                      xml.ToString(), e));
                }
                catch (ArgumentException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}",
                                      xml.ToString(), e));
                }
            }
            // Returns from the last attribute to the element, the only node on which
            // IsEmptyElement is reliable.
            xml.MoveToElement();
            if (xml.IsEmptyElement == false)
            {
                xml.Read();
                while ((xml.NodeType != XmlNodeType.EndElement) && (xml.EOF == false))
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            // Rules are read in document order and keep that order in Rules; any
                            // element not named exactly imsss:rollupRule, with that prefix, is
                            // skipped with its subtree.
                            case "imsss:rollupRule":
                                RollupRule rule = new RollupRule();
                                rule.Load(xml);
                                fRules.Add(rule);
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

                // Move past end element
                xml.Read();
            }
            else
            {
                // skip empty element
                xml.Read();
            }
        }

        /// <summary>
        /// The weight is compared with 1.0f exactly, so a weight that only rounds near one, such as
        /// 0.99999f, counts as non-default and is written.
        /// </summary>
        internal bool IsEmpty()
        {
            return
                fRollupObjectiveSatisfied == true &&
                fRollupProgressCompletion == true &&
                fObjectiveMeasureWeight == 1.0f &&
                fRules.Count == 0;
        }

        internal void Save(XmlTextWriter writer)
        {
            if (IsEmpty() == false)
            {
                writer.WriteStartElement("imsss:rollupRules");
                if (fRollupObjectiveSatisfied == false)
                {
                    writer.WriteAttributeString("rollupObjectiveSatisfied", "false");
                }
                if (fRollupProgressCompletion == false)
                {
                    writer.WriteAttributeString("rollupProgressCompletion", "false");
                }
                if (fObjectiveMeasureWeight != 1.0f)
                {
                    // XmlConvert.ToString writes the float in culture-independent form, e.g. 0.5f
                    // as "0.5", which Load parses back.
                    writer.WriteAttributeString("objectiveMeasureWeight", XmlConvert.ToString(fObjectiveMeasureWeight));
                }
                foreach (RollupRule rule in fRules)
                {
                    // RollupRule.Save writes its element unconditionally, so every rule in the
                    // list appears even when it holds only defaults.
                    rule.Save(writer);
                }
                writer.WriteEndElement();    // imsss:rollupRules
            }
        }

        public bool RollupObjectiveSatisfied
        {
            get { return fRollupObjectiveSatisfied; }
            set { fRollupObjectiveSatisfied = value; }
        }

        public bool RollupProgressCompletion
        {
            get { return fRollupProgressCompletion; }
            set { fRollupProgressCompletion = value; }
        }

        public float ObjectiveMeasureWeight
        {
            get { return fObjectiveMeasureWeight; }
            set { fObjectiveMeasureWeight = value; }
        }

        /// <summary>
        /// Live list with no setter; callers add or remove rules directly, and it is never null.
        /// </summary>
        public List<RollupRule> Rules
        {
            get { return fRules; }
        }

        private bool fRollupObjectiveSatisfied = true;
        /// <summary>
        /// Each loaded flag is set true only by Load after a successful parse and is read only by
        /// Merge; property setters leave the flags unchanged, so a value assigned in code never
        /// counts as loaded.
        /// </summary>
        private bool fRollupObjectiveSatisfiedLoaded = false;
        private bool fRollupProgressCompletion = true;
        private bool fRollupProgressCompletionLoaded = false;
        private float fObjectiveMeasureWeight = 1.0f;
        private bool fObjectiveMeasureWeightLoaded = false;
        private List<RollupRule> fRules = new List<RollupRule>();
    }

    /// <summary>
    /// Represents an imsss:rollupRule element in IMS Sequencing and Navigation.
    /// </summary>
    public class RollupRule
    {
        /// <summary>
        /// Parse a childActivitySet attribute value.
        /// </summary>
        /// <param name="xmlValue"></param>
        /// <returns></returns>
        internal static RollupRuleActivitySet LoadActivitySet(string xmlValue)
        {
            // An unrecognised value gives None, while a missing attribute leaves the All that Load
            // sets, so childActivitySet="bogus" and no attribute produce different activity sets.
            switch (xmlValue)
            {
                case "all":
                    return RollupRuleActivitySet.All;
                case "any":
                    return RollupRuleActivitySet.Any;
                case "atLeastCount":
                    return RollupRuleActivitySet.AtLeastCount;
                case "atLeastPercent":
                    return RollupRuleActivitySet.AtLeastPercent;
                case "none":
                    return RollupRuleActivitySet.None;
                default:
                    return RollupRuleActivitySet.None;
            }
        }

        public RollupRule()
        { }

        /// <summary>
        /// Unrecognised actions fall back to Completed, the same value Load uses when the rule has
        /// no action element.
        /// </summary>
        internal static RollupAction LoadRollupAction(string value)
        {
            switch (value)
            {
                case "satisfied":
                    return RollupAction.Satisfied;
                case "notSatisfied":
                    return RollupAction.NotSatisfied;
                case "completed":
                    return RollupAction.Completed;
                case "incomplete":
                    return RollupAction.Incomplete;
                default:
                    return RollupAction.Completed;
            }
        }

        /// <summary>
        /// Reads the action attribute of an imsss:rollupAction element and consumes that element
        /// with any children, leaving the reader on the next node; with no action attribute the
        /// result is Completed.
        /// </summary>
        internal static RollupAction LoadRollupAction(XmlReader xml)
        {
            RollupAction result = RollupAction.Completed;
            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                        case "action":
                            result = LoadRollupAction(xml.Value);
                            break;
                    }
                }
                catch (FormatException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}",
                                      xml.ToString(), e));
                }
                catch (ArgumentException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}",
                                      xml.ToString(), e));
                }
            }
            xml.MoveToElement();
            if (xml.IsEmptyElement == false)
            {
                xml.Read();
                while ((xml.NodeType != XmlNodeType.EndElement) && (xml.EOF == false))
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

                // Move past end element
                xml.Read();
            }
            else
            {
                // skip empty element
                xml.Read();
            }
            return result;
        }

        /// <summary>
        /// The reader must be on imsss:rollupRule. Only the four scalar fields are reset;
        /// Conditions is replaced only when a rollupConditions child is present, otherwise the
        /// instance held before the call stays.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            fActivitySet = RollupRuleActivitySet.All;
            fAction = RollupAction.Completed;
            fMinimumCount = 0;
            fMinimumPercent = 0.0f;

            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                        case "childActivitySet":
                            fActivitySet = LoadActivitySet(xml.Value);
                            break;
                        case "minimumCount":
                            // XmlConvert.ToInt32 throws FormatException for non-numeric text,
                            // which is traced, but OverflowException for a number outside the
                            // Int32 range, which neither catch handles, so that one leaves Load.
                            fMinimumCount = XmlConvert.ToInt32(xml.Value);
                            break;
                        case "minimumPercent":
                            // minimumCount and minimumPercent are stored whatever the child
                            // activity set is; no range is checked here.
                            fMinimumPercent = (float)XmlConvert.ToDouble(xml.Value);
                            break;
                    }
                }
                catch (FormatException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}",
                                      xml.ToString(), e));
                }
                catch (ArgumentException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}",
                                      xml.ToString(), e));
                }
            }
            xml.MoveToElement();
            if (xml.IsEmptyElement == false)
            {
                xml.Read();
                while ((xml.NodeType != XmlNodeType.EndElement) && (xml.EOF == false))
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        switch (xml.Name)
                        {
                            // If a rule holds several rollupConditions or rollupAction children,
                            // each one replaces the previous one, so the last wins; an
                            // ArgumentException from a condition passes through uncaught.
                            case "imsss:rollupConditions":
                                RollupConditions conditions = new RollupConditions();
                                conditions.Load(xml);
                                fConditions = conditions;
                                break;
                            case "imsss:rollupAction":
                                fAction = LoadRollupAction(xml);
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

                // Move past end element
                xml.Read();
            }
            else
            {
                // skip empty element
                xml.Read();
            }
        }

        /// <summary>
        /// Always writes the element, even for an all-default rule; Conditions must not be null
        /// here, because its Save is called without a check.
        /// </summary>
        internal void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("imsss:rollupRule");
            if (fActivitySet != RollupRuleActivitySet.All)
            {
                string realvalue = fActivitySet.ToString();
                // e.g. AtLeastPercent becomes "atLeastPercent", which LoadActivitySet maps back.
                realvalue = realvalue.Substring(0, 1).ToLowerInvariant() + realvalue.Substring(1);
                writer.WriteAttributeString("childActivitySet", realvalue);
            }
            if (fMinimumCount != 0)
            {
                writer.WriteAttributeString("minimumCount", XmlConvert.ToString(fMinimumCount));
            }
            if (fMinimumPercent != 0.0f)
            {
                writer.WriteAttributeString("minimumPercent", XmlConvert.ToString(fMinimumPercent));
            }

            // Conditions are written before the action element to keep child order; an all-default
            // condition set writes nothing.
            fConditions.Save(writer);

            // The action element is left out for Completed, which Load reads back as Completed;
            // e.g. NotSatisfied is written as action="notSatisfied".
            if (fAction != RollupAction.Completed)
            {
                string realvalue = fAction.ToString();
                realvalue = realvalue.Substring(0, 1).ToLowerInvariant() + realvalue.Substring(1);
                writer.WriteStartElement("imsss:rollupAction");
                writer.WriteAttributeString("action", realvalue);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public int MinimumCount
        {
            get { return fMinimumCount; }
            set { fMinimumCount = value; }
        }

        public float MinimumPercent
        {
            get { return fMinimumPercent; }
            set { fMinimumPercent = value; }
        }

        public RollupRuleActivitySet ActivitySet
        {
            get { return fActivitySet; }
            set { fActivitySet = value; }
        }

        /// <summary>
        /// The setter replaces the whole condition set; the default is an empty set for which Save
        /// writes nothing.
        /// </summary>
        public RollupConditions Conditions
        {
            get { return fConditions; }
            set { fConditions = value; }
        }

        public RollupAction Action
        {
            get { return fAction; }
            set { fAction = value; }
        }

        private RollupRuleActivitySet fActivitySet = RollupRuleActivitySet.All;
        private RollupConditions fConditions = new RollupConditions();
        private RollupAction fAction = RollupAction.Completed;
        private int fMinimumCount = 0;
        private float fMinimumPercent = 0.0f;
    }


}
