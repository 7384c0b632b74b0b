/*
 * Holds a native buffer pointer and a field map for translating queries, and releases them through
 * the standard dispose pattern. Both the explicit Dispose path and the finalizer path end in
 * ReleaseOnSTA; the explicit path reaches it by way of ReleaseOnMTA.
 */
using System;
using Garviria.Data;

namespace Garviria.Mapi
{
	partial class MapiSqlTranslator : IDisposable
	{
		/// <summary>
		/// Raw native pointer, so every member that touches it must be compiled as unsafe code.
		/// </summary>
		private unsafe CMhBuffer* m_rBuffer;
		private FieldMap m_pFieldMap;
		/// <summary>
		/// Private, so only members of this partial class can create instances.
		/// </summary>
		private unsafe MapiSqlTranslator( CMhBuffer* rBuffer, FieldMap pFieldMap )
		{
			m_rBuffer = rBuffer;
			m_pFieldMap = pFieldMap;
		}

		private void ReleaseOnMTA()
		{
			ReleaseOnSTA();
		}

		#region Implement IDisposable.
		
		// Do not make this method virtual.
		// A derived class should not be able to override this method.
		public void Dispose()
		{
			Dispose( true );
			// Take yourself off of the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize( this );
		}
		
		// Dispose(bool disposing) executes in two distinct scenarios.
		// If disposing equals true, the method has been called directly
		// or indirectly by a user's code. Managed and unmanaged resources
		// can be disposed.
		// If disposing equals false, the method has been called by the 
		// runtime from inside the finalizer and you should not reference 
		// other objects. Only unmanaged resources can be disposed.
		protected virtual void Dispose( bool disposing )
		{
			// Both branches end in the same release call; the disposing flag only selects which
			// route reaches it.
			if( disposing )
			{
				// Release the managed resources you added in this derived class here.
            ReleaseOnMTA();
			}
			else
			{
				// Release the native unmanaged resources you added in this derived class here.
				ReleaseOnSTA();
			}
		}

		#endregion
	}
}
