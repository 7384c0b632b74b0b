/*
 * Hosts the home page layout the user selected, which is picked by class name from a user registry
 * value, and rebuilds it whenever a reload is requested. Each loader gets a fresh instance id that
 * child controls use to address this page, for example to set its date. Layouts are found by
 * reflection over one namespace and described by HomePageInformationAttribute. Without access
 * rights, the constructor switches to the calendar folder and leaves the loader empty.
 */
using NordeRixSuiteAddIn.HelperClasses;
using NordeRixSuiteWPF.NordeRixHome;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using NordeRixSuiteAddIn;

namespace NordeRixSuiteWPF
{
    public class NordeRixHomeLoader : UserControl
    {
        private Guid m_instanceId;
        private IntPtr m_outlookHwnd;
        public NordeRixHomeLoader(IntPtr outlookHwnd)
        {
            // Returning early skips all handler wiring, so no page is ever loaded and InstanceId
            // stays Guid.Empty.
            if (!ProductHelper.CheckAccessRights(ProductHelper.Product.NordeRixOutlook))
            {
                Connect.SwitchFolders(Connect.Folder.Calendar);
                return;
            }

            m_outlookHwnd = outlookHwnd;
            m_instanceId = Guid.NewGuid();
            this.Loaded += new RoutedEventHandler(NordeRixHomeLoader_Loaded);
            this.Unloaded += new RoutedEventHandler(NordeRixHomeLoader_Unloaded);
            // The static event holds a reference to this loader until the Unloaded handler removes
            // it.
            HomePageHelper.HomePageReloadNeeded += new HomePageHelper.EmptyDelegate(HomePageHelper_HomePageReloadNeeded);
        }

        public static List<HomePageInformation> GetInformationForAllHomePages()
        {
            List<HomePageInformation> returnValue = new List<HomePageInformation>();
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            foreach (var type in types)
            {
                // Every type in exactly this namespace is listed. A type without the attribute
                // keeps its class name as title and an empty description.
                if (type.Namespace == "NordeRixSuiteWPF.NordeRixHome")
                {

                    string typeID = type.Name;
                    string title = type.Name;
                    string description = "";

                    // Get the title and description attributes 
                    foreach (var attrib in type.GetCustomAttributes(false))
                    {
                        if (attrib is HomePageInformationAttribute)
                        {
                            title = ((HomePageInformationAttribute)attrib).Title;
                            description = ((HomePageInformationAttribute)attrib).Description;
                        }
                    }

                    // typeID is the short class name, the same string LoadHomePage appends to the
                    // namespace to create the page.
                    returnValue.Add(new HomePageInformation(typeID, title, description));
                }
            }
            // The order comes from HomePageInformation's own comparison.
            returnValue.Sort();
            return returnValue;
        }

        public Guid InstanceId
        {
            get
            {
                return m_instanceId;
            }
        }

        private void NordeRixHomeLoader_Loaded(object sender, RoutedEventArgs e)
        {
            LoadHomePage();	
        }

        private void NordeRixHomeLoader_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing with a new delegate works because delegates to the same method on the same
            // target compare equal.
            HomePageHelper.HomePageReloadNeeded -= new HomePageHelper.EmptyDelegate(HomePageHelper_HomePageReloadNeeded);
            
        }

        private void LoadHomePage()
        {
            // Falls back to HomePage1's name when nothing is stored.
            var homePage = RegistryHelper.GetStringUserValue("SelectedHomePage", typeof(HomePage1).Name);
            try
            {
                // An unknown name makes GetType return null, so CreateInstance throws. The empty
                // catch then leaves Content as it was.
                var type = Assembly.GetExecutingAssembly().GetType("NordeRixSuiteWPF.NordeRixHome." + homePage);
                Content = Activator.CreateInstance(type);
            }
            catch (Exception)
            {
            }

            // A failed creation still ends with HomePage1 shown, so a bad stored name does not
            // leave the loader blank.
            if (Content == null)
            {
                Content = new HomePage1();
            }

            // Only pages deriving from CustomizableHomePage receive the mail client's window
            // handle.
            if (Content is CustomizableHomePage)
            {
                ((CustomizableHomePage)Content).SetOwnerHwnd(m_outlookHwnd);
            }
        }

        private void HomePageHelper_HomePageReloadNeeded()
        {
            // Clearing Content first lets LoadHomePage's null check see a failed creation and fall
            // back, instead of keeping the old page.
            Content = null;
            LoadHomePage();
        }
    }

    /// <summary>
    /// This class-only attribute is read by GetInformationForAllHomePages to give each layout a
    /// title and description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HomePageInformationAttribute : Attribute
    {
        // See the attribute guidelines at 
        //  http://go.microsoft.com/fwlink/?LinkId=85236
        public readonly string Title;
        public readonly string Description;

        public HomePageInformationAttribute(string title,
            string description)
        {
            Title = title;
            Description = description;
        }
    }
}
