/*
 * Navigation host tied to one form: it forwards navigation requests to the tabbed browser's global
 * navigation, passes location changes on through its own event, and closes or refreshes the form
 * on request. Title, image, status and history calls are accepted and ignored, and back and
 * forward lists are empty.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Garviria.OnCourse
{
	/// <summary>
	/// Summary description for InspectorFormNavHost.
	/// </summary>
	internal class InspectorFormNavHost : INavHost
	{
		public InspectorFormNavHost( string target, Form form )
			: base()
		{
			fTarget = target;
			fForm = form;
		}

		public string Target { get { return fTarget; } }

		/// <summary>
		/// A null uri does nothing; otherwise before-navigate listeners can stop the request by
		/// setting Handled, and only an unhandled request goes on, tagged as coming from the
		/// inspector.
		/// </summary>
		public void Navigate( Uri uri, NavigationArgs args )
		{
			if ( uri != null )
			{
				BeforeNavigateEventArgs a = new BeforeNavigateEventArgs( uri, args );

				TabbedBrowser.OnBeforeNavigate( a );
			
				if ( a.Handled == true )
				{
					return;
				}
			
				TabbedBrowser.NavigateGlobal( NavGlobalSource.Inspector, uri, args );
			}
		}


		public void TitleChange( string title )
		{
		}

		public void ImageChange( System.Drawing.Image image )
		{
		}
	
		public void TargetChange( string targetName )
		{
			fTarget = targetName;
		}
	
		public void StatusTextChange( string statusText )
		{
		}

		public void LocationUriChange( Uri locationUri )
		{
			OnLocationUriChanged( locationUri );
		}


		public event UriEventHandler LocationUriChanged
		{
			// Synchronized accessors lock on this instance, so concurrent subscriptions do not
			// lose updates to the delegate field.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				fLocationUriChanged += value;
			}
		
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				fLocationUriChanged -= value;
			}
		}

		protected void OnLocationUriChanged( Uri uri )
		{
			if ( fLocationUriChanged != null )
			{
				fLocationUriChanged( this, new UriEventArgs( uri ) );
			}
		}


		public void CloseTarget()
		{
			if ( fForm != null )
			{
				fForm.Close();
			}
		}

		public void RefreshTarget()
		{
			// Only a form implementing INavTarget is refreshed; any other form is left as is.
			if ( fForm is INavTarget )
			{
				( fForm as INavTarget ).PerformRefresh();
			}
		}
	
		public void Back( int index )
		{
		}

		public void Forward( int index )
		{
		}

		public string[] GetBackTitles()
		{
			return new string[0];
		}
	
		public string[] GetForwardTitles()
		{
			return new string[0];
		}
	
		private UriEventHandler fLocationUriChanged;
		private string fTarget = String.Empty;
		private Form fForm = null;
	}
}
