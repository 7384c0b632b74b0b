/*
 * Collects a selection spanning one or more note pages into per-page copies when constructed, then
 * builds whichever clipboard format is requested later from those copies. The constructor clones
 * selected elements, cuts selected text ranges into new text elements and copies each page's
 * selected strokes into a private Ink object per page. That includes strokes inside group
 * elements. It then announces the formats it can serve. GetDelayedData dispatches on the format
 * name to XML serializers, an HTML exporter, a bitmap renderer, ink serialization or handwriting
 * recognition, and the bitmap, ink and XML outputs stack pages vertically. JPEG files written for
 * HTML are recorded and deleted by the finalizer, which is only enabled once such a file exists.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml;

using Microsoft.Ink;

namespace Garviria.OnCourse.Ink {
/// <summary>
/// Snapshot of a multi-page selection. Every format producer reads fPageData, so the constructor
/// must build it completely before any format is requested.
/// </summary>
internal class ElementData: Data {

    /// <summary>
    /// Per-page copy: Elements holds cloned or trimmed elements, and Ink holds the page's selected
    /// strokes plus the strokes of ink children inside group elements. GroupStrokes marks those
    /// group strokes so they can be told apart from loose strokes.
    /// </summary>
    private class PageData {
        public Element[] Elements;
        public Microsoft.Ink.Ink Ink;
        /// <summary>
        /// Id table bound to Ink; the StrokeIds built for remapped ink elements refer to it.
        /// </summary>
        public InkIds InkIds;
        public Strokes GroupStrokes;
    };

    /// <summary>
    /// Placement information carried alongside the elements. SerializeMetaData writes it and
    /// FromString reads it back, using the same element and attribute names.
    /// </summary>
    public struct MetaData {
        public Rectangle BoundingBox;
        public Point OriginalPoint;
        public Size LineOffset;

        /// <summary>
        /// Parses the XML written by SerializeMetaData. If the root is not a non-empty
        /// elementmetadata element, an all-default MetaData is returned. Missing attributes stay
        /// zero, unknown attributes are ignored, and a non-integer value makes Convert.ToInt32
        /// throw FormatException.
        /// </summary>
        public static MetaData FromString(string data) {
            TextReader textReader = new StringReader(data);
            XmlTextReader xmlReader = new XmlTextReader(textReader);
            xmlReader.MoveToContent();
            MetaData metaData = new MetaData();
            if (!xmlReader.IsEmptyElement && xmlReader.Name == "elementmetadata") {
                // Steps past the root start tag to its first child; the loop below ends when it
                // reaches the root's end tag.
                xmlReader.Read();
                while (xmlReader.NodeType != XmlNodeType.EndElement) {
                    if (xmlReader.NodeType == XmlNodeType.Element) {
                        switch (xmlReader.Name) {
                            case "boundingbox": {
                                    while (xmlReader.MoveToNextAttribute()) {
                                        switch (xmlReader.Name) {
                                            case "x": metaData.BoundingBox.X = Convert.ToInt32(xmlReader.Value, CultureInfo.InvariantCulture); break;
                                            case "y": metaData.BoundingBox.Y = Convert.ToInt32(xmlReader.Value, CultureInfo.InvariantCulture); break;
                                            case "width": metaData.BoundingBox.Width = Convert.ToInt32(xmlReader.Value, CultureInfo.InvariantCulture); break;
                                            case "height": metaData.BoundingBox.Height = Convert.ToInt32(xmlReader.Value, CultureInfo.InvariantCulture); break;
                                        }
                                    }
                                    // Returns from the attribute list to the element node, so the
                                    // following Read advances past this element rather than from
                                    // inside its attributes.
                                    xmlReader.MoveToElement();
                                    xmlReader.Read();
                                    break;
                                }
                            case "originalpoint": {
                                    while (xmlReader.MoveToNextAttribute()) {
                                        switch (xmlReader.Name) {
                                            case "x": metaData.OriginalPoint.X = Convert.ToInt32(xmlReader.Value, CultureInfo.InvariantCulture); break;
                                            case "y": metaData.OriginalPoint.Y = Convert.ToInt32(xmlReader.Value, CultureInfo.InvariantCulture); break;
                                        }
                                    }
                                    xmlReader.MoveToElement();
                                    xmlReader.Read();
                                    break;
                                }
                            case "lineoffset": {
                                    while (xmlReader.MoveToNextAttribute()) {
                                        switch (xmlReader.Name) {
                                            case "width": metaData.LineOffset.Width = Convert.ToInt32(xmlReader.Value, CultureInfo.InvariantCulture); break;
                                            case "height": metaData.LineOffset.Height = Convert.ToInt32(xmlReader.Value, CultureInfo.InvariantCulture); break;
                                        }
                                    }
                                    xmlReader.MoveToElement();
                                    xmlReader.Read();
                                    break;
                                }
                            // Unknown child elements are skipped together with their whole
                            // subtree, which keeps the loop aligned on siblings.
                            default: xmlReader.Skip(); break;
                        }
                    }
                    else xmlReader.Skip();
                }
            }
            return metaData;
        }
    }

    /// <summary>
    /// PageData entries in selection order, read by every format producer.
    /// </summary>
    private ArrayList fPageData = new ArrayList();
    private MetaData fMetaData = new MetaData();
    /// <summary>
    /// Full paths of JPEG files created by ExportToHtml, in the order the HTML references them.
    /// Later calls reuse them, and the finalizer deletes them.
    /// </summary>
    private ArrayList fTempFilenames = new ArrayList();
    /// <summary>
    /// Guards RegisterFinalize so the finalizer is re-registered at most once.
    /// </summary>
    private bool fRegisteredForFinalize = false;

    /// <summary>
    /// DataFormats.GetFormat registers the name on first use and returns the same format on later
    /// calls, so both properties are stable across calls.
    /// </summary>
    public static DataFormats.Format ClipboardFormat {
        get {
            return DataFormats.GetFormat("Garviria.OnCourse.Ink.Element");
        }
    }

    internal static DataFormats.Format MetaDataFormat {
        get {
            return DataFormats.GetFormat("Garviria.OnCourse.Ink.Element.MetaData");
        }
    }

    public ElementData(ElementSelectionPage[] pages, MetaData metaData) {
        // Finalization stays off until a temp file is written, because the finalizer only has work
        // to do after that.
        GC.SuppressFinalize(this);
        fMetaData = metaData;
        bool hasStrokes = false;
        foreach (ElementSelectionPage page in pages) {
            PageData pageData = new PageData();
            Strokes strokes = page.GetStrokes();
            // ExtractOnly copies the selected strokes out of the page's ink without removing them.
            // A null result leaves this page's Ink empty and does not count toward hasStrokes.
            IDataObject inkData = strokes.Ink.ClipboardCopy(strokes, InkClipboardFormats.InkSerializedFormat, InkClipboardModes.ExtractOnly);
            pageData.Ink = new Microsoft.Ink.Ink();
            pageData.InkIds = new InkIds(pageData.Ink);
            pageData.GroupStrokes = pageData.Ink.CreateStrokes();
            if (inkData != null) {
                hasStrokes = true;
                // Pasting at the original bounding-box location keeps the strokes at their page
                // coordinates. The bitmap, ink and XML outputs rely on those coordinates when
                // stacking pages.
                pageData.Ink.ClipboardPaste(strokes.GetBoundingBox().Location, inkData);
            }
            ArrayList initialElements = new ArrayList();
            foreach (ElementSelectionElement selection in page) {
                // Text elements with at least one range are rebuilt from just the selected ranges.
                // A text element with no ranges, and every other element, is cloned whole.
                if (selection.Count > 0 && selection.Element is TextElement) {
                    TextElement textElement = selection.Element as TextElement;
                    TextElement newElement = null;
                    int index = 0;
                    foreach (ElementSelectionRange range in selection) {
                        // Anchor and Cursor may come in either order: Min gives the start and Abs
                        // of the difference gives the length. For anchor 7 and cursor 3, the range
                        // starts at 3 and spans 4 characters.
                        TextAttributes attributes = textElement.GetCursorAttributes(Math.Min(range.Anchor, range.Cursor));
                        if (newElement == null) {
                            // The new element starts empty at the source's top-left, styled like
                            // the start of the first range.
                            newElement = new TextElement(page.Page, textElement.BoundingBox.X, textElement.BoundingBox.Y, 0, attributes);
                        }
                        else {
                            // Ranges after the first are separated by a carriage return, so ranges
                            // A and B become A, '\r', B. The index variable tracks the insertion
                            // point at the end of the text built so far.
                            newElement.Insert(index++, '\r'.ToString(), attributes);
                        }
                        TextRange textRange = textElement.GetTextRange(Math.Min(range.Anchor, range.Cursor), Math.Abs(range.Anchor - range.Cursor));
                        newElement.Insert(index, textRange);
                        index += textRange.Length;
                    }
                    if (newElement != null) initialElements.Add(newElement);
                }
                else {
                    Element clone = (Element)selection.Element.Clone();
                    // Group clones have their ink children re-pointed at this page's Ink. The
                    // returned strokes are remembered so SerializeElements can leave them out of
                    // the loose strokes.
                    if (clone is GroupElement) pageData.GroupStrokes.Add(RemapStrokesToInk(clone, pageData.Ink, pageData.InkIds));
                    initialElements.Add(clone);
                }
            }
            pageData.Elements = (Element[])initialElements.ToArray(typeof(Element));
            fPageData.Add(pageData);
        }
        // Formats are only announced here; GetDelayedData produces their data lazily. Serialized
        // ink is announced only when at least one page had selected strokes.
        AddFormat(ClipboardFormat.Name);
        AddFormat(MetaDataFormat.Name);
        AddFormat(DataFormats.Html);
        AddFormat(DataFormats.Bitmap);
        if (hasStrokes) AddFormat(Microsoft.Ink.Ink.InkSerializedFormat);
        AddFormat(InkString.ClipboardFormat);
    }

    /// <summary>
    /// Runs only after RegisterFinalize has re-enabled finalization. Each deletion failure is
    /// swallowed so the remaining files are still attempted.
    /// </summary>
    ~ElementData() {
        foreach (string filename in fTempFilenames) {
            try {
                string path = filename;
                File.Delete(path);
            }
            catch {}
        }
    }

    /// <summary>
    /// Walks the element's children depth first, copying the strokes of every ink word or drawing
    /// child into ink. Each such child is replaced in place by an equivalent element whose
    /// StrokeIds refer to the copied strokes through inkIds. Returns every copied stroke at all
    /// depths; an element without children returns an empty collection.
    /// </summary>
    Strokes RemapStrokesToInk(Element element, Microsoft.Ink.Ink ink, InkIds inkIds) {
        Strokes groupStrokes = ink.CreateStrokes();
        if (element.Elements.Count > 0) {
            for (int i = 0; i < element.Elements.Count; i++) {
                Element child = element.Elements[i];
                // Recursing before the type check gathers the strokes of nested groups before this
                // child's own strokes.
                groupStrokes.Add(RemapStrokesToInk(child, ink, inkIds));
                if (child is InkWordElement || child is InkDrawingElement) {
                    InkElement inkElement = child as InkElement;
                    Strokes strokes = inkElement.GetStrokes();
                    IDataObject inkData = strokes.Ink.ClipboardCopy(strokes, InkClipboardFormats.InkSerializedFormat, InkClipboardModes.ExtractOnly);
                    if (inkData != null) {
                        Strokes newStrokes = ink.ClipboardPaste(strokes.GetBoundingBox().Location, inkData);
                        groupStrokes.Add(newStrokes);
                        // RemoveAt followed by Insert at the same index replaces the child without
                        // shifting later children, so the loop index stays valid.
                        element.Elements.RemoveAt(i);
                        Element newElement;
                        if (inkElement is InkWordElement) {
                            InkWordElement inkWordElement = inkElement as InkWordElement;
                            // Each alternate is rebuilt from its text and confidence, so the new
                            // word does not share Alternate objects with the source element.
                            Alternates alternates = new Alternates(inkWordElement.SyncRoot);
                            foreach (Alternate alternate in inkWordElement.Alternates) {
                                Alternate copy = new Alternate(alternate.SyncRoot, alternate.Text, alternate.Confidence);
                                alternates.Add(copy);
                            }
                            newElement = new InkWordElement(inkElement.SyncRoot, inkElement.BoundingBox, new StrokeIds(inkIds, newStrokes), alternates);
                        }
                        else {
                            newElement = new InkDrawingElement(inkElement.SyncRoot, inkElement.BoundingBox, new StrokeIds(inkIds, newStrokes));
                        }
                        element.Elements.Insert(i, newElement);
                    }
                }
            }
        }
        return groupStrokes;
    }

    /// <summary>
    /// Called when a consumer asks for a format. The result is built from fPageData on each call,
    /// and an unrecognized format yields null.
    /// </summary>
    public override Object GetDelayedData(string format, bool autoConvert) {
        if (format == ClipboardFormat.Name) {
            TextWriter textWriter = new StringWriter(CultureInfo.InvariantCulture);
            SerializeElements(textWriter);
            return textWriter.ToString();
        }
        if (format == MetaDataFormat.Name) {
            TextWriter textWriter = new StringWriter(CultureInfo.InvariantCulture);
            SerializeMetaData(textWriter);
            return textWriter.ToString();
        }
        if (format == DataFormats.Html.ToString()) {
            Stream htmlStream = new MemoryStream();
            ExportToHtml(htmlStream);
            // Rewinds so the reader starts at the bytes ExportToHtml just wrote; those bytes are
            // decoded as ASCII.
            htmlStream.Position = 0;
            System.IO.StreamReader htmlReader = new System.IO.StreamReader(htmlStream, new ASCIIEncoding());
            return htmlReader.ReadToEnd();
        }
        if (format == DataFormats.Bitmap.ToString()) {
            return GetBitmap();
        }
        if (format == Microsoft.Ink.Ink.InkSerializedFormat) {
            Microsoft.Ink.Ink ink = GetInk();
            int count = ink.Strokes.Count;
            byte[] data = ink.Save(PersistenceFormat.InkSerializedFormat);
            Stream stream = new MemoryStream();
            stream.Write(data, 0, data.Length);
            return stream;
        }
        // For each page, appends the encoded plain text of its text elements, followed by the
        // encoded recognition of its strokes.
        if (format == InkString.ClipboardFormat) {
            RecognizerContext context = null;
            try {
                Recognizers recognizers = new Recognizers();
                if (recognizers != null && recognizers.Count > 0) {
                    try {
                        // If getting the default recognizer throws InvalidOperationException, the
                        // first installed recognizer is used instead. With no recognizers, context
                        // stays null and strokes are skipped.
                        context = recognizers.GetDefaultRecognizer().CreateRecognizerContext();
                    }
                    catch (InvalidOperationException) {
                        context = recognizers[0].CreateRecognizerContext();
                    }
                }
                ArrayList pages = new ArrayList();
                pages.AddRange(fPageData);
                StringBuilder result = new StringBuilder();
                foreach (PageData pageData in pages) {
                    StringBuilder plainText = new StringBuilder();
                    foreach (Element element in pageData.Elements) {
                        if (element is TextElement) {
                            TextElement textElement = (TextElement)element;
                            plainText.Append(textElement.GetPlainText());
                        }
                    }
                    if (plainText.Length > 0) {
                        result.Append(InkString.FromPlainText(plainText.ToString()).ToEncodedText());
                    }
                    if (context != null && pageData.Ink.Strokes.Count > 0) {
                        result.Append(InkString.FromStrokes(pageData.Ink.Strokes, context).ToEncodedText());
                        // Only pages with recognized ink are followed by a line break.
                        result.Append("\r\n");
                    }
                }
                return result.ToString();
            }
            finally {
                // The recognizer context is disposed even if recognition throws.
                if (context != null) context.Dispose();
            }
        }
        return null;
    }

    /// <summary>
    /// Builds one Ink holding the strokes of all pages. A single page is copied as is; with several
    /// pages, each page's strokes are pasted below those already pasted, and pages that copy
    /// nothing are skipped. The combined strokes are then pasted into a fresh Ink at (0,0).
    /// </summary>
    Microsoft.Ink.Ink GetInk() {
        Microsoft.Ink.Ink ink = new Microsoft.Ink.Ink();
        IDataObject dataObject = null;
        if (fPageData.Count == 1) {
            PageData pageData = (PageData)fPageData[0];
            dataObject = pageData.Ink.ClipboardCopy(InkClipboardFormats.InkSerializedFormat, InkClipboardModes.ExtractOnly);
        }
        else {
            Microsoft.Ink.Ink finalInk = new Microsoft.Ink.Ink();
            int top = 0;
            foreach (PageData pageData in fPageData) {
                IDataObject pageDataObject = pageData.Ink.ClipboardCopy(InkClipboardFormats.InkSerializedFormat, InkClipboardModes.ExtractOnly);
                if (pageDataObject != null) {
                    Point location = pageData.Ink.GetBoundingBox().Location;
                    // Example: if page one's pasted strokes span y 100 to 900, top becomes 900.
                    // Page two's strokes starting at y 200 are then pasted at y 1100.
                    Strokes strokes = finalInk.ClipboardPaste(new Point(location.X, location.Y + top), pageDataObject);
                    top = strokes.GetBoundingBox().Bottom;
                }
            }
            dataObject = finalInk.ClipboardCopy(InkClipboardFormats.CopyMask, InkClipboardModes.ExtractOnly);
        }
        if (dataObject != null) {
            // When nothing was copied, an empty Ink is returned.
            ink.ClipboardPaste(new Point(0, 0), dataObject);
        }
        return ink;
    }

    /// <summary>
    /// Renders all pages into one bitmap in two passes. The first pass computes the stacked bounds;
    /// the second draws with the same stacking, so positions match the computed size.
    /// </summary>
    Bitmap GetBitmap() {
        // Calculate total bounding box for all pages, stacking each page
        // below the previous one.
        int pageTop = 0;
        Rectangle boundingBox = Rectangle.Empty;
        foreach (PageData pageData in fPageData) {
            Rectangle elementBounds = Rectangle.Empty;
            foreach (Element element in pageData.Elements) {
                if (!(element is DrawElement)) continue;
                Rectangle bounds = (element as DrawElement).BoundingBoxWithAdornments;
                // Each page is shifted down by pageTop, which is the bottom of the previous page's
                // content.
                bounds.Offset(0, pageTop);
                elementBounds = (elementBounds.IsEmpty) ? bounds : Rectangle.Union(elementBounds, bounds);
            }
            Strokes strokes = pageData.Ink.Strokes;
            if (strokes != null && strokes.Count > 0) {
                Rectangle bounds = strokes.GetBoundingBox();
                bounds.Offset(0, pageTop);
                elementBounds = (elementBounds.IsEmpty) ? bounds : Rectangle.Union(elementBounds, bounds);
            }
            boundingBox = (boundingBox.IsEmpty) ? elementBounds : Rectangle.Union(boundingBox, elementBounds);
            // Example: if page one's content ends at y 4000, page two's element at y 300 is placed
            // at 4300. A page with no drawable content leaves elementBounds empty, whose Bottom is
            // 0, so the next page starts at 0.
            pageTop = elementBounds.Bottom;
        }
        // A white border gap at all edges keeps strokes that lie along the
        // edges within the image bounds.
        int pad = 350;
        Size pageSize;
        using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero)) {
            RectangleMap map = new RectangleMap(graphics);
            // The content size plus the pad on both sides is turned into pixel dimensions through
            // PixelMapX and PixelMapY on the screen's Graphics.
            pageSize = new Size(new PixelMapX(graphics, 1).H2P(boundingBox.Width + pad * 2), new PixelMapY(graphics, 1).H2P(boundingBox.Height + pad * 2));
        }
        // Drawing goes into a memory DC compatible with the screen. SelectObject returns the
        // previously selected bitmap, which is kept in hBitmap so it can be selected back
        // afterwards.
        IntPtr hdc = Win32.GetDC(IntPtr.Zero);
        IntPtr hBuffer = Win32.CreateCompatibleDC(hdc);
        IntPtr hBitmap = Win32.CreateCompatibleBitmap(hdc, pageSize.Width, pageSize.Height);
        Win32.ReleaseDC(IntPtr.Zero, hdc);
        hBitmap = Win32.SelectObject(hBuffer, hBitmap);
        using (Graphics graphics = Graphics.FromHdc(hBuffer)) {
            Matrix originalTransform = graphics.Transform;
            graphics.FillRectangle(Brushes.White, 0, 0, pageSize.Width, pageSize.Height);
            // Scaling by DPI over 2540 maps drawing units to pixels; at 96 DPI, 2540 units become
            // 96 pixels.
            graphics.ScaleTransform(graphics.DpiX / 2540, graphics.DpiY / 2540);
            Matrix cm2P = graphics.Transform;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            pageTop = 0;
            // ClipBounds is reported in the scaled units, so clipRect covers the whole bitmap in
            // drawing coordinates.
            Rectangle clipRect = Rectangle.Round(graphics.ClipBounds);
            graphics.FillRectangle(Brushes.White, clipRect);
            foreach (PageData pageData in fPageData) {
                Rectangle elementBounds = Rectangle.Empty;
                foreach (Element element in pageData.Elements) {
                    if (!(element is DrawElement)) continue;
                    Rectangle originalBounds = element.BoundingBox;
                    DrawElement drawElement = element as DrawElement;
                    Rectangle bounds = originalBounds;
                    bounds.Offset(0, pageTop);
                    Rectangle adornedBounds = drawElement.BoundingBoxWithAdornments;
                    adornedBounds.Offset(0, pageTop);
                    if (elementBounds.IsEmpty) {
                        elementBounds = adornedBounds;
                    } else {
                        elementBounds = Rectangle.Union(elementBounds, adornedBounds);
                    }
                    // Shifts content so that the overall box's top-left lands at (pad, pad).
                    bounds.Offset(pad - boundingBox.X, pad - boundingBox.Y);
                    // Each element is moved only for drawing and then restored, so the stored
                    // element keeps its own coordinates for the other formats.
                    drawElement.BoundingBox = bounds;
                    drawElement.Draw(new DrawElementArgs(graphics, clipRect));
                    drawElement.BoundingBox = originalBounds;
                }
                Strokes strokes = pageData.Ink.Strokes;
                if (strokes != null && strokes.Count > 0) {
                    Rectangle bounds = strokes.GetBoundingBox();
                    bounds.Offset(0, pageTop);
                    if (elementBounds.IsEmpty) {
                        elementBounds = bounds;
                    } else {
                        elementBounds = Rectangle.Union(elementBounds, bounds);
                    }
                    Microsoft.Ink.Renderer renderer = new Microsoft.Ink.Renderer();
                    // The renderer's move applies the same pad offset to strokes as to elements,
                    // without changing the stored strokes.
                    renderer.Move(pad - boundingBox.X, pad - boundingBox.Y + pageTop);
                    renderer.Draw(graphics, strokes);
                }
                pageTop = elementBounds.Bottom;
            }
        }
        // Selecting the original bitmap back detaches this one from the DC, which GDI requires
        // before deleting it. FromHbitmap makes a GDI+ copy, so the handle and the DC are freed
        // right after.
        hBitmap = Win32.SelectObject(hBuffer, hBitmap);
        Bitmap image = Image.FromHbitmap(hBitmap);
        Win32.DeleteObject(hBitmap);
        Win32.DeleteDC(hBuffer);
        return image;
    }

    /// <summary>
    /// Writes every page's elements and loose strokes as one XML document, stacking pages
    /// vertically. Drawable elements and strokes are shifted down by pageTop, and the next page
    /// starts 500 units below the current page's bottom.
    /// </summary>
    void SerializeElements(TextWriter writer) {
        XmlTextWriter xmlWriter = new XmlTextWriter(writer);
        xmlWriter.Formatting = Formatting.Indented;
        xmlWriter.WriteStartElement("elements");
        xmlWriter.WriteAttributeString("xmlns", "http://schemas.example/namespace/ink");
        xmlWriter.WriteAttributeString("version", "1.0");
        int pageTop = 0;
        foreach (PageData pageData in fPageData) {
            Rectangle bounds = Rectangle.Empty;
            Strokes strokes = pageData.Ink.Strokes;
            if (strokes != null && pageData.GroupStrokes != null) {
                // Strokes belonging to group elements are taken out of this collection, so only
                // loose strokes go into the strokes block.
                strokes.Remove(pageData.GroupStrokes);
            }
            foreach (Element element in pageData.Elements) {
                Rectangle originalBounds = element.BoundingBox;
                if (element is DrawElement) {
                    Rectangle newBounds = originalBounds;
                    newBounds.Offset(0, pageTop);
                    // The offset applies only for the Save call and is restored right after.
                    // Non-drawable elements are saved at their own position but still count toward
                    // the page bounds.
                    element.BoundingBox = newBounds;
                    bounds = (bounds.IsEmpty) ? newBounds : Rectangle.Union(bounds, newBounds);
                }
                else bounds = (bounds.IsEmpty) ? originalBounds : Rectangle.Union(bounds, originalBounds);
                element.Save(xmlWriter);
                if (element is DrawElement) {
                    element.BoundingBox = originalBounds;
                }
            }
            if (strokes != null && strokes.Count > 0) {
                Rectangle strokesBounds = strokes.GetBoundingBox();
                strokesBounds.Offset(0, pageTop);
                xmlWriter.WriteStartElement("strokes");
                xmlWriter.WriteAttributeString("x", strokesBounds.X.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString("y", strokesBounds.Y.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString("width", strokesBounds.Width.ToString(CultureInfo.InvariantCulture));
                xmlWriter.WriteAttributeString("height", strokesBounds.Height.ToString(CultureInfo.InvariantCulture));
                InkElement.SaveInk(xmlWriter, strokes, strokesBounds);
                xmlWriter.WriteEndElement();
                if (bounds.IsEmpty) bounds = strokesBounds;
                else bounds = Rectangle.Union(bounds, strokesBounds);
            }
            // Example: a page whose content ends at y 3000 puts the next page at pageTop 3500. An
            // empty page leaves bounds empty, so the next pageTop is 500.
            pageTop = bounds.Bottom + 500;
        }
        xmlWriter.WriteEndElement();
        xmlWriter.Flush();
    }

    /// <summary>
    /// Builds an HTML fragment. Text elements become HTML, while other drawable elements and each
    /// page's strokes become JPEG temp files referenced by img tags; each item is followed by a
    /// line break.
    /// </summary>
    void ExportToHtml(Stream stream) {
        StringBuilder builder = new StringBuilder();
        StringWriter builderWriter = new StringWriter(builder, CultureInfo.InvariantCulture);
        int index = 0;
        int pad = 350;
        // Images are written only on the first call, and later calls reuse the recorded names by
        // position. The walk order of pages and elements must therefore stay the same between
        // calls.
        bool regenerate = (fTempFilenames.Count <= 0);
        ArrayList pages = new ArrayList();
        pages.AddRange(fPageData);
        foreach (PageData pageData in pages) {
            foreach (Element element in pageData.Elements) {
                if (!(element is DrawElement)) continue;
                DrawElement drawElement = element as DrawElement;
                if (element is TextElement) {
                    builderWriter.Write(TextData.GetHtmlFromTextElement(element as TextElement));
                }
                else {
                    if (regenerate) {
                        string filename = Path.GetTempFileName();
                        // GetTempFileName creates an empty file to reserve a unique name. That
                        // file is deleted and its base name reused with a .jpg extension.
                        File.Delete(filename);
                        filename = Path.GetTempPath() + Path.GetFileNameWithoutExtension(filename) + ".jpg";
                        FileStream fileStream = File.Create(filename);
                        Size pageSize;
                        using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero)) {
                            RectangleMap map = new RectangleMap(graphics);
                            pageSize = new Size(new PixelMapX(graphics, 1).H2P(element.BoundingBox.Width + pad * 2), new PixelMapY(graphics, 1).H2P(element.BoundingBox.Height + pad * 2));
                        }
                        IntPtr hdc = Win32.GetDC(IntPtr.Zero);
                        IntPtr hBuffer = Win32.CreateCompatibleDC(hdc);
                        IntPtr hBitmap = Win32.CreateCompatibleBitmap(hdc, pageSize.Width, pageSize.Height);
                        Win32.ReleaseDC(IntPtr.Zero, hdc);
                        hBitmap = Win32.SelectObject(hBuffer, hBitmap);
                        using (Graphics graphics = Graphics.FromHdc(hBuffer)) {
                            Matrix originalTransform = graphics.Transform;
                            graphics.FillRectangle(Brushes.White, 0, 0, pageSize.Width, pageSize.Height);
                            graphics.ScaleTransform(graphics.DpiX / 2540, graphics.DpiY / 2540);
                            Matrix cm2P = graphics.Transform;
                            graphics.SmoothingMode = SmoothingMode.AntiAlias;
                            graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                            Rectangle clipRect = Rectangle.Round(graphics.ClipBounds);
                            graphics.FillRectangle(Brushes.White, clipRect);
                            Rectangle originalBounds = element.BoundingBox;
                            Rectangle bounds = originalBounds;
                            // Each element gets its own image, so it is moved to (pad, pad)
                            // regardless of its position on the page.
                            bounds.Offset(pad - bounds.X, pad - bounds.Y);
                            drawElement.BoundingBox = bounds;
                            drawElement.Draw(new DrawElementArgs(graphics, clipRect));
                            drawElement.BoundingBox = originalBounds;
                        }
                        hBitmap = Win32.SelectObject(hBuffer, hBitmap);
                        Bitmap image = Image.FromHbitmap(hBitmap);
                        Win32.DeleteObject(hBitmap);
                        Win32.DeleteDC(hBuffer);
                        image.Save(fileStream, ImageFormat.Jpeg);
                        fileStream.Flush();
                        fileStream.Close();
                        string encodedFilename = HttpUtility.UrlEncode(filename);
                        // The path is recorded in creation order, and the index used below walks
                        // the same order.
                        fTempFilenames.Add(filename);
                        // A file now exists, so finalization is enabled to clean it up.
                        RegisterFinalize();
                    }
                    string tempFile = "file:///" + fTempFilenames[index++];
                    tempFile = tempFile.Replace('\\', '/');
                    builderWriter.Write("<img src=\"" + tempFile + "\"/>");
                }
                builderWriter.Write("<br/>");
            }
            if (pageData.Ink != null && pageData.Ink.Strokes.Count > 0) {
                if (regenerate) {
                    string filename = Path.GetTempFileName();
                    File.Delete(filename);
                    filename = Path.GetTempPath() + Path.GetFileNameWithoutExtension(filename) + ".jpg";
                    FileStream fileStream = File.Create(filename);
                    // The image is sized to the page's strokes plus the pad, and the renderer
                    // shifts the strokes so their top-left lands at (pad, pad).
                    Rectangle boundingBox = pageData.Ink.Strokes.GetBoundingBox();
                    Size pageSize;
                    using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero)) {
                        RectangleMap map = new RectangleMap(graphics);
                        pageSize = new Size(new PixelMapX(graphics, 1).H2P(boundingBox.Width + pad * 2), new PixelMapY(graphics, 1).H2P(boundingBox.Height + pad * 2));
                    }
                    IntPtr hdc = Win32.GetDC(IntPtr.Zero);
                    IntPtr hBuffer = Win32.CreateCompatibleDC(hdc);
                    IntPtr hBitmap = Win32.CreateCompatibleBitmap(hdc, pageSize.Width, pageSize.Height);
                    Win32.ReleaseDC(IntPtr.Zero, hdc);
                    hBitmap = Win32.SelectObject(hBuffer, hBitmap);
                    using (Graphics graphics = Graphics.FromHdc(hBuffer)) {
                        Matrix originalTransform = graphics.Transform;
                        graphics.FillRectangle(Brushes.White, 0, 0, pageSize.Width, pageSize.Height);
                        graphics.ScaleTransform(graphics.DpiX / 2540, graphics.DpiY / 2540);
                        Matrix cm2P = graphics.Transform;
                        graphics.SmoothingMode = SmoothingMode.AntiAlias;
                        graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                        Microsoft.Ink.Renderer renderer = new Microsoft.Ink.Renderer();
                        renderer.Move(pad - boundingBox.X, pad - boundingBox.Y);
                        renderer.Draw(graphics, pageData.Ink.Strokes);
                    }
                    hBitmap = Win32.SelectObject(hBuffer, hBitmap);
                    Bitmap image = Image.FromHbitmap(hBitmap);
                    Win32.DeleteObject(hBitmap);
                    Win32.DeleteDC(hBuffer);
                    image.Save(fileStream, ImageFormat.Jpeg);
                    fileStream.Flush();
                    fileStream.Close();
                    string encodedFilename = HttpUtility.UrlEncode(filename);
                    fTempFilenames.Add(filename);
                    RegisterFinalize();
                }
                string tempFile = "file:///" + fTempFilenames[index++];
                tempFile = tempFile.Replace('\\', '/');
                builderWriter.Write("<img src=\"" + tempFile + "\"/>");
                builderWriter.Write("<br/>");
            }
        }
        TextData.ApplyHtmlFragmentHeader(stream, builder.ToString());
    }

    /// <summary>
    /// Writes fMetaData using exactly the element and attribute names MetaData.FromString reads.
    /// The reader does not look at the namespace and version attributes on the root.
    /// </summary>
    void SerializeMetaData(TextWriter writer) {
        XmlTextWriter xmlWriter = new XmlTextWriter(writer);
        xmlWriter.Formatting = Formatting.Indented;
        xmlWriter.WriteStartElement("elementmetadata");
        xmlWriter.WriteAttributeString("xmlns", "http://schemas.example/namespace/ink");
        xmlWriter.WriteAttributeString("version", "1.0");
        xmlWriter.WriteStartElement("boundingbox");
        xmlWriter.WriteAttributeString("x", fMetaData.BoundingBox.X.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteAttributeString("y", fMetaData.BoundingBox.Y.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteAttributeString("width", fMetaData.BoundingBox.Width.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteAttributeString("height", fMetaData.BoundingBox.Height.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement("originalpoint");
        xmlWriter.WriteAttributeString("x", fMetaData.OriginalPoint.X.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteAttributeString("y", fMetaData.OriginalPoint.Y.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement("lineoffset");
        xmlWriter.WriteAttributeString("width", fMetaData.LineOffset.Width.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteAttributeString("height", fMetaData.LineOffset.Height.ToString(CultureInfo.InvariantCulture));
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();
        xmlWriter.Flush();
    }

    /// <summary>
    /// Enables the finalizer the first time a temp file is created; the flag keeps later calls from
    /// registering again.
    /// </summary>
    void RegisterFinalize() {
        if (!fRegisteredForFinalize) {
            GC.ReRegisterForFinalize(this);
            fRegisteredForFinalize = true;
        }
    }
}
}
