/*
 * Hosts one navigable viewer in its own window and acts as a relay in both directions. As the
 * viewer's host, it passes the viewer's navigation, history and status calls on to the parent host
 * given to Initialize, and keeps the window's caption and icon in step. As a target, it decides on
 * each Navigate whether the current viewer can take the address or must be replaced by a new one
 * from TabbedBrowser. The window's size is saved to UserSettings, restored on load and pulled back
 * onto the screen if the saved size would go past the working area.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using Garviria;

using System.Windows.Forms;

namespace Garviria.OnCourse
{
    public class NavTargetFormWrapper : Form, INavHost, INavTarget
    {

        /// <summary>
        /// Parent host that receives the forwarded calls; while it is null, those calls are dropped
        /// and the query methods return empty or null values.
        /// </summary>
        private INavHost fHost = null;
        /// <summary>
        /// Current viewer, which is also docked into Controls when it is a Control; it is null
        /// until the first Navigate.
        /// </summary>
        private INavTarget fTarget = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // NavTargetFormWrapper
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(492, 366);
            this.Name = "NavTargetFormWrapper";
            this.Text = "NavTargetFormWrapper";
            this.ResumeLayout(false);

        }

        public NavTargetFormWrapper()
        {
            InitializeComponent();

            Text = string.Empty;

            // Starts from the last active form's icon; OnLoad replaces it with the owner's icon
            // when an owner is set.
            if (MultiFormApplicationContext.LastActiveForm != null)
            {
                Icon = MultiFormApplicationContext.LastActiveForm.Icon;
            }
        }

        /// <summary>
        /// Stays false until OnLoad ends, so the size changes made during construction and loading
        /// are not written back to the saved settings.
        /// </summary>
        bool fLoaded = false;
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The default location moves the window left and up by however much it must grow to
            // reach 600x500. For example, at (300,200) with size 500x400 it gives (200,100). It
            // has to be worked out here, before the saved size replaces the current one.
            Size defaultSize = new Size(600, 500);
            Point defaultLocation = new Point(this.Location.X - Math.Max(0, defaultSize.Width - this.Size.Width), this.Location.Y - Math.Max(0, defaultSize.Height - this.Size.Height));
            this.Size = new Size(UserSettings.ReadInt32("Dialogs", "NavTargetFormWrapperWidth", defaultSize.Width), UserSettings.ReadInt32("Dialogs", "NavTargetFormWrapperHeight", defaultSize.Height));

            Rectangle rClient = this.ClientRectangle;
            rClient.Offset(this.Location);
            Rectangle rContaining = System.Windows.Forms.Screen.GetWorkingArea(this);
            // Runs only when the client rectangle at the restored size is not wholly inside the
            // screen's working area. The size is then clipped to the working area's right and
            // bottom edges; with a right edge at 1024 and X at 200, the width stays min(600, 824)
            // = 600.
            if (Rectangle.Intersect(rClient, rContaining) != rClient)
            {
                this.Location = defaultLocation;
                this.Size = new Size(Math.Min(defaultSize.Width, rContaining.Right - defaultLocation.X), Math.Min(defaultSize.Height, rContaining.Bottom - defaultLocation.Y));
            }

            if (Owner != null)
            {
                Icon = Owner.Icon;
            }

            fLoaded = true;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            if (fLoaded)
            {
                UserSettings.Write("Dialogs", "NavTargetFormWrapperWidth", this.Width);
                UserSettings.Write("Dialogs", "NavTargetFormWrapperHeight", this.Height);
            }
        }

        #region INavHost implementation
        /// <summary>
        /// Explicit so that it does not clash with INavTarget.Navigate: a viewer's own navigation
        /// request goes to the parent host, not back into this window.
        /// </summary>
        void INavHost.Navigate(Uri uri, NavigationArgs args)
        {
            if (fHost != null)
            {
                fHost.Navigate(uri, args);
            }
        }
        
        /// <summary>
        /// Both the caption and the host take Title, which is the current viewer's title, and not
        /// the argument.
        /// </summary>
        public void TitleChange(string title)
        {
            Text = Title;
            if (fHost != null)
            {
                fHost.TitleChange(Title);
            }
        }

        public void ImageChange(Image image)
        {
            // Only a Bitmap can become the window icon; any other image is still passed on to the
            // host.
            if (image is Bitmap)
            {
                IntPtr hIcon = ((Bitmap)image).GetHicon();
                using (Icon tmpIcon = Icon.FromHandle(hIcon))
                {
                    Icon = (Icon)tmpIcon.Clone();
                }
                Win32.DestroyIcon(hIcon);
            }

            if (fHost != null)
            {
                fHost.ImageChange(image);
            }
        }

        public void StatusTextChange(string statusText)
        {
            if (fHost != null)
            {
                fHost.StatusTextChange(statusText);
            }
        }

        /// <summary>
        /// Raises this window's LocationUriChanged event before telling the host.
        /// </summary>
        public void LocationUriChange(Uri locationUri)
        {
            OnLocationUriChanged(locationUri);

            if (fHost != null)
            {
                fHost.LocationUriChange(locationUri);
            }
        }

        public void TargetChange(string targetName)
        {
            if (fHost != null)
            {
                fHost.TargetChange(targetName);
            }
        }

        public void RefreshTarget()
        {
            if (fHost != null)
            {
                fHost.RefreshTarget();
            }
        }

        public void CloseTarget()
        {
            if (fHost != null)
            {
                fHost.CloseTarget();
            }
        }

        public void Back(int index)
        {
            if (fHost != null)
            {
                fHost.Back(index);
            }
        }
        
        public void Forward(int index)
        {
            if (fHost != null)
            {
                fHost.Forward(index);
            }
        }

        /// <summary>
        /// Returns an empty array, never null, when there is no host.
        /// </summary>
        public string[] GetBackTitles()
        {
            if (fHost != null)
            {
                return fHost.GetBackTitles();
            }
            else
                return new string[0];
        }
        
        public string[] GetForwardTitles()
        {
            if (fHost != null)
            {
                return fHost.GetForwardTitles();
            }
            else
                return new string[0];
        }
        #endregion

        /// <summary>
        /// Backing delegate for LocationUriChanged; the accessors are synchronized so that adding
        /// and removing handlers from different threads do not lose updates.
        /// </summary>
        private UriEventHandler ah;
        public event UriEventHandler LocationUriChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                ah += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                ah -= value;
            }
        }

        protected void OnLocationUriChanged(Uri uri)
        {
            if (ah != null)
                ah(this, new UriEventArgs(uri));
        }

        #region INavTarget implementation

        void INavTarget.Navigate(Uri uri, NavigationArgs args)
        {
            if (fTarget != null)
            {
                // The current viewer is kept when the new address is of the same kind as its
                // location, or when the target resolves to AbsolutePath. Otherwise it is removed
                // from Controls, disposed and replaced.
                TargetType tt = TabbedBrowser.GetTargetType(args.Target);
                if (TabbedBrowser.AreUrisSameType(uri, fTarget.LocationUri) || tt == TargetType.AbsolutePath)
                {
                    fTarget.Navigate(uri, args);
                    return;
                }
                else
                {
                    Controls.Clear();
                    if (fTarget is Control)
                    {
                        (fTarget as Control).Dispose();
                    }

                    fTarget = null;
                }
            }

            fTarget = TabbedBrowser.CreateNavTargetFromUri(uri);

            if (fTarget != null)
            {
                // Initialize comes before Navigate so that the new viewer's callbacks already
                // reach this wrapper during its first navigation.
                fTarget.Initialize(this);
                fTarget.Navigate(uri, args);

                Control c = fTarget as Control;
                if (c != null)
                {
                    c.Dock = DockStyle.Fill;
                    Controls.Add(c);
                }
            }

            // Refreshes the caption, location and icon from whichever viewer now exists. When no
            // viewer could be created, Title, LocationUri and Image are null, so the caption gets
            // null and no icon is set.
            TitleChange(Title);
            LocationUriChange(LocationUri);
            ImageChange(Image);
        }
        
        public string Title
        {
            get 
            {
                if (fTarget != null)
                {
                    return fTarget.Title;
                }

                return null;
            }
        }
        
        public Image Image
        {
            get 
            {
                if (fTarget != null)
                {
                    return fTarget.Image;
                }

                return null;
            }
        }
        
        public Uri LocationUri
        {
            get 
            {
                if (fTarget != null)
                {
                    return fTarget.LocationUri;
                }

                return null;
            }
        }
        
        /// <summary>
        /// Must be called before forwarded calls can reach a parent.
        /// </summary>
        public void Initialize(INavHost navHost)
        {
            fHost = navHost;
        }
        
        /// <summary>
        /// With no viewer there is nothing to lose, so leaving is allowed.
        /// </summary>
        public bool CanNavigateAway()
        {
            if (fTarget != null)
            {
                return fTarget.CanNavigateAway();
            }

            return true;
        }
        
        public void PerformRefresh()
        {
            if (fTarget != null)
            {
                fTarget.PerformRefresh();
            }
        }
        
        public string Find(string targetName)
        {
            if (fTarget != null)
            {
                return fTarget.Find(targetName);
            }

            return null;
        }

        /// <summary>
        /// Returns the viewer's own state object, or null when there is no viewer.
        /// </summary>
        public object GetState()
        {
            if (fTarget != null)
            {
                return fTarget.GetState();
            }

            return null;
        }

        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

    }
}
