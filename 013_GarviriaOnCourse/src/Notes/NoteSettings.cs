/*
 * Holds the note component's process-wide settings in static fields and saves most of them to the
 * "Notes" section of UserSettings. Initialize must run first: it registers the browser hosts,
 * creates the root folder and loads saved colours, writing instruments, flags and stylus mode,
 * then attaches handlers that write those values back when they change. Stationeries, default
 * font, font colour and zoom are read lazily on first access and saved from their setters.
 * ImportNote copies or converts an outside file into a new note, running Import on a progress
 * dialog that reports through the shared sWorker field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Garviria.OnCourse;
using Garviria.OnCourse.Dialogs;
using Garviria.OnCourse.Ink;
using Garviria.OnCourse.Ink.Converters;
using Garviria.OnCourse.Notes;
using Garviria.OnCourse.Properties;

/*
 * Delegates for managing navigation events and exposing note settings.
 */

namespace Garviria.OnCourse.Notes
{
	/// <summary>
	/// PathEvent delegates.
	/// </summary>
	/// <param name="sender">Sender object.  Typically the INavHost</param>
	/// <param name="e">Event arguments.</param>
	public delegate void PathEventHandler(object sender, PathEventArgs e);
	/// <summary>
	/// Handlers receive a CancelEventArgs-derived argument whose Cancel flag the raiser can read
	/// after they return.
	/// </summary>
	public delegate void PathCancelEventHandler(object sender, PathCancelEventArgs e);
	public delegate void PathHandledEventHandler(object sender, PathHandledEventArgs e);

	/// <summary>
	/// Provides classes with access to various user interface settings
	/// that must be initialized per implementation.
	/// </summary>
	public static class NoteSettings
	{
		/// <summary>
		/// Page width handed to every stock stationery built in LoadStandardStationery.
		/// </summary>
		private const int PAPER_WIDTH=19050;
		private const int PAPER_HEIGHT=25400;

		/// <summary>
		/// Defaults to the user's Personal folder; the parameterless Initialize passes this value,
		/// so it stays the root unless another path is given.
		/// </summary>
		private static string				sRootFilePath=Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		/// <summary>
		/// Display label for the root; Initialize falls back to the root folder's name when no
		/// label is given.
		/// </summary>
		internal static string				sRootFileLabel=string.Empty;
		private static bool					sLimitSaveToRoot=false;
		private static bool					sAutoSaveOnNavigate=false;
		private static Color				sButtonColor=SystemColors.Control;
		private static Color				sTabHighlightColor=Color.White;
		private static Color				sTabHighlightForeColor=Color.Black;
		private static Color				sTabHotColor=Color.WhiteSmoke;
		private static Color				sTabHotForeColor=Color.Black;
		private static string				sExplorerTitle=Resources.ExplorerTitle;
		/// <summary>
		/// Null until DefaultNoteFont first builds it from saved settings; that getter uses null as
		/// its not-yet-loaded marker.
		/// </summary>
		private static Font					sDefaultFont=null;
		/// <summary>
		/// Color.Empty marks the colour as not yet read from settings.
		/// </summary>
		private static Color				sDefaultFontColor=Color.Empty;
		/// <summary>
		/// Set on the first read of DefaultZoomOption so the saved value is parsed only once, even
		/// if parsing fails.
		/// </summary>
		private static bool					sZoomInitialized=false;
        private static ZoomOption			sDefaultZoom=ZoomOption.ActualSize;
		/// <summary>
		/// Null until LoadStationeries runs; the null check there makes the load happen once.
		/// </summary>
		private static Dictionary<string, Stationery>	sStationeries=null;
		/// <summary>
		/// Used as the default until LoadStationeries replaces it with the saved name, if one
		/// exists.
		/// </summary>
		private static string				sDefaultStationeryName=Resources.CollegeRuledStationery;
		private static StylusState			sStylusState=new StylusState();
		private static WritingInstruments	sWritingInstruments=new WritingInstruments();
		private static Flags				sFlags=Flags.StandardFlags;
		private static ColorCollection		sColorCollection=new ColorCollection();
		/// <summary>
		/// Non-null only while Import runs; ProgressCallbackProc reads it to forward converter
		/// progress to the dialog.
		/// </summary>
		private static BackgroundWorker		sWorker=null;

		public static void Initialize()
		{
			Initialize(sRootFilePath);
		}

		public static void Initialize(string rootFilePath)
		{
			Initialize(rootFilePath, null);
		}

        /// <summary>
        /// Must run before notes are shown: it maps the filelist, filetree, stationerybuilder and
        /// note hosts, makes sure the root folder exists and loads saved state. A null or empty
        /// label becomes the last segment of the root path, e.g. a root ending in Notes gets the
        /// label Notes.
        /// </summary>
        public static void Initialize(string rootFilePath, string rootLabel)
		{
			TabbedBrowser.MapHost("filelist", typeof(FileList));
			TabbedBrowser.MapHost("filetree", typeof(FileTree));
            TabbedBrowser.MapHost("stationerybuilder", typeof(Garviria.OnCourse.Ink.StationeryBuilder));
			MapNoteHost(typeof(NotePage));

            // The folder is created if missing, so later file operations can assume the root
            // exists.
            sRootFilePath = rootFilePath;
            if (!Directory.Exists(sRootFilePath))
            {
                Directory.CreateDirectory(sRootFilePath);
            }

            sRootFileLabel=rootLabel;
            if (string.IsNullOrEmpty(sRootFileLabel))
            {
                sRootFileLabel=Path.GetFileName(sRootFilePath);
            }

            // read the user colors only (system colors should be handled in the host and passed into the dll)
            string sysColor = UserSettings.ReadString("Notes", "Colors", string.Empty);
            // An empty saved value keeps the collection's built-in colours; the same rule applies
            // to writing instruments and flags below.
            if (sysColor != null && sysColor.Length > 0)
            {
                sColorCollection.Load(sysColor);
            }
			// Attached after loading, so anything raised during Load is not written back; from
			// then on every colour change rewrites the saved list.
			sColorCollection.ColorChanged += new ColorChangedEventHandler(GlobalColorCollection_ColorChanged);

            string sysWriters = UserSettings.ReadString("Notes", "WritingInstruments", string.Empty);
            if (sysWriters != null && sysWriters.Length > 0)
            {
                sWritingInstruments.Load(sysWriters);
            }

            string sysFlags = UserSettings.ReadString("Notes", "Flags", string.Empty);
            if (sysFlags != null && sysFlags.Length > 0)
            {
                sFlags.Load(sysFlags);
            }

            // Defaults to "mouse"; the stored string is matched case-insensitively.
            string stylusMode = UserSettings.ReadString("Notes", "StylusMode", "mouse");
            switch (stylusMode.ToLowerInvariant())
            {
                case "pen":
                    // Pen mode takes the first pen, so at least one pen must exist; the
                    // highlighter case likewise takes the first highlighter.
                    sStylusState.StylusMode = sWritingInstruments.Pens[0];
                    break;
                case "highlighter":
                    sStylusState.StylusMode = sWritingInstruments.Highlighters[0];
                    break;
                case "mouse":
                // Any unrecognised value falls back to mouse mode.
                default:
                    sStylusState.StylusMode = new MouseMode();
                    break;
            }
            // Attached after the initial mode is set, so restoring the saved mode does not write
            // it straight back.
            sStylusState.ModeChanged += new EventHandler(GlobalStylusState_ModeChanged);
        }

        internal static event EventHandler WritingInstrumentsChanged;
        internal static event EventHandler FlagsChanged;
        public static event PathCancelEventHandler NoteDeleting;
		/// <summary>
		/// Raises NoteDeleting with a null sender, since the class has no instance; the caller can
		/// read e.Cancel afterwards to learn whether any handler objected.
		/// </summary>
		public static void OnNoteDeleting(PathCancelEventArgs e)
		{
			if (NoteDeleting != null)
			{
				NoteDeleting(null, e);
			}
		}

        public static event PathHandledEventHandler CloseNote;
		/// <summary>
		/// Raises CloseNote with a null sender; a handler that takes over the closing sets
		/// e.Handled for the caller to check.
		/// </summary>
		public static void OnCloseNote(PathHandledEventArgs e)
		{
			if (CloseNote != null)
			{
				CloseNote(null, e);
			}
		}

		/// <summary>
		/// Saves the mode as the same strings Initialize reads, so the chosen mode survives a
		/// restart; a mode of any other type writes nothing.
		/// </summary>
		private static void GlobalStylusState_ModeChanged(object sender, EventArgs e)
		{
			if (sStylusState.StylusMode is MouseMode)
			{
				UserSettings.Write("Notes", "StylusMode", "mouse");
			}
			else if (sStylusState.StylusMode is PenMode)
			{
				UserSettings.Write("Notes", "StylusMode", "pen");
			}
			else if (sStylusState.StylusMode is HighlighterMode)
			{
				UserSettings.Write("Notes", "StylusMode", "highlighter");
			}
		}

		/// <summary>
		/// Saves the whole collection on each change, not just the colour that changed.
		/// </summary>
		private static void GlobalColorCollection_ColorChanged(object sender, ColorChangedEventArgs e)
		{
			UserSettings.Write("Notes", "Colors", sColorCollection.Save());
		}

		/// <summary>
		/// Code that edits the instruments calls this afterwards: it saves them to settings and
		/// then raises WritingInstrumentsChanged with a null sender; nothing here watches the
		/// collection itself.
		/// </summary>
		public static void OnWritingInstrumentsChanged()
		{
			UserSettings.Write("Notes", "WritingInstruments", sWritingInstruments.Save());
			if (WritingInstrumentsChanged != null)
			{
				WritingInstrumentsChanged(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Same pattern for flags: save first, then raise FlagsChanged with a null sender.
		/// </summary>
		public static void OnFlagsChanged()
		{
			UserSettings.Write("Notes", "Flags", sFlags.Save());
			if (FlagsChanged != null)
			{
				FlagsChanged(null, EventArgs.Empty);
			}
		}

		/*
		 * Property accessors
		 */

		/// <summary>
		/// Stationeries indexed by display name.
		/// </summary>
		/// <remarks>
		/// Must be internal so that NoteTemplateDialog can access it.
		/// </remarks>
        internal static Dictionary<string, Stationery> Stationeries
		{
			// Triggers the one-time load so callers never get a null dictionary.
			get
			{
				LoadStationeries();
				return sStationeries;
			}
		}

		/// <summary>
		/// Gets/sets the default stationery to use when creating new notes.
		/// </summary>
		public static string DefaultStationeryName
		{
			get
			{
				LoadStationeries();
				return sDefaultStationeryName;
			}
			// Names not in the dictionary are ignored, leaving both the current default and the
			// saved setting unchanged.
			set
			{
				LoadStationeries();
				if (sStationeries.ContainsKey(value))
				{
					sDefaultStationeryName = value;
					UserSettings.Write("Notes", "DefaultStationeryDisplayName", sDefaultStationeryName);
				}
			}
		}

		/// <summary>
		/// Loads stationeries from system files.
		/// </summary>
		/// <remarks>
		/// Called by NotePage when stationeries are accessed for the first time.
		/// </remarks>
		private static void LoadStationeries()
		{
			if (sStationeries == null)
			{
				sStationeries=new Dictionary<string, Stationery>();

				// Build standard stationeries.
				LoadStandardStationery();

				// Override system with user stationeries.
				LoadStationeryFromDisk();

				// Read only after stock and disk stationeries are loaded; if nothing is saved the
				// resource default stays.
				sDefaultStationeryName=UserSettings.ReadString("Notes", "DefaultStationeryDisplayName", sDefaultStationeryName);
			}
		}

		/// <summary>
		/// Re-reads the three disk locations over the existing dictionary, adding or replacing
		/// entries by display name and removing none; it relies on an earlier access having created
		/// the dictionary.
		/// </summary>
		public static void ReloadStationeries()
		{
			LoadStationeryFromDisk();
		}

		private static void LoadStandardStationery()
		{
			Stationery s;

			// Each stock type is keyed by its own display name, so Dictionary.Add throws if two
			// stock types ever share a name.
			s=Garviria.OnCourse.Ink.Stationery.CreateStockStationeryWithTitle(StationeryStockType.Blank, PAPER_WIDTH);
			sStationeries.Add(s.DisplayName, s);

			s=Garviria.OnCourse.Ink.Stationery.CreateStockStationeryWithTitle(StationeryStockType.Narrow, PAPER_WIDTH);
			sStationeries.Add(s.DisplayName, s);

			s=Garviria.OnCourse.Ink.Stationery.CreateStockStationeryWithTitle(StationeryStockType.College, PAPER_WIDTH);
			sStationeries.Add(s.DisplayName, s);

			s=Garviria.OnCourse.Ink.Stationery.CreateStockStationeryWithTitle(StationeryStockType.Standard, PAPER_WIDTH);
			sStationeries.Add(s.DisplayName, s);

			s=Garviria.OnCourse.Ink.Stationery.CreateStockStationeryWithTitle(StationeryStockType.Wide, PAPER_WIDTH);
			sStationeries.Add(s.DisplayName, s);

			s=Garviria.OnCourse.Ink.Stationery.CreateStockStationeryWithTitle(StationeryStockType.SmallGrid, PAPER_WIDTH);
			sStationeries.Add(s.DisplayName, s);

			s=Garviria.OnCourse.Ink.Stationery.CreateStockStationeryWithTitle(StationeryStockType.Grid, PAPER_WIDTH);
			sStationeries.Add(s.DisplayName, s);
		}

		/// <summary>
		/// Loads system stationeries that are installed in their respective directories.
		/// System Stationeries are those resources that are installed via Windows Installer with the product.
		/// User Stationeries are those resources that are installed manually to span a known user directory.
		/// </summary>
		private static void LoadStationeryFromDisk()
		{
			// Location 1: Load Stationeries from the "Stationeries" directory.
			string path=Assembly.GetExecutingAssembly().CodeBase;
			// Turns the assembly's CodeBase URI into a file path, then takes its folder and
			// appends the stationery subdirectory.
			path=new Uri(path).LocalPath;
			path=Path.GetDirectoryName(path);
            path=Path.Combine(path, Resources.StationerySubDirectory);

			// Order matters: the application folder loads first, then the Personal folder, then
			// the note root, so a later location's file replaces an earlier one with the same
			// display name.
			LoadStationeryFromDirectory(path);

			// Location 2: Load Stationeries from "My Stationeries"
            path=Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            path=Path.Combine(path, Resources.MyStationeryDirectory);

			LoadStationeryFromDirectory(path);

			// Location 3: Load Stationeries from "My Stationeries"
			path=Path.Combine(sRootFilePath, Resources.MyStationeryDirectory);

			LoadStationeryFromDirectory(path);
		}

		private static void LoadStationeryFromDirectory(string path)
		{
			// A missing directory is simply skipped.
			if (!Directory.Exists(path))
			{
				return;
			}

			foreach (string filename in Directory.GetFiles(path, "*.xml"))
			{
				if (Path.GetFileName(filename) == "Default.xml" || Path.GetFileName(filename) == "DefaultItem.xml")
				{
					continue;
				}

				try
				{
					// Each file is read on its own, so one malformed file only skips itself;
					// exceptions other than XmlException still leave the method.
					XmlTextReader textReader=new XmlTextReader(Path.Combine(path, filename));
					// No external resources such as DTDs are resolved while reading.
					textReader.XmlResolver=null;
					using (XmlReader reader=textReader)
					{
						reader.MoveToContent();

						// Load stationery found on disk.
						if (!reader.IsEmptyElement && reader.Name.ToLower(CultureInfo.InvariantCulture) == "stationery")
						{
							Stationery s=new Stationery();
							s.Load(reader);

							string key=Path.GetFileNameWithoutExtension(filename);

							// A stationery without a display name takes its file name, e.g.
							// Dots.xml becomes Dots.
							if (s.DisplayName == null || s.DisplayName.Length == 0)
							{
								s.DisplayName=Path.GetFileNameWithoutExtension(filename);
							}

							// Removing first lets the later file replace a stock or earlier-loaded
							// stationery instead of Add throwing on a duplicate key.
							if (sStationeries.ContainsKey(s.DisplayName))
							{
								sStationeries.Remove(s.DisplayName);
							}

							sStationeries.Add(s.DisplayName, s);
						}
					}
				}
				catch (XmlException)
				{
					// do nothing since we're only skipping non-stationery xml files.
				}
			}
		}

		/// <summary>
		/// This and the flag and colour properties after it are held in memory only; unlike the
		/// default font, font colour and zoom, they are not written to settings.
		/// </summary>
		public static string ExplorerTitle
		{
			get
			{
				return sExplorerTitle;
			}
			set
			{
				sExplorerTitle=value;
			}
		}

		/// <summary>
		/// Gets/sets whether notes will always be saved in the current note collection's root directory.
		/// </summary>
		public static bool LimitSaveToRoot
		{
			get
			{
				return sLimitSaveToRoot;
			}
			set
			{
				sLimitSaveToRoot=value;
			}
		}

		/// <summary>
		/// Gets/sets whether the active note will always be saved whenever navigating to a different note.
		/// </summary>
		/// <returns>False.</returns>
		public static bool AutoSaveOnNavigate
		{
			get
			{
				return sAutoSaveOnNavigate;
			}
			set
			{
				sAutoSaveOnNavigate=value;
			}
		}

		/// <summary>
		/// Current stylus state.
		/// </summary>
		public static StylusState StylusState
		{
			get
			{
				return sStylusState;
			}
		}

		public static WritingInstruments WritingInstruments
		{
			get
			{
				return sWritingInstruments;
			}
		}

		public static Flags Flags
		{
			get
			{
				return sFlags;
			}
		}

		/// <summary>
		/// Gets the available global color collection.
		/// </summary>
		public static ColorCollection ColorCollection
		{
			get
			{
				return sColorCollection;
			}
		}

		/// <summary>
		/// Gets the collection's root file directory.
		/// </summary>
		/// <value>
		/// The collection's root file directory.
		/// </value>
		public static string RootFilePath
		{
			get
			{
				return sRootFilePath;
			}
		}

		/// <summary>
		/// The background color of a ButtonEx control.
		/// </summary>
		/// <returns>System.Windows.Forms.SystemColors.Control.</returns>
		public static Color ButtonColor
		{
			get
			{
				return sButtonColor;
			}
			set
			{
				sButtonColor=value;
			}
		}

		/// <summary>
		/// The color of a highlighted/selected OnCourse6 tab.
		/// </summary>
		/// <returns>System.Drawing.Color.White.</returns>
		public static Color TabHighlightColor
		{
			get
			{
				return sTabHighlightColor;
			}
			set
			{
				sTabHighlightColor=value;
			}
		}

		/// <summary>
		/// The color of a highlighted OnCourse6 tab's text.
		/// </summary>
		/// <returns>System.Drawing.Color.Black.</returns>
		public static Color TabHighlightForeColor
		{
			get
			{
				return sTabHighlightForeColor;
			}
			set
			{
				sTabHighlightForeColor=value;
			}
		}

		/// <summary>
		/// The color of a "hot" (rollover) OnCourse6 tab.
		/// </summary>
		/// <returns>System.Drawing.Color.WhiteSmoke.</returns>
		public static Color TabHotColor
		{
			get
			{
				return sTabHotColor;
			}
			set
			{
				sTabHotColor=value;
			}
		}

		/// <summary>
		/// The text color of a "hot" (rollover) OnCourse6 tab.
		/// </summary>
		/// <returns>System.Drawing.Color.Black.</returns>
		public static Color TabHotForeColor
		{
			get
			{
				return sTabHotForeColor;
			}
			set
			{
				sTabHotForeColor=value;
			}
		}

		/// <summary>
		/// Provides the default font for note pages;
		/// </summary>
		/// <remarks>
		/// Only used for the OnCourse3 Classic "Format -> Defaults" feature.
		/// </remarks>
		public static Font DefaultNoteFont
		{
			// Built once from the saved name, size and style, which default to Tahoma, 10 and
			// Regular; the style first passes through Format.GetSafeFontStyle for the chosen
			// family.
			get
			{
				if (sDefaultFont == null)
				{
					string name=UserSettings.ReadString("Notes", "DefaultFontName", "Tahoma");
					float size=UserSettings.ReadSingle("Notes", "DefaultFontSize", 10.0f);
					FontStyle style=(FontStyle)Enum.Parse(typeof(FontStyle), UserSettings.ReadString("Notes", "DefaultFontStyle", FontStyle.Regular.ToString()));

					try
					{
						style=Format.GetSafeFontStyle(new FontFamily(name), style);
						sDefaultFont=new Font(name, size, style);
					}
					catch
					{
						// If the saved family cannot be used, Tahoma Regular is built instead,
						// keeping the saved size.
						name="Tahoma";
						style=FontStyle.Regular;
						style=Format.GetSafeFontStyle(new FontFamily(name), style);
						sDefaultFont=new Font(name, size, style);
					}
				}
				return sDefaultFont;
			}
			set
			{
				// Null is ignored. The previous font is disposed, so a Font obtained from an
				// earlier get must not be used after a new one is set.
				if (value != null)
				{
					if (sDefaultFont != null)
					{
						sDefaultFont.Dispose();
					}

					sDefaultFont=value;

					UserSettings.Write("Notes", "DefaultFontName", sDefaultFont.Name);
					UserSettings.Write("Notes", "DefaultFontSize", sDefaultFont.Size);
					UserSettings.Write("Notes", "DefaultFontStyle", sDefaultFont.Style.ToString());
				}
			}
		}

		/// <summary>
		/// Provides the default font color for text boxes.
		/// </summary>
		/// <returns>System.Drawing.SystemColors.WindowText.</returns>
		/// <remarks>
		/// Only used for the OnCourse3 Classic "Format -> Defaults" feature.
		/// </remarks>
		public static Color DefaultNoteFontColor
		{
			get
			{
				// Color.Empty doubles as the not-loaded marker; the colour is stored as an HTML
				// string through ColorTranslator, and a value that fails to parse leaves
				// WindowText.
				if (sDefaultFontColor == Color.Empty)
				{
					sDefaultFontColor=SystemColors.WindowText;
					try
					{
						sDefaultFontColor=ColorTranslator.FromHtml(UserSettings.ReadString("Notes", "DefaultFontColor", ColorTranslator.ToHtml(sDefaultFontColor)));
					}
					catch
					{
						// Don't worry if this fails.
					}
				}
				return sDefaultFontColor;
			}
			set
			{
				sDefaultFontColor=value;
				UserSettings.Write("Notes", "DefaultFontColor", ColorTranslator.ToHtml(sDefaultFontColor));
			}
		}

		/// <summary>
		/// Provides the default viewing magnification.
		/// </summary>
		/// <returns>ZoomOption.ActualSize.</returns>
		public static ZoomOption DefaultZoomOption
		{
			get
			{
				// The flag is set before parsing, so a bad saved value is not retried on every
				// read and the zoom stays ActualSize.
				if (!sZoomInitialized)
				{
					sDefaultZoom=ZoomOption.ActualSize;
					sZoomInitialized=true;

					try
					{
						sDefaultZoom=(ZoomOption)Enum.Parse(typeof(ZoomOption), UserSettings.ReadString("Notes", "DefaultZoom", sDefaultZoom.ToString()));
					}
					catch
					{
						// Don't worry if this fails.
					}
				}
				return sDefaultZoom;
			}
			set
			{
				sDefaultZoom=value;
				UserSettings.Write("Notes", "DefaultZoom", sDefaultZoom.ToString());
			}
		}

		/// <summary>
		/// Unlike the properties above, this one is not cached: each get and set goes straight to
		/// UserSettings.
		/// </summary>
		public static bool AutoCloseCaptureWindow
		{
			get
			{
				return UserSettings.ReadBool("Notes", "AutoCloseCaptureWindow", false);
			}
			set
			{
				UserSettings.Write("Notes", "AutoCloseCaptureWindow", value);
			}
		}

		/// <summary>
		/// Maps a note-type handler to the note scheme.
		/// </summary>
		/// <param name="type">The derived Garviria.OnCourse.Notes.NotePage class to map to note://.</param>
		public static void MapNoteHost(Type type)
		{
			// Only Control subclasses that implement an interface named INavTarget are mapped to
			// the note host; any other type is ignored without an error.
			if (type.IsSubclassOf(typeof(Control)) && type.GetInterface("INavTarget")!=null)
			{
				TabbedBrowser.MapHost("note", type);
			}
		}

		/// <summary>
		/// Creates a Uri for a new NotePage with the specified path.
		/// </summary>
		/// <param name="relativePath">The path relative to the note collection's root directory.</param>
		/// <returns>The Uri.</returns>
		/// <remarks>
		/// The Uri can be passed to TabbedBrwoser.Navigate to open the NotePage.
		/// </remarks>
		public static Uri CreateNoteUri(string relativePath)
		{
			UriBuilder uri=new UriBuilder();
			uri.Scheme=TabbedBrowser.Scheme;
			uri.Host="note";
			// Colons become pipes and backslashes become slashes so a Windows path fits a URI
			// path, e.g. C:\Notes\a.ant becomes C|/Notes/a.ant under host note.
			uri.Path=relativePath.Replace(':', '|').Replace('\\', '/');

			return uri.Uri;
		}

		/// <summary>
		/// Creates a Uri for a new NoteExplorer with the specified path.
		/// </summary>
		/// <param name="relativePath">The path relative to the note collection's root directory.</param>
		/// <returns>The Uri.</returns>
		/// <remarks>
		/// The Uri can be passed to TabbedBrwoser.Navigate to open the NoteExplorer.
		/// </remarks>
		public static Uri CreateNoteExplorerUri(string relativePath)
		{
			return TabbedBrowser.CreateUriFromType(typeof(NoteExplorer), relativePath);
		}

		/// <summary>
		/// Shows an open dialog and brings the chosen file into destinationFolder as a new .ant
		/// note, whose name GetUniqueName derives from the source name. Returns the new path, or an
		/// empty string if the user cancels, the copy fails or the progress dialog does not end
		/// with OK.
		/// </summary>
		public static string ImportNote(IWin32Window parent, string destinationFolder)
		{
			OpenFileDialog dlg=new OpenFileDialog();
			dlg.Title="Import Note";
			dlg.CheckFileExists=true;
			dlg.Filter=String.Format(CultureInfo.CurrentCulture, Resources.ImportNoteFilter, "*.ant", "*.jnt", "*.bmp", "*.gif", "*.png", "*.jpg", "*.wmf", "*.rtf", "*.txt");

			if (dlg.ShowDialog(parent) == DialogResult.OK)
			{
				string destFile=NoteExplorer.GetUniqueName(destinationFolder, Path.GetFileNameWithoutExtension(dlg.FileName), ".ant");
				string ext=Path.GetExtension(dlg.FileName).ToLowerInvariant();

				// A .ant file is already a note, so it is copied rather than converted.
				if (ext == ".ant")
				{
					if (DataFile.CopyFileOrFolder(dlg.FileName, destFile))
					{
						return destFile;
					}
				}
				else
				{
                    using (ProgressWorker worker = new ProgressWorker())
                    {
                        worker.Text = Resources.ImportProgressTitle;
                        worker.Worker = new DoWorkEventHandler(Import);
                        // FilterIndex is one-based, so subtracting one gives a zero-based filter
                        // position.
                        worker.Argument = new ImportParameters(dlg.FileName, destFile, dlg.FilterIndex - 1);
                        if (DialogResult.OK == worker.ShowDialog(parent))
                        {
                            return destFile;
                        }
                    }
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Scales converter progress into the first 80 percent of the bar, e.g. 50 becomes 40,
		/// leaving the rest for saving; Import reports 100 when it finishes. Always returns false.
		/// </summary>
		private static bool ProgressCallbackProc(int percent)
		{
			if (sWorker != null)
			{
				sWorker.ReportProgress((int)(percent * 0.8));
			}
			return false;
		}

		private static void Import(object sender, DoWorkEventArgs e)
		{
			// Runs on the worker thread, so the culture is set there before any resource strings
			// are formatted.
			I18N.SetThreadCulture();

			// Stored in the shared field so ProgressCallbackProc reports through this same worker.
			sWorker=sender as BackgroundWorker;
			try
			{
				Document doc=null;
				ProgressCallback progress=new ProgressCallback(ProgressCallbackProc);

				ImportParameters importParams=e.Argument as ImportParameters;
				string sourceFile=importParams.Filename;
				int type=importParams.Type;
				string destFile=importParams.DestFile;

				using (FileStream fs=new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// The converter is chosen by the source extension; each case first reports 10
					// percent with a message naming the file, and an extension with no case leaves
					// doc null.
					switch (Path.GetExtension(sourceFile).ToLowerInvariant())
					{
						case ".jnt":
							sWorker.ReportProgress(10, string.Format(CultureInfo.CurrentCulture, Resources.ImportJournalProgress, Path.GetFileName(sourceFile)));
							doc=Journal.ImportScribble(fs, progress);
							break;
						case ".isf":
							sWorker.ReportProgress(10, string.Format(CultureInfo.CurrentCulture, Resources.ImportIsfProgress, Path.GetFileName(sourceFile)));
							// ISF and image imports start from an empty document with one page and
							// fill that page.
							doc=new Document();
							doc.Pages.Add(new Page(doc));
							Isf.ImportPage(doc.Pages[0], fs, progress);
							break;
						case ".bmp":
						case ".gif":
						case ".png":
						case ".jpg":
						case ".wmf":
							sWorker.ReportProgress(10, string.Format(CultureInfo.CurrentCulture, Resources.ImportImageProgress, Path.GetFileName(sourceFile)));
							doc=new Document();
							doc.Pages.Add(new Page(doc));
							Ink.Converters.Image.ImportPage(doc.Pages[0], fs, progress);
							break;
						case ".rtf":
							sWorker.ReportProgress(10, string.Format(CultureInfo.CurrentCulture, Resources.ImportRtfProgress, Path.GetFileName(sourceFile)));
							doc=RichText.ImportScribble(fs, new Size(18850, 25000), progress);
							break;
						case ".txt":
							sWorker.ReportProgress(10, string.Format(CultureInfo.CurrentCulture, Resources.ImportTextProgress, Path.GetFileName(sourceFile)));
							doc=PlainText.ImportScribble(fs, new Size(18850, 25000), progress);
							break;
                        case ".spl":
                            sWorker.ReportProgress(10, string.Format(CultureInfo.CurrentCulture, Resources.ImportPrintJobProgress,
                                Path.GetFileName(sourceFile)));
                            doc = PrintJob.ImportScribble(fs, progress);
                            break;
					}
					// The source is closed before saving, so it is no longer held open while the
					// note is written.
					fs.Close();

					// Save the new file.
					if (!sWorker.CancellationPending)
					{
						if (doc == null)
						{
							sWorker.CancelAsync();
						}
						else
						{
							doc.Save(destFile, true);
						}
					}
					// Sent whether or not the save happened.
					sWorker.ReportProgress(100);
				}
			}
			catch (Exception ex)
			{
				// Any failure is written to debug output and turned into a cancellation request
				// rather than being thrown to the dialog.
				Debug.WriteLine(ex.ToString());
				sWorker.CancelAsync();
			}
			finally
			{
				// Cleared in every case so later callbacks report to no worker.
				sWorker=null;
			}
		}

		/// <summary>
		/// Private class to hold parameters when an active note is being imported.
		/// </summary>
		private class ImportParameters
		{
			private string		fFilename;
			private string		fDestFile;
			private int			fType;

			public ImportParameters(string filename, string destFile, int type)
			{
				fFilename=filename;
				fDestFile=destFile;
				fType=type;
			}

			public string Filename
			{
				get
				{
					return fFilename;
				}
			}

			public string DestFile
			{
				get
				{
					return fDestFile;
				}
			}

			public int Type
			{
				get
				{
					return fType;
				}
			}
		}
	}
}
