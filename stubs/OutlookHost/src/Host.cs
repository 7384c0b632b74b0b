/*
 * The stand-in Outlook program's part of Outlook's start and end, without any window: it opens
 * the store, creates the add-in's connect class by name (as Outlook does from the registry), calls
 * OnConnection, opens the first explorer (raising NewExplorer) and calls OnStartupComplete; at the
 * end the open inspectors and the explorer close (raising their Close) and OnBeginShutdown and
 * OnDisconnection follow.
 */
using System;
using System.IO;
using System.Reflection;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public class Host
    {
        private readonly Microsoft.Office.Interop.Outlook.Application m_application;
        private IDTExtensibility2 m_addIn;
        private COMAddIn m_addInInstance;
        private Explorer m_explorer;
        private string m_addInDirectory;

        public Host(string storeDirectory)
        {
            m_application = new Microsoft.Office.Interop.Outlook.Application(storeDirectory);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveFromAddInDirectory);
        }

        public Microsoft.Office.Interop.Outlook.Application Application
        {
            get { return m_application; }
        }

        public Explorer Explorer
        {
            get { return m_explorer; }
        }

        public IDTExtensibility2 AddIn
        {
            get { return m_addIn; }
        }

        /// <summary>
        /// Loads the add-in ("Namespace.Connect, Assembly"; the assembly from assemblyPath when
        /// given) and connects it, then opens the first explorer on the Inbox. With no add-in
        /// name only the explorer is opened.
        /// </summary>
        public void Start(string addInTypeName, string assemblyPath)
        {
            Array custom = new object[0];
            if (!string.IsNullOrEmpty(addInTypeName))
            {
                Type type;
                if (!string.IsNullOrEmpty(assemblyPath))
                {
                    Assembly assembly = Assembly.LoadFrom(assemblyPath);
                    m_addInDirectory = Path.GetDirectoryName(assembly.Location);
                    type = assembly.GetType(addInTypeName.Split(',')[0].Trim(), true);
                }
                else
                {
                    type = Type.GetType(addInTypeName, true);
                    m_addInDirectory = Path.GetDirectoryName(type.Assembly.Location);
                }
                m_addIn = (IDTExtensibility2)Activator.CreateInstance(type);
                m_addInInstance = new COMAddIn(type.FullName, type.FullName);
                m_addInInstance.Object = m_addIn;
                m_addInInstance.Connect = true;
                m_addIn.OnConnection(m_application, ext_ConnectMode.ext_cm_Startup, m_addInInstance, ref custom);
            }
            m_explorer = m_application.Explorers.Add(m_application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox), OlFolderDisplayMode.olFolderDisplayNormal);
            if (m_addIn != null)
            {
                m_addIn.OnStartupComplete(ref custom);
            }
        }

        /// <summary>
        /// Closes the open inspectors and the explorer (each raising Close), then disconnects the
        /// add-in.
        /// </summary>
        public void Shutdown()
        {
            Array custom = new object[0];
            foreach (Inspector inspector in m_application.Inspectors)
            {
                inspector.Close(OlInspectorClose.olDiscard);
            }
            if (m_explorer != null)
            {
                m_explorer.Close();
            }
            if (m_addIn != null)
            {
                m_addIn.OnBeginShutdown(ref custom);
                m_addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
                m_addInInstance.Connect = false;
                m_addIn = null;
            }
            // Outlook has ended: a later host in this process is the running one.
            if (Microsoft.Office.Interop.Outlook.Application.s_running == m_application)
            {
                Microsoft.Office.Interop.Outlook.Application.s_running = null;
            }
        }

        /// <summary>The add-in's own assemblies (and those its pages name) load from its folder.</summary>
        private Assembly ResolveFromAddInDirectory(object sender, ResolveEventArgs args)
        {
            if (m_addInDirectory == null)
            {
                return null;
            }
            string file = Path.Combine(m_addInDirectory, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }
    }
}
