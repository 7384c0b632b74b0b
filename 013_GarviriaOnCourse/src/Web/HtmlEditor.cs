/*
 * Exposes image insertion and screen capture to page script, and builds script blocks that turn a
 * named text area into a TinyMCE editor loaded from the local web server. An instance is created
 * with a parent window and is COM-visible, so script in a hosted page can call InsertImage and
 * ScreenCapture. These forward to the static versions, which return an img tag string, or an empty
 * string when nothing was chosen or captured. Captured images are saved as PNG files in the temp
 * folder. Their paths go into one shared list whose finalizer deletes them.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Drawing.Imaging;
using System.Collections.Generic;

namespace Garviria.OnCourse.Web
{
    /// <summary>
    /// HtmlEditor public interface. This gets exposed to JScript.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class HtmlEditor : MarshalByRefObject
    {
        /// <summary>
        /// Owner window for the dialogs opened by script calls.
        /// </summary>
        IWin32Window fParent;

        public HtmlEditor(IWin32Window parent)
        {
            fParent = parent;
        }

        /// <summary>
        /// Launches the file chooser to insert an image into the editor.
        /// </summary>
        /// <returns></returns>
        public string InsertImage()
        {
            return InsertImage(fParent);
        }

        public string ScreenCapture()
        {
            return ScreenCapture(fParent);
        }

        /// <summary>
        /// Provides the JScript that loads the editor from our local WebServer
        /// and attaches it to the specified text area.
        /// </summary>
        /// <param name="component">The text area to represent the component.</param>
        /// <returns></returns>
        public static string InitPage(string component)
        {
            // Embedded-media URLs pattern: /embedded-media/<relative_path>/<embedded_media_path>
            string script =
                "<script language='javascript' type='text/javascript' src='http://" +
                WebServer.DefaultWebServer.LocalEndPoint + "/embedded-media/tiny_mce.zip/tiny_mce.js'></script>" +
                Environment.NewLine +
                @"<script language='javascript' type='text/javascript'>" + Environment.NewLine +
                @"tinyMCE.init({" + Environment.NewLine +
                @"    mode : 'exact'," + Environment.NewLine +
                @"    elements : '" + component + "'," + Environment.NewLine +
                @"    theme : 'advanced'," + Environment.NewLine +
                @"    plugins: 'flash,preview,table,oncourse'," + Environment.NewLine +
                @"    theme_advanced_toolbar_location : 'top'," + Environment.NewLine +
                @"    theme_advanced_toolbar_align : 'left'," + Environment.NewLine + 
                @"    // These are the Blackboard buttons" + Environment.NewLine +
                @"    theme_advanced_buttons1 : 'formatselect,fontsizeselect,fontselect,separator,bold,italic,underline,strikethrough,separator,sup,sub,separator,justifyleft,justifycenter,justifyright,separator,numlist,bullist,indent,outdent'," + Environment.NewLine +
                @"    theme_advanced_buttons2 : 'cut,copy,paste,removeformat,undo,redo,link,table,hr,forecolor,backcolor,separator,ocwebeq,ocmathml,code,preview,separator,charmap,ocimage,ocscreencapture'," + Environment.NewLine +
                @"    theme_advanced_buttons3 : ''" + Environment.NewLine + 
                @"});" + Environment.NewLine +
                @"</script>" + Environment.NewLine;
            // component is placed as-is into the elements setting, and mode 'exact' attaches the
            // editor only to the element with that id.
            return script;
        }

        /// <summary>
        /// Provides the JScript that loads the editor from our local WebServer
        /// and attaches it to the specified text area.
        /// 
        /// Unlike InitPage, InitPlainPage doesn't provide toolbar buttons for
        /// math, link, etc.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public static string InitPlainPage(string component)
        {
            // Same loader as InitPage, but with all three toolbars empty and no plugins; Enter
            // produces br rather than p, and newlines are converted to br.
            string script =
                "<script language='javascript' type='text/javascript' src='http://" +
                WebServer.DefaultWebServer.LocalEndPoint + "/embedded-media/tiny_mce.zip/tiny_mce.js'></script>" +
                Environment.NewLine +
                @"<script language='javascript' type='text/javascript'>" + Environment.NewLine +
                @"tinyMCE.init({" + Environment.NewLine +
                @"    mode : 'exact'," + Environment.NewLine +
                @"    elements : '" + component + "'," + Environment.NewLine +
                @"    theme : 'advanced'," + Environment.NewLine +
                @"    force_br_newlines : true," + Environment.NewLine +
                @"    force_p_newlines : false," + Environment.NewLine +
                @"    convert_newlines_to_brs : true," + Environment.NewLine +
                @"    theme_advanced_toolbar_location : 'top'," + Environment.NewLine +
                @"    theme_advanced_toolbar_align : 'left'," + Environment.NewLine +
                @"    // These are the Blackboard buttons" + Environment.NewLine +
                @"    theme_advanced_buttons1 : ''," + Environment.NewLine +
                @"    theme_advanced_buttons2 : ''," + Environment.NewLine +
                @"    theme_advanced_buttons3 : ''" + Environment.NewLine +
                @"});" + Environment.NewLine +
                @"</script>" + Environment.NewLine;
            return script;
        }

        /// <summary>
        /// Insert image by launching the file chooser dialog,
        /// and constructing an &lt;img&gt; link.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static string InsertImage(IWin32Window parent)
        {
            // The using block disposes the dialog on every path, including after a cancel.
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = "Insert image...";
                dlg.Filter = "All Images (*.bmp;*.dib;*.gif;*.jpg;*.jpeg;*.jfif;*.emf;*.wmf;*.png;*.ico;*.tif;*.tiff)|*.bmp;*.dib;*.gif;*.jpg;*.jpeg;*.jfif;*.emf;*.wmf;*.png;*.ico;*.tif;*.tiff";
                dlg.Filter += "|Bitmaps (*.bmp;*.dib)|*.bmp;*.dib";
                dlg.Filter += "|Gif Images (*.gif)|*.gif";
                dlg.Filter += "|JPEG Images (*.jpg;*.jpeg;*.jfif)|*.jpg;*.jpeg;*.jfif";
                dlg.Filter += "|Metafiles (*.emf;*.wmf)|*.emf;*.wmf";
                dlg.Filter += "|Icons (*.ico)|*.ico";
                dlg.Filter += "|Tagged Image Files (*.tif;*.tiff)|*.tif;*.tiff";
                dlg.Filter += "|Portable Network Graphics (*.png)|*.png";
                dlg.FilterIndex = 0;
                if (dlg.ShowDialog(parent) == DialogResult.OK)
                {
                    // Uses the full local path as src and the file name without extension as alt;
                    // for example, C:\pics\logo.png gives alt logo.
                    return string.Format(CultureInfo.InvariantCulture,
                        "<img src=\"{0}\" alt=\"{1}\">",
                        dlg.FileName, Path.GetFileNameWithoutExtension(dlg.FileName));
                }
            }
            // Reached when the dialog is not confirmed, so a cancel yields no markup.
            return string.Empty;
        }
        public static string ScreenCapture(IWin32Window parent)
        {
            // Requests a capture of a rectangle the user selects, with Delay set to 1.
            ScreenCapture.CaptureConfiguration config = new ScreenCapture.CaptureConfiguration();
            config.Source = CaptureSource.Rectangle;
            config.Delay = 1;

            ScreenCapture screenCapture = new ScreenCapture();
            System.Drawing.Bitmap image = screenCapture.Capture(config);

            // No bitmap means nothing to insert, so no markup is returned.
            if (image == null) 
            {
                return string.Empty;
            }

            // Builds a random file name in the temp folder with a .png extension, and picks again
            // until no file with that name exists.
            string path = Path.ChangeExtension(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), ".png");
            while (File.Exists(path))
                path = Path.ChangeExtension(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), ".png");
            using (image)
            {
                image.Save(path, ImageFormat.Png);
            }

            // Queue this file to be removed later, so it stays available during editing.
            sTempFileList.AddFile(path); 
            // The img src is the local path of the saved temp file.
            return string.Format(CultureInfo.InvariantCulture, 
                "<img src=\"{0}\" alt=\"Captured screen image\">", path);
        }

        /// <summary>
        /// This file list is static so all editor instances share deleting the files.
        /// The files are removed when the list is finalized.
        /// </summary>
        static readonly TempFileList sTempFileList = new TempFileList();
        class TempFileList
        {
            public void AddFile(string path)
            {
                fFileList.Add(path);
            }
            ~TempFileList()
            {
                foreach (string path in fFileList)
                {
                    DataFile.Remove(path);
                }
            }
            /// <summary>
            /// Paths of captures saved by ScreenCapture, in capture order, all deleted together by
            /// the finalizer.
            /// </summary>
            List<string> fFileList = new List<string>();
        }
    }
}
