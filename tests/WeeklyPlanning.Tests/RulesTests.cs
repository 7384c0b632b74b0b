/*
 * Checks TaskHelper.GetSortString by sorting and comparing the strings it returns with
 * culture-aware comparison.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn.HelperClasses;
using Xunit;

namespace WeeklyPlanning.Tests
{
	/// <summary>The rank order the day grids and the master list sort by.</summary>
	public class RulesTests
	{
		[Fact]
		public void RanksSortByLetterThenNumberWithUnrankedLastAndCompletedAfterOpen()
		{
			string[] ranks = { "", "B1", "A10", "C", "A2", "a1" };
			string[] sorted = ranks.OrderBy(r => TaskHelper.GetSortString(r, OlTaskStatus.olTaskNotStarted, "x"), StringComparer.CurrentCulture).ToArray();
			// Ranks sort by letter regardless of case, then by number as a value, so A2 comes
			// before A10; an empty rank comes last.
			Assert.Equal(new[] { "a1", "A2", "A10", "B1", "C", "" }, sorted);
			// A complete task sorts after an open one, whatever their ranks.
			Assert.True(string.Compare(TaskHelper.GetSortString("C9", OlTaskStatus.olTaskNotStarted, "x"), TaskHelper.GetSortString("A1", OlTaskStatus.olTaskComplete, "x"), StringComparison.CurrentCulture) < 0);
			// With equal rank and status, the third argument decides the order.
			Assert.True(string.Compare(TaskHelper.GetSortString("A1", OlTaskStatus.olTaskNotStarted, "Apples"), TaskHelper.GetSortString("A1", OlTaskStatus.olTaskNotStarted, "Bread"), StringComparison.CurrentCulture) < 0);
		}
	}
}
