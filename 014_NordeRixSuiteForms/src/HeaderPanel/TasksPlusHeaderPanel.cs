/*
 * Relays the identifier unchanged to the embedded header panel, which the constructor creates, and
 * stores no copy of it.
 */
#region

using System;
using System.Windows.Forms;

#endregion

namespace NordeRixSuiteForms.HeaderPanel
{
    public partial class TasksPlusHeaderPanel : UserControl, IRegisteredHomePageControl
    {
        public TasksPlusHeaderPanel()
        {
            InitializeComponent();
        }


        public void SetHomePageId(Guid homePageId)
        {
            baseHeaderPanel1.SetHomePageId(homePageId);
        }
    }
}
