using System;

namespace Garviria.Mapi
{
	/// <summary>
	/// class for converting between hex strings and binary buffers
	/// </summary>
	public class BinHex
	{
        #region Methods
        /// <summary>
        /// Calculate the number of bytes required to store a hex string
        /// </summary>
        /// <param name="hexString">hex char'z</param>
        /// <returns>number of bytes required to store</returns>
        internal static uint ToBinaryLength(String hexString)
        {
            //hex is turned into 2 chars per binary byte, \0 can't be omitted, but IS counted
            return string.IsNullOrEmpty(hexString) ? 0 : ((uint)(hexString.Length + 1)>>1);
        }
        #endregion
    }
}
