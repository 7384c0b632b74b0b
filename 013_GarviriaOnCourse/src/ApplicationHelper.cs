/*
 * Startup and shutdown for the application; Initialize must run first. Initialize creates a mutex
 * named after the product and tries to lock it. The process that gets the lock starts the
 * command-line server channel, applies culture arguments, sets the user settings key, starts the
 * default web server and pings it. Run then applies the culture arguments again and strips them.
 * With the lock it opens the main frame with the remaining arguments; without it, it hands them to
 * PassCommandLine.Execute. Its finally block stops the server and channel and frees the lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Garviria.Win32;
using System.Threading;
using System.Net;
using Garviria.OnCourse.Properties;
using System.Globalization;

namespace Garviria.OnCourse
{
    public sealed class ApplicationHelper
    {
        /// <summary>
        /// Set by Initialize; Run uses the same name when forwarding arguments.
        /// </summary>
        private static String sProductName = String.Empty;
        private static UnmanagedMutex sMutex;
        /// <summary>
        /// True only in the process that won the mutex. Run uses it to choose between opening a
        /// frame and forwarding, and to decide whether to release the mutex.
        /// </summary>
        private static bool sHaveLock;

        private ApplicationHelper() { }

        public static void Initialize(String productName, String userSettingsPath, bool restartOnCrash, String[] args)
        {
            sProductName = productName;
            sMutex = new UnmanagedMutex(sProductName);
            sMutex.Create();
            // Shutdown is set up before the lock attempt, so failures in the try below can be
            // reported through Shutdown.OnUnhandledException.
            Shutdown.Initialize(sProductName, restartOnCrash);
            try
            {
                // When Lock returns false, sHaveLock stays false and the whole startup below is
                // skipped.
                if (sMutex.Lock())
                {
                    sHaveLock = true;
                    PassCommandLine.StartServerChannel(sProductName);

                    foreach (String arg in args)
                    {
                        // Each culture argument overwrites the one before, so with several the
                        // final one wins.
                        if (arg == "I18NTest")
                        {
                            I18N.Culture = new CultureInfo("sq-AL");
                            I18N.SetThreadCulture();
                        }
                        else if (arg.StartsWith("culture="))
                        {
                            try
                            {
                                // For "culture=fr-FR", cutting the eight-character prefix leaves
                                // "fr-FR". An unknown or malformed name throws an
                                // ArgumentException (CultureNotFoundException derives from it), so
                                // the argument is ignored.
                                I18N.Culture = new CultureInfo(arg.Substring("culture=".Length));
                                I18N.SetThreadCulture();
                            }
                            catch (ArgumentNullException) { }
                            catch (ArgumentException) { }
                        }
                    }

                    UserSettings.SubKey = userSettingsPath;
                    Web.WebServer.StartDefaultWebServer();

                    // Test web server
                    try
                    {
                        // Any failure in the ping, including the exceptions thrown here, ends in
                        // the catch below with a message box, and startup carries on.
                        using (InternetSession session = new InternetSession(InternetSession.GetUserAgent()))
                        {
                            // The local endpoint is formatted as host:port, and the request goes
                            // to the /ping path on it.
                            HttpRequest request = session.CreateRequest(String.Format(
                                System.Globalization.CultureInfo.InvariantCulture,
                                "http://{0}/ping", 
                                Web.WebServer.DefaultWebServer.LocalEndPoint.ToString()));
                            request.SendTimeout = 3000;
                            using (HttpResponse sr = request.GetResponse())
                            {
                                if (sr.StatusCode == HttpStatusCode.OK)
                                {
                                    // Only the first ten characters are compared, so "text/plain;
                                    // charset=utf-8" also passes.
                                    if (String.Compare(sr.GetContentType(String.Empty), 0, "text/plain", 0, 10) == 0)
                                    {
                                        byte[] buffer = new byte[4096];
                                        // A single Read of up to 4096 bytes is taken as the whole
                                        // body. It must equal "pong" exactly, case included.
                                        int actual = sr.Read(buffer, 0, buffer.Length);
                                        String data = Encoding.ASCII.GetString(buffer, 0, actual);
                                        if (String.Compare(data, "pong") != 0)
                                        {
                                            throw new ApplicationException(String.Format(
                                                System.Globalization.CultureInfo.InvariantCulture,
                                                "Ping response was '{0}'.",
                                                data));
                                        }
                                    }
                                    else
                                    {
                                        throw new ApplicationException(String.Format(
                                            System.Globalization.CultureInfo.InvariantCulture,
                                            "Ping response content type was '{0}'.",
                                            sr.GetContentType(String.Empty)));
                                    }
                                }
                                else
                                {
                                    throw new ApplicationException(String.Format(
                                        System.Globalization.CultureInfo.InvariantCulture,
                                        "Ping response status code was {0} {1}.",
                                        ((int)sr.StatusCode).ToString(System.Globalization.CultureInfo.InvariantCulture), sr.StatusDescription));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(String.Format(
                            CultureInfo.CurrentCulture,
                            Resources.PingException,
                            productName, ex.Message),
                            Resources.PingExceptionTitle,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures during startup are reported, then the web server and channel are
                // stopped.
                Shutdown.OnUnhandledException(ex);
                Web.WebServer.StopDefaultWebServer();
                PassCommandLine.StopServerChannel();
            }
        }

        public static bool HasLock
        {
            get { return sHaveLock; }
        }

        public static void Run(Type frameType, String[] args)
        {
            try
            {
                // Collects every argument that is not a culture setting, in their original order.
                List<String> filteredArgs = new List<String>();
                foreach (String arg in args)
                {
                    if (arg == "I18NTest")
                    {
                        I18N.Culture = new CultureInfo("sq-AL");
                        I18N.SetThreadCulture();
                    }
                    else if (arg.StartsWith("culture="))
                    {
                        try
                        {
                            I18N.Culture = new CultureInfo(arg.Substring("culture=".Length));
                            I18N.SetThreadCulture();
                        }
                        catch (ArgumentNullException) { }
                        catch (ArgumentException) { }
                    }
                    else
                    {
                        filteredArgs.Add(arg);
                    }
                }

                if (sHaveLock)
                {
                    // Only the lock holder opens a frame, using the filtered arguments.
                    MultiFormApplicationContext context = new MultiFormApplicationContext(frameType);
                    context.AddFrame(filteredArgs.ToArray());
                    Application.Run(context);
                }
                else
                {
                    // Without the lock, the filtered arguments go to PassCommandLine.Execute under
                    // the product name, and no message loop is started here.
                    PassCommandLine.Execute(sProductName, filteredArgs.ToArray());
                }
            }
            catch (Exception ex)
            {
                Shutdown.OnUnhandledException(ex);
            }
            finally
            {
                // Force the web server off just in case...
                Web.WebServer.StopDefaultWebServer();
                PassCommandLine.StopServerChannel();
                // Only the process that acquired the mutex disposes the print spool monitor and
                // releases the mutex.
                if (sHaveLock)
                {
                    Notes.PrintSpoolMonitor.Dispose();
                    sMutex.Release();
                }
            }
        }
    }
}
