/*
 * Gives the thought of the day from the quote database, Quotes.txt in the installation directory:
 * quotes separated by lines holding a single '%', each quote's last line naming its author. The
 * quote changes once a day: the index of today's quote and the day it was chosen are kept in the
 * user's registry, and a new day moves the index on to the next quote, wrapping at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NordeRixSuiteAddIn.Properties;

namespace NordeRixSuiteAddIn.HelperClasses
{
    public sealed class QuoteHelper
    {
        private const string cQuoteDatabase = "Quotes.txt";
        private const string cQuoteIndex = "QuoteIndex";
        private const string cQuoteDate = "QuoteDate";

        /// <summary>
        /// Today's quote; the first call on a new day moves on to the next quote.
        /// </summary>
        public static string GetQuote()
        {
            List<string> quotes = LoadQuotes();
            if (quotes.Count == 0)
            {
                throw new InvalidDataException("The quote database holds no quotes.");
            }

            int index = GetQuoteIndex();
            if (NeedToRotateQuote())
            {
                index = index + 1;
                SetQuoteIndex(index);
            }

            return quotes[((index % quotes.Count) + quotes.Count) % quotes.Count];
        }

        private static List<string> LoadQuotes()
        {
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), cQuoteDatabase);
            List<string> quotes = new List<string>();
            foreach (string block in File.ReadAllText(path).Replace("\r\n", "\n").Split(new string[] { "\n%\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string quote = block.Trim('\n', ' ', '%');
                if (quote.Length > 0)
                {
                    quotes.Add(quote);
                }
            }
            return quotes;
        }

        private static int GetQuoteIndex()
        {
            try
            {
                return RegistryHelper.GetIntUserValue(cQuoteIndex, 0);
            }
            catch (Exception exc)
            {
                ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageGetQuoteIndex);
                return 0;
            }
        }

        private static void SetQuoteIndex(int index)
        {
            try
            {
                RegistryHelper.SetIntUserValue(cQuoteIndex, index);
                RegistryHelper.SetStringUserValue(cQuoteDate, DateTime.Today.ToString("yyyy-MM-dd"));
            }
            catch (Exception exc)
            {
                ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageSetQuoteIndex);
            }
        }

        /// <summary>
        /// True when the current quote was chosen on another day than today.
        /// </summary>
        private static bool NeedToRotateQuote()
        {
            try
            {
                return !DateTime.Today.ToString("yyyy-MM-dd").Equals(RegistryHelper.GetStringUserValue(cQuoteDate, ""));
            }
            catch (Exception exc)
            {
                ErrorReporting.ReportErrorToGarviria(exc, Resources.ErrorMessageNeedToRotateQuote);
                return false;
            }
        }
    }
}
