/*
 * Converts small toolbar images from the add-in's image table into WPF BitmapSource objects for
 * use in Image controls.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace NordeRixSuiteWPF.HelperClasses
{
    class ImageHelper
    {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static BitmapSource GetImage(NordeRixSuiteAddIn.Images.ToolbarImages.ImageIndex imageIndex)
        {
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(NordeRixSuiteAddIn.Images.ToolbarImages.GetSmallImage(imageIndex)))
            {
                // GetHbitmap creates a GDI bitmap that the caller must free, so the handle is
                // deleted in finally whether or not the conversion throws; the Bitmap copy is
                // disposed by the using block.
                IntPtr hBitmap = bitmap.GetHbitmap();
                try
                {
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
        }
    }
}
