/*
 * Validation rule for a priority-and-rank entry. An empty string passes; otherwise the text must
 * start with A, B or C in either case, optionally followed by a rank from 1 to 99 with no leading
 * zero.
 */
using System.Globalization;
using System.Windows.Controls;

namespace NordeRixSuiteWPF.HelperClasses
{
    public class PriorityAndRankValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value,
            CultureInfo cultureInfo)
        {
            // Any input that is not a string, including null, fails outright.
            var priority_and_rank = value as string;
            if (priority_and_rank == null)
            {
                return new ValidationResult(false,
                    "Priority and Rank must be a string.");
            }

            if (priority_and_rank.Length > 0)
            {
                priority_and_rank = priority_and_rank.ToUpper();

                if (priority_and_rank.StartsWith("A") || priority_and_rank.StartsWith("B") ||
                    priority_and_rank.StartsWith("C"))
                {
                    // A letter on its own, such as "B", passes because the rank part is empty.
                    var rank_value = priority_and_rank.Substring(1);
                    if (rank_value.Length > 0)
                    {
                        var rank = 0;
                        try
                        {
                            // A rank that fails to parse leaves rank at 0, so it falls into the
                            // range failure below.
                            rank = int.Parse(rank_value);
                        }
                        catch
                        {
                        }
                        // For example, "a7" passes after upper-casing, "A07" fails on the leading
                        // zero, and "C100" fails the range check.
                        if ((rank < 1) || (rank > 99) || rank_value.StartsWith("0"))
                        {
                            return new ValidationResult(false,
                                "Rank can only be between 1-99.");
                        }
                    }
                }
                else
                {
                    return new ValidationResult(false,
                        "Priority and Rank can only begin with A, B, or C.");
                }
            }

            return new ValidationResult(true, null);
        }
    }
}
