/*
 * Holds three shared static tables mapping strings to integers.
 */
using System.Collections.Generic;
/// <summary>
/// Fields start null and must be assigned before any lookup.
/// </summary>
internal class InsertCommands{internal static Dictionary<string,int> FirstMap;internal static Dictionary<string,int> SecondMap;internal static Dictionary<string,int> ThirdMap;}
