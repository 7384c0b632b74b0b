/*
 * Reads, writes and merges the adlseq:rollupConsiderations element, which holds four restriction
 * values and one boolean. Load resets every value to its default and records, for each attribute
 * it parses, that the manifest supplied it. Merge uses those records to let a second definition
 * override only what it set explicitly. Save writes just the attributes that differ from the
 * defaults and skips the element when none do.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Garviria.OnCourse.Scorm
{
    /// <summary>
    /// Represents an adlseq:rollupConsiderations element in IMS Sequencing and Navigation.
    /// </summary>
    public class RollupConsiderations
    {
        /// <summary>
        /// Starts from first's values and takes second's only where second's Load read that
        /// attribute; e.g. first with requiredForSatisfied="ifAttempted" and second without it
        /// keeps IfAttempted, while second with requiredForSatisfied="always" yields Always. The
        /// result's loaded flags stay false because the property setters never set them, so a merge
        /// result passed as second overrides nothing. Both arguments must be non-null.
        /// </summary>
        public static RollupConsiderations Merge(RollupConsiderations first, RollupConsiderations second)
        {
            RollupConsiderations result = new RollupConsiderations();

            result.RequiredForSatisfied = first.RequiredForSatisfied;
            if (second.fRequiredForSatisfiedLoaded && second.RequiredForSatisfied != first.RequiredForSatisfied)
            {
                result.RequiredForSatisfied = second.RequiredForSatisfied;
            }

            result.RequiredForNotSatisfied = first.RequiredForNotSatisfied;
            if (second.fRequiredForNotSatisfiedLoaded && second.RequiredForNotSatisfied != first.RequiredForNotSatisfied)
            {
                result.RequiredForNotSatisfied = second.RequiredForNotSatisfied;
            }

            result.RequiredForCompleted = first.RequiredForCompleted;
            if (second.fRequiredForCompletedLoaded && second.RequiredForCompleted != first.RequiredForCompleted)
            {
                result.RequiredForCompleted = second.RequiredForCompleted;
            }

            result.RequiredForIncomplete = first.RequiredForIncomplete;
            if (second.fRequiredForIncompleteLoaded && second.RequiredForIncomplete != first.RequiredForIncomplete)
            {
                result.RequiredForIncomplete = second.RequiredForIncomplete;
            }

            result.MeasureSatisfactionIfActive = first.MeasureSatisfactionIfActive;
            if (second.fMeasureSatisfactionIfActiveLoaded && second.MeasureSatisfactionIfActive != first.MeasureSatisfactionIfActive)
            {
                result.MeasureSatisfactionIfActive = second.MeasureSatisfactionIfActive;
            }

            return result;
        }
        
        public RollupConsiderations()
        { }

        /// <summary>
        /// Any unrecognised string gives Always without throwing, so an attribute with a misspelled
        /// value still sets its loaded flag and, in Merge, overrides first with Always.
        /// </summary>
        internal static RollupConsiderationRestriction LoadRollupConsiderationRestriction(string value)
        {
            switch (value)
            {
                case "always":
                    return RollupConsiderationRestriction.Always;
                case "ifAttempted":
                    return RollupConsiderationRestriction.IfAttempted;
                case "ifNotSkipped":
                    return RollupConsiderationRestriction.IfNotSkipped;
                case "ifNotSuspended":
                    return RollupConsiderationRestriction.IfNotSuspended;
                default:
                    return RollupConsiderationRestriction.Always;
            }
        }

        /// <summary>
        /// The reader must be positioned on the adlseq:rollupConsiderations element; after return
        /// it is on the node that follows it.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            // Resetting values and flags together means a reused instance carries nothing from an
            // earlier Load into a later Merge.
            fRequiredForSatisfied = RollupConsiderationRestriction.Always;
            fRequiredForNotSatisfied = RollupConsiderationRestriction.Always;
            fRequiredForCompleted = RollupConsiderationRestriction.Always;
            fRequiredForIncomplete = RollupConsiderationRestriction.Always;
            fMeasureSatisfactionIfActive = true;
            fRequiredForSatisfiedLoaded = false;
            fRequiredForNotSatisfiedLoaded = false;
            fRequiredForCompletedLoaded = false;
            fRequiredForIncompleteLoaded = false;
            fMeasureSatisfactionIfActiveLoaded = false;

            while (xml.MoveToNextAttribute())
            {
                try
                {
                    switch (xml.Name)
                    {
                        case "requiredForSatisfied":
                            fRequiredForSatisfied = LoadRollupConsiderationRestriction(xml.Value);
                            fRequiredForSatisfiedLoaded = true;
                            break;
                        case "requiredForNotSatisfied":
                            fRequiredForNotSatisfied = LoadRollupConsiderationRestriction(xml.Value);
                            fRequiredForNotSatisfiedLoaded = true;
                            break;
                        case "requiredForCompleted":
                            fRequiredForCompleted = LoadRollupConsiderationRestriction(xml.Value);
                            fRequiredForCompletedLoaded = true;
                            break;
                        case "requiredForIncomplete":
                            fRequiredForIncomplete = LoadRollupConsiderationRestriction(xml.Value);
                            fRequiredForIncompleteLoaded = true;
                            break;
                        case "measureSatisfactionIfActive":
                            // Unlike the restriction attributes, an invalid boolean throws
                            // FormatException before the flag line runs, so the value stays true
                            // and Merge treats it as absent.
                            fMeasureSatisfactionIfActive = XmlConvert.ToBoolean(xml.Value);
                            fMeasureSatisfactionIfActiveLoaded = true;
                            break;
                    }
                }
                catch (FormatException e)
                {
                    // Parse failures are only traced, and loading continues with the next
                    // attribute.
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
                }
                catch (ArgumentException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), e));
                }
            }
            // Returns from the attributes to the element so that IsEmptyElement is tested on the
            // element itself.
            xml.MoveToElement();
            if (xml.IsEmptyElement == false)
            {
                xml.Read();
                while ((xml.NodeType != XmlNodeType.EndElement) && (xml.EOF == false))
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        // No child elements are recognised, so any content is skipped up to the
                        // end tag.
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
        }

        /// <summary>
        /// True only when all five values are at their defaults, the one case in which Save writes
        /// no element.
        /// </summary>
        internal bool IsEmpty()
        {
            return
                fRequiredForSatisfied == RollupConsiderationRestriction.Always &&
                fRequiredForNotSatisfied == RollupConsiderationRestriction.Always &&
                fRequiredForCompleted == RollupConsiderationRestriction.Always &&
                fRequiredForIncomplete == RollupConsiderationRestriction.Always &&
                fMeasureSatisfactionIfActive;
        }

        internal void Save(XmlTextWriter writer)
        {
            if (IsEmpty() == false)
            {
                writer.WriteStartElement("adlseq:rollupConsiderations");
                if (fRequiredForSatisfied != RollupConsiderationRestriction.Always)
                {
                    // e.g. IfNotSkipped becomes "i" + "fNotSkipped" = "ifNotSkipped", the exact
                    // spelling that LoadRollupConsiderationRestriction maps back.
                    string realvalue = fRequiredForSatisfied.ToString();
                    realvalue = realvalue.Substring(0, 1).ToLowerInvariant() + realvalue.Substring(1);
                    writer.WriteAttributeString("requiredForSatisfied", realvalue);
                }
                if (fRequiredForNotSatisfied != RollupConsiderationRestriction.Always)
                {
                    string realvalue = fRequiredForNotSatisfied.ToString();
                    realvalue = realvalue.Substring(0, 1).ToLowerInvariant() + realvalue.Substring(1);
                    writer.WriteAttributeString("requiredForNotSatisfied", realvalue);
                }
                if (fRequiredForCompleted != RollupConsiderationRestriction.Always)
                {
                    string realvalue = fRequiredForCompleted.ToString();
                    realvalue = realvalue.Substring(0, 1).ToLowerInvariant() + realvalue.Substring(1);
                    writer.WriteAttributeString("requiredForCompleted", realvalue);
                }
                if (fRequiredForIncomplete != RollupConsiderationRestriction.Always)
                {
                    string realvalue = fRequiredForIncomplete.ToString();
                    realvalue = realvalue.Substring(0, 1).ToLowerInvariant() + realvalue.Substring(1);
                    writer.WriteAttributeString("requiredForIncomplete", realvalue);
                }
                // Only false is written, because true is the default that Load assumes when the
                // attribute is absent.
                if (fMeasureSatisfactionIfActive == false)
                {
                    writer.WriteAttributeString("measureSatisfactionIfActive", "false");
                }
                writer.WriteEndElement();
            }
        }

        public RollupConsiderationRestriction RequiredForSatisfied
        {
            get { return fRequiredForSatisfied; }
            set { fRequiredForSatisfied = value; }
        }

        public RollupConsiderationRestriction RequiredForNotSatisfied
        {
            get { return fRequiredForNotSatisfied; }
            set { fRequiredForNotSatisfied = value; }
        }

        public RollupConsiderationRestriction RequiredForCompleted
        {
            get { return fRequiredForCompleted; }
            set { fRequiredForCompleted = value; }
        }

        public RollupConsiderationRestriction RequiredForIncomplete
        {
            get { return fRequiredForIncomplete; }
            set { fRequiredForIncomplete = value; }
        }

        public bool MeasureSatisfactionIfActive
        {
            get { return fMeasureSatisfactionIfActive; }
            set { fMeasureSatisfactionIfActive = value; }
        }

        private RollupConsiderationRestriction fRequiredForSatisfied = RollupConsiderationRestriction.Always;
        private RollupConsiderationRestriction fRequiredForNotSatisfied = RollupConsiderationRestriction.Always;
        private RollupConsiderationRestriction fRequiredForCompleted = RollupConsiderationRestriction.Always;
        private RollupConsiderationRestriction fRequiredForIncomplete = RollupConsiderationRestriction.Always;
        private bool fMeasureSatisfactionIfActive = true;
        /// <summary>
        /// Set true only by Load after a successful read and read only by Merge; property setters
        /// leave these flags unchanged, so a value assigned in code never counts as loaded.
        /// </summary>
        private bool fRequiredForSatisfiedLoaded = false;
        private bool fRequiredForNotSatisfiedLoaded = false;
        private bool fRequiredForCompletedLoaded = false;
        private bool fRequiredForIncompleteLoaded = false;
        private bool fMeasureSatisfactionIfActiveLoaded = false;
    }

}
