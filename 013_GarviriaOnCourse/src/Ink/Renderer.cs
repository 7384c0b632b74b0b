/*
 * Renders one logical page onto a Graphics surface and splits a tall page into printed pages. Draw
 * paints layers in a fixed order: stationery, then the binder element, then web content captured
 * from a hidden browser, then draw elements, then ink on top. GetPhysicalPages scores candidate
 * break positions, using the vertical spans that GetContentRectangles collects. Both Draw and
 * GetContentRectangles start a WebBrowserThread, point it at the first web part, and wait for
 * WebBrowser_DocumentComplete to set fDocument2. They then marshal DOM and drawing work onto the
 * browser thread. The fields fThread, fWebParts, fWebUrl and fDocument2 hold the state of
 * whichever of those calls is running.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Threading;

using mshtml;
using Microsoft.Ink;

using Garviria.Win32;
using Garviria.OnCourse.Web;

namespace Garviria.OnCourse.Ink
{
  public class Renderer
  {
    /// <summary>
    /// Converts a page's web parts when their Swizzled flag is false. It is only created by the
    /// document constructor.
    /// </summary>
    private WebPartsSwizzler fSwizzler;
    private WebServer        fWebServer;
    private string           fVirtualPath;
    private string           fBaseUrl;

    /// <summary>
    /// Set by the document constructor or the Document property. Every drawing and pagination
    /// method reads it without a null check.
    /// </summary>
    private Document            fDocument = null;
    private StationeryRenderer  fStationeryRenderer = new StationeryRenderer();
    private bool                fRenderTitle = true; 
    /// <summary>
    /// fThread, fWebParts, fWebUrl and fDocument2 are per-call state. They are filled by Draw or
    /// GetContentRectangles and read by the browser-thread callbacks and the HTTP handler.
    /// </summary>
    private WebBrowserThread    fThread = null;
    private WebParts            fWebParts = null;
    private string              fWebUrl = null;
    private IHTMLDocument2      fDocument2 = null;

    /// <summary>
    /// Leaves the swizzler, web server and virtual path unset. Only the document constructor
    /// prepares them.
    /// </summary>
    public Renderer()
    {
    }
    
    public Renderer(Document document)
    {
      fDocument = document;
      fSwizzler = new WebPartsSwizzler();
      fWebServer = WebServer.DefaultWebServer;
      if( fWebServer != null )
      {
        // The Guid makes each renderer's virtual path distinct, so several renderers can register
        // handlers on the same server.
        fVirtualPath = "/Scribble/Renderer" + Guid.NewGuid().ToString();
        // Requests under this path are answered by HttpHandler from whatever fWebParts holds at
        // that moment.
        fWebServer.RegisterHttpHandler(fVirtualPath, new LocalHttpHandler(HttpHandler));
        fBaseUrl = String.Format(CultureInfo.InvariantCulture, 
          "http://{0}{1}/", fWebServer.LocalEndPoint, fVirtualPath);
      }
    }
    
    /// <summary>
    /// This is the Document object that will be rendered.
    /// </summary>
    public Document Document
    { 
      get { return fDocument; }
      set { fDocument = value; }
    }
    
    public StationeryRenderer StationeryRenderer
    {
      get { return fStationeryRenderer; }
      set { fStationeryRenderer = value; }
    }
    
    public bool RenderStationeryTitle
    {
      get { return fRenderTitle; }
      set { fRenderTitle = value; }          
    }

    /// <summary>
    /// Calculates the list of physical page rectangles for the specified logical page.
    /// </summary>
    public Rectangle[] GetPhysicalPages(int logicalPage, Size firstPageSize, Size otherPagesSize)
    {
      // Each loop pass produces one physical page rectangle in logical units, starting at
      // logicalPageTop. The first pass uses firstPageSize and later passes use otherPagesSize.
      Page page = fDocument.Pages[logicalPage];
      Size size = page.Size;
      Size min  = page.Stationery.MinSize;
      
      ArrayList physicalPages = new ArrayList();
      Rectangle physicalPage = Rectangle.Empty;
      physicalPage.Width = firstPageSize.Width;
      physicalPage.Height = firstPageSize.Height;

      // The logical bottom is the larger of the stationery minimum and the page size. A rectangle
      // reaching it ends the list.
      int pageBreakTop = Math.Max(page.Stationery.MinHeight, page.Size.Height);
      int logicalPageTop = 0;
      do
      {
        int minWidth = page.Stationery.MinWidth;
        if( minWidth == 0 )
          minWidth = firstPageSize.Width;
        // Shrinks the output when the stationery is wider than the paper, and never enlarges it.
        // Example: a paper width of 1000 and a MinWidth of 2000 give a scale of 0.5, so each
        // printed page covers twice its height in logical units.
        float scale = (float)physicalPage.Width / (float)minWidth;
        scale = Math.Min(scale, 1f);

        int h = (int)(physicalPage.Height / scale);
        int w = (int)(physicalPage.Width / scale);

        Rectangle candi = physicalPage;
        candi.Y = logicalPageTop;
        candi.Height = h;
        candi.Width = w;

        // The last page keeps the full height h even when it extends past the content.
        if( logicalPageTop + h >= pageBreakTop )
        {
          physicalPages.Add(candi);
          break;
        }

        int height = h;
        
        // The candidate's own top and bottom are added as zero-weight spans. This guarantees that
        // both are scored as break positions.
        ArrayList contentRectangles = GetContentRectangles(page);
        contentRectangles.Add(new ContentRectangle(candi.Top, candi.Bottom, 0, "Physical Page"));
        Hashtable scores = ScoreCandidates(contentRectangles, candi.Top, candi.Bottom);
        int pos = GetBestScore(scores);

        // A first page shorter than the rest gets zero height when even its best break costs 800
        // or more, so the content starts on a taller page. This can happen only once, because
        // later passes use otherPagesSize, whose height differs.
        if( firstPageSize.Height < otherPagesSize.Height && 
            physicalPage.Height == firstPageSize.Height &&
            (int)scores[pos] <= -800 )
        {
          height = 0;
        }
        else
        {
          // Breaking at the candidate's top would make no progress, so a zero height falls back to
          // the full height h.
          height = pos - candi.Top;
          if( height == 0 )
            height = h;
        }

        candi.Height = height;
        physicalPages.Add(candi);
        // The next page starts where this one ended, so the rectangles tile the logical page
        // without gaps.
        logicalPageTop = candi.Bottom;

        physicalPage = Rectangle.Empty;
        physicalPage.Width = otherPagesSize.Width;
        physicalPage.Height = otherPagesSize.Height;
      } while (true);

      return (Rectangle[])physicalPages.ToArray(typeof(Rectangle));
    }
  
    public void Draw(Graphics graphics, int logicalPage, Rectangle clipRectangle, Size extent)
    {
      // An out-of-range page index draws nothing.
      if(logicalPage < 0 || logicalPage >= fDocument.Pages.Count)
        return;
      Page page = fDocument.Pages[logicalPage];
      
      
      // The caller's clip is saved so that it can be restored before the ink is drawn, because the
      // ink is clipped separately.
      Region saveRegion = graphics.Clip;
      Region region = new Region(clipRectangle);
      graphics.Clip = region;
      graphics.SmoothingMode = SmoothingMode.AntiAlias;
      
      // The stationery title is drawn only on the first logical page, and only when
      // RenderStationeryTitle is true.
      fStationeryRenderer.RenderTitle = (
        fRenderTitle && 
        logicalPage == 0);
        
      fStationeryRenderer.Stationery = page.Stationery;
      fStationeryRenderer.TitleDate = fDocument.Date;
      fStationeryRenderer.Draw(graphics, clipRectangle, extent);
      
      if( page.IBinder != null )
      {
        page.IBinder.Draw(graphics, clipRectangle, Point.Empty, Point.Empty);
      }
      
      fWebParts = page.WebParts;
      if( fWebParts != null && fWebParts.Count > 0 )
      {
        try
        {
          if( !fWebParts.Swizzled )
          {
            fWebParts = fSwizzler.Swizzle(fWebParts);
          }

          fThread = new WebBrowserThread();
          fThread.Start();
          fThread.WebBrowser.DocumentComplete += 
            new DocumentCompleteEventHandler(WebBrowser_DocumentComplete);
          fThread.WebBrowser.BackColor = Color.White;
          fThread.WebBrowser.ForeColor = Color.Black;

          Graphics g = fThread.WebBrowser.CreateGraphics();
          // Converts the web parts size from 2540 units per inch to screen pixels. Example: a
          // width of 25400 at 96 dpi gives 960 pixels.
          Size size = new Size(fWebParts.Width * (int)g.DpiX / 2540, 
                               fWebParts.Height * (int)g.DpiY / 2540);
          g.Dispose();
          fThread.WebBrowser.Size = size;

          fWebUrl = fWebParts[0].Location;
          fDocument2 = null;
          
          // Polls 600 times at 100 ms, so it waits up to 60 seconds for
          // WebBrowser_DocumentComplete. If the document never loads, the web content is skipped
          // and drawing continues.
          Navigate(fWebUrl);
          for( int i = 0; i < 600 && fDocument2 == null; i++ )
          {
            Thread.Sleep(100);
          }
          
          if( fDocument2 != null )
          {
            DrawWebParts(graphics, clipRectangle);
          }
          fThread.Stop();
        }
        finally
        {
          // The browser thread is disposed even when loading or drawing throws.
          if( fThread != null )
          {
            fThread.Dispose();
            fThread = null;
          }
        }
      }

      DrawElementArgs args = new DrawElementArgs(graphics, clipRectangle);

      foreach(DrawElement element in page.DrawElements)
      {
        // Elements outside the clip rectangle are not drawn.
        if( clipRectangle.IntersectsWith(element.BoundingBox) )
        {
          element.Draw(args);
        }
      }
      
      graphics.Clip = saveRegion;
      saveRegion.Dispose();
      region.Dispose();

      Microsoft.Ink.Ink ink;
      // Ink that lies wholly inside the clip is drawn as is. Otherwise a clone is clipped, so the
      // page's own ink is never cut.
      if (clipRectangle.Contains(page.Ink.GetBoundingBox()))
      {
        ink = page.Ink;
      }
      else
      {
        ink = page.Ink.Clone();
        ink.Clip(clipRectangle);
      }

      Microsoft.Ink.Renderer renderer = new Microsoft.Ink.Renderer();
      // The ink renderer takes the current Graphics transform plus a 2540/dpi factor per axis,
      // matching the unit conversion used elsewhere in this class.
      renderer.SetViewTransform(graphics.Transform);
      renderer.Scale(2540f / graphics.DpiX, 2540f / graphics.DpiY);
      renderer.Draw(graphics, ink.Strokes);
    }

    /// <summary>
    /// Collects weighted vertical spans, where a span's weight is the cost of breaking strictly
    /// inside it. Ink and text lines, and the binder, cost 800; ink drawings 600; other draw
    /// elements 500; ink paragraphs and text elements 200; HTML leaves 50; HTML branches 10. The
    /// whole page costs 0 and only supplies candidate positions.
    /// </summary>
    private ArrayList GetContentRectangles(Page page)
    {
      ArrayList contentRectangles = new ArrayList();
      contentRectangles.Add(new ContentRectangle(0, page.Height, 0, "Page"));

      if( page.IBinder != null )
      {
        contentRectangles.Add(new ContentRectangle(0, page.IBinder.Height, 800, "IBinder"));
      }

      // Loads the web parts into a browser with the same steps and 60-second wait as Draw, so that
      // HTML element boxes can be measured.
      fWebParts = page.WebParts;
      if( fWebParts != null && fWebParts.Count > 0 )
      {
        try
        {
          if( !fWebParts.Swizzled )
          {
            fWebParts = fSwizzler.Swizzle(fWebParts);
          }

          fThread = new WebBrowserThread();
          fThread.Start();
          fThread.WebBrowser.DocumentComplete += 
            new DocumentCompleteEventHandler(WebBrowser_DocumentComplete);
          fThread.WebBrowser.BackColor = Color.White;
          fThread.WebBrowser.ForeColor = Color.Black;

          Graphics g = fThread.WebBrowser.CreateGraphics();
          Size size = new Size(fWebParts.Width * (int)g.DpiX / 2540, 
            fWebParts.Height * (int)g.DpiY / 2540);
          g.Dispose();
          fThread.WebBrowser.Size = size;

          fWebUrl = fWebParts[0].Location;
          fDocument2 = null;
          
          Navigate(fWebUrl);
          for( int i = 0; i < 600 && fDocument2 == null; i++ )
          {
            Thread.Sleep(100);
          }
          
          if( fDocument2 != null )
          {
            GetWebPartsContentRectangles(contentRectangles);
          }
          fThread.Stop();
        }
        finally
        {
          if( fThread != null )
          {
            fThread.Dispose();
            fThread = null;
          }
        }
      }

      foreach(Element element in page.InkElements)
      {
        if( element is InkParagraphElement )
        {
          contentRectangles.Add(new ContentRectangle(
            element.BoundingBox.Top, element.BoundingBox.Bottom, 200, "Ink Paragraph"));

          foreach(Element line in element.Elements)
          {
            contentRectangles.Add(new ContentRectangle(
              line.BoundingBox.Top, line.BoundingBox.Bottom, 800, "Ink Line"));
          }
        }
        else
        {
          contentRectangles.Add(new ContentRectangle(
            element.BoundingBox.Top, element.BoundingBox.Bottom, 600, "Ink Drawing"));
        }
      }
      
      foreach(DrawElement element in page.DrawElements)
      {
        if( element is TextElement )
        {
          contentRectangles.Add(new ContentRectangle(
            element.BoundingBox.Top, element.BoundingBox.Bottom, 200, "Text Element"));

          TextElement textElement = element as TextElement;
          for( int i = 0; i < textElement.Lines; i++ )
          {
            Rectangle bounds = textElement.GetLineBoundingBox(i);
            contentRectangles.Add(new ContentRectangle(
              bounds.Top, bounds.Bottom, 800, "Text Line"));
          }
        }
        else
        {
          contentRectangles.Add(new ContentRectangle(
            element.BoundingBox.Top, element.BoundingBox.Bottom, 500, "Draw Element"));
        }
      }

      return contentRectangles;
    }

    /// <summary>
    /// One vertical span with its break penalty. What is a label for the span.
    /// </summary>
    private class ContentRectangle
    {
      private int fScore;
      private int fTop;
      private int fBottom;
      private string fWhat;

      public ContentRectangle(int top, int bottom, int score, string what)
      {
        fTop = top;
        fBottom = bottom;
        fScore = score;
        fWhat = what;
      }

      public int Score
      {
        get { return fScore; }
      }

      public int Top      
      {
        get { return fTop; }
      }

      public int Bottom
      {
        get { return fBottom; }
      }

      public string What
      {
        get { return fWhat; }
      }
    }

    /// <summary>
    /// Every span edge inside [top, bottom] becomes a candidate, scored once per distinct position.
    /// Example: a candidate of 0..1000 and a text line at 950..1050. Position 1000 straddles the
    /// line, giving -800 + 0 = -800. Position 950 gives 0 - 50 = -50, so the break moves up before
    /// the line.
    /// </summary>
    private Hashtable ScoreCandidates(ArrayList contentRectangles, int top, int bottom)
    {
      Hashtable scores = new Hashtable();

      foreach(ContentRectangle rect in contentRectangles)
      {
        if( rect.Top >= top && rect.Top <= bottom && scores[rect.Top] == null )
        {
          scores.Add(rect.Top, Score(contentRectangles, rect.Top) + OffsetScore(top, bottom, rect.Top));
        }

        if( rect.Bottom >= top && rect.Bottom <= bottom && scores[rect.Bottom] == null )
        {
          scores.Add(rect.Bottom, Score(contentRectangles, rect.Bottom) + OffsetScore(top, bottom, rect.Bottom));
        }
      }

      return scores;
    }

    private int OffsetScore(int top, int bottom, int test)
    {
      Debug.Assert(top <= test);
      Debug.Assert(bottom >= test);
      // A linear penalty for unused space. A break at the bottom costs 0 and one at the top costs
      // -1000. Example: top 0, bottom 1000 and test 750 give -250.
      return -((bottom - test) * 1000) / (bottom - top);
    }

    private int Score(ArrayList contentRectangles, int position)
    {
      int score = 0;

      foreach(ContentRectangle rect in contentRectangles)
      {
        // Strict comparisons mean spans that begin or end exactly at the position add nothing. For
        // a line at 100..200, a break at 150 costs 800, but one at 200 costs nothing.
        if( rect.Top < position && rect.Bottom > position )
        {
          score += rect.Score;
        }
      }

      return -score;
    }

    /// <summary>
    /// Returns the position with the highest score. Ties go to whichever entry the Hashtable
    /// enumerates first, and an empty table gives 0.
    /// </summary>
    private int GetBestScore(Hashtable scores)
    {
      int pos = 0;
      int score = int.MinValue;
      foreach(DictionaryEntry entry in scores)
      {
        if( (int)entry.Value > score )
        {
          score = (int)entry.Value;
          pos = (int)entry.Key;
        }
      }
      return pos;
    }

    delegate void NavigateHandler(string url);
    private void Navigate(string url)
    {
      // Called from another thread, it re-invokes itself on the browser's thread, where the else
      // branch performs the navigation.
      if( fThread.WebBrowser.InvokeRequired )
      {
        fThread.WebBrowser.Invoke(new NavigateHandler(Navigate), new object[] {url});
      }
      else
      {
        fThread.WebBrowser.Navigate(url);
      }
    }

    delegate void GetWebPartsContentRectanglesHandler(ArrayList candidates);
    /// <summary>
    /// Runs on the browser thread. Pixel tops and bottoms are converted to 2540 units per inch with
    /// the vertical dpi. Example: at 96 dpi, a top of 96 pixels becomes 2540.
    /// </summary>
    private void GetWebPartsContentRectangles(ArrayList candidates)
    {
      if( fThread.WebBrowser.InvokeRequired )
      {
        fThread.WebBrowser.Invoke(new GetWebPartsContentRectanglesHandler(GetWebPartsContentRectangles),
          new object[] {candidates});
      }
      else
      {
        Graphics g = fThread.WebBrowser.CreateGraphics();
        IHTMLBodyElement body = fDocument2.body as IHTMLBodyElement;      

        ArrayList leaves = new ArrayList();
        ArrayList branches = new ArrayList();

        IHTMLElement element = body as IHTMLElement;
        if( element != null )
        {
          GetHtmlElementRectangles(leaves, branches, element);

          foreach(object o in branches)
          {
            Rectangle rect = (Rectangle)o;
            candidates.Add(new ContentRectangle(
              rect.Top * 2540 / (int)g.DpiY, rect.Bottom * 2540 / (int)g.DpiY, 10, "HTML Element Branch"));
          }

          foreach(object o in leaves)
          {
            Rectangle rect = (Rectangle)o;
            candidates.Add(new ContentRectangle(
              rect.Top * 2540 / (int)g.DpiY, rect.Bottom * 2540 / (int)g.DpiY, 50, "HTML Element Leaf"));
          }
        }
        g.Dispose();
      }
    }

    /// <summary>
    /// Walks the DOM depth first, and each client rectangle becomes a leaf. Any existing leaf that
    /// contains a new rectangle moves to branches, so enclosing boxes end up as branches and the
    /// innermost boxes stay leaves.
    /// </summary>
    internal static void GetHtmlElementRectangles(ArrayList leaves, ArrayList branches, IHTMLElement element)
    {
      IHTMLElement2 element2 = element as IHTMLElement2;
      if( element2 != null )
      {
        IHTMLRectCollection rects = element2.getClientRects();
        if( rects != null )
        {
          foreach(IHTMLRect rect in rects)
          {
            Rectangle r = Rectangle.FromLTRB(
              rect.left,
              rect.top,
              rect.right,
              rect.bottom);

            for(int i = 0; i < leaves.Count; i++)
            {
              Rectangle leaf = (Rectangle)leaves[i];
              if( leaf.Contains(r) )
              {
                branches.Add(leaves[i]);
                leaves.RemoveAt(i);
                // Steps back after RemoveAt so the item that moved into slot i is still checked.
                i--;
              }
            }

            leaves.Add(r);
          }
        }
      }

      IHTMLElementCollection children = element.children as IHTMLElementCollection;
      if( children != null )
      {
        foreach(IHTMLElement e in children)
        {
          GetHtmlElementRectangles(leaves, branches, e);
        }
      }
    }

    delegate void DrawWebPartsHandler(Graphics graphics, Rectangle clipRectangle);
    /// <summary>
    /// Runs on the browser thread. It paints the HTML body through a raw device context, using the
    /// Graphics transform's scale and translation.
    /// </summary>
    private void DrawWebParts(Graphics graphics, Rectangle clipRectangle)
    {
      if( fThread.WebBrowser.InvokeRequired )
      {
        fThread.WebBrowser.Invoke(new DrawWebPartsHandler(DrawWebParts), new object[] {graphics, clipRectangle});
      }
      else
      {
        Matrix saveTransform = graphics.Transform;
        graphics.Transform = new Matrix();
      
        int xDpi = (int)graphics.DpiX;
        int yDpi = (int)graphics.DpiY;

        // The scale elements, times 2540/dpi, give the ratio from browser pixels to device pixels.
        // The translation elements become the pixel offset of the content.
        float xScale = saveTransform.Elements[0] * 2540 / xDpi;
        float yScale = saveTransform.Elements[3] * 2540 / yDpi;

        Point offset = new Point((int)saveTransform.Elements[4], (int)saveTransform.Elements[5]);

        IntPtr hdc = graphics.GetHdc();
        // The device's pixel size is used as the tile size when the content is painted in pieces.
        int width = Win32.GetDeviceCaps(hdc, Win32.HORZRES);
        int height = Win32.GetDeviceCaps(hdc, Win32.VERTRES);

        // Saving the DC lets RestoreDC undo the clip-rectangle change below.
        int saveDC = Win32.SaveDC(hdc);
        
        Point[] points = new Point[2] 
        { 
          new Point(clipRectangle.Left, clipRectangle.Top), 
          new Point(clipRectangle.Right, clipRectangle.Bottom)
        };
        
        // The clip rectangle is mapped through the saved transform into device pixels before it is
        // applied to the HDC.
        saveTransform.TransformPoints(points);
        clipRectangle = Rectangle.FromLTRB(points[0].X, points[0].Y, points[1].X, points[1].Y);
        Win32.IntersectClipRect(hdc, clipRectangle.Left, clipRectangle.Top, clipRectangle.Right, clipRectangle.Bottom);

        // When scaled, each tile is rendered unscaled into an off-screen bitmap and stretched onto
        // the target. When unscaled, each tile is rendered straight onto the target.
        if( xScale != 1.0 || yScale != 1.0 )
        {
          Size size = new Size(
            Math.Min((int)(width / xScale), fWebParts.Width * xDpi / 2540 + (int)(offset.X / xScale)),
            Math.Min((int)(height / yScale), fWebParts.Height * yDpi / 2540 + (int)(offset.Y / yScale)));
          
          IntPtr hDcMem = Win32.CreateCompatibleDC(hdc);
          IntPtr hBitmap = Win32.CreateCompatibleBitmap(hdc, width, height);

          // SelectObject returns the DC's previous bitmap. Swapping it back later returns the
          // created bitmap, so it can be deleted.
          hBitmap = Win32.SelectObject(hDcMem, hBitmap);

          for(int y = 0; y < size.Height; y += height)
          {
            for(int x = 0; x < size.Width; x += width)
            {
              Win32.POINT oldOrg = new Win32.POINT();
              // Shifting the viewport origin makes the tile at (x, y) of the content land at the
              // bitmap's origin, offset by the transform's translation.
              Win32.SetViewportOrgEx(hDcMem, (int)(offset.X / xScale) - x, (int)(offset.Y / yScale) - y, ref oldOrg);

              Garviria.Win32.IHTMLElementRender htmlElementRender = fDocument2.body as Garviria.Win32.IHTMLElementRender;
              if( htmlElementRender != null )
              {
                htmlElementRender.DrawToDC(hDcMem);
              }
              
              Win32.SetViewportOrgEx(hDcMem, oldOrg.x, oldOrg.y, ref oldOrg);
              
              // The last row and column of tiles are cut to the content's remaining width and
              // height.
              int w = Math.Min(size.Width - x, width);
              int h = Math.Min(size.Height - y, height);

              Win32.StretchBlt(
                hdc,
                (int)(x * xScale),
                (int)(y * yScale),
                (int)(w * xScale),
                (int)(h * yScale),
                hDcMem,
                0, 0, w, h,
                Win32.SRCCOPY);
            }
          }
        
          hBitmap = Win32.SelectObject(hDcMem, hBitmap);
          Win32.DeleteObject(hBitmap);

          Win32.DeleteDC(hDcMem);        
        }
        else
        {
          Size size = new Size(
            Math.Min(width, fWebParts.Width * xDpi / 2540 + offset.X),
            Math.Min(height, fWebParts.Height * yDpi / 2540 + offset.Y));
          
          for(int y = 0; y < size.Height; y += height)
          {
            for(int x = 0; x < size.Width; x += width)
            {
              Win32.POINT oldOrg = new Win32.POINT();
              Win32.SetViewportOrgEx(hdc, offset.X - x, offset.Y - y, ref oldOrg);

              Garviria.Win32.IHTMLElementRender htmlElementRender = fDocument2.body as Garviria.Win32.IHTMLElementRender;
              if( htmlElementRender != null )
              {
                htmlElementRender.DrawToDC(hdc);
              }
              
              Win32.SetViewportOrgEx(hdc, oldOrg.x, oldOrg.y, ref oldOrg);
            }
          }
        }

        Win32.RestoreDC(hdc, saveDC);

        // The Graphics object cannot be used while its HDC is held, so the transform is restored
        // only after ReleaseHdc.
        graphics.ReleaseHdc(hdc);
        graphics.Transform = saveTransform;
      }
    }

    private void WebBrowser_DocumentComplete(object sender, DocumentCompleteEventArgs e)
    {
      // Completions from another browser or URL are ignored. Only the URL that was navigated to
      // sets fDocument2 and ends the wait loop.
      if( fWebUrl != null && 
        e.WebBrowser == fThread.WebBrowser && 
        e.Url == fWebUrl )
      {
        fDocument2 = fThread.WebBrowser.Document as IHTMLDocument2;
      }
    }

    private void HttpHandler(LocalHttpRequest request, LocalHttpResponse response)
    {
      // Serves the web parts most recently loaded by Draw or GetContentRectangles.
      WebPartsSwizzler.SendWebPart(request, response, fWebParts);
    }
  }
}
