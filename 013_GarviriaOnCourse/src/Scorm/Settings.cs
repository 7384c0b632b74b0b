/*
 * Settings of the course player, set once at start by Initialize: the folder the packages live
 * in (ScormRootPath), the player's background colour, and the PackageClosing event raised before
 * a player closes its package. Initialize maps the "scorm" host of x-page URIs to PlayerPage, so
 * that x-page://scorm/<package>?org=<id> opens the package <ScormRootPath>/<package> (a folder
 * holding imsmanifest.xml, or a .zip file), and serves that folder at /scorm on the local web
 * server, where the player points the browser for unzipped content.
 */
using System;
using System.Drawing;
using System.IO;
using Garviria.OnCourse.Web;

namespace Garviria.OnCourse.Scorm
{
    /// <summary>
    /// Per-implementation settings of the course player.
    /// </summary>
    public static class Settings
    {
        public const string HOST = "scorm";
        public const string PATH = "/scorm";

        private static string sScormRootPath = null;
        private static Color sBackgroundColor = SystemColors.Control;

        /// <summary>
        /// Raised with the PlayerPage as sender before it closes its package.
        /// </summary>
        public static event EventHandler PackageClosing;

        /// <summary>
        /// Must run after the default web server has started and before a package is opened.
        /// </summary>
        public static void Initialize(string scormRootPath)
        {
            sScormRootPath = scormRootPath;
            if (!Directory.Exists(sScormRootPath))
            {
                Directory.CreateDirectory(sScormRootPath);
            }
            TabbedBrowser.MapHost(HOST, typeof(PlayerPage));
            WebServer.DefaultWebServer.RegisterHttpHandler(PATH, sScormRootPath);
        }

        public static string ScormRootPath
        {
            get { return sScormRootPath; }
            set { sScormRootPath = value; }
        }

        public static Color BackgroundColor
        {
            get { return sBackgroundColor; }
            set { sBackgroundColor = value; }
        }

        internal static void OnPackageClosing(PlayerPage page)
        {
            if (PackageClosing != null)
            {
                PackageClosing(page, EventArgs.Empty);
            }
        }
    }
}
