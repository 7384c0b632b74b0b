/*
 * Records which learner-player navigation controls a package asks to hide: continue, previous,
 * exit and abandon. Load reads a presentation element, resets all four flags, and passes each
 * navigationInterface child to LoadNavigationInterface, which turns on the flag for every
 * hideLMSUI entry. Save writes the nesting back only when at least one flag is set. The flags are
 * read-only from outside, so Load is the only way to set them.
 */
using System.Xml;


namespace Garviria.OnCourse.Scorm
{
    public class Presentation
    {

        /// <summary>
        /// False means the control is shown; only a matching hideLMSUI entry sets a flag.
        /// </summary>
        private bool fHideContinue = false;
        private bool fHidePrevious = false;
        private bool fHideExit = false;
        private bool fHideAbandon = false;

        public Presentation()
        {
        }

        /// <summary>
        /// Each adlnav:hideLMSUI text must match one of the four names exactly, with no trimming or
        /// case folding; other values are ignored. Flags are only set here, never cleared, so
        /// several navigationInterface elements add up.
        /// </summary>
        internal void LoadNavigationInterface(XmlReader xml)
        {
            string value;

            while (xml.MoveToNextAttribute())
            {
                try
                {
                    string name = xml.Name;
                }
                catch (System.FormatException ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), ex));
                }
                catch (System.ArgumentException ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), ex));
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
                            case "adlnav:hideLMSUI":
                                // Read moves onto the text node, ReadContentAsString stops on the
                                // end tag, and the Skip below passes it.
                                xml.Read();
                                value = xml.ReadContentAsString();
                                switch (value)
                                {
                                    case "continue":
                                        fHideContinue = true;
                                        break;

                                    case "previous":
                                        fHidePrevious = true;
                                        break;

                                    case "exit":
                                        fHideExit = true;
                                        break;

                                    case "abandon":
                                        fHideAbandon = true;
                                        break;
                                }
                                xml.Skip();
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
        /// Clearing the flags first means a presentation with no hideLMSUI entries leaves every
        /// control shown. The reader starts on the presentation start tag and ends just past its
        /// end tag.
        /// </summary>
        internal void Load(XmlReader xml)
        {
            fHideContinue = false;
            fHidePrevious = false;
            fHideExit = false;
            fHideAbandon = false;

            while (xml.MoveToNextAttribute())
            {
                try
                {
                    string name = xml.Name;

                }
                catch (System.FormatException ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), ex));
                }
                catch (System.ArgumentException ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml: {0} : {1}", xml.ToString(), ex));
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
                            case "adlnav:navigationInterface":
                                LoadNavigationInterface(xml);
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

        internal void Save(XmlTextWriter writer)
        {
            // Writes presentation and navigationInterface around one hideLMSUI per set flag, in
            // the fixed order abandon, exit, continue, previous; with no flag set nothing is
            // written.
            if (fHideAbandon || fHideContinue || fHideExit || fHidePrevious)
            {
                writer.WriteStartElement("adlnav:presentation");
                writer.WriteStartElement("adlnav:navigationInterface");
                {
                    if (fHideAbandon)
                    {
                        writer.WriteElementString("adlnav:hideLMSUI", "abandon");
                    }
                    if (fHideExit)
                    {
                        writer.WriteElementString("adlnav:hideLMSUI", "exit");
                    }
                    if (fHideContinue)
                    {
                        writer.WriteElementString("adlnav:hideLMSUI", "continue");
                    }
                    if (fHidePrevious)
                    {
                        writer.WriteElementString("adlnav:hideLMSUI", "previous");
                    }
                }
                // Closes navigationInterface first, then presentation.
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        public bool HideContinue
        {
            get
            {
                return fHideContinue;
            }
        }
        public bool HidePrevious
        {
            get
            {
                return fHidePrevious;
            }
        }
        public bool HideExit
        {
            get
            {
                return fHideExit;
            }
        }
        public bool HideAbandon
        {
            get
            {
                return fHideAbandon;
            }
        }

    }
}
