#region Namespaces

using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.Web;

using Garviria.OnCourse.Web;

using ImageList = System.Windows.Forms.ImageList;

#endregion

namespace Garviria.OnCourse {

	/// <summary>
	/// Tabbed Browser for navigating to different pages and inspectors.
	/// </summary>
	public class TabbedBrowser : UserControl, ICommandTarget {

		#region Constants

		public const string TARGET_BLANK			= "_BLANK";
		public const string TARGET_SELF				= "_SELF";
		public const string TARGET_TOP				= "_TOP";
		public const string TARGET_DEFAULT			= "";
		public const string TARGET_EXTERNAL			= "_EXTERNAL";
		public const string ABSOLUTE_TARGET_PREFIX	= "_x";
		#endregion

		#region Properties

		public static int MaxLabelLength {
			get { return sMaxLabel;		}
			set { sMaxLabel = value;	}
		}

		/// <summary>
		/// Scheme name used for address to open URL in new tab.
		/// </summary>
		public static string TargetScheme {
			get {
				return "x-target";
			}
		}

		/// <summary>
		/// Scheme name used for Inspectors and Pages.
		/// </summary>
		public static string Scheme {
			get {
				return "x-page";
			}
		}

		/// <summary>
		/// Behavior of navigation operation when target is a blank.
		/// </summary>
		public static BlankTargetDefault BlankTargetDefault {
			get { return sBlankTargetDefault;		}
			set { sBlankTargetDefault = value;	}
		}

		/// <summary>
		/// Flag indicating if control key opens new tab on a navigate call.
		/// </summary>
		public static bool NewTabOnControlKey {
			get { return sNewTabOnControlKey;		}
			set { sNewTabOnControlKey = value;	}
		}
		#endregion

		/// <summary>
		/// Adds an inspector form to the list of open inspector forms.
		/// </summary>
		private static void AddForm(Form form) {
			Debug.Assert(form != null);
			Debug.Assert(form.Tag is InspectorFormNavHost);
			
			lock(sInspectorForms) {
				form.FormClosing += new FormClosingEventHandler(Form_FormClosing);
				form.FormClosed	 += new FormClosedEventHandler(Form_FormClosed);

				sInspectorForms.Add(form);
			}
		}

		private static void Form_FormClosed(object sender, FormClosedEventArgs e) {
			if(sender is Form) {
				RemoveForm((Form)sender);
			}
		}

		private static void Form_FormClosing(object sender, FormClosingEventArgs e) {
			if(sender is INavTarget) {
				if(!((INavTarget)sender).CanNavigateAway()) {
					e.Cancel = true;
				}
			}
		}

		private static void RemoveForm(Form form) {
			lock(sInspectorForms) {
				sInspectorForms.Remove(form);

				form.FormClosing -= new FormClosingEventHandler(Form_FormClosing);
				form.FormClosed	 -= new FormClosedEventHandler(Form_FormClosed);
			}
		}

		/// <summary>
		/// Checks whether given uris are of the same type.
		/// </summary>
		/// <param name="first">The first uri.</param>
		/// <param name="second">The second uri</param>
		/// <returns>True if given uris are of the same type; False otherwise.</returns>
		internal static bool AreUrisSameType(Uri first, Uri second) {
			if(AreUrisSameHost(first, second)) return true;
			if(first == null || second == null) return false;
			if(first.Scheme != Scheme &&
			   first.Scheme != TargetScheme &&
			   second.Scheme != Scheme &&
			   second.Scheme != TargetScheme) return true;

			return false;
		}

		/// <summary>
		/// Check to see if given Uri's have same host.
		/// </summary>
		/// <param name="first">uri.</param>
		/// <param name="second">uri.</param>
		/// <returns>Return true if given uri's have 
		/// same host; false otherwise.</returns>
		internal static bool AreUrisSameHost(Uri first, Uri second) {
			if(first == null || second == null) return false;
			if(first.Scheme != second.Scheme) return false;

			string firstName = first.Host;

			if(sHostMap.ContainsKey(first.Host)) {
				firstName = string.Format(CultureInfo.InvariantCulture, "{0}@{1}",
					sHostMap[first.Host].FullName,
					Path.GetFileName(sHostMap[first.Host].Assembly.CodeBase));
			}
			else if(first.UserInfo.Length > 0) {
				firstName = string.Format(CultureInfo.InvariantCulture, "{0}@{1}",
				first.UserInfo,
				first.Host);
			}

			string secondName = second.Host;

			if(sHostMap.ContainsKey(second.Host)) {
				secondName = string.Format(CultureInfo.InvariantCulture, "{0}@{1}",
					sHostMap[second.Host].FullName,
					Path.GetFileName(sHostMap[second.Host].Assembly.CodeBase));
			}
			else if(second.UserInfo.Length > 0) {
				secondName = string.Format(CultureInfo.InvariantCulture, "{0}@{1}",
				second.UserInfo,
				second.Host);
			}

			return firstName.ToLowerInvariant() == secondName.ToLowerInvariant();
		}


		/// <summary>
		/// Check if given uri's are equal.
		/// </summary>
		/// <param name="first">The first uri.</param>
		/// <param name="second">The second uri.</param>
		/// <returns>True if given uri's are equal; False otherwise.</returns>
		internal static bool AreUrisEqual(Uri first, Uri second) {
			if(!AreUrisSameHost(first, second)) return false;

			string firstFile = HttpUtility.UrlDecode(
				(first.PathAndQuery + first.Fragment).ToLowerInvariant());
			if(firstFile.EndsWith("/")) {
				firstFile = firstFile.Substring(0, firstFile.Length - 1);
			}

			string secondFile = HttpUtility.UrlDecode(
				(second.PathAndQuery + second.Fragment).ToLowerInvariant());
			if(secondFile.EndsWith("/")) {
				secondFile = secondFile.Substring(0, secondFile.Length - 1);
			}

			// Let's be smart here and switch the slashes just in case its url and file

			return firstFile.Replace('\\', '/') == secondFile.Replace('\\', '/');
		}

		internal static bool NavigateGlobal(NavGlobalSource source, Uri uri, NavigationArgs args) {
			string target = args.Target;
			NavigationFlags flags = args.Flags;

			if(NewTabOnControlKey &&
			   ((Control.ModifierKeys & Keys.Control) != 0)) {
				// When control key is pressed we will open a new tab.

				flags |= NavigationFlags.OpenInNewTab | NavigationFlags.NoActivate;
			}

			if((flags & (NavigationFlags.OpenInNewWindow | NavigationFlags.OpenInNewTab)) != 0)
				target = TARGET_BLANK;

			// This is target URI, load it like blank target, unpack the URI that 
			// needs to be loaded!

			bool targetUri = (uri != null && uri.Scheme == TargetScheme);
			if(targetUri) {
				target = uri.Host;

				Uri newUri = uri;

				uri = null;
				if(newUri.Query.Length > 1) {
					string unescaped = HttpUtility.ParseQueryString(newUri.Query)["url"];
					if(unescaped != null && unescaped.Length > 0) {
						uri = new Uri(Uri.UnescapeDataString(unescaped));
					}
				}
			}

			if(target.Equals(TARGET_EXTERNAL, StringComparison.InvariantCultureIgnoreCase)) {
				if(uri != null && (uri.Scheme == "http" || uri.Scheme == "https")) {
					Process.Start(uri.AbsoluteUri);
					return true;
				}
				else {
					return false;
				}
			}

			// IMPORTANT: We shouldn't change target name values right away because
			// they could get used within an else branch and lead to a confusion.

			lock(sTabs) {
				// Look for references to target within all open tabs, if at all we
				// find one then we should navigate to thaht tab and perform the 
				// navigation...

				TargetType type = GetTargetType(target);
				if(type != TargetType.Blank) {
					if(source != NavGlobalSource.TabbedBrowserTab) {
						// If navigation is not initiated by a tabbed browser itself then
						// we should check with all tabs to see if one is listening to 
						// that target....

						foreach(TabbedBrowserTab tab in sTabs) {
							if(tab.TargetName.ToLowerInvariant() == target.ToLowerInvariant()) {
								// Found a target name that is same as given target, lets bring
								// it to forward and in addition perform a navigate to URI.

								tab.BringToFront();

								if(uri == null) {
									return true;
								}
								else {
									return tab.Navigate(uri, new NavigationArgs(
										target, flags, args.State, args.PostData, args.Headers), out source);
								}
							}
							else if(tab.NavTarget != null) {
								// We didn't find the target name within the same tab, lets
								// get all listen points with this tab and if found... bring
								// this tab to forward, perform navigation...

								string listenPoint = tab.NavTarget.Find(target);
								if(listenPoint != null && listenPoint.Length > 0) {
									tab.BringToFront();

									if(uri == null) {
										return true;
									}
									else {
										return tab.Navigate(uri, new NavigationArgs(
											listenPoint, flags, args.State, args.PostData, args.Headers), out source);
									}
								}
							}
						}
					}

					// Special case if target name refers to one of the Inspector's target
					// name, then we should bring the window to forward and load the URI...

					lock(sInspectorForms) {
						foreach(Form form in sInspectorForms) {
							if(form.Tag is InspectorFormNavHost && form is INavTarget) {
								INavTarget navTarget = (INavTarget)form;
								InspectorFormNavHost navHost = (InspectorFormNavHost)form.Tag;

								if(navHost.Target.ToLowerInvariant() == target.ToLowerInvariant()) {
									form.BringToFront();

									if(uri == null) {
										return true;
									}

									if(navTarget.CanNavigateAway()) {
										navTarget.Navigate(uri, new NavigationArgs("",
											flags, args.State, args.PostData, args.Headers));
										return true;
									}

									return false;
								}
								else {
									// We didn't find the target name within the same tab, lets
									// get all listen points with this tab and if found... bring
									// this tab to forward, perform navigation...

									string listenPoint = navTarget.Find(target);
									if(listenPoint != null && listenPoint.Length > 0) {
										form.BringToFront();

										if(uri == null) {
											return true;
										}
										else {
											if(navTarget.CanNavigateAway()) {
												navTarget.Navigate(uri, new NavigationArgs(
													listenPoint, flags, args.State, args.PostData, args.Headers));
												return true;
											}

											return false;
										}
									}
								}
							}
						}
					}
				}

				if(uri != null) {
					// Did not find any target to handle this request, create a new form!

					if(CreateInspector(uri, args)) return true;
					
					if(type == TargetType.Blank || type == TargetType.Custom) {
						// If we know that it cannot be a valid Inspector type or if it 
						// target is a blank, then we should create new tab to open it...

						// Check if blank prefers a new tab within the window...

						if(sBlankTargetDefault == BlankTargetDefault.NewTab && 
						  (flags & NavigationFlags.OpenInNewWindow) != NavigationFlags.OpenInNewWindow) {
							return false;
						}

						// Allows handle of blank URL navigation to allow opening a new window, we will send
						// an event and host application must change the URL to load exactly, if nothing 
						// gets modified then as default we will do it in a new tab...

						NewNavWindowEventArgs ea = new NewNavWindowEventArgs(uri, target);
						OnNewNavWindow(ea);

						if(ea.Handled) {
							// Host application handled it, update the URL and return true...
							// and if nothing changed, return false...

							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Create inspector for a given URL and make it as root visual for a new
		/// form and open that form.
		/// </summary>
		/// <param name="uri">URI to open.</param>
		/// <param name="args">Navigation arguments.</param>
		private static bool CreateInspector(Uri uri, NavigationArgs args) {
			if(uri.Scheme == TargetScheme) return false;

			try {
				// Get the nav target type from URI, assume its a blank page so that
				// we can display any web page...

				Type type = null;

				if(uri.Scheme != Scheme) {
					if(sHostMap.ContainsKey("browser")) {
						type = sHostMap["browser"];
					}
					else {
						type = typeof(BrowserPage);
					}
				}
				else {
					if(sHostMap.ContainsKey(uri.Host)) {
						type = sHostMap[uri.Host];
						if(!type.IsSubclassOf(typeof(Form))) {
							type = null;
						}
					}
					else {
						// We need to load this type from another assembly... so lets first
						// try to locate that assembly by getting a path for onflyInspector...

						Assembly myAssembly = Assembly.GetExecutingAssembly();
						string myCodeBase = myAssembly.CodeBase;
						if(myCodeBase.StartsWith("file:///"))
							myCodeBase = new Uri(myCodeBase).LocalPath;

						myCodeBase = Path.GetDirectoryName(myCodeBase);
						myCodeBase = Path.Combine(myCodeBase, uri.Host);

						Assembly assembly = Assembly.LoadFrom(myCodeBase);
						Type subType = assembly.GetType(uri.UserInfo); 

						if(subType.IsSubclassOf(typeof(Control))) {
							// Interfaces...

							Type[] interfaces = subType.GetInterfaces();
							Type target = typeof(INavTarget); // get an interface type...

							foreach(Type t in interfaces) {
								if(t.Equals(target)) {
									type = subType;
									break;
								}
							}
						}
					}
				}

				if(type != null) {
					// Create an instance of given type and add to our list of opened forms...

					object instance = Activator.CreateInstance(type);
					Form form = instance as Form;
					if(form == null && instance is IDisposable) {
						((IDisposable)instance).Dispose();
					}
					if(form == null && (args.Flags & NavigationFlags.OpenInWindow) == NavigationFlags.OpenInWindow) {
						// If type is not a form and flag is set that it has to open 
						// in a window, then we will wrap it within such a form...

						form = new NavTargetFormWrapper();
					}

					if(form != null) {
						InspectorFormNavHost navHost = new InspectorFormNavHost(args.Target, form);

						form.Tag = navHost; // Store the host so that forms can talk to us.
						form.Show();

						INavTarget navTarget = (INavTarget)form;
						navTarget.Initialize(navHost);
						navTarget.Navigate(uri, args);

						AddForm(form);
						form.BringToFront();

						return true;
					}
				}
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Maps given Navigation target Type for a specified host.
		/// </summary>
		/// <param name="host">Host; for example: browser.</param>
		/// <param name="navType">Type of the object to create.</param>
		public static void MapHost(string host, Type navType) {
			try {
				if(navType.IsSubclassOf(typeof(Control))) {
					Type[] interfaces = navType.GetInterfaces();
					Type target = typeof(INavTarget); // get an interface type...

					foreach(Type t in interfaces) {
						if(t.Equals(target)) {
							if(sHostMap.ContainsKey(host)) {
								sHostMap.Remove(host);
							}

							sHostMap.Add(host, navType);
						}
					}
				}
			}
			catch {
			}
		}

        /// <summary>
        /// Returns the Nav Target's System.Type from a specified uri.
        /// </summary>
        /// <param name="uri">Uri to be used in locating the Nav Target Type.</param>
        /// <returns></returns>
        public static Type GetTypeFromUri(Uri uri)
        {
            Type type = null;

            try
            {
                if (uri.Scheme != Scheme && uri.Scheme != TargetScheme)
                {
                    if (sHostMap.ContainsKey("browser"))
                    {
                        type = sHostMap["browser"];
                    }
                    else
                    {
                        type = typeof(BrowserPage);
                    }                    
                }
                else
                {
                    if (uri.Scheme == TargetScheme)
                    {
                        if (uri.Query.Length == 1) return null;

                        string unescaped =
                            HttpUtility.ParseQueryString(uri.Query)["url"];
                        if (unescaped != null && unescaped.Length > 0)
                        {
                            uri = new Uri(Uri.UnescapeDataString(unescaped));
                        }
                        else
                        {
                            return null;
                        }
                    }

                    if (sHostMap.ContainsKey(uri.Host))
                    {
                        type = sHostMap[uri.Host];
                    }
                    else
                    {
                        // We need to load this type from another assembly... so lets first
                        // try to locate that assembly by getting a path for onflyInspector...

                        Assembly myAssembly  = Assembly.GetExecutingAssembly();
                        string   myCodeBase  = myAssembly.CodeBase;
                        if(myCodeBase.StartsWith("file:///"))
                            myCodeBase = new Uri(myCodeBase).LocalPath;

                        myCodeBase = Path.GetDirectoryName(myCodeBase);
						myCodeBase = Path.Combine(myCodeBase, uri.Host);

                        Assembly assembly = Assembly.LoadFile(myCodeBase);
                        Type subType      = assembly.GetType(uri.UserInfo); 

                        if (subType.IsSubclassOf(typeof(Control)))
                        {
                            // Interfaces...

                            Type[] interfaces = subType.GetInterfaces();
                            Type target = typeof(Garviria.OnCourse.INavTarget); // get an interface type...

                            foreach (Type t in interfaces)
                            {
                                if (t.Equals(target))
                                {
                                    type = subType;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.ToString());
            }
            return type;
        }

        /// <summary>
        /// Creates and returns the NavTarget that represents the provided uri.
        /// </summary>
        /// <param name="uri">Uri to be used in creating the NavTarget.</param>
        /// <returns></returns>
        public static INavTarget CreateNavTargetFromUri(Uri uri)
        {
            INavTarget navTarget = null;

            try
            {
                Type type = GetTypeFromUri(uri);

                if (type != null)
                {
                    INavTarget newNavTarget = Activator.CreateInstance(type) as INavTarget;

                    if (newNavTarget != null)
                        navTarget = newNavTarget;
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.ToString());
            }
            return navTarget;
        }

        /// <summary>
        /// Converts a Type to a Url readable by this control
        /// </summary>
        /// <param name="type">The Type to convert.</param>
        /// <returns></returns>
        public static Uri CreateUriFromType(Type type) 
        {
            return CreateUriFromType(type, String.Empty);
        }

        /// <summary>
        /// Converts a Type to a Url readable by this control
        /// </summary>
        /// <param name="type">The Type to convert.</param>
		/// <param name="path">Path for the resource within the assembly.</param>
		/// <returns></returns>
		public static Uri CreateUriFromType(Type type, string path) {
			Uri uri = null;
			try {
				string assembly = Path.GetFileName(type.Assembly.CodeBase);
				string typeName = type.FullName;

				UriBuilder b	= new UriBuilder();
				b.Scheme		= Scheme;
				b.Host			= assembly;
				b.UserName		= typeName;
				b.Path			= path;

				uri = b.Uri;
			}
			catch {
			}
			return uri;
		}

        /// <summary>
        /// Converts a target name to a valid target uri to be used in a browser component.
        /// </summary>
        /// <param name="target">Name of the target.</param>
        /// <returns></returns>
		public static Uri CreateUriFromTarget(string target) {
			return CreateUriFromTarget(target, null);
		}

        /// <summary>
        /// Converts a target name to a valid target uri ot be used in a browser component.
        /// </summary>
        /// <param name="target">Name of the target.</param>
		/// <param name="url">Optional URL to the target.</param>
		/// <returns></returns>
		public static Uri CreateUriFromTarget(string target, string url) {
			UriBuilder builder = new UriBuilder();
			builder.Scheme = TargetScheme;
			builder.Host = target;

			if(url != null && url.Length > 0) {
				builder.Query = "url=" + Uri.EscapeDataString(url);
			}
			return builder.Uri;
		}

        /// <summary>
        /// Returns the target type code from given target name.
        /// </summary>
        /// <param name="target">The target name.</param>
        /// <returns>Type code indicating the kind of target.</returns>
        public static TargetType GetTargetType(string target) {
			if(target == null || target.Length == 0 || 
				target.ToUpperInvariant() == TARGET_SELF)	return TargetType.Self;

			if(target.ToUpperInvariant() == TARGET_TOP		)	return TargetType.Top;
			if(target.ToUpperInvariant() == TARGET_BLANK	)	return TargetType.Blank;

			if(target.StartsWith(ABSOLUTE_TARGET_PREFIX	)) return TargetType.AbsolutePath;

			return TargetType.Custom;
		}

		#region NewNavWindow

		/// <summary>
		/// Occurs when a new navigation page is required; if navigation event is handled 
		/// then for Handled flag on NewNavWindowEventArgs will be set to true; 
		/// otherwise no event handler exists or Handled flag is false then code proceeds
		/// to create a new page within current window in a new tab.
		/// </summary>
		public static event NewNavWindowEventHandler NewNavWindow;

		private static void OnNewNavWindow(NewNavWindowEventArgs e) {
			if(NewNavWindow != null) {
				NewNavWindow(null, e);
			}
		}
		#endregion

		#region BeforeNavigate

		/// <summary>
		/// Occurs before a navigation request is fulfilled.
		/// </summary>
		public static event BeforeNavigateEventHandler BeforeNavigate;

		internal static void OnBeforeNavigate(BeforeNavigateEventArgs e) {
			if(BeforeNavigate != null) {
				BeforeNavigate(null, e);
			}
		}
		#endregion

		#region Fields

		private TabbedBrowserTab fActiveTab							= null;

		private bool			 fCloseButtonVisible				= true;
		private bool			 fDisplayImages						= true;
		private bool			 fInNavigateNoActivate				= false;
		private bool			 fInBackForward						= false;
		private Control[]		 fTabZOrder							= null;
		private int				 fZOrderIndex						= 0;

		#endregion

		#region Events

		public event			 EventHandler				BackForwardChanged;
		public event			 EventHandler				TitleChanged;
		public event			 EventHandler				StatusTextChanged;
		public event			 EventHandler				LocationUriChanged;
		public event			 NavTargetChangeEventHandler NavTargetChanged;
		public event			 CustomDrawTabEventHandler	DrawTab;
		public event			 CustomDrawBackgroundEventHandler
															DrawBackground;
		public event			 TextChangeEventHandler		TabTextChanging;
		public event			 TabControlCancelEventHandler
															TabDeselecting;

		#endregion

		/// <summary>
		/// Called when back forward list has changed.
		/// </summary>
		protected void OnBackForwardChanged() {
			if(BackForwardChanged != null) {
				BackForwardChanged(this, EventArgs.Empty);
			}
		}
			
		/// <summary>
		/// Called when the title has changed.
		/// </summary>
		protected void OnTitleChanged() {
			if(TitleChanged != null) {
				TitleChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Called when the status text has changed.
		/// </summary>
		protected void OnStatusTextChanged() {
			if(StatusTextChanged != null) {
				StatusTextChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Called when location has changed.
		/// </summary>
		protected void OnLocationUriChanged() {
			if(LocationUriChanged != null) {
				LocationUriChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Called when nav target has changed.
		/// </summary>
		protected void OnNavTargetChanged() {
			if(fActiveTab != null) {
				NavTargetChangeEventArgs e = new NavTargetChangeEventArgs(fActiveTab.TargetName, fActiveTab.NavTarget);
			
				if(NavTargetChanged != null) {
					NavTargetChanged(this, e);
				}
				fCloseButton.Visible = fCloseButtonVisible && e.AllowClose;
			}
		}

		/// <summary>
		/// Called to allow user draw a tab item.
		/// </summary>
		/// <param name="e">Additional info and paramenters to the task.</param>
		protected void OnDrawTab(TabPage page, DrawItemEventArgs e) {
			if(DrawTab != null) {
				DrawTab(this, new CustomDrawTabEventArgs(page, e));
			}
		}

		/// <summary>
		/// Called to allow user draw a background items.
		/// </summary>
		/// <param name="e">Additional info and paramenters to the task.</param>
		protected void OnDrawBackground(Graphics g) {
			if(DrawBackground != null) {
				DrawBackground(this, new CustomDrawBackgroundEventArgs(
					g, fTabs.ClientRectangle));
			}
		}

		/// <summary>
		/// Called to allow user overwrite a text of a tab item.
		/// </summary>
		/// <param name="text">The text that will be used.</param>
		/// <param name="target">Target name.</param>
		/// <returns>Return text that will be used; given text otherwise.</returns>
		protected string OnTabTextChanging(string text, string target) {
			TextChangeEventArgs args = new TextChangeEventArgs(text, target);
			if(TabTextChanging != null) TabTextChanging(this, args);
			return args.Text;
		}

		/// <summary>
		/// Add a tab without changing the current nav target.
		/// </summary>
		/// <param name="tab">Tab to be added.</param>
		private void AddTab(TabbedBrowserTab tab) {
			TabPage page = new TabPage();
			foreach(TabPage tabPage in fTabs.TabPages) {
				if((tabPage.Tag as TabbedBrowserTab) == tab) {
					page = tabPage;
					break;
				}
			}
			page.Text = OnTabTextChanging(tab.Title, tab.TargetName);
			if (page.Tag == null) {
				page.Tag = tab;
				fTabs.TabPages.Add(page);
			}
			
			if(tab.NavTarget.Image != null && fDisplayImages) {
				page.ImageIndex = fImageList.Images.Add(tab.NavTarget.Image, Color.Transparent);
			}
			
			if(tab.NavTarget is Control) {
				Control control = (tab.NavTarget as Control);

				control.Tag		= tab;
				control.Dock	= DockStyle.Fill;
				control.Size	= fNavigationContainer.Size;

				fNavigationContainer.SuspendLayout();

				fNavigationContainer.Controls.Add(control);

				fNavigationContainer.ResumeLayout();
				
				if(!fInNavigateNoActivate) {
					control.BringToFront();
				}
			}

			if(!fInNavigateNoActivate) {
				SelectTab(tab);
			}

			fTabPanel.Visible = (fTabs.TabPages.Count > 1);
		}

		/// <summary>
		/// Removes a control tab without any processing that's bound to navigation.
		/// </summary>
		/// <param name="tab">Tab to be removed.</param>
		private void RemoveTab(TabbedBrowserTab tab) {
			int imageIndex = -1;

			foreach(object o in fTabs.TabPages) {
				TabPage page = (TabPage)o;

				if(page.Tag == tab) {
					if(page.ImageIndex != -1) {
						imageIndex = page.ImageIndex;
					}
					break;
				}
			}

			if(imageIndex != -1) {
				RemoveImage(imageIndex);
			}

			if(tab.NavTarget is Control) {
				Control control = (tab.NavTarget as Control);

				if(fNavigationContainer.Controls.Contains(control)) {
					fNavigationContainer.Controls.Remove(control);
				}

				control.Dispose();
			}
		}

		/// <summary>
		/// Called when a tab's target is about to be removed.
		/// </summary>
		/// <param name="tab">Tab whose target is removed.</param>
		internal void TargetRemoving(TabbedBrowserTab tab) {
			RemoveTab(tab);
		}

		/// <summary>
		/// Called when a tab's target has been added.
		/// </summary>
		/// <param name="tab">Tab whose target was added.</param>
		internal void TargetAdded(TabbedBrowserTab tab) {
			AddTab(tab);

			OnTitleChanged();
			OnStatusTextChanged();
			OnBackForwardChanged();
		}

		/// <summary>
		/// Close a tab that's already open.
		/// </summary>
		/// <param name="tab">Tab to be closed.</param>
		internal void CloseTab(TabbedBrowserTab tab) {
			RemoveTab(tab);

			foreach(TabPage page in fTabs.TabPages) {
				if(page.Tag == tab) {
					if(tab == fActiveTab) {
						// Are there any more tabs?

						bool selectionChanged = false;

						// Select a next control in zorder otherwise select
						// tab.

						foreach(Control control in fNavigationContainer.Controls) {
							if(selectionChanged) break;

							foreach(TabPage testPage in fTabs.TabPages) {
								if(testPage.Tag is TabbedBrowserTab && 
									(testPage.Tag as TabbedBrowserTab).NavTarget is Control &&
									((testPage.Tag as TabbedBrowserTab).NavTarget as Control) == control) {
									if(testPage != page) {
										selectionChanged = true;
										fTabs.SelectedTab = testPage;
									}
									break;
								}
							}
						}
					}

					fTabs.TabPages.Remove(page);
					break;
				}
			}

			fTabPanel.Visible = (fTabs.TabPages.Count > 1);

			lock(sTabs) {
				sTabs.Remove(tab);

				if(sTabs.Count == 0) {
					fActiveTab = null;

					OnTitleChanged();
					OnStatusTextChanged();
					OnBackForwardChanged();
					OnLocationUriChanged();
				}
			}
		}

		/// <summary>
		/// Select the given tab.
		/// </summary>
		/// <param name="tab">Tab to be selected.</param>
		internal void SelectTab(TabbedBrowserTab tab) {
			foreach(TabPage page in fTabs.TabPages) {
				if(page.Tag == tab) {
					fActiveTab = tab;
					
					page.Text = OnTabTextChanging(fActiveTab.Title, fActiveTab.TargetName);
					
					fTabs.SelectedTab = page;
					if(fNavigationContainer.Controls.Count > 0) {
						fNavigationContainer.Controls[0].Focus();
					}
					
					OnNavTargetChanged();
					
					break;
				}
			}
		}

		#region Event Handlers

		private void Tabs_SelectedIndexChanged(object sender, EventArgs e) {
			if(fTabs.SelectedTab != null) {
				TabbedBrowserTab tab = fTabs.SelectedTab.Tag as TabbedBrowserTab;

				if(tab != null) {
					fActiveTab = tab;

					if(fActiveTab.NavTarget is Control) {
						(fActiveTab.NavTarget as Control).BringToFront();

						if(ContainsFocus) {
							(fActiveTab.NavTarget as Control).Focus();
						}
					}
				}

				BackForwardChange(tab);
			}
			else {
				fActiveTab = null;
				BackForwardChange(fActiveTab);
			}

			OnTitleChanged();
			OnStatusTextChanged();
			OnLocationUriChanged();

			OnNavTargetChanged();
		}

		private void Tabs_Deselecting(object sender, TabControlCancelEventArgs e) {
			if(TabDeselecting != null) {
				TabDeselecting(sender, e);
			}
		}

		private void CloseButton_Click(object sender, System.EventArgs e) {
			if(!CanClose(TabOperationOption.Current)) return;

			if(fActiveTab != null) {
				TabbedBrowserTab tab = fActiveTab;
				CloseTab(tab);
			}
		}

		private void Tabs_DrawItem(object sender, DrawItemEventArgs e) {
			int nonSelected = 0;
			for(int i = 0; i < fTabs.TabPages.Count; i++) {
				if(fTabs.TabPages[i] != fTabs.SelectedTab) {
					nonSelected = i;
					break;
				}
			}

			if(e.Index == nonSelected) {
				OnDrawBackground(e.Graphics);
			}

			OnDrawTab(fTabs.TabPages[e.Index], e);
		}
		#endregion

		#region ICommandTarget Members

		public void ExecuteCommand(Command command) {
			if(fActiveTab != null && fActiveTab.NavTarget is ICommandTarget) {
				(fActiveTab.NavTarget as ICommandTarget).ExecuteCommand(command);
			}
		}

		public bool GetCommandStatus(Command command) {
			if(fActiveTab != null && fActiveTab.NavTarget is ICommandTarget) {
				return (fActiveTab.NavTarget as ICommandTarget).GetCommandStatus(command);
			}
			return false;
		}
		
		#endregion

		protected override void OnParentVisibleChanged(EventArgs e) {
			base.OnParentVisibleChanged (e);

			if(ContainsFocus) {
				if(fNavigationContainer.Controls.Count > 0) {
					fNavigationContainer.Controls[0].Focus();
				}
			}
		}

		protected override void OnHandleDestroyed(EventArgs e) {
			base.OnHandleDestroyed(e);

			foreach(TabPage page in fTabs.TabPages) {
				if(page.Tag is TabbedBrowserTab) {
					lock(sTabs) {
						sTabs.Remove(page.Tag as TabbedBrowserTab);
					}
				}
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			switch (keyData) {
				// Ctrl (+Shift)...

				case Keys.ControlKey | Keys.Control:
				case Keys.ControlKey | Keys.Shift | Keys.Control:
				{
					// Make a copy of zorders so that we will know it won't be changed.

					fTabZOrder = new Control[fNavigationContainer.Controls.Count];
					fNavigationContainer.Controls.CopyTo(fTabZOrder, 0);
					fZOrderIndex = 0;
					
					break;
				}

				// Ctrl+ (Shift+) tab...

				case Keys.Tab | Keys.Control:
				case Keys.Tab | Keys.Shift | Keys.Control:
				{
					// If more than one control with copy of zorder then move forward
					// or move back...

					if(fNavigationContainer.Controls.Count > 1 
						&& fTabZOrder != null && fTabZOrder.Length > 0) {

						// When dealing with items that might have been reordered, we need to
						// make sure that our copy works correctly when an operation is done
						// within the fTabZOrder space and by the time controls were modified
						// we will get incorrect indices... 

						// First we will increment or decrement our index, then we will get 
						// actual control we are moving to and then find it in the target
						// space and switch to it...

						if((keyData & Keys.Shift) == Keys.Shift) {
							fZOrderIndex--;
						} else {
							fZOrderIndex++;
						}
					
						Control toControl = fTabZOrder[(fZOrderIndex + fTabZOrder.Length) % fTabZOrder.Length];

						foreach(TabPage page in fTabs.TabPages) {
							if(page.Tag is TabbedBrowserTab &&
								(page.Tag as TabbedBrowserTab).NavTarget is Control &&
								((page.Tag as TabbedBrowserTab).NavTarget as Control) == toControl) {

								fTabs.SelectedTab = page;
								break;
							}
						}
					}

					return true;
				}
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		#region Designer Code

		#region Properties & Events

		[DefaultValue(true)] 
		public bool CloseButtonVisible {
			set {
				fCloseButtonVisible		= value;
				fCloseButton.Visible	= value;
			}
			get {
				return fCloseButtonVisible;
			}
		}

		[DefaultValue(true)] 
		public bool DisplayImages {
			set {
				fDisplayImages		= value;
			}
			get {
				return fDisplayImages;
			}
		}

		[DefaultValue(false)]
		public bool CustomDraw {
			set {
				fTabs.DrawMode		= (value) ? TabDrawMode.OwnerDrawFixed : TabDrawMode.Normal;
			}
			get {
				return (fTabs.DrawMode == TabDrawMode.OwnerDrawFixed);
			}
		}

		#endregion

		private System.Windows.Forms.Panel fTabPanel;
		private System.Windows.Forms.TabControl fTabs;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.Button fCloseButton;
		private System.Windows.Forms.Panel fNavigationContainer;
		private System.Windows.Forms.ImageList fImageList;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Create a new framed browser control.
		/// </summary>
		public TabbedBrowser() {
			InitializeComponent();
			
			I18N.LocalizeControl(this);

			if(!DesignMode) {
				// Reset the tabs...
			
				fTabs.TabPages.Clear();
			}

			using(Graphics g = Graphics.FromHwnd(IntPtr.Zero)) {
				SizeF f = g.MeasureString("F", fTabs.Font);

				fTabPanel.Height   = (int)(f.Height + 9);
				fCloseButton.Width = fCloseButton.Height;
			}
		}

		/// <summary>
		/// Allows clear up of managed objects.
		/// </summary>
		/// <param name="disposing">Flag indicating what the method should do.</param>
		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}

			base.Dispose(disposing);
		}

 		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TabbedBrowser));
			this.fTabPanel = new System.Windows.Forms.Panel();
			this.fTabs = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.fImageList = new System.Windows.Forms.ImageList(this.components);
			this.fCloseButton = new System.Windows.Forms.Button();
			this.fNavigationContainer = new System.Windows.Forms.Panel();
			this.fTabPanel.SuspendLayout();
			this.fTabs.SuspendLayout();
			this.SuspendLayout();
			// 
			// fTabPanel
			// 
			this.fTabPanel.Controls.Add(this.fTabs);
			this.fTabPanel.Controls.Add(this.fCloseButton);
			resources.ApplyResources(this.fTabPanel, "fTabPanel");
			this.fTabPanel.Name = "fTabPanel";
			// 
			// fTabs
			// 
			this.fTabs.Controls.Add(this.tabPage1);
			this.fTabs.Controls.Add(this.tabPage2);
			resources.ApplyResources(this.fTabs, "fTabs");
			this.fTabs.ImageList = this.fImageList;
			this.fTabs.Name = "fTabs";
			this.fTabs.SelectedIndex = 0;
			this.fTabs.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.Tabs_DrawItem);
			this.fTabs.SelectedIndexChanged += new System.EventHandler(this.Tabs_SelectedIndexChanged);
			this.fTabs.Deselecting += new TabControlCancelEventHandler(this.Tabs_Deselecting);
			// 
			// tabPage1
			// 
			this.tabPage1.BackColor = System.Drawing.Color.DarkRed;
			resources.ApplyResources(this.tabPage1, "tabPage1");
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			resources.ApplyResources(this.tabPage2, "tabPage2");
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// fImageList
			// 
			this.fImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			resources.ApplyResources(this.fImageList, "fImageList");
			this.fImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// fCloseButton
			// 
			this.fCloseButton.BackColor = System.Drawing.Color.Silver;
			resources.ApplyResources(this.fCloseButton, "fCloseButton");
			this.fCloseButton.ForeColor = System.Drawing.Color.Silver;
			this.fCloseButton.Name = "fCloseButton";
			this.fCloseButton.UseVisualStyleBackColor = false;
			this.fCloseButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// fNavigationContainer
			// 
			resources.ApplyResources(this.fNavigationContainer, "fNavigationContainer");
			this.fNavigationContainer.Name = "fNavigationContainer";
			// 
			// TabbedBrowser
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.fNavigationContainer);
			this.Controls.Add(this.fTabPanel);
			this.Name = "TabbedBrowser";
			this.fTabPanel.ResumeLayout(false);
			this.fTabs.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Navigation Methods

		/// <summary>
		/// Returns reference to currently selected INavTarget instance.
		/// </summary>
		public INavTarget NavTarget {
			get {
				if(fActiveTab != null) {
					return fActiveTab.NavTarget;
				}
				return null;
			}
		}

		/// <summary>
		/// Returns all of the nav targets within the browser.
		/// </summary>
		/// <returns></returns>
		public List<INavTarget> GetNavTargets() {
			List<INavTarget> navTargets = new List<INavTarget>();
			foreach(TabPage page in fTabs.TabPages) {
				if(page.Tag is TabbedBrowserTab) {
					TabbedBrowserTab tab = (page.Tag as TabbedBrowserTab);
					if(tab.NavTarget != null) {
						navTargets.Add(tab.NavTarget);
					}
				}
			}
			return navTargets;
		}

		/// <summary>
		/// Returns the title of currently selected page.
		/// </summary>
		public string Title {
			get {
				if(fActiveTab != null) {
					foreach(TabPage p in fTabs.TabPages) {
						if(p.Tag == fActiveTab) {
							return p.Text;
						}
					}
				}

				return string.Empty;
			}
		}

		internal void TitleChange(TabbedBrowserTab tab) {
			string text;
			foreach(TabPage p in fTabs.TabPages) {
				if(p.Tag == tab) {
					text = OnTabTextChanging(tab.Title, tab.TargetName);
					if(sMaxLabel > 0 && text.Length > sMaxLabel) {
						text = "..." + text.Substring(text.Length - sMaxLabel);
					}
					p.Text = text;
				}
			}
			OnTitleChanged();
		}

		internal void ImageChange(TabbedBrowserTab tab) {
			int imageIndex;
			foreach(TabPage p in fTabs.TabPages) {
				if(p.Tag == tab) {
					imageIndex = -1;
					if(p.ImageIndex != -1) {
						RemoveImage(p.ImageIndex);
					}
					if(tab.NavTarget.Image != null && fDisplayImages) {
						imageIndex = fImageList.Images.Add(tab.NavTarget.Image, Color.Transparent);
					}
					p.ImageIndex = imageIndex;
					break;
				}
			}
		}

		/// <summary>
		/// Removes a tab image from the list; tabs showing it lose their image, later ones move down.
		/// </summary>
		private void RemoveImage(int imageIndex) {
			fImageList.Images.RemoveAt(imageIndex);

			foreach(TabPage page in fTabs.TabPages) {
				if(page.ImageIndex == imageIndex) {
					page.ImageIndex = -1;
				}
				else if(page.ImageIndex > imageIndex) {
					page.ImageIndex -= 1;
				}
			}
		}

		/// <summary>
		/// Returns status text of currently selected page.
		/// </summary>
		public string StatusText {
			get {
				if(fActiveTab != null) {
					return fActiveTab.StatusText;
				}

				return string.Empty;
			}
		}

		internal void StatusTextChange(TabbedBrowserTab tab) {
			OnStatusTextChanged();
		}

		/// <summary>
		/// Returns the URI for currently selected page.
		/// </summary>
		public Uri LocationUri {
			get {
				if(fActiveTab != null) {
					return fActiveTab.LocationUri;
				}

				return null;
			}
		}

		internal void LocationUriChange(TabbedBrowserTab tab) {
			OnLocationUriChanged();
		}

		#region Methods

		/// <summary>
		/// Go Back to previous visited item.
		/// </summary>
		public void Back() {
			Back(0);
		}

		/// <summary>
		/// Go Back to previous visited item.
		/// </summary>
		/// <param name="index">Index of an item from where to go back.</param>
		public void Back(int index) {
			if(fInBackForward) return;

			fInBackForward = true;

			if(fActiveTab != null) {
				fActiveTab.Back(index);
			}

			fInBackForward = false;
		}

		/// <summary>
		/// Forwards to the next page, if any.
		/// </summary>
		public void Forward() {
			Forward(0);
		}

		/// <summary>
		/// Forwards to the next page, if any.
		/// </summary>
		/// <param name="index">Index starting with the 0-based index of the next page.</param>
		public void Forward(int index) {
			if(fInBackForward) return;

			fInBackForward = true;

			if(fActiveTab != null) {
				fActiveTab.Forward(index);
			}

			fInBackForward = false;
		}

		/// <summary>
		/// Returns array of back titles for the name of visited pages.
		/// </summary>
		/// <returns>Array of back titles.</returns>
		public string[] GetBackTitles() {
			if(fActiveTab != null) {
				return fActiveTab.GetBackTitles();
			}
			return new string[0];
		}

		/// <summary>
		/// Returns array of forward titles for the name of visited pages.
		/// </summary>
		/// <returns>Array of forward titles.</returns>
		public string[] GetForwardTitles() {
			if(fActiveTab != null) {
				return fActiveTab.GetForwardTitles();
			}
			return new string[0];
		}

		internal void BackForwardChange(TabbedBrowserTab tab) {
			OnBackForwardChanged();
		}

		/// <summary>
		/// Navigate to a given URI in a new tab.
		/// </summary>
		/// <param name="uri">URI to load.</param>
		public bool Navigate(Uri uri) {
			return Navigate(uri, TARGET_DEFAULT, NavigationFlags.None);
		}

		/// <summary>
		/// Navigate to a given URI in a given target.
		/// </summary>
		/// <param name="uri">The URI to load.</param>
		/// <param name="target">The target to load URI in.</param>
		public bool Navigate(Uri uri, string target) {
			return Navigate(uri, target, NavigationFlags.None);
		}

		/// <summary>
		/// Navigate to a given URI in a given target.
		/// </summary>
		/// <param name="uri">The URI to load.</param>
		/// <param name="target">The target to load URI in.</param>
		/// <param name="flags">Flags that modify a navigation call.</param>
		public bool Navigate(Uri uri, string target, NavigationFlags flags) {
			return Navigate(uri, new NavigationArgs(target, flags));
		}

		/// <summary>
		/// Navigate to a given URI in a given target.
		/// </summary>
		/// <param name="uri">The URI to load.</param>
		/// <param name="args">Arguments for navigation call.</param>
		public bool Navigate(Uri uri, NavigationArgs args) {
			if(uri == null) return false;

			if(uri.OriginalString.StartsWith("/")) {
				// This is a relative url and must be mapped to internal web server...
				uri = new Uri(string.Format(CultureInfo.InvariantCulture, "http://{0}{1}", WebServer.DefaultWebServer.LocalEndPoint, uri.OriginalString));
			}

			string target = args.Target;
			NavigationFlags flags = args.Flags;

			BeforeNavigateEventArgs eargs = new BeforeNavigateEventArgs(uri, args);
			OnBeforeNavigate(eargs);

			if(eargs.Handled) {
				// We don't need to do anything else, URI load was handled by host...

				return true; 
			}

			if(NewTabOnControlKey &&
			   ((Control.ModifierKeys & Keys.Control) != 0)) {
				// When control key is pressed we will open a new tab.

				flags |= NavigationFlags.OpenInNewTab | NavigationFlags.NoActivate;
			}

			if((flags & (NavigationFlags.OpenInNewWindow | NavigationFlags.OpenInNewTab)) != 0)
				target = TARGET_BLANK;

			// This is target URI, load it like blank target, unpack the URI that 
			// needs to be loaded!

			bool targetUri = (uri.Scheme == TargetScheme);
			if(targetUri) {
				try {
					target = uri.Host;

					Uri newUri = uri;

					uri = null;
					if(newUri.Query.Length > 1) {
						string unescaped = HttpUtility.ParseQueryString(newUri.Query)["url"];
						if(unescaped != null && unescaped.Length > 0) {
							uri = new Uri(Uri.UnescapeDataString(unescaped));
						}
					}
				}
				catch(Exception e) {
					// This shouldn't happen, except that someone might be using UriBuilder
					// to cause this issue by entering invalid characters.

					Debug.WriteLine(e.ToString());
					return false;
				}
			}

			// IMPORTANT: We shouldn't change target name values right away because
			// they could get used within an else branch and lead to a confusion.

			TargetType type = GetTargetType(target);
			if(type == TargetType.Blank || targetUri || // If target was a uri, we should try find an owner of that target...
				(args.Flags & NavigationFlags.OpenInWindow) == NavigationFlags.OpenInWindow) {
				if(NavigateGlobal(NavGlobalSource.TabbedBrowser, uri, new NavigationArgs(
					target, flags, args.State, args.PostData, args.Headers))) {
					return true;
				}
			}

			if(uri == null) {
				return false;
			}

			TabbedBrowserTab selectedTab = null;

			switch(type) {
				case TargetType.Blank: {
					// We will not search for any windows with that target for this navigation
					// type. Navigation will always happen in new tabs.

					break;
				}
				case TargetType.Custom: {
					// Custom target name, try to find that tab and if it exists then
					// we will go there but will not activate the window. If not found,
					// we will create a new tab and perform navigation...

					foreach(TabPage page in fTabs.TabPages) {
						if(page.Tag is TabbedBrowserTab &&
							(page.Tag as TabbedBrowserTab).TargetName.ToLowerInvariant() == target.ToLowerInvariant()) {
							selectedTab = page.Tag as TabbedBrowserTab;
							break;
						}
					}

					break;
				}
				case TargetType.Self: 
				case TargetType.Top: 
				default: {
					// We will do both self and top within the same frame...

					selectedTab = fActiveTab; 
					break;
				} 
			} // switch

			fInNavigateNoActivate = ((flags & NavigationFlags.NoActivate) == NavigationFlags.NoActivate);

			try {
				if(selectedTab == null) {
					// Previous nav component wasn't found, we need to create a new one 
					// and treat it again as a blank target...

					selectedTab = new TabbedBrowserTab(this);

					lock(sTabs) {
						sTabs.Add(selectedTab);
					}

					if(!fInNavigateNoActivate) {
						fActiveTab = selectedTab;
					}

					NavGlobalSource source;
					if(selectedTab.Navigate(uri, new NavigationArgs(target, flags, 
						args.State, args.PostData, args.Headers), out source)) {
						if(!fInNavigateNoActivate && 
							source == NavGlobalSource.TabbedBrowserTab) {
							SelectTab(selectedTab);
						}
						return true;
					}
				}
				else {
					if(!fInNavigateNoActivate) {
						fActiveTab = selectedTab;
					}

					NavGlobalSource source;
					bool retVal = selectedTab.Navigate(uri, new NavigationArgs(target, flags, 
						args.State, args.PostData, args.Headers), out source);

					if(!fInNavigateNoActivate && 
						source == NavGlobalSource.TabbedBrowserTab) {
						SelectTab(selectedTab);
					}

					return retVal;
				}
			}
			finally {
				fInNavigateNoActivate = false;
			}

			return NavigateGlobal(NavGlobalSource.TabbedBrowser, uri, new NavigationArgs(
				target, flags, args.State, args.PostData, args.Headers));
		}

		/// <summary>
		/// Refreshes current page.
		/// </summary>
		public void PerformRefresh(TabOperationOption option) {
			if(option == TabOperationOption.Current) {
				if(fActiveTab != null && fActiveTab.NavTarget != null) {
					fActiveTab.NavTarget.PerformRefresh();
				}
			}
			else {
				foreach(TabPage page in fTabs.TabPages) {
					if(page.Tag is TabbedBrowserTab &&
						(page.Tag as TabbedBrowserTab).NavTarget != null && 
						(option == TabOperationOption.All || page.Tag != fActiveTab)) {
						(page.Tag as TabbedBrowserTab).NavTarget.PerformRefresh();
					}
				}
			}
		}
		
		/// <summary>
		/// Check with all open tabs to see if any have shown their interest to block
		/// a close request.
		/// </summary>
		/// <param name="option">Tab operation option.</param>
		/// <returns>
		/// True if none of the tabs blocked their closure for a given operation; 
		/// false otherwise.
		/// </returns>
		public bool CanClose(TabOperationOption option) {
			if(option == TabOperationOption.Current) {
				if(fActiveTab != null && fActiveTab.NavTarget != null) {
					return fActiveTab.NavTarget.CanNavigateAway();
				}
			}
			else {
				foreach(TabPage page in fTabs.TabPages) {
					if(page.Tag is TabbedBrowserTab &&
						(page.Tag as TabbedBrowserTab).NavTarget != null && 
						(option == TabOperationOption.All || page.Tag != fActiveTab)) {
						if(!(page.Tag as TabbedBrowserTab).NavTarget.CanNavigateAway()) {
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Close all the tabs we have opened up-to a given point. 
		/// </summary>
		/// <param name="option">Tab operation option.</param>
		public void Close(TabOperationOption option) {
			if(option == TabOperationOption.Current) {
				if(fActiveTab != null) {
					CloseTab(fActiveTab);
				}
			}
			else {
				foreach(TabPage page in fTabs.TabPages) {
					if(page.Tag is TabbedBrowserTab &&
						(option == TabOperationOption.All || page.Tag != fActiveTab)) {
						CloseTab(page.Tag as TabbedBrowserTab);
					}
				}
			}
		}

		/// <summary>
		/// Find a navigation target that has been registered with given ID.
		/// </summary>
		/// <param name="targetName">ID to find.</param>
		/// <returns>Returns null if ID wasn't found among open tabs;
		/// otherwise a shared instance of target object will be returned.</returns>
		public INavTarget Find(string targetName) {
			lock(sTabs) {
				// Loop through known tabs...

				foreach(TabbedBrowserTab tab in sTabs) {
					// This tab has the same name as requested one...

					if(targetName == tab.TargetName) {
						return tab.NavTarget;
					}
				}
			}

			return null;
		}
		#endregion

		#endregion

		#region Privates

		/// <summary>
		/// Target or publishing point to nav target items. Collection of TabbedBrowserTab
		/// </summary>
		private static List<TabbedBrowserTab> sTabs					= new List<TabbedBrowserTab>();

		/// <summary>
		/// Behavior of blank target.
		/// </summary>
		private static BlankTargetDefault sBlankTargetDefault		= BlankTargetDefault.NewTab;

		/// <summary>
		/// All inspector forms.
		/// </summary>
		private static List<Form> sInspectorForms					= new List<Form>();

		/// <summary>
		/// Maps INavTarget host to an actual underlying type for not found URI's.
		/// </summary>
		private static Dictionary<string, Type> sHostMap			= new Dictionary<string, Type>();
		private static bool sNewTabOnControlKey						= true;
		private static int sMaxLabel								= 35;
		#endregion
	}
}
