/*
 * Holds what happens when a time limit runs out: continue or exit, with or without a message. Load
 * parses the comma-separated text of the timeLimitAction element. Save writes it back only when it
 * differs from the default of continue with no message. ToString gives the same text form without
 * that condition.
 */
using System;
using System.Xml;

namespace Garviria.OnCourse.Scorm
{
    public class TimeLimitAction
    {
        /// <summary>
        /// The defaults match the state Save treats as not worth writing.
        /// </summary>
        private bool fContinue = true;
        private bool fMessage = false;

        public TimeLimitAction()
        {
        }

        /// <summary>
        /// Tokens are trimmed and matched exactly; unknown ones are ignored, and a later token
        /// overrides an earlier one. For "exit, message", Continue becomes false and Message
        /// becomes true. The fields are not reset first, so a pair that is absent from the text
        /// keeps its current value.
        /// </summary>
        internal void Load(XmlReader xml)
        {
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
                // Read moves onto the text node, and the Skip after parsing steps past the end
                // tag.
                xml.Read();
                string textValue = xml.ReadContentAsString();
                string[] values = textValue.Split(',');
                foreach (string value in values)
                {
                    switch (value.Trim())
                    {
                        case "exit":
                            fContinue = false;
                            break;
                        case "continue":
                            fContinue = true;
                            break;
                        case "no message":
                            fMessage = false;
                            break;
                        case "message":
                            fMessage = true;
                            break;
                    }
                }
                xml.Skip();
            }
            else
            {
                xml.Read();
            }
        }

        internal void Save(XmlTextWriter writer)
        {
            // Continue with no message is the default, so nothing is written for it. For exit with
            // a message the element text is "exit,message", with no space after the comma.
            if (!fContinue || fMessage)
            {
                string tmpResult = fContinue ? "continue," : "exit,";
                tmpResult += fMessage ? "message" : "no message";
                writer.WriteElementString("adlcp:timeLimitAction", tmpResult);
            }
        }

        public bool Continue
        {
            get
            {
                return fContinue;
            }
            set
            {
                fContinue = value;
            }
        }
        public bool Message
        {
            get
            {
                return fMessage;
            }
            set
            {
                fMessage = value;
            }
        }
        public override string ToString()
        {
            string tmpResult = Continue ? "continue," : "exit,";
            tmpResult += Message ? "message" : "no message";
            return tmpResult;
        }

    }
}
