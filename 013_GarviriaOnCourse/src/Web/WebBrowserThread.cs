/*
 * Runs a browser control on its own STA thread with its own message loop. Start creates the thread
 * and blocks until the control exists, Stop posts an exit to that loop and waits for the thread to
 * end, and the thread disposes the control itself on the way out. Dispose calls Stop, while the
 * finalizer passes false and so does nothing.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

using Garviria.Win32;

namespace Garviria.OnCourse.Web
{
	/// <summary>
	/// Summary description for WebBrowserThread.
	/// </summary>
	public class WebBrowserThread : IDisposable
	{
		public WebBrowserThread()
		{
		}
	
		~WebBrowserThread()
		{
			Dispose( false );
		}

		public void Dispose()
		{
			Dispose( true );
		}

		public void Start()
		{
			if ( fThread == null )
			{
				fThread = new Thread( new ThreadStart( ThreadProc ) );
				fThread.Name = "WebBrowserThread";
				fThread.SetApartmentState( ApartmentState.STA );
				fThread.Priority = Thread.CurrentThread.Priority;
			
				lock( this )
				{
					fThread.Start();
					// Wait releases the lock so ThreadProc can build the browser and returns after
					// its Pulse, so WebBrowser is set once Start returns; a second Start while
					// running does nothing.
					Monitor.Wait( this );
				}
			}
		}

		public void Stop()
		{
			if ( fThread != null )
			{
				lock( this )
				{
					// BeginInvoke runs This_Exit on the browser's thread, which ends
					// Application.Run there.
					fWebBrowser.BeginInvoke( new ExitHandler( This_Exit ) );
				}
			
				// Waits up to 10 seconds for a clean exit before aborting the thread.
				if ( !fThread.Join( 10000 ) )
				{
					fThread.Abort();
				}

				fThread = null;
			}
		}
	
		public Garviria.Win32.WebBrowser WebBrowser
		{
			get
			{
				lock( this )
				{
					return fWebBrowser;
				}
			}
		}
	
		protected void Dispose( bool disposing )
		{
			if ( disposing )
			{
				Stop();
			}
		}
	
		private void ThreadProc()
		{
			// The control needs OLE set up on this STA thread before it is created.
			Application.OleRequired(); // required for Web Browser control.
		
			lock( this )
			{
				fWebBrowser = new Garviria.Win32.WebBrowser();
				fWebBrowser.CreateControl();
				fWebBrowser.HostFlags = HostFlags.ScrollNo | HostFlags.UseThemes | HostFlags.No3DOuterBorder;
				fWebBrowser.Location = new System.Drawing.Point(0,0);
				fWebBrowser.Size = new System.Drawing.Size(640,480);
				fWebBrowser.DownloadControl = DownloadControl.DownloadImages | DownloadControl.Silent;
				fWebBrowser.NewWindow += new Garviria.Win32.NewWindowEventHandler(WebBrowser_NewWindow);
				
				Monitor.Pulse( this );
			}

			try
			{
				Application.Run();
			}
			catch( ThreadAbortException e )
			{
				// Resetting the abort that Stop may raise lets the disposal below still run.
				Thread.ResetAbort();
				Trace.WriteLine( e.Message, "WebBrowserThread" );
			}
			
			lock( this )
			{
				fWebBrowser.Dispose();
				fWebBrowser = null;
			}
		}
	
		private void This_Exit()
		{
			Application.ExitThread();
		}

		private void WebBrowser_NewWindow(object sender, NewWindowEventArgs e)
		{
			// Every new-window request is cancelled, so pages never open extra windows from this
			// control.
			e.Cancel = true;
		}

		delegate void ExitHandler();

		private Thread fThread = null;
		private Garviria.Win32.WebBrowser fWebBrowser = null;
	}
}
