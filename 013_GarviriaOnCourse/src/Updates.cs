using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Garviria.OnCourse
{
    public sealed class Updates
    {
        private Updates()
        {
        }

        /// <summary>
        /// Checks for updates launching the update program. Username and password are encoded in
        /// base-64 encoding. <see cref="CheckForUpdates(string, bool, string, string)"/>.
        /// </summary>
        /// <param name="productName">Product name to be updated.</param>
        /// <param name="quiet">Whether update should be quiet.</param>
        public static void CheckForUpdates(string productName, bool quiet)
        {
            CheckForUpdates(productName, quiet, null, null, null);
        }

        /// <summary>
        /// Checks for updates launching the update program. Username and password are encoded in
        /// base-64 encoding. <see cref="CheckForUpdates(string, bool, string, string)"/>.
        /// </summary>
        /// <param name="productName">Product name to be updated.</param>
        /// <param name="quiet">Whether update should be quiet.</param>
        /// <param name="username">UserName to log in with.</param>
        /// <param name="password">Password to log in with.</param>
        public static void CheckForUpdates(string productName, bool quiet, string username, string password)
        {
            CheckForUpdates(productName, quiet, username, password, null);
        }

        /// <summary>
        /// Checks for updates launching the update program. Username and password are encoded in
        /// base-64 encoding. <see cref="CheckForUpdates(string, bool, string, string)"/>.
        /// </summary>
        /// <param name="productName">Product name to be updated.</param>
        /// <param name="quiet">Whether update should be quiet.</param>
        /// <param name="username">UserName to log in with.</param>
        /// <param name="password">Password to log in with.</param>
        /// <param name="extendedProperties">Key-value pairs to be sent up with the update info.</param>
        public static void CheckForUpdates(string productName, bool quiet,
            string username, string password, IDictionary<string, string> extendedProperties)
        {
            string tempPath = Path.GetTempFileName();
            Assembly asm = Assembly.GetEntryAssembly();
            XmlTextWriter xtw = new XmlTextWriter(tempPath, Encoding.UTF8);
            try
            {
                xtw.Formatting = Formatting.Indented;

                AssemblyName an = asm.GetName();

                string updateId = UserSettings.ReadString("General", "UpdateId", String.Empty);
                if (updateId.Length == 0)
                {
                    updateId = Guid.NewGuid().ToString("N");
                    UserSettings.Write("General", "UpdateId", updateId);
                }

                xtw.WriteStartElement("update");
                xtw.WriteAttributeString("name", productName);
                xtw.WriteAttributeString("version", an.Version.ToString());
                xtw.WriteAttributeString("updateid", updateId);

                if (extendedProperties != null && extendedProperties.Count != 0)
                {
                    xtw.WriteStartElement("properties");
                    foreach (KeyValuePair<string, string> pair in extendedProperties)
                    {
                        xtw.WriteAttributeString(pair.Key, pair.Value);
                    }
                    xtw.WriteEndElement(); // properties
                }

                xtw.WriteStartElement("versions");

                // OnCourse
                xtw.WriteStartElement("oncourse");
                xtw.WriteAttributeString("version", typeof(Updates).Assembly.GetName().Version.ToString());
                xtw.WriteEndElement(); // oncourse

                xtw.WriteEndElement(); // versions
                xtw.WriteEndElement(); // update
            }
            finally
            {
                xtw.Close();
            }

            string execPath = asm.CodeBase;
            execPath = new Uri(execPath).LocalPath;
            execPath = Path.GetDirectoryName(execPath);
            execPath = Path.Combine(execPath, "WxAutoUpdate.exe");

            if (File.Exists(execPath)) // Make sure it exists so we don't end up saying updates are broken on their machine
            {
                string args = String.Format(CultureInfo.InvariantCulture,
                    @"-name=""{0}"" -process=""{1}"" -file=""{2}""",
                        productName, Path.GetFileName(asm.CodeBase), tempPath);

                if (quiet)
                {
                    args += " -quiet=true";
                }

                if (!String.IsNullOrEmpty(username))
                {
                    args += String.Format(CultureInfo.InvariantCulture, 
                        @" -username=""{0}""",
                            Encode(username));
                }

                if (!String.IsNullOrEmpty(password))
                {
                    args += String.Format(CultureInfo.InvariantCulture, 
                        @" -password=""{0}""",
                            Encode(password));
                }

                try
                {
                    Process.Start(execPath, args);
                }
                catch (Win32Exception)
                {
                }
            }
        }

        static string Encode(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }
    }
}
