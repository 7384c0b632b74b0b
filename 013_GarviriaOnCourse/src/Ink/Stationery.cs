/*
 * Holds one page design as plain fields, filled with neutral defaults by the constructor and then
 * adjusted by the stock factories, by property setters or by Load. The background image is kept in
 * two forms that share one lock: encoded bytes and a decoded Image. Whichever form was set last is
 * the source, and the other is rebuilt on demand, with images encoded as PNG. Equality, the hash
 * code and Clone all work over the same field set, and the == operator first forces both images
 * into byte form so it can compare them. Save and Load use the same XML element and attribute
 * names, so a saved design reads back into matching fields.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Garviria.OnCourse.Properties;

#endregion

namespace Garviria.OnCourse.Ink
{
  /// <summary>
  /// Every member that touches the image fields locks on the instance itself, so the byte cache and
  /// the decoded image are never seen half-updated by another thread using the same object.
  /// </summary>
  public class Stationery : ICloneable
  {
    /// <summary>
    /// Leaves fBackgroundImageSize at its default of Size.Empty, which the BackgroundImageSize
    /// getter reads as "not yet measured". fDisplayName is already string.Empty from its field
    /// initialiser.
    /// </summary>
    public Stationery()
    {
      this.fMinSize = Size.Empty;
      this.fBackgroundColorStyle = StationeryColorStyle.None;
      this.fBackgroundColor = Color.White;
      this.fBackgroundImageStyle=StationeryImageStyle.None;
      this.fBackgroundImageTransparency = 1.00F;
      this.fBackgroundImageAlignWithMinSize = false;
      this.fBackgroundImageData=null;
      this.fBackgroundImage=null;
      this.fHorizontalLineStyle = StationeryLineStyle.None;
      this.fHorizontalLineColor = ColorTranslator.FromHtml("#99ccff");
      this.fHorizontalLineSpaceBefore = 0;
      this.fHorizontalLineSpaceBetween = 0;
      this.fVerticalLineStyle = StationeryLineStyle.None;
      this.fVerticalLineColor = ColorTranslator.FromHtml("#99ccff");
      this.fVerticalLineSpaceBefore = 0;
      this.fVerticalLineSpaceBetween = 0;
      this.fLeftMarginLineStyle = StationeryLineStyle.None;
      this.fLeftMarginLineColor = ColorTranslator.FromHtml("#be6482");
      this.fLeftMarginLineSpacing = 0;
      this.fRightMarginLineStyle = StationeryLineStyle.None;
      this.fRightMarginLineColor = ColorTranslator.FromHtml("#be6482");
      this.fRightMarginLineSpacing = 0;
      this.fTitleRectangleStyle = StationeryRectangleStyle.None;
      this.fTitleDateStyle = StationeryDateStyle.None;
      this.fTitleForegroundColor = ColorTranslator.FromHtml("#999999");
      this.fTitleBackgroundColor = Color.White;
      this.fTitleText = "";
      this.fTitleRectangle = Rectangle.Empty;
      this.fTitleBaselineSpaceAfter = 0;
    }

    /// <summary>
    /// Starts from a constructor default and changes only the spacing and style fields each type
    /// needs, so every other field keeps its constructor value. A type not listed in the switch
    /// returns that default object unchanged, with an empty display name.
    /// </summary>
    public static Stationery CreateStockStationery(StationeryStockType type)
    {
      Stationery stationery = new Stationery();
      
      switch (type)
      {
        case StationeryStockType.Blank:
          {
            stationery.fDisplayName = Resources.BlankStationery;
            break;
          }

        case StationeryStockType.Narrow:
          {
            stationery.fDisplayName = Resources.NarrowRuledStationery;
            stationery.fHorizontalLineStyle = StationeryLineStyle.Solid;
            stationery.fHorizontalLineSpaceBetween = SixteenthInch(4);
            stationery.fHorizontalLineSpaceBefore = SixteenthInch(4);
            break;
          }

        case StationeryStockType.College:
          {
            stationery.fDisplayName = Resources.CollegeRuledStationery;
            stationery.fHorizontalLineStyle = StationeryLineStyle.Solid;
            // SixteenthInch(5) is 12700 / 16 = 793.75, and integer division truncates it to 793.
            stationery.fHorizontalLineSpaceBetween = SixteenthInch(5);
            stationery.fHorizontalLineSpaceBefore = SixteenthInch(5);
            break;
          }

        case StationeryStockType.Standard:
          {
            stationery.fDisplayName = Resources.StandardRuledStationery;
            stationery.fHorizontalLineStyle = StationeryLineStyle.Solid;
            // SixteenthInch(6) is 15240 / 16 = 952.5, which truncates to 952.
            stationery.fHorizontalLineSpaceBetween = SixteenthInch(6);
            stationery.fHorizontalLineSpaceBefore = SixteenthInch(6);
            break;
          }

        case StationeryStockType.Wide:
          {
            stationery.fDisplayName = Resources.WideRuledStationery;
            stationery.fHorizontalLineStyle = StationeryLineStyle.Solid;
            // SixteenthInch(9) is 22860 / 16 = 1428.75, which truncates to 1428.
            stationery.fHorizontalLineSpaceBetween = SixteenthInch(9);
            stationery.fHorizontalLineSpaceBefore = SixteenthInch(9);
            break;
          }

        case StationeryStockType.SmallGrid:
          {
            stationery.fDisplayName = Resources.SmallGridStationery;
            stationery.fVerticalLineStyle = StationeryLineStyle.Solid;
            // Grid types set only the spacing between lines and leave both SpaceBefore values at
            // 0, so the first grid line sits at the page edge. SixteenthInch(3) is 7620 / 16 =
            // 476.
            stationery.fVerticalLineSpaceBetween = SixteenthInch(3);
            stationery.fHorizontalLineStyle = StationeryLineStyle.Solid;
            stationery.fHorizontalLineSpaceBetween = SixteenthInch(3);
            break;
          }

        case StationeryStockType.Grid:
          {
            stationery.fDisplayName = Resources.GridStationery;
            stationery.fVerticalLineStyle = StationeryLineStyle.Solid;
            stationery.fVerticalLineSpaceBetween = SixteenthInch(6);
            stationery.fHorizontalLineStyle = StationeryLineStyle.Solid;
            stationery.fHorizontalLineSpaceBetween = SixteenthInch(6);
            break;
          }
      }

      return stationery; 
    }

    /// <summary>
    /// Builds the stock design and then adds a title box and a short date. For ruled types it also
    /// moves the first ruled line down under the box and adds a left margin line. For Blank and the
    /// grid types, only the title settings and the minimum size change.
    /// </summary>
    public static Stationery CreateStockStationeryWithTitle(StationeryStockType type, int width)
    {
      Stationery stationery = CreateStockStationery(type);
      stationery.TitleRectangleStyle = StationeryRectangleStyle.SolidRoundRectangleDottedBaseline;
      // The box is inset 318 units on the left, right and top, so its width is the page width less
      // 2 * 318 = 636. For example, width 20000 gives a width of 19364. A width of 636 or less
      // leaves the box with no positive width.
      stationery.TitleRectangle = new Rectangle(318, 318, (width - 636), 2412);
      stationery.TitleBaselineSpaceAfter = 550;
      stationery.TitleText = string.Empty;
      stationery.TitleDateStyle = StationeryDateStyle.Short;
      stationery.MinWidth = width;
      // Bottom is 318 + 2412 = 2730, so the minimum page height is exactly the bottom of the title
      // box.
      stationery.MinHeight = stationery.TitleRectangle.Bottom;

      switch (type)
      {
        case StationeryStockType.Blank:
        {
          break;
        }

        case StationeryStockType.Standard:
        case StationeryStockType.Narrow:
        case StationeryStockType.College:
        case StationeryStockType.Wide:
        {
          // Lines up the ruling with the title baseline and then adds one more line step. For
          // College: (2730 - 550) + 793 = 2973, so the first ruled line is at 2973 and the next is
          // at 3766. This must come after CreateStockStationery, because it reads the
          // HorizontalLineSpaceBetween that the call set.
          stationery.HorizontalLineSpaceBefore = ((stationery.TitleRectangle.Bottom - stationery.TitleBaselineSpaceAfter) + stationery.HorizontalLineSpaceBetween);
          stationery.LeftMarginLineStyle = StationeryLineStyle.Solid;
          // 1270 units is half of the 2540 units in an inch.
          stationery.LeftMarginLineSpacing = 1270;
          break;
        }
          
        case StationeryStockType.Grid:
        {
          break;
        }

        case StationeryStockType.SmallGrid:
        {
          break;
        }
      }

      return stationery;
    }

    #region Attributes

    public string DisplayName
    {
      get { return fDisplayName; }
      set { fDisplayName = value; }
    }

    public Size MinSize
    {
      get { return fMinSize; }
      set { fMinSize = value; }
    }

    /// <summary>
    /// Writes through the fMinSize field rather than the MinSize property. Size is a struct, so
    /// assigning Width on the property's returned copy would not change the stored value.
    /// </summary>
    public int MinWidth
    {
      get { return fMinSize.Width; }
      set { fMinSize.Width = value; }
    }

    public int MinHeight
    {
      get { return fMinSize.Height; }
      set { fMinSize.Height = value; }
    }

    public bool AlignImageWithMinSize
    {
      get { return fBackgroundImageAlignWithMinSize; }
      set { fBackgroundImageAlignWithMinSize = value; }
    }

    public StationeryColorStyle BackgroundColorStyle
    {
      get { return fBackgroundColorStyle; }
      set { fBackgroundColorStyle = value; }
    }

    public Color BackgroundColor
    {
      get { return fBackgroundColor; }
      set { fBackgroundColor = value; }
    }

    public StationeryImageStyle BackgroundImageStyle
    {
      get { return fBackgroundImageStyle; }
      set { fBackgroundImageStyle = value; }
    }

    public float BackgroundImageTransparency
    {
      get { return fBackgroundImageTransparency; }
      set { fBackgroundImageTransparency = value; }
    }

    /// <summary>
    /// The getter turns a decoded image into cached PNG bytes the first time it is needed. It then
    /// always hands out a new MemoryStream over that cached array, so each caller gets its own read
    /// position and may dispose its stream without affecting the object. It returns null only when
    /// neither form is held.
    /// </summary>
    public Stream BackgroundImageData
    {
      get
      {
        lock (this)
        {
          if (fBackgroundImageData == null && fBackgroundImage != null)
          {
            // The PNG is written to a scratch stream and then rewound so the whole encoding can be
            // copied into the byte cache. The decoded image stays cached alongside the bytes.
            using (Stream stream = new MemoryStream())
            {
              fBackgroundImage.Save(stream, ImageFormat.Png);
              stream.Seek(0, SeekOrigin.Begin);
              fBackgroundImageData = new byte[stream.Length];
              stream.Read(fBackgroundImageData, 0, fBackgroundImageData.Length);
            }
          }

          if (fBackgroundImageData == null)
          {
            return null;
          }

          return new MemoryStream(fBackgroundImageData);
        }
      }
      set
      {
        lock (this)
        {
          if (value == null)
          {
            fBackgroundImageData = null;
          }
          else
          {
            // Reads value.Length bytes from the stream's current position, so the stream must
            // support Length and should be positioned at its start.
            fBackgroundImageData = new byte[value.Length];
            value.Read(fBackgroundImageData, 0, fBackgroundImageData.Length);
          }

          // Clearing the decoded image makes the next BackgroundImage read decode the new bytes
          // instead of returning the old picture.
          fBackgroundImage = null;
        }
      }
    }

    public Image BackgroundImage
    {
      get
      {
        lock (this)
        {
          // Decodes only when bytes exist and no image is cached, so repeated reads return the
          // same Image object.
          if (fBackgroundImageData != null && fBackgroundImage == null)
          {
            // The stream is not disposed, because a GDI+ image created from a stream needs that
            // stream for as long as the image is in use.
            Stream stream = new MemoryStream(fBackgroundImageData);
            fBackgroundImage = Image.FromStream(stream);
          }

          return fBackgroundImage;
        }
      }
      set
      {
        lock (this)
        {
          // Dropping the bytes makes the next BackgroundImageData read re-encode this image as
          // PNG.
          fBackgroundImageData = null;
          fBackgroundImage = value;
        }
      }
    }

    public Size BackgroundImageSize 
    {
      get
      {
        lock (this)
        {
          // Measures the image only while the stored size is still Size.Empty. A size already set
          // by the setter or by Load is never recomputed. Graphics.FromHwnd(IntPtr.Zero) uses the
          // screen's device context, and the pixel width and height are converted through
          // PixelMapX and PixelMapY. The BackgroundImage read inside the lock may decode the bytes
          // first.
          if (fBackgroundImageSize == Size.Empty && BackgroundImage != null)
          {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
              fBackgroundImageSize = new Size(new PixelMapX(graphics, 1f).P2H(BackgroundImage.Width), new PixelMapY(graphics, 1f).P2H(BackgroundImage.Height));
            }
          }
        }

        return fBackgroundImageSize;
      }

      set { fBackgroundImageSize = value; }
    }

    public StationeryLineStyle HorizontalLineStyle
    {
      get { return fHorizontalLineStyle; }
      set { fHorizontalLineStyle = value; }
    }

    public Color HorizontalLineColor
    {
      get { return fHorizontalLineColor; }
      set { fHorizontalLineColor = value; }
    }

    public int HorizontalLineSpaceBefore
    {
      get { return fHorizontalLineSpaceBefore; }
      set { fHorizontalLineSpaceBefore = value; }
    }

    public int HorizontalLineSpaceBetween
    {
      get { return fHorizontalLineSpaceBetween; }
      set { fHorizontalLineSpaceBetween = value; }
    }

    public StationeryLineStyle VerticalLineStyle
    {
      get { return fVerticalLineStyle; }
      set { fVerticalLineStyle = value; }
    }

    public Color VerticalLineColor
    {
      get { return fVerticalLineColor; }
      set { fVerticalLineColor = value; }
    }

    public int VerticalLineSpaceBefore
    {
      get { return fVerticalLineSpaceBefore; }
      set { fVerticalLineSpaceBefore = value; }
    }

    public int VerticalLineSpaceBetween
    {
      get { return fVerticalLineSpaceBetween; }
      set { fVerticalLineSpaceBetween = value; }
    }

    public StationeryLineStyle LeftMarginLineStyle
    {
      get { return fLeftMarginLineStyle; }
      set { fLeftMarginLineStyle = value; }
    }

    public Color LeftMarginLineColor
    {
      get { return fLeftMarginLineColor; }
      set { fLeftMarginLineColor = value; }
    }

    public int LeftMarginLineSpacing
    {
      get { return fLeftMarginLineSpacing; }
      set { fLeftMarginLineSpacing = value; }
    }

    public StationeryLineStyle RightMarginLineStyle
    {
      get { return fRightMarginLineStyle; }
      set { fRightMarginLineStyle = value; }
    }

    public Color RightMarginLineColor
    {
      get { return fRightMarginLineColor; }
      set { fRightMarginLineColor = value; }
    }

    public int RightMarginLineSpacing
    {
      get { return fRightMarginLineSpacing; }
      set { fRightMarginLineSpacing = value; }
    }

    public StationeryRectangleStyle TitleRectangleStyle
    {
      get { return fTitleRectangleStyle; }
      set { fTitleRectangleStyle = value; }
    }

    public StationeryDateStyle TitleDateStyle
    {
      get { return fTitleDateStyle; }
      set { fTitleDateStyle = value; }
    }

    public Color TitleForegroundColor
    {
      get { return fTitleForegroundColor; }
      set { fTitleForegroundColor = value; }
    }

    public Color TitleBackgroundColor
    {
      get { return fTitleBackgroundColor; }
      set { fTitleBackgroundColor = value; }
    }

    public string TitleText
    {
      get { return fTitleText;}
      set { fTitleText = value; }
    }

    public Rectangle TitleRectangle
    {
      get { return fTitleRectangle; }
      set { fTitleRectangle = value; }
    }

    public int TitleBaselineSpaceAfter
    {
      get { return fTitleBaselineSpaceAfter; }
      set { fTitleBaselineSpaceAfter = value; }
    }

    /// <summary>
    /// Only styles and title text decide blankness. Background colour, spacings and display name
    /// are ignored, so a coloured page with no lines, image or title still counts as blank.
    /// fTitleText must not be null here.
    /// </summary>
    public bool IsBlank
    {
      get
      {
        return ((this.fBackgroundImageStyle == StationeryImageStyle.None) &&
             (this.fHorizontalLineStyle == StationeryLineStyle.None) &&
             (this.fVerticalLineStyle == StationeryLineStyle.None) &&
             (this.fLeftMarginLineStyle == StationeryLineStyle.None) &&
             (this.fRightMarginLineStyle == StationeryLineStyle.None) &&
             (this.fTitleRectangleStyle == StationeryRectangleStyle.None) &&
             (this.fTitleDateStyle == StationeryDateStyle.None) &&
             (this.fTitleText.Length == 0));
      }
    }

    #endregion Attributes

    /// <summary>
    /// Converts sixteenths of an inch to layout units at 2540 units per inch, truncating any
    /// fraction. For example, part 3 gives 476.
    /// </summary>
    private static int SixteenthInch(int part)
    {
      return (part * 2540 / 16);
    }

    #region Object Overrides

    /// <summary>
    /// Delegates to the == operator, so Equals has the same field-by-field rules, including the
    /// byte comparison of image data.
    /// </summary>
    public override bool Equals(object obj)
    {
      return (obj is Stationery) ? (this == (Stationery)obj) : false;
    }

    /// <summary>
    /// Combines the same fields that == compares, except the image bytes, so two objects that ==
    /// calls equal always get equal hash codes. It needs fDisplayName and fTitleText to be
    /// non-null.
    /// </summary>
    public override int GetHashCode()
    {
      return (fDisplayName.GetHashCode() ^ fMinSize.GetHashCode() ^ fBackgroundColorStyle.GetHashCode() ^ fBackgroundColor.GetHashCode() ^ fBackgroundImageStyle.GetHashCode() ^ fBackgroundImageTransparency.GetHashCode() ^ fBackgroundImageAlignWithMinSize.GetHashCode() ^ fBackgroundImageSize.GetHashCode() ^ fHorizontalLineStyle.GetHashCode() ^ fHorizontalLineColor.GetHashCode() ^ fHorizontalLineSpaceBefore.GetHashCode() ^ fHorizontalLineSpaceBetween.GetHashCode() ^ fVerticalLineStyle.GetHashCode() ^ fVerticalLineColor.GetHashCode() ^ fVerticalLineSpaceBefore.GetHashCode() ^ fVerticalLineSpaceBetween.GetHashCode() ^ fLeftMarginLineStyle.GetHashCode() ^ fLeftMarginLineColor.GetHashCode() ^ fLeftMarginLineSpacing.GetHashCode() ^ fRightMarginLineStyle.GetHashCode() ^ fRightMarginLineColor.GetHashCode() ^ fRightMarginLineSpacing.GetHashCode() ^ fTitleRectangleStyle.GetHashCode() ^ fTitleDateStyle.GetHashCode() ^ fTitleForegroundColor.GetHashCode() ^ fTitleBackgroundColor.GetHashCode() ^ fTitleText.GetHashCode() ^ fTitleRectangle.GetHashCode() ^ fTitleBaselineSpaceAfter.GetHashCode());
    }

    #endregion Object Overrides

    #region Generic Comparison

    /// <summary>
    /// Compares display name, sizes, styles, colours, spacings and title fields one group at a
    /// time, and returns false at the first difference. The background image is compared as encoded
    /// bytes rather than as Image objects.
    /// </summary>
    public static bool operator ==(Stationery stationery1, Stationery stationery2)
    {
      // Reference equality covers the case where both sides are null, so null == null is true.
      // Exactly one null side reaches the final else and returns false.
      if ((object)stationery1 == (object)stationery2)
      {
        return true;
      }
      else if ((object)stationery1 != null && (object)stationery2 != null)
      {
        if (stationery1.DisplayName != stationery2.DisplayName)
        {
          return false;
        }
        else if (stationery1.fMinSize != stationery2.fMinSize)
        {
          return false;
        }
        else if (stationery1.fBackgroundColorStyle != stationery2.fBackgroundColorStyle || stationery1.fBackgroundColor != stationery2.fBackgroundColor)
        {
          return false;
        }
        else if (stationery1.fBackgroundImageStyle != stationery2.fBackgroundImageStyle || stationery1.fBackgroundImageTransparency != stationery2.fBackgroundImageTransparency || stationery1.fBackgroundImageAlignWithMinSize != stationery2.fBackgroundImageAlignWithMinSize || stationery1.fBackgroundImageSize != stationery2.fBackgroundImageSize)
        {
          return false;
        }
        else
        {
          // Ensure data is in the data member rather than the image member before we compare data members
  
          if (stationery1.fBackgroundImageData == null && stationery1.BackgroundImage != null)
          {
            // Reading BackgroundImageData only to dispose the stream at once is a way to fill
            // fBackgroundImageData with the PNG encoding. The comparison below reads that field
            // directly.
            using (Stream stream = stationery1.BackgroundImageData)
            {
            }
          }

          if (stationery2.fBackgroundImageData == null && stationery2.BackgroundImage != null)
          {
            using (Stream stream = stationery2.BackgroundImageData)
            {
            }
          }

          // Comparing the two array references first lets clones, which share one array, and two
          // image-less objects both pass without a byte loop. If only one side has data, the inner
          // else returns false.
          if (stationery1.fBackgroundImageData != stationery2.fBackgroundImageData)
          {
            if (stationery1.fBackgroundImageData != null && stationery2.fBackgroundImageData != null)
            {
              if (stationery1.fBackgroundImageData.Length != stationery2.fBackgroundImageData.Length)
              {
                return false;
              }
              else
              {
                int length = stationery1.fBackgroundImageData.Length;
                for (int i = 0; i < length; i++)
                {
                  if (stationery1.fBackgroundImageData[i] != stationery2.fBackgroundImageData[i])
                  {
                    return false;
                  }
                }
              }
            }
            else
            {
              return false;
            }
          }

          // This is reached only once the image bytes match, so the line, margin and title groups
          // are checked last.
          if (stationery1.fHorizontalLineStyle != stationery2.fHorizontalLineStyle || stationery1.fHorizontalLineColor != stationery2.fHorizontalLineColor || stationery1.fHorizontalLineSpaceBefore != stationery2.fHorizontalLineSpaceBefore || stationery1.fHorizontalLineSpaceBetween != stationery2.fHorizontalLineSpaceBetween)
          {
            return false;
          }
          else if (stationery1.fVerticalLineStyle != stationery2.fVerticalLineStyle || stationery1.fVerticalLineColor != stationery2.fVerticalLineColor || stationery1.fVerticalLineSpaceBefore != stationery2.fVerticalLineSpaceBefore || stationery1.fVerticalLineSpaceBetween != stationery2.fVerticalLineSpaceBetween)
          {
            return false;
          }
          else if (stationery1.fLeftMarginLineStyle != stationery2.fLeftMarginLineStyle || stationery1.fLeftMarginLineColor != stationery2.fLeftMarginLineColor || stationery1.fLeftMarginLineSpacing != stationery2.fLeftMarginLineSpacing)
          {
            return false;
          }
          else if (stationery1.fRightMarginLineStyle != stationery2.fRightMarginLineStyle || stationery1.fRightMarginLineColor != stationery2.fRightMarginLineColor || stationery1.fRightMarginLineSpacing != stationery2.fRightMarginLineSpacing)
          {
            return false;
          }
          else if (stationery1.fTitleRectangleStyle != stationery2.fTitleRectangleStyle || stationery1.fTitleDateStyle != stationery2.fTitleDateStyle || stationery1.fTitleForegroundColor != stationery2.fTitleForegroundColor || stationery1.fTitleBackgroundColor != stationery2.fTitleBackgroundColor || stationery1.fTitleText != stationery2.fTitleText || stationery1.fTitleRectangle != stationery2.fTitleRectangle || stationery1.fTitleBaselineSpaceAfter != stationery2.fTitleBaselineSpaceAfter)
          {
            return false;
          }
          else
          {
            return true;
          }
        }
      }
      else
      {
        return false;
      }
    }

    public static bool operator !=(Stationery stationery1, Stationery stationery2)
    {
      return !(stationery1 == stationery2);
    }
    
    #endregion Generic Comparison

    #region ICloneable Members

    /// <summary>
    /// Copies every field inside the lock, so the image bytes and the decoded image come from one
    /// consistent state. The clone shares the same byte array and the same Image object with the
    /// source rather than copying them. The image-data setter replaces the array instead of writing
    /// into it, so resetting data on one object leaves the other's bytes alone.
    /// </summary>
    public object Clone()
    {
      // Duplicate

      Stationery stationery = new Stationery();
      lock (this)
      {
        stationery.fDisplayName = fDisplayName;
        stationery.fMinSize = fMinSize;
        stationery.fBackgroundImageAlignWithMinSize = fBackgroundImageAlignWithMinSize;
        stationery.fBackgroundColorStyle = fBackgroundColorStyle;
        stationery.fBackgroundColor = fBackgroundColor;
        stationery.fBackgroundImageStyle = fBackgroundImageStyle;
        stationery.fBackgroundImageTransparency = fBackgroundImageTransparency;
        // Array and Image are reference types, so both objects now point at the same data until
        // either one's setter assigns a new value.
        stationery.fBackgroundImageData = fBackgroundImageData;
        stationery.fBackgroundImage = fBackgroundImage;
        stationery.fBackgroundImageSize = fBackgroundImageSize;
        stationery.fHorizontalLineStyle = fHorizontalLineStyle;
        stationery.fHorizontalLineColor = fHorizontalLineColor;
        stationery.fHorizontalLineSpaceBefore = fHorizontalLineSpaceBefore;
        stationery.fHorizontalLineSpaceBetween = fHorizontalLineSpaceBetween;
        stationery.fVerticalLineStyle = fVerticalLineStyle;
        stationery.fVerticalLineColor = fVerticalLineColor;
        stationery.fVerticalLineSpaceBefore = fVerticalLineSpaceBefore;
        stationery.fVerticalLineSpaceBetween = fVerticalLineSpaceBetween;
        stationery.fLeftMarginLineStyle = fLeftMarginLineStyle;
        stationery.fLeftMarginLineColor = fLeftMarginLineColor;
        stationery.fLeftMarginLineSpacing = fLeftMarginLineSpacing;
        stationery.fRightMarginLineStyle = fRightMarginLineStyle;
        stationery.fRightMarginLineColor = fRightMarginLineColor;
        stationery.fRightMarginLineSpacing = fRightMarginLineSpacing;
        stationery.fTitleRectangleStyle = fTitleRectangleStyle;
        stationery.fTitleDateStyle = fTitleDateStyle;
        stationery.fTitleForegroundColor = fTitleForegroundColor;
        stationery.fTitleBackgroundColor = fTitleBackgroundColor;
        stationery.fTitleText = fTitleText;
        stationery.fTitleRectangle = fTitleRectangle;
        stationery.fTitleBaselineSpaceAfter = fTitleBaselineSpaceAfter;
      }

      return stationery;
    }

    #endregion ICloneable Members
    
    /// <summary>
    /// Wraps the stream in an XmlTextReader and hands it to the reader overload, then closes the
    /// reader.
    /// </summary>
    public void Load(Stream stream)
    {
      XmlTextReader xml = new XmlTextReader(stream);
      // With no resolver, the reader does not fetch external DTDs or entities named in the
      // document.
      xml.XmlResolver = null;
      // MoveToContent skips any declaration, whitespace or comments and stops on the root element.
      // That is where the reader overload expects to find the stationery attributes.
      xml.MoveToContent();

      Load(xml);
      xml.Close();
    }

    /// <summary>
    /// Expects the reader to be on the stationery element, and leaves it just past that element's
    /// end. It only overwrites fields whose attributes or elements are present, so loading into an
    /// object that is already in use keeps its other values. Unknown attributes are ignored and
    /// unknown elements are skipped. Bad numbers throw FormatException, unknown enum names throw
    /// ArgumentException, and colours are read by ColorTranslator.FromHtml.
    /// </summary>
    public void Load(XmlReader xml)
    {
      string stringValue;

      // Stationery

      while (xml.MoveToNextAttribute())
      {
        switch (xml.Name)
        {
          case "displayName":
          {
            fDisplayName = xml.Value;
            break;
          }
          
          case "minWidth":
          {
            fMinSize.Width = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
            break;
          }
          
          case "minHeight":
          {
            fMinSize.Height = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
            break;
          }
        }
      }
      
      // Attribute reads leave the reader on an attribute node. Moving back is needed before
      // IsEmptyElement and Read can act on the element itself.
      xml.MoveToElement(); // Move back to stationery

      if (!xml.IsEmptyElement)
      {
        // After this Read, the loop relies on every branch moving the reader past the node it
        // handled. Otherwise the loop would revisit the same node.
        xml.Read(); // Position to first child stationery content element
        while (xml.NodeType != XmlNodeType.EndElement)
        {
          if (xml.NodeType == XmlNodeType.Element)
          {
            switch (xml.Name)
            {
              case "background":
              {
                // Background default

                while (xml.MoveToNextAttribute())
                {
                  switch (xml.Name)
                  {
                    case "style":
                    {
                      // Parsing ignores case, so "solid" and "Solid" both load, while Save writes
                      // the enum's exact names.
                      fBackgroundColorStyle = (StationeryColorStyle)Enum.Parse(typeof(StationeryColorStyle), xml.Value, true);
                      break;
                    }

                    case "color":
                    {
                      this.fBackgroundColor = ColorTranslator.FromHtml(xml.Value);
                      break;
                    }
                  }
                }

                xml.MoveToElement(); // Move back to background

                if (!xml.IsEmptyElement)
                {
                  xml.Read(); // Position to image or dirty template element
                  while (xml.NodeType != XmlNodeType.EndElement)
                  {
                    if (xml.NodeType == XmlNodeType.Element && xml.Name == "image")
                    {
                      // Image background

                      while (xml.MoveToNextAttribute())
                      {
                        switch (xml.Name)
                        {
                          case "style":
                          {
                            fBackgroundImageStyle = (StationeryImageStyle)Enum.Parse(typeof(StationeryImageStyle), xml.Value, true);
                            break;
                          }

                          case "transparency":
                          {
                            fBackgroundImageTransparency = Convert.ToSingle(xml.Value, CultureInfo.InvariantCulture);
                            break;
                          }

                          case "alignWithMinSize":
                          {
                            fBackgroundImageAlignWithMinSize = Convert.ToBoolean(xml.Value, CultureInfo.InvariantCulture);
                            break;
                          }

                          case "width":
                          {
                            fBackgroundImageSize.Width = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                            break;
                          }

                          case "height":
                          {
                            fBackgroundImageSize.Height = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                            break;
                          }
                        }
                      }

                      xml.MoveToElement(); // Move back to image

                      if (!xml.IsEmptyElement)
                      {
                        xml.Read(); // Position to data content of image
                        while (xml.NodeType != XmlNodeType.EndElement)
                        {
                          if (xml.NodeType == XmlNodeType.Element && xml.Name=="data")
                          {
                            // Image data

                            stringValue = xml.ReadElementString(); // Image data (without encoding prefix)
                            // The data text may or may not start with the 7-character "base64:"
                            // prefix. With the prefix, the text after it is decoded. Without it,
                            // the whole string is decoded. The decoded image cache is cleared so
                            // the next read decodes these bytes.
                            if (string.Compare(stringValue, 0, "base64:", 0, 7 /* strlen(""base64:") */) == 0)
                            {
                              fBackgroundImageData = Convert.FromBase64String(stringValue.Substring(7));
                            }
                            else
                            {
                              fBackgroundImageData = Convert.FromBase64String(stringValue); // No encoding prefix
                            }

                            fBackgroundImage = null;
                          }
                          else
                          {
                            xml.Skip();
                          }
                        }
                      }
                      
                      // One Read handles both shapes of element. For an empty image element it
                      // steps past that element. Otherwise the loop above stops on the closing tag
                      // and this Read steps past it.
                      xml.Read(); // Read to the end of the background image 
                    }
                    else
                    {
                      xml.Skip();
                    }
                  }
                }

                // As with the image element, this single Read steps past either an empty
                // background element or its closing tag.
                xml.Read(); // Read to the end of the background

                break;
              }

              case "lineLayout":
              {
                // Line layout

                if (!xml.IsEmptyElement)
                {
                  xml.Read(); // Position to first line element
                  while (xml.NodeType != XmlNodeType.EndElement)
                  {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                      switch (xml.Name)
                      {
                        case "horizontal":
                        {
                          // Horizontal lines

                          while (xml.MoveToNextAttribute())
                          {
                            switch (xml.Name)
                            {
                              case "style":
                              {
                                fHorizontalLineStyle = (StationeryLineStyle)Enum.Parse(typeof(StationeryLineStyle), xml.Value, true);
                                break;
                              }

                              case "color":
                              {
                                fHorizontalLineColor = ColorTranslator.FromHtml(xml.Value);
                                break;
                              }

                              case "spaceBefore":
                              {
                                fHorizontalLineSpaceBefore = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                                break;
                              }

                              case "spaceBetween":
                              {
                                fHorizontalLineSpaceBetween = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                                break;
                              }
                            }
                          }

                          xml.MoveToElement(); // Move back to horizontal
                          // Skip moves past the element and any children it has, so content inside
                          // a line element is ignored and the reader ends on the next sibling.
                          xml.Skip();       // Ignore dirty lines
                          break;
                        }

                        case "vertical":
                        {
                          // Vertical lines
                          while (xml.MoveToNextAttribute())
                          {
                            switch (xml.Name)
                            {
                              case "style":
                              {
                                fVerticalLineStyle = (StationeryLineStyle)Enum.Parse(typeof(StationeryLineStyle), xml.Value, true);
                                break;
                              }

                              case "color":
                              {
                                fVerticalLineColor = ColorTranslator.FromHtml(xml.Value);
                                break;
                              }

                              case "spaceBefore":
                              {
                                fVerticalLineSpaceBefore = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                                break;
                              }

                              case "spaceBetween":
                              {
                                fVerticalLineSpaceBetween = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                                break;
                              }
                            }
                          }

                          xml.MoveToElement(); // Move back to vertical
                          xml.Skip();       // Ignore dirty lines
                          break;
                        }

                        case "leftMargin":
                        {
                          // Left margin line

                          while (xml.MoveToNextAttribute())
                          {
                            switch (xml.Name)
                            {
                              case "style":
                              {
                                fLeftMarginLineStyle = (StationeryLineStyle)Enum.Parse(typeof(StationeryLineStyle), xml.Value, true);
                                break;
                              }

                              case "color":
                              {
                                fLeftMarginLineColor = ColorTranslator.FromHtml(xml.Value);
                                break;
                              }

                              case "spacing":
                              {
                                fLeftMarginLineSpacing = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                                break;
                              }
                            }
                          }

                          xml.MoveToElement(); // Move back to leftMargin
                          xml.Skip();       // Ignore dirty lines
                          break;
                        }

                        case "rightMargin":
                        {
                          // Right margin line
                          
                          while (xml.MoveToNextAttribute())
                          {
                            switch (xml.Name)
                            {
                              case "style":
                              {
                                fRightMarginLineStyle = (StationeryLineStyle)Enum.Parse(typeof(StationeryLineStyle), xml.Value, true);
                                break;
                              }

                              case "color":
                              {
                                fRightMarginLineColor = ColorTranslator.FromHtml(xml.Value);
                                break;
                              }

                              case "spacing":
                              {
                                fRightMarginLineSpacing = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                                break;
                              }
                            }
                          }

                          xml.MoveToElement(); // Move back to rightMargin
                          xml.Skip();       // Ignore dirty lines
                          break;
                        }

                        default:
                        {
                          xml.Skip();
                          break;
                        }
                      }
                    }
                    else
                    {
                      xml.Skip();
                    }
                  }
                }
                
                xml.Read(); // Read to the end of the line layout 
                
                break;
              }

              case "title":
              {
                // Title

                while (xml.MoveToNextAttribute())
                {
                  switch (xml.Name)
                  {
                    case "style":
                    {
                      fTitleRectangleStyle = (StationeryRectangleStyle)Enum.Parse(typeof(StationeryRectangleStyle), xml.Value, true);
                      break;
                    }

                    case "dateStyle":
                    {
                      fTitleDateStyle = (StationeryDateStyle)Enum.Parse(typeof(StationeryDateStyle), xml.Value, true);
                      break;
                    }

                    case "foreColor":
                    {
                      fTitleForegroundColor = ColorTranslator.FromHtml(xml.Value);
                      break;
                    }

                    case "backColor":
                    {
                      fTitleBackgroundColor = ColorTranslator.FromHtml(xml.Value);
                      break;
                    }

                    case "x":
                    {
                      fTitleRectangle.X = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                      break;
                    }

                    case "y":
                    {
                      fTitleRectangle.Y = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                      break;
                    }

                    case "width":
                    {
                      fTitleRectangle.Width = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                      break;
                    }

                    case "height":
                    {
                      fTitleRectangle.Height = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                      break;
                    }

                    case "baselineSpaceAfter":
                    {
                      fTitleBaselineSpaceAfter = Convert.ToInt32(xml.Value, CultureInfo.InvariantCulture);
                      break;
                    }
                  }
                }

                xml.MoveToElement(); // Move back to title

                if (!xml.IsEmptyElement)
                {
                  xml.Read();
                  while (xml.NodeType != XmlNodeType.EndElement)
                  {
                    if (xml.NodeType == XmlNodeType.Element && xml.Name == "text")
                    {
                      // ReadElementString returns the element's text and leaves the reader after
                      // its end tag, so the loop does not need its own Read here.
                      fTitleText = xml.ReadElementString();
                    }
                    else
                    {
                      xml.Skip();
                    }
                  }
                }
                
                // Steps past the title's closing tag, or past the title itself when it is an empty
                // element.
                xml.Read(); // Read to the end of the title 

                break;
              }

              default:
              {
                xml.Skip();
                break;
              }
            }
          }
          else
          {
            // Whitespace, comments and text between child elements are stepped over one node at a
            // time until the stationery end tag is reached.
            xml.Read();
          }
        }

        // Leaves the reader after the whole stationery element, so a caller reading a larger
        // document can continue with the next node.
        xml.Read(); // Read to the end of the stationery 
      }
    }

    /// <summary>
    /// Writes UTF-8 with indentation. Close flushes the buffered XML to the stream.
    /// </summary>
    public void Save(Stream stream)
    {
      XmlTextWriter xml = new XmlTextWriter(stream, Encoding.UTF8);
      xml.Formatting = Formatting.Indented;

      Save(xml);
      xml.Close();
    }

    /// <summary>
    /// Writes one stationery element with background, lineLayout and title children, using the
    /// names that Load reads back. It does not write a document declaration, so callers can embed
    /// the element in a larger document.
    /// </summary>
    public void Save(XmlWriter xml)
    {
      xml.WriteStartElement("stationery");
      
      // An empty or null name is left out entirely. Loading that output into an existing object
      // therefore keeps that object's current display name.
      if (fDisplayName != null && fDisplayName.Length > 0)
      {
        xml.WriteAttributeString("displayName", fDisplayName);
      }
      
      xml.WriteAttributeString("minWidth", fMinSize.Width.ToString(CultureInfo.InvariantCulture));
      xml.WriteAttributeString("minHeight", fMinSize.Height.ToString(CultureInfo.InvariantCulture));
      
      // Background defaults

      xml.WriteStartElement("background");
      xml.WriteAttributeString("style", fBackgroundColorStyle.ToString());
      xml.WriteAttributeString("color", ColorTranslator.ToHtml(fBackgroundColor));
      
      // Reading BackgroundImageData here does more than test for an image. It also fills
      // fBackgroundImageData with the PNG encoding when only a decoded image is held, which the
      // base64 step below reads directly.
      if (fBackgroundImageStyle!=StationeryImageStyle.None && BackgroundImageData != null)
      {
        // Image background

        xml.WriteStartElement("image");
        xml.WriteAttributeString("style", fBackgroundImageStyle.ToString());
        // These come from the raw size field, which stays 0 by 0 until the BackgroundImageSize
        // getter has measured the image or a load or setter has filled it.
        xml.WriteAttributeString("width", fBackgroundImageSize.Width.ToString(CultureInfo.InvariantCulture));
        xml.WriteAttributeString("height", fBackgroundImageSize.Height.ToString(CultureInfo.InvariantCulture));
        xml.WriteAttributeString("transparency", fBackgroundImageTransparency.ToString(CultureInfo.InvariantCulture));
        xml.WriteAttributeString("alignWithMinSize", fBackgroundImageAlignWithMinSize.ToString(CultureInfo.InvariantCulture));
        String strBase64= Convert.ToBase64String(fBackgroundImageData); 
        // The image bytes go out as base64 text under a data element, which Load decodes with or
        // without a "base64:" prefix.
        Element.WriteLongString(xml, "data", strBase64);
        xml.WriteEndElement();
      }
      
      xml.WriteEndElement();
      
      // Line layout

      xml.WriteStartElement("lineLayout");
      
      // Horizontal (dirty) lines

      xml.WriteStartElement("horizontal");
      xml.WriteAttributeString("style", fHorizontalLineStyle.ToString());
      // Colour and spacing are written only for a visible line. When the style is None, a later
      // Load keeps whatever colour and spacing the target object already had.
      if (fHorizontalLineStyle != StationeryLineStyle.None)
      {
        xml.WriteAttributeString("color", ColorTranslator.ToHtml(fHorizontalLineColor));
        xml.WriteAttributeString("spaceBefore", fHorizontalLineSpaceBefore.ToString(CultureInfo.InvariantCulture));
        xml.WriteAttributeString("spaceBetween", fHorizontalLineSpaceBetween.ToString(CultureInfo.InvariantCulture));
      }
      
      xml.WriteEndElement();
      
      // Vertical (dirty) lines

      xml.WriteStartElement("vertical");
      xml.WriteAttributeString("style", fVerticalLineStyle.ToString());
      if (fVerticalLineStyle != StationeryLineStyle.None)
      {
        xml.WriteAttributeString("color", ColorTranslator.ToHtml(fVerticalLineColor));
        xml.WriteAttributeString("spaceBefore", fVerticalLineSpaceBefore.ToString(CultureInfo.InvariantCulture));
        xml.WriteAttributeString("spaceBetween", fVerticalLineSpaceBetween.ToString(CultureInfo.InvariantCulture));
      }
      
      xml.WriteEndElement();
      
      // Left margin (dirty) lines

      xml.WriteStartElement("leftMargin");
      xml.WriteAttributeString("style", fLeftMarginLineStyle.ToString());
      if (fLeftMarginLineStyle != StationeryLineStyle.None)
      {
        xml.WriteAttributeString("color", ColorTranslator.ToHtml(fLeftMarginLineColor));
        xml.WriteAttributeString("spacing", fLeftMarginLineSpacing.ToString(CultureInfo.InvariantCulture));
      }
      
      xml.WriteEndElement();
      
      // Right margin (dirty) lines
      
      xml.WriteStartElement("rightMargin");
      xml.WriteAttributeString("style", fRightMarginLineStyle.ToString());
      if (fRightMarginLineStyle != StationeryLineStyle.None)
      {
        xml.WriteAttributeString("color", ColorTranslator.ToHtml(fRightMarginLineColor));
        xml.WriteAttributeString("spacing", fRightMarginLineSpacing.ToString(CultureInfo.InvariantCulture));
      }
      
      xml.WriteEndElement();
      
      xml.WriteEndElement();
      
      // Title

      xml.WriteStartElement("title");
      xml.WriteAttributeString("style", fTitleRectangleStyle.ToString());
      xml.WriteAttributeString("dateStyle", fTitleDateStyle.ToString());
      xml.WriteAttributeString("foreColor", ColorTranslator.ToHtml(fTitleForegroundColor));
      xml.WriteAttributeString("backColor", ColorTranslator.ToHtml(fTitleBackgroundColor));
      xml.WriteAttributeString("x", fTitleRectangle.X.ToString(CultureInfo.InvariantCulture));
      xml.WriteAttributeString("y", fTitleRectangle.Y.ToString(CultureInfo.InvariantCulture));
      xml.WriteAttributeString("width", fTitleRectangle.Width.ToString(CultureInfo.InvariantCulture));
      xml.WriteAttributeString("height", fTitleRectangle.Height.ToString(CultureInfo.InvariantCulture));
      xml.WriteAttributeString("baselineSpaceAfter", fTitleBaselineSpaceAfter.ToString(CultureInfo.InvariantCulture));

      // A title element with no text child loads as the target's existing title text, not as an
      // empty string. fTitleText must not be null here.
      if (fTitleText.Length > 0)
      {
        xml.WriteElementString("text", fTitleText);
      }
      
      xml.WriteEndElement();
      
      xml.WriteEndElement();
    }

    #region Members
    
    private string fDisplayName = string.Empty;
    /// <summary>
    /// Width and height are updated in place by MinWidth, MinHeight and Load, because Size is a
    /// value type.
    /// </summary>
    private Size fMinSize;
    private StationeryColorStyle fBackgroundColorStyle;
    private Color fBackgroundColor;
    private StationeryImageStyle fBackgroundImageStyle;
    private float fBackgroundImageTransparency;
    private bool fBackgroundImageAlignWithMinSize;
    /// <summary>
    /// Encoded image bytes: the cache the data getter fills from fBackgroundImage, or the source
    /// when set directly or loaded. Clone shares this array with the copy.
    /// </summary>
    private byte[] fBackgroundImageData;
    /// <summary>
    /// Decoded form of the background. It is cleared whenever new bytes are assigned, so it never
    /// outlives the data it came from.
    /// </summary>
    private Image fBackgroundImage;
    /// <summary>
    /// Size.Empty means "not measured". The getter then converts the image's pixel size once and
    /// keeps the result.
    /// </summary>
    private Size fBackgroundImageSize;
    private StationeryLineStyle fHorizontalLineStyle;
    private Color fHorizontalLineColor;
    private int fHorizontalLineSpaceBefore;
    private int fHorizontalLineSpaceBetween;
    private StationeryLineStyle fVerticalLineStyle;
    private Color fVerticalLineColor;
    private int fVerticalLineSpaceBefore;
    private int fVerticalLineSpaceBetween;
    private StationeryLineStyle fLeftMarginLineStyle;
    private Color fLeftMarginLineColor;
    private int fLeftMarginLineSpacing;
    private StationeryLineStyle fRightMarginLineStyle;
    private Color fRightMarginLineColor;
    private int fRightMarginLineSpacing;
    private StationeryRectangleStyle fTitleRectangleStyle;
    private StationeryDateStyle fTitleDateStyle;
    private Color fTitleForegroundColor;
    private Color fTitleBackgroundColor;
    /// <summary>
    /// Set to an empty string by the constructor. IsBlank, GetHashCode and Save read its Length or
    /// hash without a null check.
    /// </summary>
    private string fTitleText;
    private Rectangle fTitleRectangle;
    private int fTitleBaselineSpaceAfter;
    #endregion Members
  }
}
