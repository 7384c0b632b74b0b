/*
 * Wraps a single 32-bit property tag value in a class.
 */
using System;

namespace Garviria.Mapi
{
	class MapiSqlPropTag
	{
		public UInt32 ulPropTag;
		public MapiSqlPropTag(UInt32 value){
			ulPropTag = value;
		}

	}
}
