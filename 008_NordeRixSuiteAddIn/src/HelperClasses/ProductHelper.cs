/*
 * Names the products of the suite and tells which of them are installed: a product is installed
 * when its page ships in the installation directory beside this assembly. CheckAccessRights lets
 * a page run when any one of the products it belongs to may run under its licence.
 */
using System;
using System.IO;
using System.Reflection;
using NordeRixSuiteAddIn.Licensing;
using NordeRixSuiteAddIn.Properties;

namespace NordeRixSuiteAddIn.HelperClasses
{
    public sealed class ProductHelper
    {
        public enum Product
        {
            NordeRixOutlook = 0,
            ProjectsPlus = 1,
            TasksPlus = 2,
        }

        /// <summary>
        /// Every product, the main product first.
        /// </summary>
        public static readonly Product[] ProductList = new Product[] { Product.NordeRixOutlook, Product.ProjectsPlus, Product.TasksPlus };

        /// <summary>
        /// True when the product's page is in the installation directory.
        /// </summary>
        public static bool IsInstalled(Product product)
        {
            string installationDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return File.Exists(Path.Combine(installationDirectory, GetInstalledPage(product)));
        }

        private static string GetInstalledPage(Product product)
        {
            switch (product)
            {
                case Product.NordeRixOutlook:
                    return "NordeRixHome.htm";
                case Product.ProjectsPlus:
                    return "ProjectsPlus.htm";
                case Product.TasksPlus:
                    return "TasksPlus.htm";
                default:
                    throw new ArgumentException("Invalid product");
            }
        }

        public static string GetProductName(Product product)
        {
            switch (product)
            {
                case Product.NordeRixOutlook:
                    return Resources.NordeRixOutlook;
                case Product.ProjectsPlus:
                    return Resources.ProjectsPlus;
                case Product.TasksPlus:
                    return Resources.TasksPlus;
                default:
                    throw new ArgumentException("Invalid product");
            }
        }

        public static string GetFullProductName(Product product)
        {
            switch (product)
            {
                case Product.NordeRixOutlook:
                    return Resources.QuadeLinNordeRixforMicrosoftOutlook;
                case Product.ProjectsPlus:
                    return Resources.QuadeLinProjectsPlus;
                case Product.TasksPlus:
                    return Resources.QuadeLinTasksPlus;
                default:
                    throw new ArgumentException("Invalid product");
            }
        }

        /// <summary>
        /// The product's name without spaces, as web addresses and the registration program use it.
        /// </summary>
        public static string GetProductNameForSystemUse(Product product)
        {
            return product.ToString();
        }

        /// <summary>
        /// True when at least one of the given products may run.
        /// </summary>
        public static bool CheckAccessRights(params Product[] products)
        {
            foreach (Product product in products)
            {
                if (LicenseHelper.AllowProductToRun(product))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the product feedback page in the browser.
        /// </summary>
        public static void LaunchProductFeedback()
        {
            try
            {
                System.Diagnostics.Process.Start(Resources.ProductFeedbackUrl);
            }
            catch (Exception exc)
            {
                ErrorReporting.ReportErrorToGarviria(exc, Resources.ProductFeedbackMenuItemName);
            }
        }
    }
}
