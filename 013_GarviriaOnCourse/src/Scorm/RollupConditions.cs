/*
 * Reads and writes a rollup condition set and its individual conditions as manifest XML.
 * RollupConditions.Load reads the attributes of the current element, then walks its children and
 * hands each imsss:rollupCondition element to a new RollupCondition. That RollupCondition.Load
 * consumes the whole element, so both readers must leave the cursor just past their own element
 * for the parent loop to resume on the next sibling. Save works the other way round and writes
 * nothing for values equal to the defaults, so a set with the Any combination and no conditions
 * produces no element at all.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

namespace Garviria.OnCourse.Scorm
{
    /// <summary>
    /// Represents the imsss:rollupConditions element in IMS Sequencing and Navigation.
    /// </summary>
    public class RollupConditions
    {
        public RollupConditions()
        { }

        /// <summary>
        /// Any string other than the two known values, including a differently cased one such as
        /// "All", maps to Any, which is also the value used when the attribute is absent.
        /// </summary>
        internal static RollupConditionCombination LoadRollupConditionCombination(string value)
        {
            switch (value)
            {
                case "all":
                    return RollupConditionCombination.All;
                case "any":
                    return RollupConditionCombination.Any;
                default:
                    return RollupConditionCombination.Any;
            }
        }

        /// <summary>
        /// The reader must be positioned on the imsss:rollupConditions element; after a normal
        /// return it sits on the node that follows that element, whether the element was empty or
        /// not.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            // Resetting first means a reused instance keeps nothing from an earlier Load, and only
            // attributes present on this element move values away from the defaults.
            fConditionCombination = RollupConditionCombination.Any;
            fConditions.Clear();
            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                        case "conditionCombination":
                            fConditionCombination = LoadRollupConditionCombination(xml.Value);
                            break;
                    }
                }
                catch (FormatException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
                }
                catch (ArgumentException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
                }
            }
            // MoveToNextAttribute leaves the reader on the last attribute, so this returns to the
            // element itself; IsEmptyElement is only meaningful on the element node.
            xml.MoveToElement();
            if (xml.IsEmptyElement == false)
            {
                // Steps onto the first child node; the loop then stops on this element's end tag,
                // or at end of file for a truncated document.
                xml.Read();
                while ((xml.NodeType != XmlNodeType.EndElement) && (xml.EOF == false))
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        // xml.Name is the prefixed name as written, so a child matches only when
                        // the manifest uses the imsss prefix; any other element is skipped
                        // together with its whole subtree.
                        switch (xml.Name)
                        {
                            case "imsss:rollupCondition":
                                RollupCondition condition = new RollupCondition();
                                // RollupCondition.Load throws ArgumentException when the condition
                                // attribute is missing or unrecognised, and nothing here catches
                                // it, so one such condition ends this Load and the exception
                                // reaches the caller.
                                condition.Load(xml);
                                fConditions.Add(condition);
                                break;
                            default:
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        // Whitespace, comments and text between the children are passed over one
                        // node at a time.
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
        /// True exactly when the object holds only default values, which is the one case in which
        /// Save writes no element.
        /// </summary>
        internal bool IsEmpty()
        {
            return fConditionCombination == RollupConditionCombination.Any && fConditions.Count == 0;
        }

        internal void Save(XmlTextWriter writer)
        {
            if (IsEmpty() == false)
            {
                writer.WriteStartElement("imsss:rollupConditions");
                if (fConditionCombination != RollupConditionCombination.Any)
                {
                    // Produces the manifest spelling by lower-casing the first letter of the enum
                    // name, e.g. All becomes "a" + "ll" = "all", which
                    // LoadRollupConditionCombination maps back to All.
                    string realvalue = fConditionCombination.ToString();
                    realvalue = realvalue.Substring(0, 1).ToLowerInvariant() + realvalue.Substring(1);
                    writer.WriteAttributeString("conditionCombination", realvalue);
                }
                // Conditions are written in list order, which after Load is the order they
                // appeared in the manifest.
                foreach (RollupCondition condition in fConditions)
                {
                    condition.Save(writer);
                }
                writer.WriteEndElement();    // imsss:rollupConditions
            }
        }

        public RollupConditionCombination ConditionCombination
        {
            get { return fConditionCombination; }
            set { fConditionCombination = value; }
        }

        /// <summary>
        /// Returns the live list, so callers add or remove conditions directly; there is no setter
        /// and the field is never reassigned, so the list is never null.
        /// </summary>
        public List<RollupCondition> Conditions
        {
            get { return fConditions; }
        }

        private RollupConditionCombination fConditionCombination = RollupConditionCombination.Any;
        private List<RollupCondition> fConditions = new List<RollupCondition>();
    }


    /// <summary>
    /// Represents the imsss:rollupCondition element in IMS Sequencing and Navigation.
    /// </summary>
    public class RollupCondition
    {
        public RollupCondition()
        { }

        /// <summary>
        /// Only the exact string "not" negates the condition; "noOp", a missing attribute and any
        /// other value all leave it un-negated.
        /// </summary>
        internal static bool LoadRollupConditionOperator(string value)
        {
            switch (value)
            {
                case "not":
                    return true;
                case "noOp":
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Unrecognised strings map to Unknown, which Load then rejects, so a misspelled condition
        /// is handled the same way as a missing one.
        /// </summary>
        internal static RollupConditionCondition LoadRollupConditionCondition(string value)
        {
            switch (value)
            {
                case "satisfied":
                    return RollupConditionCondition.Satisfied;
                case "objectiveStatusKnown":
                    return RollupConditionCondition.ObjectiveStatusKnown;
                case "objectiveMeasureKnown":
                    return RollupConditionCondition.ObjectiveMeasureKnown;
                case "completed":
                    return RollupConditionCondition.Completed;
                case "activityProgressKnown":
                    return RollupConditionCondition.ActivityProgressKnown;
                case "attempted":
                    return RollupConditionCondition.Attempted;
                case "attemptLimitExceeded":
                    return RollupConditionCondition.AttemptLimitExceeded;
                case "timeLimitExceeded":
                    return RollupConditionCondition.TimeLimitExceeded;
                case "outsideAvailableTimeRange":
                    return RollupConditionCondition.OutsideAvailableTimeRange;
                default:
                    return RollupConditionCondition.Unknown;
            }
        }

        /// <summary>
        /// Requires the reader on an imsss:rollupCondition element; it is moved past that element
        /// before the required-attribute check can throw.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            fNot = false;
            fCondition = RollupConditionCondition.Unknown;
            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                        case "operator":
                            fNot = LoadRollupConditionOperator(xml.Value);
                            break;
                        case "condition":
                            fCondition = LoadRollupConditionCondition(xml.Value);
                            break;
                    }
                }
                catch (FormatException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
                }
                catch (ArgumentException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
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
                        // No child elements are kept; every child is skipped with its subtree.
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

            // The check runs after the element has been consumed, so the caller's reader is
            // already past this element when the exception arrives.
            if (fCondition == RollupConditionCondition.Unknown)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "rollupCondition 'condition' attribute not specified: 'condition' is required!: {0}",
                    xml.ToString()));
            }
        }

        internal bool IsEmpty()
        {
            return fNot == false && fCondition == RollupConditionCondition.Unknown;
        }

        internal void Save(XmlTextWriter writer)
        {
            if (IsEmpty() == false)
            {
                writer.WriteStartElement("imsss:rollupCondition");
                // Writes the operator only when negated, because an absent operator reads back as
                // un-negated.
                if (fNot)
                {
                    writer.WriteAttributeString("operator", "not");
                }
                if (fCondition != RollupConditionCondition.Unknown)
                {
                    // e.g. ObjectiveStatusKnown becomes "objectiveStatusKnown", the exact string
                    // that LoadRollupConditionCondition maps back; Unknown is never written.
                    string condition = fCondition.ToString();
                    condition = condition.Substring(0, 1).ToLowerInvariant() + condition.Substring(1);
                    writer.WriteAttributeString("condition", condition);
                }
                writer.WriteEndElement();
            }
        }

        public bool Not
        {
            get { return fNot; }
            set { fNot = value; }
        }

        public RollupConditionCondition Condition
        {
            get { return fCondition; }
            set { fCondition = value; }
        }

        private bool fNot = false;
        private RollupConditionCondition fCondition = RollupConditionCondition.Unknown;
    }
}
