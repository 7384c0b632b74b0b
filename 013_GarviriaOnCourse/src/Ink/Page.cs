/*
 * Holds one notebook page: its ink, split into recognised ink elements and drawn elements, plus
 * web parts, an optional binder image and stationery. The ink lives in an InkIds object that
 * Reconstitute builds lazily from the elements, so code should reach it through the InkIds or Ink
 * properties rather than the field. Stroke changes are passed to the owning Document together with
 * the page's AnalysisInfo, and they mark the page as needing analysis until UpdateRecognition
 * replaces the ink elements. UpdateSize takes the largest extent of ink, drawings, stationery, web
 * parts and binder. Load and Save read and write a page element with attributes and binder, web
 * and elements children, and most members lock on the owning Document.
 */
namespace Garviria.OnCourse.Ink {
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.Drawing;
    using System.Globalization;
	using System.Xml;
	using Microsoft.Ink;

	/// <summary>
	/// Garviria ink page.
	/// </summary>
	public class Page : IComparable {

		/// <summary>
		/// Document for this page.
		/// </summary>
		Document fDocument;

		/// <summary>
		/// Null until Reconstitute or the Ink setter fills it, which is why reads go through the
		/// InkIds property; Factory hands this field to ink elements while loading, before it is
		/// filled.
		/// </summary>
		InkIds fDoNotUseDirectlyInkIds;

		/// <summary>
		/// Collection of ink only elements contained within the page. 
		/// </summary>
		Elements fInkElements;

		/// <summary>
		/// Collection of drawing/ink mixed elements contained within the page.
		/// </summary>
		Elements fDrawElements;

		/// <summary>
		/// Page stationery.
		/// </summary>
		Stationery fStationery;

		/// <summary>
		/// Actual size of non-spacious page.
		/// </summary>
		Size fSize = Size.Empty;

		/// <summary>
		/// Size of ink element on non-spacious page.
		/// </summary>
		Size fInkSize = Size.Empty;

		/// <summary>
		/// Binder for spacious pages.
		/// </summary>
		IBinder fIBinder;

		/// <summary>
		/// Zero means no stored binder; a non-zero id is resolved through the Document only when
		/// IBinder is read and no direct binder is set.
		/// </summary>
		int fBinderId = 0;

		/// <summary>
		/// The web parts of the page.
		/// </summary>
		WebParts fWebParts;

		/// <summary>
		/// Flag to indicate whether this page is in "active" mode, can accept dropped Web parts
		/// </summary>
		bool fActiveContentMode;

		/// <summary>
		/// Size of paged drawing elements.
		/// </summary>
		Size fWrapSize = Size.Empty;

		/// <summary>
		/// Analysis Needed
		/// </summary>
		bool fAnalysisNeeded = false;

		/// <summary>
		/// AnalysisInfo for this page.
		/// </summary>
		AnalysisInfo fAnalysis;

		/// <summary>
		/// Delegate bound to Reconstitute, created once in the constructor and handed to every ink
		/// element that Factory loads.
		/// </summary>
		ReconstituteHandler fReconstitute;

		/// <summary>
		/// Create a page.
		/// </summary>
		/// <param name="document">Owning document</param>
		public Page(Document document) :
			this(document, new Stationery(), 0, 0, new Elements(document, typeof(InkElement)), new Elements(document, typeof(DrawElement))) {
		}
        
		/// <summary>
		/// Create a page.
		/// </summary>
		/// <param name="document">Owning document</param>
		/// <param name="stationery">Page stationery.</param>
		public Page(Document document, Stationery stationery) :
            this(document, stationery, stationery.MinWidth, stationery.MinHeight, new Elements(document, typeof(InkElement)), new Elements(document, typeof(DrawElement))) {
		}

		/// <summary>
		/// Create a page.
		/// </summary>
		/// <param name="document">Owning document.</param>
		/// <param name="stationery">Page stationery.</param>
		/// <param name="width">Page width.</param>
		/// <param name="height">Page height.</param>
        Page(Document document, Stationery stationery, int width, int height, Elements inkElements, Elements drawElements) {
			// Size starts at the given width and height; the one-argument constructor passes 0 by
			// 0, and the stationery constructor passes the stationery minimum, until UpdateSize or
			// Load changes it.
			fDocument = document;
			fInkElements = inkElements;
			fDrawElements = drawElements;
			// The ink stays unbuilt here; the first InkIds access builds it from whatever elements
			// exist by then.
			fDoNotUseDirectlyInkIds = null;
			fStationery = stationery;
			fSize = new Size(width, height);
			fWebParts = new WebParts();
            fAnalysis = null;
            fReconstitute = new ReconstituteHandler(Reconstitute);
        }

		/// <summary>
		/// Owning document.
		/// </summary>
		public Document Document {
			get { return fDocument; }
		}

        public Elements InkElements {
			get { return fInkElements; }
		}

		public Elements DrawElements {
			get { return fDrawElements; }
		}

		public InkIds InkIds {
			get {
				// Reconstitute runs first, so this getter never returns null, even on a page that
				// has just been loaded.
				lock(fDocument) {
					Reconstitute();
					return fDoNotUseDirectlyInkIds;
				}
			}
		}

		/// <summary>
		/// Page ink contents.
		/// </summary>
		public Microsoft.Ink.Ink Ink {
			get { 
				lock(fDocument) {
					return this.InkIds.Ink;
				}
			}
			set {
				lock(fDocument) {
					if(value == null)
						throw new ArgumentNullException();
					// Replacing the ink discards both element lists and the old analysis, because
					// their stroke references belong to the previous ink.
					fDoNotUseDirectlyInkIds = new InkIds(value);
					fDrawElements.Clear();
					fInkElements.Clear();
					fAnalysis = new AnalysisInfo(this, fDoNotUseDirectlyInkIds);
					// Every stroke of the new ink is reported as moved, so the Document
					// re-examines the whole page and fAnalysisNeeded becomes true.
					StrokesMoved(fDoNotUseDirectlyInkIds.Ink.Strokes);
				}
			}
		}

		/// <summary>
		/// Page stationery.
		/// </summary>
		public Stationery Stationery {
			get { 
				lock(this) {
					return fStationery;
				}
			}
			set {
				if(value == null)
					throw new ArgumentNullException();
				lock(fDocument) lock(this) {
					fStationery = value;
					// Existing strokes are reported again because the stationery minimum size
					// passed to the Document has changed; the size is then recomputed and the
					// Document told of the switch.
					if(this.InkIds.Ink.Strokes.Count > 0)
						StrokesMoved(this.InkIds.Ink.Strokes);
					UpdateSize();
					this.Document.StationeryChange(this);
				}
			}
		}

		/// <summary>
		/// Optional binder for spacious page.
		/// </summary>
		public IBinder IBinder {
			get {
				lock(this) {
					// The stored id is looked up on every read and is not cached in fIBinder, so
					// Save can still tell a stored binder from a direct one.
					if(fIBinder == null && fBinderId != 0)
						return fDocument.GetBinder(fBinderId);
					return fIBinder;
				}
			}
			set {
				lock(this) {
					fIBinder = value;
					// Setting a direct binder drops any stored id, so the two never hold values at
					// the same time after this setter.
					fBinderId = 0;
					UpdateSize();
				}
			}
		}

		public int BinderId {
			get {
				lock(this) {
					return fBinderId;
				}
			}
			set {
				lock(this) {
					fBinderId = value;
				}
			}
		}

		/// <summary>
		/// Web content of page.
		/// </summary>
		public WebParts WebParts {
			get {
				lock(this) {
					return fWebParts;
				}
			}
			set {
				if(value == null)
					throw new ArgumentNullException();
				lock(this) {
					fWebParts = value;
					// New web parts can widen or heighten the page, so the size is recomputed at
					// once.
					UpdateSize();
				}
			}
		}

		/// <summary>
		/// Size of ink contents.
		/// </summary>
		internal Size InkSize {
			get {
				lock(fDocument) {
					return fInkSize;
				}
			}
			set {
				lock(fDocument) {
					fInkSize = value;
				}
			}
		}

		/// <summary>
		/// Width of ink element.
		/// </summary>
		internal int InkWidth {
			get {
				lock(fDocument) {
					return fInkSize.Width;
				}
			}
			set {
				lock(fDocument) {
					fInkSize.Width = value;
				}
			}
		}

		/// <summary>
		/// Height of ink element.
		/// </summary>
		internal int InkHeight {
			get {
				lock(fDocument) {
					return fInkSize.Height;
				}
			}
			set {
				lock(fDocument) {
					fInkSize.Height = value;
				}
			}
		}

		/// <summary>
		/// Page size.
		/// </summary>
		public Size Size {
			get {
				lock(fDocument) {
					return fSize;
				}
			}
			set {
				lock(fDocument) {
					fSize = value;
				}
			}
		}

		/// <summary>
		/// Page width.
		/// </summary>
		public int Width {
			get {
				lock(fDocument) {
					return fSize.Width;
				}
			}
			set {
				lock(fDocument) {
					fSize.Width = value;
				}
			}
		}

		/// <summary>
		/// Page height.
		/// </summary>
		public int Height {
			get {
				lock(fDocument) {
					return fSize.Height;
				}
			}
			set {
				lock(fDocument) {
					fSize.Height = value;
				}
			}
		}


		/// <summary>
		/// Is this page totally empty?
		/// </summary>
		public bool IsEmpty {
			get {
				lock(fDocument) {
					// Only strokes and draw elements count; web parts and a binder do not stop a
					// page from being empty. Reading Ink here builds the ink if it is missing.
					return(((this.Ink.Strokes == null) || (this.Ink.Strokes.Count == 0))	&& (fDrawElements.Count == 0));
				}
			}
		}

		/// <summary>
		/// Display Web parts and Drop zone.
		/// </summary>
		public bool ActiveContentMode {
			get {
				lock(fDocument) {
					return fActiveContentMode;
				}
			}
			set {
				lock(fDocument) {
					fActiveContentMode = value;
				}
			}
		}

		/// <summary>
		/// Size of paged elements on the page.
		/// </summary>
		internal Size WrapSize {
			get {
				lock(fDocument) {
					return fWrapSize;
				}
			}
			set {
				lock(fDocument) {
					fWrapSize = value;
				}
			}
		}

		internal bool AnalysisNeeded {
			get { return fAnalysisNeeded; }
		}

		internal void StartBackgroundAnalysis() {
			// Does nothing unless a stroke change or a load has flagged the page.
			if(fAnalysisNeeded) {
				// Gathers the strokes of every ink element into one collection of the page ink and
				// reports them as moved, which hands the whole recognised content back to the
				// Document.
				Microsoft.Ink.Strokes strokes = this.Ink.CreateStrokes();
				foreach(InkElement element in fInkElements) {
					strokes.Add(element.GetStrokes());
				}
				StrokesMoved(strokes);
			}
		}

		/// <summary>
		/// Returns the bounding box surrounding the ink strokes and 
		/// the draw elements on the page.
		/// </summary>
		/// <returns>Bounding box of page ink elements and draw elements.</returns>
		public Rectangle GetBoundingBox() {
			// The ink box is widened by each draw element's box, so the result covers both layers
			// even when the ink is empty.
			Rectangle rect = this.Ink.GetBoundingBox();
			foreach(DrawElement element in fDrawElements) {
				rect = Rectangle.Union(rect, element.BoundingBox);
			}
			return(rect);
		}

		/// <summary>
		/// Strokes were added to the page.
		/// </summary>
		public void StrokesAdded(Microsoft.Ink.Strokes strokes) {
			lock(fDocument) {
				if(strokes != null) {
					// Reconstitute makes sure fAnalysis exists before it is passed to the
					// Document.
					Reconstitute();
					fDocument.StrokesAdded(fAnalysis, strokes, fStationery.MinSize);
					// Stays true until UpdateRecognition stores new ink elements, and it makes
					// Save write the ink as a single drawing element.
					fAnalysisNeeded = true;
				}
			}
		}

		/// <summary>
		/// Strokes will be deleted from the page.
		/// </summary>
		public void StrokesDeleting(Microsoft.Ink.Strokes strokes) {
			lock(fDocument) {
				if(strokes != null) {
					Reconstitute();
					fDocument.StrokesDeleting(fAnalysis, strokes, fStationery.MinSize);
					fAnalysisNeeded = true;
				}
			}
		}

		/// <summary>
		/// Reports strokes whose position has changed; the Ink setter, the Stationery setter and
		/// StartBackgroundAnalysis also use it to ask for a full recheck.
		/// </summary>
		public void StrokesMoved(Microsoft.Ink.Strokes strokes) {
			lock(fDocument) {
				if(strokes != null) {
					Reconstitute();
					fDocument.StrokesMoved(fAnalysis, strokes, fStationery.MinSize);
					fAnalysisNeeded = true;
				}
			}
		}

		/// <summary>
		/// Recomputes the page size as the largest extent of all content. For example, ink reaching
		/// x 500, a shape reaching x 700, stationery minimum 600 and no web parts or binder give a
		/// width of 700.
		/// </summary>
		public void UpdateSize() {
			lock(this.Document) {
				if((this.Ink.Strokes != null) && (this.Ink.Strokes.Count > 0)) {
					// Only the right and bottom edges are kept, so the page always grows from the
					// origin; with no strokes the last stored ink extent is reused.
					Rectangle rect = this.Ink.Strokes.GetBoundingBox();
					InkWidth = rect.Right;
					InkHeight = rect.Bottom;
				}
				int width = InkWidth;
				int height = InkHeight;
				foreach(DrawElement element in fDrawElements) {
                    width = Math.Max(width, element.BoundingBox.Right);
                    height = Math.Max(height, element.BoundingBox.Bottom);
				}
				width = Math.Max(width, fStationery.MinWidth);
				height = Math.Max(height, fStationery.MinHeight);
				width = Math.Max(width, fWebParts.Width);
				height = Math.Max(height, fWebParts.Height);
				// IBinder may resolve a stored id through the Document here.
				if(this.IBinder != null) {
					width = Math.Max(width, this.IBinder.Width);
					height = Math.Max(height, this.IBinder.Height);
				}
				// The Document is notified only when a dimension actually changes, so repeated
				// calls with the same content cause no updates.
				if((width != Width) || (height != Height)) {
					Width = width;
					Height = height;
					this.Document.UpdateSize(this);				
				}
			}
		}

		/// <summary>
		/// Load page from stream.
		/// </summary>
		/// <param name="xml">xml stream.</param>
		public void Load(XmlReader xml, ArrayList stationeries) {
			// Reads the attributes of the current page element first; unknown attributes are
			// ignored, and the stationery attribute is an index into the list that Save wrote
			// from.
			lock(fDocument) {
				while(xml.MoveToNextAttribute()) {
					switch(xml.Name) {
					case "stationery":
						fStationery = (stationeries[Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture)] as Stationery);
						break;
					case "width":
						fSize.Width = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
						break;
					case "height":
						fSize.Height = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
						break;
					case "activeContentMode":
						fActiveContentMode = Convert.ToBoolean(xml.Value, CultureInfo.InvariantCulture);
						break;
					case "analysisNeeded":
						fAnalysisNeeded = Convert.ToBoolean(xml.Value, CultureInfo.InvariantCulture);
						break;
					case "binderId":
						fBinderId = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
						break;
					}
				}
				// Returns from the attributes to the element so that IsEmptyElement and Read apply
				// to the page element itself.
				xml.MoveToElement();

				// Web settings and parts collect here and become fWebParts only after the whole
				// page is read; a page with no web element therefore still gets a builder's
				// default WebParts.
				WebPartsBuilder webPartsBuilder = new WebPartsBuilder();

				if (!xml.IsEmptyElement) {
					xml.Read();

					// Loops over the children until the closing page tag; text, whitespace and
					// other non-element nodes are skipped.
					while (xml.NodeType != XmlNodeType.EndElement) {
						if (xml.NodeType != XmlNodeType.Element) {
							xml.Skip();
							continue;
						}
						switch (xml.Name) {
							case "binder":
							{
								// Only a binder of type emf with content is parsed, by
								// EmfImage.FromXml; any other binder element is skipped whole.
								bool _empty = true;
								if (xml.MoveToAttribute("type") && xml.Value == "emf") {
									_empty = xml.IsEmptyElement;
								}
								if (!_empty) {
									 xml.Read();
									 xml.MoveToContent();
									 fIBinder = EmfImage.FromXml(xml);
									 xml.Skip();
								}
								xml.Skip();
								break;
							}
							case "web":
							{
								// Reads the size and swizzled flag from the web element's
								// attributes before reading its parts.
								while(xml.MoveToNextAttribute()) {
									switch(xml.Name) {
									case "width":
										webPartsBuilder.Width = int.Parse(xml.Value, CultureInfo.InvariantCulture);
										break;
									case "height":
										webPartsBuilder.Height = int.Parse(xml.Value, CultureInfo.InvariantCulture);
										break;
									case "swizzled":
										webPartsBuilder.Swizzled = bool.Parse(xml.Value);
										break;
									}
								}
								xml.MoveToElement();
								if(!xml.IsEmptyElement) {
									xml.Read();
									while(xml.NodeType != XmlNodeType.EndElement) {
										// Each non-empty part element gives its attributes and its
										// text content to a WebPart; empty parts and any other
										// nodes are skipped.
										if(xml.NodeType == XmlNodeType.Element && xml.Name == "part" && !xml.IsEmptyElement) {
											string contentType = null;
											string encoding = null;
											string location = null;
											while(xml.MoveToNextAttribute()) {
												switch(xml.Name) {
												case "content-type":
													contentType = xml.Value;
													break;
												case "content-transfer-encoding":
													encoding = xml.Value;
													break;
												case "content-location":
													location = xml.Value;
													break;
												}
											}
											xml.MoveToElement();
											xml.Read();
											string data = xml.ReadString();
											// Steps past the closing part tag so that the loop
											// resumes on the next sibling.
											xml.Read(); // end <part>
											webPartsBuilder.Add(new WebPart(data, contentType, encoding, location));
										} else {
											xml.Skip();
										}
									}
								}
								// Consumes the closing web tag, or the empty web element itself.
								xml.Read(); // end <web>

								break;
							}
							case "elements":
							{
								if(!xml.IsEmptyElement) {
									xml.Read();
									while(xml.NodeType != XmlNodeType.EndElement) {
										if(xml.NodeType == XmlNodeType.Element) {
											// Factory returns null for an element it cannot read,
											// and such an element is dropped; the rest are sorted
											// by type into the ink list or the draw list.
											Element element = Factory(xml);
											if(element != null) {
												if (element is InkElement) {
													fInkElements.Add(element);
												} else {
													fDrawElements.Add(element);
												}
											}
										} else {
											xml.Skip();
										}
									}
								}
								xml.Read();
								break;
							}
							default:
							{
								xml.Skip();
								break;
							}
						}
					}
				}

				// Moves past the closing page tag, or the empty page element, so the caller's
				// reader sits after this page.
				xml.Read();

				fWebParts = webPartsBuilder.ToWebParts();
			}
		}

		public void Save(XmlWriter xml, ArrayList stationeries) {
			Save(xml, stationeries, false);
		}

		/// <summary>
		/// With useBinderStore true, a binder known only by id is written as a binderId attribute;
		/// otherwise it is looked up and embedded as an emf binder element.
		/// </summary>
		internal void Save(XmlWriter xml, ArrayList stationeries, bool useBinderStore) {
			lock(fDocument) {
				bool updatedRecognition = false;
				InkDrawingElement updatedSpaceholder = null;
				Size size = Size;

				// update analysis if necessary...
				if(fAnalysisNeeded) {
					updatedRecognition = true;
					Microsoft.Ink.Strokes strokes = this.Ink.Strokes;
					foreach(DrawElement drawElement in fDrawElements) {
						if(drawElement is GroupElement) {
							strokes.Remove(((GroupElement)drawElement).GetStrokes(true));
						}
					}
					if(strokes.Count > 0) {
						Rectangle bounds = strokes.GetBoundingBox();
						updatedSpaceholder = new InkDrawingElement(fDocument, bounds, this.InkIds.CreateStrokeIds(strokes));
						size.Width = Math.Max(Width, bounds.Right);
						size.Height = Math.Max(Height, bounds.Bottom);
					}
				}
				xml.WriteStartElement("page");
				// Stationery is stored by its index in the shared list that Load reads back from.
				xml.WriteAttributeString("stationery", stationeries.IndexOf(fStationery).ToString(CultureInfo.InvariantCulture));
				xml.WriteAttributeString("width", size.Width.ToString(CultureInfo.InvariantCulture));
				xml.WriteAttributeString("height", size.Height.ToString(CultureInfo.InvariantCulture));
				if(fActiveContentMode)
					xml.WriteAttributeString("activeContentMode", fActiveContentMode.ToString(CultureInfo.InvariantCulture));
				// Written only when true, so Load leaves the flag at its default false when the
				// attribute is absent.
				if(fAnalysisNeeded)
					xml.WriteAttributeString("analysisNeeded", fAnalysisNeeded.ToString(CultureInfo.InvariantCulture));
				

				IBinder binder = null;
				// The binderId attribute has to be written here, before any child element is
				// started, because an XmlWriter can no longer add attributes to page after that.
				if(fBinderId != 0 && fIBinder == null) {
					if(useBinderStore) {
						xml.WriteAttributeString("binderId", fBinderId.ToString(CultureInfo.InvariantCulture));
					} else {
						binder = fDocument.GetBinder(fBinderId);
					}
				}
				if(fIBinder != null)
					binder = fIBinder;
				if(binder != null) {
					// Only an EmfImage binder is written; Load reads nothing else back.
					if(binder is EmfImage) {
						xml.WriteStartElement("binder");
						xml.WriteAttributeString("type", "emf");
						(binder as EmfImage).Save(xml);
						xml.WriteEndElement();
					}
				}
				// The web element is left out only when there are no parts and both sizes are
				// zero.
				if(fWebParts.Count > 0 || fWebParts.Width != 0 || fWebParts.Height != 0) {
					xml.WriteStartElement("web");
					xml.WriteAttributeString("width", fWebParts.Width.ToString(CultureInfo.InvariantCulture));
					xml.WriteAttributeString("height", fWebParts.Height.ToString(CultureInfo.InvariantCulture));
					xml.WriteAttributeString("swizzled", fWebParts.Swizzled.ToString(CultureInfo.InvariantCulture));
					foreach(WebPart webPart in fWebParts) {
						xml.WriteStartElement("part");
						if(webPart.ContentType != null && webPart.ContentType.Length > 0)
							xml.WriteAttributeString("content-type", webPart.ContentType);
						if(webPart.ContentTransferEncoding != null && webPart.ContentTransferEncoding.Length > 0)
							xml.WriteAttributeString("content-transfer-encoding", webPart.ContentTransferEncoding);
						if(webPart.Location != null && webPart.Location.Length > 0)
							xml.WriteAttributeString("content-location", webPart.Location);
						xml.WriteString(webPart.Data); // use WriteString to encode XML element value
						xml.WriteEndElement();
					}
					xml.WriteEndElement();
				}
				xml.WriteStartElement("elements");

				// The single ink drawing built above replaces the recognised ink elements; if no
				// free strokes remained, no ink element is written at all.
				if(updatedRecognition) {
					if(updatedSpaceholder != null) {
						updatedSpaceholder.Save(xml);
					}
				} else {
					foreach(Element element in fInkElements) {
						element.Save(xml);
					}
				}
				// Draw elements are written after ink elements, and Load sorts them back into
				// their lists by type.
				foreach(Element element in fDrawElements) {
					element.Save(xml);
				}
				xml.WriteEndElement(); // elements
				xml.WriteEndElement(); // page
			}
		}
		/// <summary>
		/// Get a list of DrawElements in a rectangle whose area of intersection 
		/// is greater than the given percentage. 
		/// </summary>
		/// <param name="rectangle"></param>
		/// <param name="percent"></param>
		/// <returns></returns>
		public DrawElement[] DrawElementsInRectangle(Rectangle rectangle, float percent) {
			ArrayList list = new ArrayList();
			foreach(DrawElement element in fDrawElements) {
				if(element.BoundingBox.IntersectsWith(rectangle)) {
					Rectangle intersect = Rectangle.Intersect(element.BoundingBox, rectangle);
					float areaCovered = ((float)((intersect.Width*intersect.Height) / (float)(element.BoundingBox.Width*element.BoundingBox.Height)))*100f;
					if(areaCovered >= percent) {
						list.Add(element);
					}
				}
			}
			return((DrawElement[])list.ToArray(typeof(DrawElement)));
		}

		/// <summary>
		/// Return draw element at the given point.
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		public DrawElement DrawElementHitTest(Point pt) {
			// Searches from the last element to the first, so the element added latest wins where
			// elements overlap; the test is the element's own HitTest.
			for(int i=fDrawElements.Count-1; i >= 0; i--) {
				DrawElement element = (DrawElement)fDrawElements[i];
				if(element.HitTest(pt)) {
					return(element);
				}
			}
			return(null);
		}

		/// <summary>
		/// Get a complete list of InkElements in a rectangle whose area of intersection 
		/// is greater than the given percentage. This searches down in the InkElement.Elements
		/// collection and may not be the best candidate for an element. 
		/// </summary>
		/// <param name="rectangle"></param>
		/// <param name="percent"></param>
		/// <returns></returns>
		public InkElement[] InkElementsInRectangle(Rectangle rectangle, float percent) {
			ArrayList list = new ArrayList();
			// Starts the recursive search at the top-level ink elements.
			list.AddRange(InkElementsInRectangle(rectangle, percent, fInkElements));
			return((InkElement[])list.ToArray(typeof(InkElement)));
		}

		/// <summary>
		/// Get a mid to best candidate list of InkElements that lie within the rectangle within intersection percent.
		/// </summary>
		/// <param name="rectangle"></param>
		/// <param name="percent"></param>
		/// <param name="elements"></param>
		/// <returns></returns>
		ArrayList InkElementsInRectangle(Rectangle rectangle, float percent, Elements elements) {
			ArrayList list = new ArrayList();
			foreach(InkElement element in elements) {
				bool found = false;
				if(element.BoundingBox.IntersectsWith(rectangle)) {
					Rectangle intersect = Rectangle.Intersect(element.BoundingBox, rectangle);
					// Same area rule as DrawElementsInRectangle, measured against the ink
					// element's bounding box.
					float areaCovered = ((float)((intersect.Width*intersect.Height) / (float)(element.BoundingBox.Width*element.BoundingBox.Height)))*100f;
					if(areaCovered >= percent) {
						list.Add(element);
						found = true;
					}
				}
				if(!found && element.Elements.Count > 0)
					list.AddRange(InkElementsInRectangle(rectangle, percent, element.Elements));
			}
			return(list);
		}

		/// <summary>
		/// Return ink element at the given point.
		/// This just searches the bounding boxes of ink elements.
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		public InkElement InkElementHitTest(Point pt) {
			// Only top-level ink elements are tested, and only by their bounding boxes; the last
			// one added wins.
			for(int i=fInkElements.Count-1; i >= 0; i--) {
				InkElement element = (InkElement)fInkElements[i];
				if(element.BoundingBox.Contains(pt)) {
					return(element);
				}
			}
			return(null);
		}

		/// <summary>
		/// Get a complete list of InkElements and DrawElements in a 
		/// rectangle whose area of intersection is greater than the given 
		/// percentage. 
		/// </summary>
		/// <param name="rectangle"></param>
		/// <param name="percent"></param>
		/// <returns></returns>
		public Element[] ElementsInRectangle(Rectangle rectangle, float percent) {
			ArrayList list = new ArrayList();
			// Draw elements come first in the result, then ink elements.
			list.AddRange(DrawElementsInRectangle(rectangle, percent));
			list.AddRange(InkElementsInRectangle(rectangle, percent));
			return((Element[])list.ToArray(typeof(Element)));
		}

		/// <summary>
		/// Get a the top/best matching Element at a point
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		public Element ElementHitTest(Point pt) {
			// Draw elements take precedence; ink elements are tried only when no draw element
			// claims the point.
			Element element = DrawElementHitTest(pt);
			if(element == null) {
				element = InkElementHitTest(pt);
			}
			return(element);
		}

		/// <summary>
		/// Update whether desired elements are enhanced text.
		/// </summary>
		internal void UpdateRecognition(Elements recognition) {
			lock(fDocument) {
				// Takes the new recognition result as the ink elements and clears the pending
				// flag, so the next Save writes these elements rather than one ink drawing.
				fInkElements.Clear();
				fInkElements.AddRange(recognition);
				fAnalysisNeeded = false;
			}
		}

		/// <summary>
		/// Create the Elements from the xml stream.
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		internal Element Factory(XmlReader xml) {
			// Maps an element name to its reader; ink kinds receive the page's InkIds and the
			// fReconstitute delegate, and shape kinds receive the page.
			try {
				switch(xml.Name) {
				case "group":
					return(GroupElement.FromXml(this, xml));
				case "inkDrawing":
					return(InkDrawingElement.FromXml(fDocument, xml, fDoNotUseDirectlyInkIds, fReconstitute));
				case "inkLine":
					return(InkLineElement.FromXml(fDocument, xml, fDoNotUseDirectlyInkIds, fReconstitute));
				case "inkParagraph":
					return(InkParagraphElement.FromXml(fDocument, xml, fDoNotUseDirectlyInkIds, fReconstitute));
				case "inkWord":
					return(InkWordElement.FromXml(fDocument, xml, fDoNotUseDirectlyInkIds, fReconstitute));
				case "text":
					return(TextElement.FromXml(this, xml));
				case "rectangle":
					return(RectangleElement.FromXml(this, xml));
				case "ellipse":
					return(EllipseElement.FromXml(this, xml));
				case "diamond":
					return(DiamondElement.FromXml(this, xml));
				case "triangle":
					return(TriangleElement.FromXml(this, xml));
				case "star":
					return(StarElement.FromXml(this, xml));
				case "line":
					return(LineElement.FromXml(this, xml));
				case "picture":
					return(PictureElement.FromXml(this, xml));
                case "object":
                    return (ObjectElement.FromXml(this, xml));
				default:
                    // Unknown names are read as ObjectElement, just as an explicit object element
                    // is.
                    return (ObjectElement.FromXml(this, xml));
				}
			} catch(Exception ex) {
				Debug.WriteLine(string.Format(CultureInfo.InvariantCulture, "Error loading element '{0}': {1}.", xml.Name, ex.Message));
			}
			return(null);
		}

		internal bool HasInk {
			get {
				// Checks the field directly, so it reports false without building ink for a page
				// whose InkIds has not been built yet.
				if(fDoNotUseDirectlyInkIds != null && fDoNotUseDirectlyInkIds.Ink.Strokes.Count > 0) {
					return(true);
				}
				return(false);
			}
		}

		/// <summary>
		/// Builds the InkIds only once: it makes new empty ink, has every draw element and then
		/// every ink element restore its strokes into it, and creates a matching AnalysisInfo.
		/// </summary>
		internal void Reconstitute() {
			lock(fDocument) {
				if(fDoNotUseDirectlyInkIds == null) {
					fDoNotUseDirectlyInkIds = new InkIds(new Microsoft.Ink.Ink());
					foreach(Element element in fDrawElements) {
					   element.Reconstitute(fDoNotUseDirectlyInkIds);
					}
					foreach(Element element in fInkElements) {
					   element.Reconstitute(fDoNotUseDirectlyInkIds);
					}
                    fAnalysis = new AnalysisInfo(this, fDoNotUseDirectlyInkIds);
				}
			}
		}

		#region IComparable Members

		/// <summary>
		/// Orders pages by their position in their own Document's page list; a page not in that
		/// list sorts after all listed ones. For example, pages at index 2 and 5 give -3, and two
		/// unlisted pages compare equal.
		/// </summary>
		public int CompareTo(object obj) {
			if(!(obj is Page)) {
				throw new ArgumentException("obj is not the same type as this instance.");
			}
			Page otherPage = obj as Page;
			int id1 = fDocument.Pages.IndexOf(this);
			if(id1 == -1) {
				id1 = int.MaxValue;
			}
			int id2 = otherPage.Document.Pages.IndexOf(otherPage);
			if(id2 == -1) {
				id2 = int.MaxValue;
			}
			return(id1 - id2);
		}
		#endregion
	}
}
