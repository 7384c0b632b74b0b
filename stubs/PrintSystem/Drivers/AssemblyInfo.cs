/*
 * Stand-in for the capture printer's print processor (BrariNia.dll / AgilPrt.dll): only its file version is read.
 */
using System.Reflection;

[assembly: AssemblyTitle("Garviria Capture Port print processor (stand-in)")]
[assembly: AssemblyVersion("2.1.0.700")]
[assembly: AssemblyFileVersion("2.1.0 Build 700")]
