/*
 * Creating an instance does all the work: the constructor builds host evidence and a setup object,
 * then hands both to AppDomain.CreateDomain.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using System.Security;
using System.Security.Permissions;

namespace NordeRixSuiteAppDomainCreator
{
    public class AppDomainCreator
    {
        public AppDomainCreator()
        {
            Evidence evidence = new Evidence();
            // Add evidences
            evidence.AddHost(new Zone(SecurityZone.MyComputer));
            // Create AppDomain directly from current CLR
            AppDomainSetup domainSetup = new AppDomainSetup();
            // The trailing backslash marks ApplicationBase as a folder, so assembly probing for
            // the new domain starts inside it.
            domainSetup.ApplicationBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
            // The evidence and setup must be filled in before this call, because the domain takes
            // them when it is created.
            AppDomain domain = AppDomain.CreateDomain("NordeRixSuiteAddInAppDomain", evidence, domainSetup);
        }
    }
}
