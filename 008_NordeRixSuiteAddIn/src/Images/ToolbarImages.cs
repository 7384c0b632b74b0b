#region Header
/// <summary>
/// Class: Images.ToolbarImages, Part of the NordeRixSuiteAddIn
/// 
/// Contains handles to all of the toolbar images of NordeRix
/// 
/// </summary>
#endregion Header

using System;
using System.Drawing;
using System.Windows.Forms;

namespace NordeRixSuiteAddIn.Images {
	/// <summary>
	/// Holds one shared 16x16 image list, built once from an embedded strip bitmap, and hands out
	/// icons or black-and-white masks by their ImageIndex position.
	/// </summary>
	public class ToolbarImages {
        private static ImageList fSmallImageList;

        /// <summary>
        /// Runs once, before the first use of any member. Bitmap(Type, string) loads
        /// "ToolbarSmall.bmp" as a manifest resource scoped to this type's namespace. If that load
        /// fails, every later access to the class throws a type initialization exception.
        /// </summary>
        static ToolbarImages() {
			Bitmap bitmap = new Bitmap(typeof(ToolbarImages), "ToolbarSmall.bmp");
            fSmallImageList = new ImageList();
            fSmallImageList.ColorDepth = ColorDepth.Depth24Bit;
            fSmallImageList.ImageSize = new Size(16, 16);
            // Marks pure Lime pixels in the strip as the list's transparent colour.
            fSmallImageList.TransparentColor = Color.Lime;
            // AddStrip cuts the strip into consecutive 16-pixel-wide images from left to right, so
            // the strip must be 16 pixels tall and a multiple of 16 wide. Position n covers
            // columns 16n to 16n+15, so ImgAlignRight (81) is columns 1296 to 1311, and the 82
            // enum entries need a strip at least 1312 pixels wide.
            fSmallImageList.Images.AddStrip(bitmap);
        }

        /// <summary>
        /// Every caller gets the same list instance, so disposing it or changing its images affects
        /// every control that uses it.
        /// </summary>
        public static ImageList SmallImages {
            get { return fSmallImageList; }
        }

        /// <summary>
        /// Casts the enum to its strip position; a value beyond the number of loaded images throws
        /// from the ImageList indexer.
        /// </summary>
        public static Image GetSmallImage(ImageIndex index) {
            return fSmallImageList.Images[(int)index];
        }

        /// <summary>
        /// Builds a two-colour mask the same size as the icon: pixels with alpha 0 become white and
        /// every other pixel, even a partly transparent one, becomes black. Each call makes a new
        /// bitmap pixel by pixel, which is 256 reads and 256 writes for a 16x16 icon.
        /// </summary>
        public static Image GetSmallImageMask(ImageIndex index) {
            using (Image source = fSmallImageList.Images[(int) index])
            using (Bitmap b = new Bitmap(source)) {
            Bitmap result = new Bitmap(b.Width, b.Height);

            for (int x = 0; x < result.Size.Width; x++) {
                Color c;
                for (int y = 0; y < result.Size.Height; y++) {
                    c = b.GetPixel(x,y);
                    Color n = c.A.Equals(0) ? Color.White : Color.Black;
                    result.SetPixel(x, y, n);
                }
            }
            
            return result;
            }
        }

        /// <summary>
        /// Each value must equal its icon's position in ToolbarSmall.bmp, counting from 0 at the
        /// left edge, so inserting an icon into the strip shifts every later value.
        /// </summary>
        public enum ImageIndex {
                          ImgNordeRixHome =0,
                  ImgWeeklyPlanning =1,  
                          ImgGoals =2,  
                  ImgCompass =3,  
                ImgMissionValues =4,  
                        ImgInfinotes =5,
                  ImgProjects =6,
                  ImgDailyNotes =7,
                  ImgCoachMe =8,
                  ImgToday =9,
                  ImgQuickPrioritize =10,
                  ImgToolbarButtonPrint =11,
                ImgThoughtOfTheDay =12,
                  ImgMoveBranchLeft =13,
                  ImgMoveBranchRight =14,
                  ImgMoveBranchUp =15,
                  ImgMoveBranchDown =16,
                  ImgCreateProject =17,
                        ImgDeleteBlack =18,
                          ImgPrint =19,
                           ImgAssignTask =20,
                        ImgNewTask =21,
                ImgAddTasksToProject =22,
                  ImgExportProject =23,
                  ImgImportProject =24, 
                  ImgCut =25,  
                  ImgCopy=26,
                  ImgPaste =27,  
                  ImgUndo =28,  
                  ImgRedo =29,  
                         ImgShowHidden  =30, 
                  ImgVisibleProject=31,  
                  ImgHiddenProject =32,  
                  ImgDailyTask =33,  
                  ImgMasterTask =34,  
                  ImgGestureNotComplete =35,  
                  ImgGestureComplete =36,  
                  ImgGestureForward =37,  
                  ImgGestureDelete =38,  
                  ImgGestureDelegate =39,  
                  ImgGestureInProcess =40,  
                  ImgShowAsGauge=41,  
                  ImgShowAsHeading =42,  
                  ImgHeadingSlash =43,  
                  ImgBullet =44,  
                  ImgExpanded =45,  
                  ImgCollapsed =46,  
                  ImgRenameProject =47,  
                  ImgDeleteProject =48,  
                  ImgStamp =49,  
                  ImgBullets=50,  
                  ImgBold =51,  
                  ImgItalic =52,  
                  ImgUnderline =53,  
                  ImgIncreaseIndent =54,  
                  ImgDecreaseIndent =55,  
                  ImgColors =56,  
                  ImgSplitScreen =57,  
                  ImgAppointment =58,  
                  ImgRedFlag =59,  
                  ImgYellowFlag =60,  
                  ImgGreenFlag =61,  
                  ImgMoveOverdueTasksToToday =62, 
                  ImgFind =63,  
                  ImgMoveItem =64,  
                  ImgReply =65,  
                  ImgReplyAll =66,  
                  ImgForward =67,  
                  ImgSendAndReceive =68,  
                  ImgNewMail =69,  
                  ImgJournal =70,  
                  ImgContact =71,  
                  ImgNote =72,  
                  ImgCalendar1Day =73,  
                  ImgCalendar5Day =74,  
                  ImgCalendar7Day =75,  
                  ImgCalendar31Day =76,  
                  ImgSplitScreenNewStyle =77,  
                  ImgNumbering =78,  
                  ImgAlignLeft =79,  
                  ImgAlignCenter =80,  
                  ImgAlignRight =81,
        }
    }
}
