/*
 * Checks Tumbler.TumblerSplit, which returns a key strictly between two keys in ordinal order,
 * where an empty bound leaves that side open. Also checks the per-project ExpandedStateTracker,
 * with its files placed under a temporary XDG_CONFIG_HOME.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NordeRixSuiteForms.Outliner;
using Xunit;

namespace NordeRixSuiteForms.Tests
{
	/// <summary>
	/// The sort keys that order a project's outline, and the expanded state kept per project.
	/// </summary>
	public class OutlinerRulesTests
	{
		[Fact]
		public void TumblerKeysStayInOrderThroughAppendsPrependsAndSplits()
		{
			// Two open bounds give the first key, "A"; between "A" and "Q" the expected key is
			// "E"; the adjacent "A" and "B" need a longer key, "A8".
			Assert.Equal("A", Tumbler.TumblerSplit("", ""));
			Assert.Equal("E", Tumbler.TumblerSplit("A", "Q"));
			Assert.Equal("A8", Tumbler.TumblerSplit("A", "B"));
			// Identical keys leave no room.
			Assert.Equal("", Tumbler.TumblerSplit("A", "A!"));

			// 400 inserts go at random places, and seed 1 makes each run the same. Every new key
			// must be valid and lie strictly between its neighbours, which keeps the list sorted
			// ordinally.
			List<string> keys = new List<string>();
			keys.Add(Tumbler.TumblerSplit("", ""));
			Random random = new Random(1);
			for (int i = 0; i < 400; i++)
			{
				// at runs from 0 to Count inclusive; the two ends give an empty low or high bound,
				// that is, a prepend or an append.
				int at = random.Next(keys.Count + 1);
				string low = at == 0 ? "" : keys[at - 1];
				string high = at == keys.Count ? "" : keys[at];
				string key = Tumbler.TumblerSplit(low, high);
				Assert.True(Tumbler.IsValid(key), key);
				if (low.Length > 0) Assert.True(string.CompareOrdinal(low, key) < 0, low + " < " + key);
				if (high.Length > 0) Assert.True(string.CompareOrdinal(key, high) < 0, key + " < " + high);
				keys.Insert(at, key);
			}
		}

		[Fact]
		public void ExpandedStateIsSavedPerProjectAndReadBack()
		{
			string home = Path.Combine(Path.GetTempPath(), "forms-tests-" + Guid.NewGuid().ToString("N"));
			// The old value is put back in the finally block and the temporary directory is
			// deleted, so later tests use their usual config location.
			string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
			try
			{
				IxdedorProject.ExpandedStateTracker tracker = new IxdedorProject.ExpandedStateTracker("ab-12");
				tracker["row1"] = true;
				tracker["row2"] = false;
				tracker.Save();

				IxdedorProject.ExpandedStateTracker again = new IxdedorProject.ExpandedStateTracker("ab-12");
				Assert.True(again["row1"]);
				Assert.False(again["row2"]);
				// A row never set reads as collapsed.
				Assert.False(again["unknown"]);
				// Another project has its own file.
				Assert.False(new IxdedorProject.ExpandedStateTracker("cd-34")["row1"]);

				// Remove saves at once.
				again.Remove("row1");
				Assert.False(new IxdedorProject.ExpandedStateTracker("ab-12")["row1"]);

				// After Delete, a value that is set is not written to disk, so a new tracker still
				// reads false for row2.
				again.Delete();
				again["row2"] = true;
				Assert.False(new IxdedorProject.ExpandedStateTracker("ab-12")["row2"]);
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
				if (Directory.Exists(home)) Directory.Delete(home, true);
			}
		}
	}
}
