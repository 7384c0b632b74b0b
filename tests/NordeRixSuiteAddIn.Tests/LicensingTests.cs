/*
 * Exercises ProductKey's trial clock and key checks by writing TrialStart and LastRun as
 * yyyy-MM-dd strings under a product code's per-user licensing key, then reading IsActivated. The
 * tests treat its result as days left: 0 once the trial is over, negative when LastRun lies ahead
 * of today. Random product codes give each test its own subkey, which is deleted at the end. The
 * fixed ProjectsPlus code is removed in a finally block, so LicenseHelper afterwards sees no
 * trial.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using NordeRixSuiteAddIn;
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteAddIn.Licensing;
using Xunit;

namespace NordeRixSuiteAddIn.Tests
{
	/// <summary>
	/// The trial clock and the key checks of the licensing (A11).
	/// </summary>
	[Collection("Registry")]
	public class LicensingTests
	{
		private const string cLicensingKey = @"Software\QuadeLin\Licensing\";

		/// <summary>
		/// CreateSubKey also opens an existing subkey, so this can seed a product that was never
		/// checked.
		/// </summary>
		private static void SetTrial(string productCode, DateTime start, DateTime lastRun)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(cLicensingKey + productCode))
			{
				key.SetValue("TrialStart", start.ToString("yyyy-MM-dd"));
				key.SetValue("LastRun", lastRun.ToString("yyyy-MM-dd"));
			}
		}

		[Fact]
		public void TrialCountsDaysDownAndEndsWhenTheClockIsSetBack()
		{
			string code = "Test product " + Guid.NewGuid();
			// A product code never seen starts a trial of the given length, so 30 days are left.
			Assert.Equal(30, new ProductKey(code, 14, 30).IsActivated(false));
			// A key without a trial length reads the length the first check stored.
			SetTrial(code, DateTime.Today.AddDays(-10), DateTime.Today);
			// Ten days into the stored 30-day trial leaves 20.
			Assert.Equal(20, new ProductKey(code, 14, 0).IsActivated(false));
			SetTrial(code, DateTime.Today.AddDays(-30), DateTime.Today);
			Assert.Equal(0, new ProductKey(code, 14, 30).IsActivated(false));
			// With LastRun 2 days after today, the test expects -2.
			SetTrial(code, DateTime.Today.AddDays(-3), DateTime.Today.AddDays(2));
			Assert.Equal(-2, new ProductKey(code, 14, 30).IsActivated(false));
			// A product never seen starts no trial when asked with no trial length.
			Assert.Equal(0, new ProductKey("Test product " + Guid.NewGuid(), 14, 0).IsActivated(false));
			Registry.CurrentUser.DeleteSubKeyTree(cLicensingKey + code);
		}

		[Fact]
		public void NoKeyActivatesAProduct()
		{
			string code = "Test product " + Guid.NewGuid();
			ProductKey productKey = new ProductKey(code, 14, 30);
			// The empty key and both 24-character keys must fail both checks; activating with them
			// must store no key and leave the trial at 30 days.
			foreach (string key in new string[] { "", "AAAAAABBBBBBCCCCCCDDDDDD", "UPAAAABBBBBBCCCCCCDDDDDD" })
			{
				Assert.Equal(ProductKey.KeyState.Invalid, productKey.TestKey(key));
				Assert.Equal(ProductKey.KeyState.Invalid, productKey.TestOldStyleKey(key));
				productKey.Activate(key);
			}
			Assert.Null(productKey.GetProductKey());
			Assert.Equal(30, productKey.IsActivated(false));
			Registry.CurrentUser.DeleteSubKeyTree(cLicensingKey + code);
		}

		[Fact]
		public void ExpiredTrialStopsTheProduct()
		{
			// LicenseHelper reads this subkey for ProjectsPlus; a start 40 days back lies past a
			// 30-day trial.
			const string code = "ProjectsPlus for Microsoft Outlook 7.0";
			SetTrial(code, DateTime.Today.AddDays(-40), DateTime.Today);
			try
			{
				Assert.Equal(LicenseStatus.Expired, LicenseHelper.GetLicenseStatus(ProductHelper.Product.ProjectsPlus));
				Assert.False(LicenseHelper.AllowProductToRun(ProductHelper.Product.ProjectsPlus));
				Assert.True(LicenseHelper.AtLeastOneInstalledProductNotFullyLicensed());
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(cLicensingKey + code);
			}
			// With the subkey deleted, the next check finds no trial and reports ShowDialog with
			// 30 days left.
			Assert.Equal(LicenseStatus.ShowDialog, LicenseHelper.GetLicenseStatus(ProductHelper.Product.ProjectsPlus));
			Assert.Equal(30, LicenseHelper.GetDaysLeftInTrial(ProductHelper.Product.ProjectsPlus));
		}
	}
}
