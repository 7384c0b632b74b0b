/*
 * Extends the Windows Forms host wrapper so the hosted control learns which home page it belongs
 * to. The hosted control must implement IRegisteredHomePageControl. The ID can be given before or
 * after the control exists: CreateControl passes a stored ID on just before hosting, and
 * SetHomePageId passes it on at once if the control is already there.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using NordeRixSuiteForms;

namespace NordeRixSuiteWPF
{
    class HomePageRegisteredWindowsFormsHostWrapper : WindowsFormsHostWrapper
    {
        /// <summary>
        /// Guid.Empty means no ID has been given yet, and then CreateControl passes nothing on.
        /// </summary>
        protected Guid m_homePageId = Guid.Empty;

        public HomePageRegisteredWindowsFormsHostWrapper()
            : base()
        {
        }

        protected override void CreateControl()
        {
            if (m_homePageId != Guid.Empty)
            {
                ((IRegisteredHomePageControl)m_control).SetHomePageId(m_homePageId);
            }

            base.CreateControl();
        }

        public void SetHomePageId(Guid homePageId)
        {
            m_homePageId = homePageId;
            if (m_control != null)
            {
                ((IRegisteredHomePageControl)m_control).SetHomePageId(m_homePageId);
            }
        }
    }
}
