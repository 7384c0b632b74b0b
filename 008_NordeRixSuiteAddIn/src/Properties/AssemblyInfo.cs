/*
 * The add-in assembly's identity. Version 7.0 is the version of the products' licence codes; the
 * page controls of the forms assembly read the add-in's resources.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("NordeRixSuiteAddIn")]
[assembly: AssemblyProduct("NordeRix Suite")]
[assembly: AssemblyVersion("7.0.0.0")]
[assembly: ComVisible(false)]
[assembly: InternalsVisibleTo("NordeRixSuiteForms")]
[assembly: InternalsVisibleTo("NordeRixSuiteAddIn.Tests")]
