/*
 * Wraps a Windows Forms list-and-preview control for WPF through its host base class.
 * CreateControl builds the forms control once, hooks its selection and folder events, and applies
 * any stored RegistrySetting. DestroyControl detaches those handlers before handing over to the
 * base class. The forms events are raised again here as bubbling routed events so that WPF parents
 * can handle them. The public commands forward directly to the forms control, so they need
 * CreateControl to have run first.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Interop;
using System.Windows.Forms;

using MAPIFolder = Microsoft.Office.Interop.Outlook.MAPIFolder;
using NordeRixSuiteAddIn;
using NordeRixSuiteForms;


namespace NordeRixSuiteWPF.HomePageControls
{
    class ListAndPreview : HomePageRegisteredWindowsFormsHostWrapper          
    {
        #region Event boilerplate

        /// <summary>
        /// Handlers go through AddHandler, so they also receive the event as it bubbles from this
        /// element.
        /// </summary>
        internal event RoutedPropertyChangedEventHandler<object> SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        internal event RoutedPropertyChangedEventHandler<MAPIFolder> FolderChanged
        {
            add { AddHandler(FolderChangedEvent, value); }
            remove { RemoveHandler(FolderChangedEvent, value); }
        }
        #endregion

        /// <summary>
        /// The null check keeps the first forms control and its handlers when this method is called
        /// more than once.
        /// </summary>
        protected override void CreateControl()
        {
            if (m_control == null)
            {
                m_control = new NordeRixSuiteForms.ListAndPreview();
                ((NordeRixSuiteForms.ListAndPreview)m_control).SelectionChangedEvent += new NordeRixSuiteForms.ListAndPreview.SelectionChangedDelegate(m_control_SelectionChangedEvent);
                ((NordeRixSuiteForms.ListAndPreview)m_control).FolderChanged += new NordeRixSuiteForms.ListAndPreview.FolderChangedDelegate(m_control_FolderChanged);
                base.CreateControl();
                

                // Set registry information if set
                if (!string.IsNullOrEmpty(RegistrySetting))
                {
                    // A RegistrySetting assigned before the forms control existed reached a
                    // SetRegistrySetting that ignored it, so the value is applied here.
                    SetRegistrySetting(RegistrySetting);
                }
            }
        }

        /// <summary>
        /// Removes the same handlers that CreateControl added, so the forms control stops raising
        /// events into this wrapper.
        /// </summary>
        protected override void DestroyControl()
        {
            if (m_control is NordeRixSuiteForms.ListAndPreview)
            {
                ((NordeRixSuiteForms.ListAndPreview)m_control).SelectionChangedEvent -= new NordeRixSuiteForms.ListAndPreview.SelectionChangedDelegate(m_control_SelectionChangedEvent);
                ((NordeRixSuiteForms.ListAndPreview)m_control).FolderChanged -= new NordeRixSuiteForms.ListAndPreview.FolderChangedDelegate(m_control_FolderChanged);
            }

            base.DestroyControl();
        }

        public string RegistrySetting
        {
            get { return (string)GetValue(RegistrySettingProperty); }
            set { SetValue(RegistrySettingProperty, value); }
        }

        
        /// <summary>
        /// The type check makes this do nothing while no forms control exists.
        /// </summary>
        private void SetRegistrySetting(string setting)
        {
            if (m_control is NordeRixSuiteForms.ListAndPreview)
            {
                ((NordeRixSuiteForms.ListAndPreview)m_control).SetRegistrySetting(setting);
            }
        }

        #region SetRegistrySetting Dependency property
        /// <summary>
        /// Has no default value; every change goes through OnRegistrySettingChanged to the forms
        /// control.
        /// </summary>
        public static readonly DependencyProperty RegistrySettingProperty = DependencyProperty.Register(
            "RegistrySetting", typeof(string), typeof(ListAndPreview), new PropertyMetadata(OnRegistrySettingChanged));

        private static void OnRegistrySettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ListAndPreview)d).SetRegistrySetting((string)e.NewValue);
        }
        #endregion


        // Methods
        public void SetFolder(MAPIFolder folder)
        {
            ((NordeRixSuiteForms.ListAndPreview)m_control).SetFolder(folder, false, true);
        }

        /// <summary>
        /// Like SetFolder and the commands below, this casts m_control directly, so CreateControl
        /// must already have built the forms control.
        /// </summary>
        public void NewItem()
        {
            ((NordeRixSuiteForms.ListAndPreview)m_control).NewItem();
        }

        public void Find()
        {
            ((NordeRixSuiteForms.ListAndPreview)m_control).PopupFind();
        }

        public void MoveItem()
        {
            ((NordeRixSuiteForms.ListAndPreview)m_control).MoveItem();
        }

        public void Delete()
        {
            ((NordeRixSuiteForms.ListAndPreview)m_control).Delete();
        }

        public void PrintItem()
        {
            ((NordeRixSuiteForms.ListAndPreview)m_control).PrintItem();
        }

        public void Reply()
        {
            ((NordeRixSuiteForms.ListAndPreview)m_control).Reply();
        }

        public void ReplyAll()
        {
            ((NordeRixSuiteForms.ListAndPreview)m_control).ReplyAll();
        }

        public void Forward()
        {
            ((NordeRixSuiteForms.ListAndPreview)m_control).Forward();
        }

        public void SendAndReceive()
        {
            ((NordeRixSuiteForms.ListAndPreview)m_control).SendAndReceive();
        }

        public void TogglePreview()
        {
            ((NordeRixSuiteForms.ListAndPreview)m_control).TogglePreview();
        }

        // Routed Event Stuff

        #region Selection Changed Event

        private static readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(ListAndPreview));

        private void m_control_SelectionChangedEvent(object newselection)
        {
            // The old value is passed as null because the forms event supplies only the new
            // selection.
            RoutedPropertyChangedEventArgs<object> args = new RoutedPropertyChangedEventArgs<object>(null,
                newselection, ListAndPreview.SelectionChangedEvent);
            RaiseEvent(args);
        }

        #endregion

        #region Folder Changed Event

        private static readonly RoutedEvent FolderChangedEvent =
            EventManager.RegisterRoutedEvent("FolderChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<MAPIFolder>), typeof(ListAndPreview));

        private void m_control_FolderChanged(MAPIFolder newfolder)
        {
            // Same pattern as the selection event: the new folder is forwarded with a null old
            // value and bubbles up to WPF parents.
            RoutedPropertyChangedEventArgs<MAPIFolder> args = new RoutedPropertyChangedEventArgs<MAPIFolder>(null,
                newfolder, ListAndPreview.FolderChangedEvent);
            RaiseEvent(args);
        }

        #endregion


        /// <summary>
        /// Nothing is built here; the forms control is created in CreateControl.
        /// </summary>
        public ListAndPreview()
        {
           
        }
    }
}
