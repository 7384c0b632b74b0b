/*
 * Both CheckForUpdates overloads have empty bodies, so a call with any quiet flag or property set
 * returns at once without effect.
 */
using System.Collections.Generic;

namespace NordeRixSuiteAddIn
{
  internal sealed class Updates
  {
    const string cProductName = "NordeRixSuite";
    const string cProductTitle = "QuadeLin NordeRix Suite";

    public static void CheckForUpdates(bool quiet)
    {
    }

    public static void CheckForUpdates(bool quiet, IDictionary<string, string> extendedProperties)
    { 
    }
  }
}
