/*
 * Checks RegistryHelper's per-user option values and TaskHelper's mapping from a priority string
 * to an Outlook importance. The registry test uses a fresh random value name, so every read starts
 * from the defaults. Afterwards it deletes the value from the Options key and from its "7.0"
 * subkey.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn.HelperClasses;
using Xunit;

namespace NordeRixSuiteAddIn.Tests
{
	[Collection("Registry")]
	public class RegistryHelperTests
	{
		[Fact]
		public void ValuesRoundTripAndMissingOrOtherKindsReadAsTheDefault()
		{
			string name = "Test" + Guid.NewGuid().ToString("N");
			Assert.Equal("fallback", RegistryHelper.GetStringUserValue(name, "fallback"));
			// A value that does not exist reads as the given default.
			Assert.True(RegistryHelper.GetBooleanUserValue(name, true));
			RegistryHelper.SetStringUserValue(name, "Goals");
			Assert.Equal("Goals", RegistryHelper.GetStringUserValue(name, "fallback"));
			// A string is not a number or a flag.
			Assert.Equal(7, RegistryHelper.GetIntUserValue(name, 7));
			Assert.False(RegistryHelper.GetBooleanUserValue(name, false));
			RegistryHelper.SetBooleanUserValue(name, false);
			Assert.False(RegistryHelper.GetBooleanUserValue(name, true));
			RegistryHelper.SetIntUserValue(name, 42);
			Assert.Equal(42, RegistryHelper.GetIntUserValue(name, 0));
			// The version-specific value lands in the "7.0" subkey, so the plain value 42 is left
			// untouched.
			RegistryHelper.SetVersionSpecificIntUserValue(name, 5);
			Assert.Equal(5, RegistryHelper.GetVersionSpecificIntUserValue(name, 0));
			Assert.Equal(42, RegistryHelper.GetIntUserValue(name, 0));
			using (Microsoft.Win32.RegistryKey options = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\QuadeLin\NordeRixSuite\Options", true))
			{
				options.DeleteValue(name);
				options.OpenSubKey("7.0", true).DeleteValue(name);
			}
		}
	}

	public class TaskHelperTests
	{
		/// <summary>
		/// The first letter, in either case, picks the importance: A gives high, B normal, C low;
		/// an empty string gives normal.
		/// </summary>
		[Theory]
		[InlineData("A1", OlImportance.olImportanceHigh)]
		[InlineData("b12", OlImportance.olImportanceNormal)]
		[InlineData("C3", OlImportance.olImportanceLow)]
		[InlineData("", OlImportance.olImportanceNormal)]
		public void PriorityLetterGivesTheImportance(string priorityAndRank, OlImportance importance)
		{
			Assert.Equal(importance, TaskHelper.GetImportanceFromPriorityAndRank(priorityAndRank));
		}
	}
}
