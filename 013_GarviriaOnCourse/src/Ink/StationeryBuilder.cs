/*
 * A page for making stationery: the properties of a stationery (background, lines, margins,
 * title) in a property grid beside a live preview of the page it gives, started from a stock
 * design, and saved to a stationery file that can then be chosen for notes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink
{
	/// <summary>
	/// Edits a stationery in a property grid on a left panel while the rest of the control paints a
	/// live preview of it. Picking a stock type in the drop-down replaces the edited object with a
	/// new stock stationery and points the grid at it. A property change, a stock change or a
	/// refresh invalidates the preview, whose paint handler hands the current object to one shared
	/// renderer. Save writes the current object to a file the user picks. As a navigation target it
	/// keeps its host and location and reports the stationery's display name as its title.
	/// </summary>
	public class StationeryBuilder : UserControl, INavTarget
	{
		private INavHost fHost;
		private Uri fLocationUri = new Uri("x-page://stationerybuilder/");
		/// <summary>
		/// Starts as the standard stock design, which matches the item the drop-down selects in the
		/// constructor.
		/// </summary>
		private Stationery fStationery = Stationery.CreateStockStationery(StationeryStockType.Standard);
		private StationeryRenderer fRenderer = new StationeryRenderer();
		private PropertyGrid fProperties;
		private Panel fPreview;
		private ComboBox fStock;
		private Button fSave;

		public StationeryBuilder()
		{
			fStock = new ComboBox();
			fStock.DropDownStyle = ComboBoxStyle.DropDownList;
			fStock.Items.AddRange(Enum.GetNames(typeof(StationeryStockType)));
			// This is set before the handler is attached below, so it does not rebuild the
			// stationery made in the field initializer.
			fStock.SelectedItem = StationeryStockType.Standard.ToString();
			fStock.SelectedIndexChanged += new EventHandler(Stock_SelectedIndexChanged);
			fStock.Dock = DockStyle.Top;
			fSave = new Button();
			fSave.Text = "Save...";
			fSave.Dock = DockStyle.Bottom;
			fSave.Click += new EventHandler(Save_Click);
			fProperties = new PropertyGrid();
			fProperties.Dock = DockStyle.Fill;
			fProperties.SelectedObject = fStationery;
			fProperties.PropertyValueChanged += new PropertyValueChangedEventHandler(Properties_PropertyValueChanged);
			Panel side = new Panel();
			side.Dock = DockStyle.Left;
			side.Width = 280;
			// Docked controls are laid out from the last one added backwards, so the grid, added
			// first, fills whatever the top drop-down and the bottom button leave.
			side.Controls.Add(fProperties);
			side.Controls.Add(fStock);
			side.Controls.Add(fSave);
			fPreview = new Panel();
			fPreview.Dock = DockStyle.Fill;
			fPreview.BackColor = Color.White;
			fPreview.Paint += new PaintEventHandler(Preview_Paint);
			// The preview is added before the side panel, so the left-docked panel takes its width
			// first and the preview fills the rest.
			Controls.Add(fPreview);
			Controls.Add(side);
		}

		public Stationery Stationery
		{
			get { return fStationery; }
		}

		private void Stock_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The items are the enum's names, so parsing the selected one succeeds; edits made to
			// the previous stationery are dropped with it.
			fStationery = Stationery.CreateStockStationery((StationeryStockType)Enum.Parse(typeof(StationeryStockType), (string)fStock.SelectedItem));
			fProperties.SelectedObject = fStationery;
			fPreview.Invalidate();
		}

		private void Properties_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			fPreview.Invalidate();
		}

		/// <summary>Draws the stationery at actual size (ink units to pixels).</summary>
		private void Preview_Paint(object sender, PaintEventArgs e)
		{
			Graphics graphics = e.Graphics;
			graphics.PageUnit = GraphicsUnit.Pixel;
			// Ink units are HIMETRIC, 2540 to the inch. At 96 dpi the scale is 96/2540, so 2540
			// units draw as 96 pixels.
			graphics.ScaleTransform(graphics.DpiX / 2540f, graphics.DpiY / 2540f);
			// The panel's pixel size is turned back into ink units; for example, 960 pixels at 96
			// dpi give 25400 units.
			Size extent = new Size((int)(fPreview.Width * 2540f / graphics.DpiX), (int)(fPreview.Height * 2540f / graphics.DpiY));
			fRenderer.Stationery = fStationery;
			fRenderer.RenderTitle = true;
			fRenderer.TitleDate = DateTime.Now;
			fRenderer.Draw(graphics, new Rectangle(Point.Empty, extent), extent);
		}

		private void Save_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.DefaultExt = "xml";
				dialog.Filter = "Stationery (*.xml)|*.xml";
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					// FileMode.Create replaces an existing file of that name.
					using (FileStream stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
					{
						fStationery.Save(stream);
					}
				}
			}
		}

		#region INavTarget members
		public string Title
		{
			get { return fStationery.DisplayName ?? string.Empty; }
		}

		public Image Image
		{
			get { return null; }
		}

		public Uri LocationUri
		{
			get { return fLocationUri; }
		}

		public void Initialize(INavHost navHost)
		{
			fHost = navHost;
		}

		public bool CanNavigateAway()
		{
			return true;
		}

		public void Navigate(Uri uri, NavigationArgs args)
		{
			// The host, if Initialize gave one, is told the new title and location.
			fLocationUri = uri;
			if (fHost != null)
			{
				fHost.TitleChange(Title);
				fHost.LocationUriChange(uri);
			}
		}

		public void PerformRefresh()
		{
			fPreview.Invalidate();
		}

		public string Find(string targetName)
		{
			return null;
		}

		public object GetState()
		{
			return null;
		}
		#endregion
	}
}
