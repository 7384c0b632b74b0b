/*
 * A toolbar over the ListAndPreview host: each button runs the matching command of the forms
 * list. RegistrySetting is bound on to the hosted list, which keeps its folder and layout under it.
 */
using System.Windows;
using System.Windows.Controls;

namespace NordeRixSuiteWPF.HomePageControls
{
    public partial class ListAndPreviewWithToolbar : UserControl
    {
        /// <summary>
        /// Registered without metadata, so it is null until set.
        /// </summary>
        public static readonly DependencyProperty RegistrySettingProperty = DependencyProperty.Register("RegistrySetting", typeof(string), typeof(ListAndPreviewWithToolbar));

        public ListAndPreviewWithToolbar()
        {
            // The theme goes in before InitializeComponent, so the XAML finds its resources when
            // it loads.
            HelperClasses.UIHelper.AddCurrentThemeToControl(this);
            this.InitializeComponent();
        }

        public string RegistrySetting
        {
            get { return (string)GetValue(RegistrySettingProperty); }
            set { SetValue(RegistrySettingProperty, value); }
        }

        /// <summary>
        /// Each handler keeps no state of its own and only forwards the click to the same-named
        /// command of the hosted list.
        /// </summary>
        private void NewItem_Click(object sender, RoutedEventArgs e) { m_listAndPreview.NewItem(); }
        private void Find_Click(object sender, RoutedEventArgs e) { m_listAndPreview.Find(); }
        private void MoveItem_Click(object sender, RoutedEventArgs e) { m_listAndPreview.MoveItem(); }
        private void Delete_Click(object sender, RoutedEventArgs e) { m_listAndPreview.Delete(); }
        private void PrintItem_Click(object sender, RoutedEventArgs e) { m_listAndPreview.PrintItem(); }
        private void Reply_Click(object sender, RoutedEventArgs e) { m_listAndPreview.Reply(); }
        private void ReplyAll_Click(object sender, RoutedEventArgs e) { m_listAndPreview.ReplyAll(); }
        private void Forward_Click(object sender, RoutedEventArgs e) { m_listAndPreview.Forward(); }
        private void SendAndReceive_Click(object sender, RoutedEventArgs e) { m_listAndPreview.SendAndReceive(); }
        private void TogglePreview_Click(object sender, RoutedEventArgs e) { m_listAndPreview.TogglePreview(); }
    }
}
