using System;
using System.Runtime.InteropServices;

namespace Garviria.Mapi
{
    /// <summary>
    /// Mapi exception
    /// </summary>
    public partial class MapiException : COMException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="hResult">Mapi hResult</param>
        public MapiException(string message, uint hResult)
            : base(FormatErrorMessage(message, hResult), unchecked((int)hResult))
        {
        }
    }
}
