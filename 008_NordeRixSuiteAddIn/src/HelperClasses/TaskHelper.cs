/*
 * Rules for planner tasks: the flag a task carries, and the Outlook importance that follows from
 * its priority letter (A high, B normal, C low) in a priority-and-rank code such as "A1", and the
 * key that orders tasks by such codes.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace NordeRixSuiteAddIn.HelperClasses
{
    public sealed partial class TaskHelper
    {
        /// <summary>
        /// The flag of a task, kept as a number in its FLAG user property.
        /// </summary>
        public enum FlagType
        {
            None = 0,
            Red = 1,
            Yellow = 2,
            Green = 3,
            Clear = 4,
            NotFlagged = 5,
        }

        /// <summary>
        /// Splits a priority-and-rank such as "B4" into its priority letter and its rank; a missing
        /// or unreadable rank gives 0, an empty value gives an empty priority.
        /// </summary>
        public static void SeparatePriorityAndRank(string priorityAndRank, out string priority, out int rank)
        {
            priority = "";
            rank = 0;
            if (!string.IsNullOrEmpty(priorityAndRank))
            {
                priority = priorityAndRank.Substring(0, 1);
                int.TryParse(priorityAndRank.Substring(1), out rank);
            }
        }

        /// <summary>
        /// Joins a priority letter and a rank, as "B4"; a rank of 0 or less gives the letter alone.
        /// </summary>
        public static string CombinePriorityAndRank(string priority, int rank)
        {
            return rank > 0 ? priority + rank : priority;
        }

        /// <summary>
        /// High for an A priority, Low for a C priority, Normal for anything else.
        /// </summary>
        public static OlImportance GetImportanceFromPriorityAndRank(string priorityAndRank)
        {
            if (priorityAndRank == null || priorityAndRank.Length == 0)
            {
                return OlImportance.olImportanceNormal;
            }
            switch (Char.ToUpper(priorityAndRank[0]))
            {
                case 'A':
                    return OlImportance.olImportanceHigh;
                case 'C':
                    return OlImportance.olImportanceLow;
                default:
                    return OlImportance.olImportanceNormal;
            }
        }

        /// <summary>
        /// The key that orders tasks by rank: open tasks before completed ones, then the priority
        /// letter (A, B, C; none last), then the rank number as a number (A2 before A10; none
        /// last), then the subject.
        /// </summary>
        public static string GetSortString(string priorityAndRank, OlTaskStatus status, string subject)
        {
            string priority = "Z";
            int rank = 99999;
            string text = (priorityAndRank == null) ? "" : priorityAndRank.Trim();
            if (text.Length > 0 && Char.IsLetter(text[0]))
            {
                priority = Char.ToUpper(text[0]).ToString();
                text = text.Substring(1);
            }
            int number;
            if (Int32.TryParse(text, out number) && number >= 0 && number < 99999)
            {
                rank = number;
            }
            return String.Format("{0}{1}{2:D5}{3}", status == OlTaskStatus.olTaskComplete ? 1 : 0, priority, rank, subject);
        }
    }
}
