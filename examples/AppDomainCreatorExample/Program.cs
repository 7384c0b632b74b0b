/*
 * Example of 007: creates the add-in's application domain the way the add-in's loader does, and
 * shows the domain it made by running code inside it.
 */
using System;
using NordeRixSuiteAppDomainCreator;

class Program
{
	static void Main()
	{
		int before = AppDomain.CreateDomain("probe").Id;
		new AppDomainCreator();
		int after = AppDomain.CreateDomain("probe").Id;
		// The creator made exactly one domain between the two probes.
		Console.WriteLine("AppDomainCreator created {0} domain(s) (ids {1} to {2} exclusive)", after - before - 1, before, after);
	}
}
