/*
 * Wraps a Windows Forms calendar in a WPF host and keeps its view mode in a field, so a mode set
 * before the control exists is applied when it is created. After the first creation a one-shot
 * timer switches the mode away and back while window painting is locked. This makes the forms
 * calendar apply its mode again after hosting.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using NordeRixSuiteForms;

namespace NordeRixSuiteWPF.HomePageControls
{
    class Calendar : HomePageRegisteredWindowsFormsHostWrapper
    {
        /// <summary>
        /// Default 4 is the work-week code, the same default CalendarWithToolbar reads from the
        /// registry.
        /// </summary>
        private int m_mode = 4;
        DispatcherTimer m_loadTimer = new DispatcherTimer();

        public Calendar()
        {
            m_loadTimer.Tick += new EventHandler(m_loadTimer_Tick);
        }

        void m_loadTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the toggle run once per creation.
            m_loadTimer.Stop();
            var loadedCalendar = m_control as NordeRixSuiteForms.Calendar;
            if (loadedCalendar != null)
            {
                LockWindowUpdate(loadedCalendar.Handle);
                try
                {
                    // The temporary mode always differs from the target. For example, m_mode 2
                    // gives 0 and then 2, while m_mode 0 gives 4 and then 0.
                    int temporaryModeValue = m_mode == 0 ? 4 : 0;
                    loadedCalendar.Mode = temporaryModeValue;
                    loadedCalendar.Mode = m_mode;
                }
                finally
                {
                    // IntPtr.Zero unlocks painting; the finally block resumes it even if setting
                    // Mode throws.
                    LockWindowUpdate(IntPtr.Zero);
                }
            }
        }

        protected override void CreateControl()
        {
            if (m_control == null)
            {
                m_control = new NordeRixSuiteForms.Calendar();
                base.CreateControl();
                ((NordeRixSuiteForms.Calendar)m_control).Initialize();
                // With no Interval set, the timer fires on the next dispatcher pass after
                // creation.
                m_loadTimer.Start();
            }
            ((NordeRixSuiteForms.Calendar)m_control).Mode = m_mode;
        }

        [DllImport("user32.Dll")]
        public static extern bool LockWindowUpdate(IntPtr hWnd);

        public int Mode
        {
            get
            {
                return m_mode;
            }

            set
            {
                // Before the control exists this only stores the value, and CreateControl applies
                // it later.
                m_mode = value;
                if (m_control != null)
                {
                    ((NordeRixSuiteForms.Calendar)m_control).Mode = m_mode;
                }
            }
        }
    }
}
