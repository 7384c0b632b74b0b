/*
 * Defines combinable license status flags; Trial and ShowDialog share the value 1, and Expired
 * equals ShowDialog OR PreventUse.
 */
using System;
using System.Windows.Forms;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using NordeRixSuiteAddIn.Licensing;

namespace NordeRixSuiteAddIn.Licensing
{
	//Enum that represents the current license status of the product. You can combine the values of this enum using the bitwise-OR operator
	[FlagsAttribute]
	public enum LicenseStatus
	{
		Licensed = 0x0,
		ShowDialog = 0x1,
		Trial = 0x1,
		PreventUse = 0x2,
		Expired = 0x3
	}
}
