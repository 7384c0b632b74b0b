/*
 * Shows a Windows Forms control inside WPF: a derived class puts its control in m_control, and
 * CreateControl wraps it in a WindowsFormsHost that becomes this control's content. The host is
 * built in the constructor and again on every Loaded. On Unloaded both the control and the host
 * are disposed and cleared, so a later load needs the derived class to create a fresh control.
 * After each hosting a bubbling ControlCreated routed event is raised.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using NordeRixSuiteForms;

namespace NordeRixSuiteWPF
{
    class WindowsFormsHostWrapper : System.Windows.Controls.UserControl
    {
        private WindowsFormsHost m_host;

        /// <summary>
        /// Raised by CreateControl after the host becomes Content; because it bubbles, ancestors
        /// can handle it.
        /// </summary>
        public static readonly RoutedEvent ControlCreatedEvent = EventManager.RegisterRoutedEvent("ControlCreated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowsFormsHostWrapper));

        protected System.Windows.Forms.Control m_control;

        public WindowsFormsHostWrapper()
        {
            Loaded += new RoutedEventHandler(WindowsFormsHostWrapper_Loaded);
            Unloaded += new RoutedEventHandler(WindowsFormsHostWrapper_Unloaded);

            CreateControl();
        }

        void WindowsFormsHostWrapper_Loaded(object sender, RoutedEventArgs e)
        {
            CreateControl();
        }

        void WindowsFormsHostWrapper_Unloaded(object sender, RoutedEventArgs e)
        {
           DestroyControl();
        }

        protected virtual void CreateControl()
        {
            if (m_host != null)
            {
                Content = null;
                m_host.Child = null;
                m_host.Dispose();
            }

            m_host = new WindowsFormsHost();
            m_host.Child = m_control;

            Content = m_host;

            RoutedEventArgs routedEventArgs = new RoutedEventArgs(ControlCreatedEvent, this);
            RaiseEvent(routedEventArgs);
        }

        protected virtual void DestroyControl()
        {
            // Content and the host's Child are detached before the control and host are disposed,
            // each on its own, then both fields are nulled so CreateControl can start over.
            Content = null;

            if (m_host != null)
            {
                m_host.Child = null;
            }

            if (m_control != null)
            {
                m_control.Dispose();
            }
            m_control = null;

            if (m_host != null)
            {
                m_host.Dispose();
            }
            m_host = null;
        }
    }
}
