/*
 * Holds one set of text and ink formatting values alongside a second mask that records which of
 * them have actually been assigned, so a format can report some attributes and leave the rest
 * unknown. Every property setter stores its value and turns on its bit in the mask. Every getter
 * returns the stored value only while that bit is on, and otherwise a fixed default. The Font
 * property turns the name, size and style into a GDI+ font, using a sans-serif family when the
 * name cannot be resolved and trimming styles the family lacks through GetSafeFontStyle. Static
 * helpers keep a style and a mask as extended properties on Ink DrawingAttributes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Microsoft.Ink;
using System.Drawing.Text;

namespace Garviria.OnCourse.Ink
{
    /// <summary>
    /// Two FormatFlags values carry the state: fStyle holds the bold, italic, underline and
    /// strikeout bits, and fFlags is the validity mask. Both use the same enum bits, so Bold sets
    /// FormatFlags.Bold in fFlags to mark it known and in fStyle to turn it on.
    /// </summary>
    public sealed class Format
    {
        public const float BoldFactor = 1.5f;
        public const float ItalicShear = 0.35f;

        #region Constructors
        public Format()
        {
        }
        #endregion

        #region Static GUIDs

        /// <summary>
        /// The style and mask helpers key their extended properties by these fixed GUIDs. A new
        /// Guid is built on each access, but the value never changes, so data written by SetStyle
        /// is found again by GetStyle.
        /// </summary>
        static private Guid StyleGuid
        {
            get { return new Guid("72A8785F-C243-4886-8FFD-86E2DE29E425"); }
        }            

        static private Guid MaskGuid
        {
            get { return new Guid("7212680D-BB97-4a11-9325-3520B18E9EBA"); }
        }
        #endregion

        #region Static Sets
        /// <summary>
        /// Replaces any earlier style on the attributes: the existing entry is removed before
        /// adding, so only one value is ever stored under the style GUID.
        /// </summary>
        static public void SetStyle(DrawingAttributes attributes, FormatFlags style)
        {
            if (attributes.ExtendedProperties.DoesPropertyExist(StyleGuid))
            {
                attributes.ExtendedProperties.Remove(StyleGuid);
            }
            attributes.ExtendedProperties.Add(StyleGuid, style);
        }

        /// <summary>
        /// Reads back what SetStyle stored. Attributes that never had a style return
        /// FormatFlags.None.
        /// </summary>
        static public FormatFlags GetStyle(DrawingAttributes attributes)
        {
            if (attributes.ExtendedProperties.DoesPropertyExist(StyleGuid))
            {
                return (FormatFlags)attributes.ExtendedProperties[StyleGuid].Data;
            }
            return FormatFlags.None;
        }

        /// <summary>
        /// Uses the same replace-then-add steps as SetStyle, but under the mask GUID, so a style
        /// and its mask can be kept on the same DrawingAttributes.
        /// </summary>
        static public void SetMask(DrawingAttributes attributes, FormatFlags mask)
        {
            if (attributes.ExtendedProperties.DoesPropertyExist(MaskGuid))
            {
                attributes.ExtendedProperties.Remove(MaskGuid);
            }
            attributes.ExtendedProperties.Add(MaskGuid, mask);
        }

        static public FormatFlags GetMask(DrawingAttributes attributes)
        {
            if (attributes.ExtendedProperties.DoesPropertyExist(MaskGuid))
            {
                return (FormatFlags)attributes.ExtendedProperties[MaskGuid].Data;
            }
            return FormatFlags.None;
        }
        #endregion
        // Values
        private FormatFlags fStyle = FormatFlags.None; // default is no style
        /// <summary>
        /// The value fields below keep their last assigned value even after their mask bit is
        /// cleared. The properties hide them until the bit is set again.
        /// </summary>
        private Size fSize = new Size(0,0); // default is 0,0 size.
        private PenTip fPenTip = PenTip.Ball; // default is ball tip
        private String fFontName = String.Empty; // default is no font
        private float fFontSize = 0.0f;  // default is no font
        private Color fColor = Color.Empty;  // default is no color
        private Color fFillColor = Color.Empty;  // default is no fill color
        private Baseline fBaseline = Baseline.Normal; // default is normal baseline
        private String fLink = String.Empty; // default no link
        private Alignment fAlignment = Alignment.Left;
        private ListFormat fListFormat = ListFormat.None; // default no list

        // Flags
        private FormatFlags fFlags = FormatFlags.None;

        #region Implementation
        /// <summary>
        /// Clears only the validity mask, not the stored values. After setting Color to Red and
        /// calling ResetFlags, Color returns Color.Empty, and setting ColorValid back to true makes
        /// it return Red again.
        /// </summary>
        public void ResetFlags()
        {
            fFlags = FormatFlags.None;
        }
        #endregion

        #region Bindings
        /// <summary>
        /// Assigning either true or false marks Bold as known. Reading returns false both when bold
        /// is off and when it was never set, so callers that need to tell these apart check
        /// BoldValid. Italic, Underline and Strikeout below follow the same pattern.
        /// </summary>
        [Bindable( true )]
        public bool Bold
        {
            get 
            { 
                if(BoldValid)
                {
                    return (fStyle & FormatFlags.Bold) == FormatFlags.Bold; 
                }
                return false;
            }
            set
            { 
                fFlags |= FormatFlags.Bold;
                if (value)
                {
                    fStyle |= FormatFlags.Bold;
                }
                else
                {
                    fStyle &= ~FormatFlags.Bold;
                }
            }
        }
        [Bindable(true)]
        public bool Italic
        {
            get
            {
                if (ItalicValid)
                {
                    return (fStyle & FormatFlags.Italic) == FormatFlags.Italic; 
                }
                return false;
            }
            set
            {
                fFlags |= FormatFlags.Italic;
                if (value)
                { 
                    fStyle |= FormatFlags.Italic;
                }
                else
                {
                    fStyle &= ~FormatFlags.Italic; 
                }
            }
        }
        [Bindable(true)]
        public bool Underline
        {
            get
            {
                if (UnderlineValid)
                {
                    return (fStyle & FormatFlags.Underline) == FormatFlags.Underline;
                }
                return false;
            }
            set
            {
                fFlags |= FormatFlags.Underline;
                if (value)
                {
                    fStyle |= FormatFlags.Underline;
                }
                else
                {
                    fStyle &= ~FormatFlags.Underline;
                }
            }    
        }
        [Bindable(true)]
        public bool Strikeout
        {
            get
            {
                if (StrikeoutValid)
                {
                    return (fStyle & FormatFlags.Strikeout) == FormatFlags.Strikeout;
                }
                return false;
            }
            set 
            { 
                fFlags |= FormatFlags.Strikeout;
                if (value)
                {
                    fStyle |= FormatFlags.Strikeout;
                }
                else
                {
                    fStyle &= ~FormatFlags.Strikeout;
                }
            }  
        }
        /// <summary>
        /// The non-style values (Baseline, Size, PenTip, the colors, font name and size, Alignment
        /// and ListFormat) all work one way: the setter records the value and its mask bit, and the
        /// getter falls back to the field's initial default when the bit is off.
        /// </summary>
        [Bindable(true)]
        public Baseline Baseline
        {
            get 
            { 
                if( BaselineValid)
                {
                    return fBaseline; 
                }
                return Baseline.Normal;
            }
            set
            {
                fFlags |= FormatFlags.Baseline;
                fBaseline = value;
            }
        }
        /// <summary>
        /// An unset Size reads as Size.Empty, which is also what a valid (0,0) size looks like, so
        /// only SizeValid tells them apart.
        /// </summary>
        [Bindable(true)]
        public Size Size
        {
            get 
            {
                if (SizeValid)
                {
                    return fSize;
                }
                return Size.Empty;
            }
            set
            {
                fFlags |= FormatFlags.Size;
                fSize = value;
            }
        }
        [Bindable(true)]
        public PenTip PenTip
        {
            get
            {
                if (PenTipValid)
                {
                    return fPenTip;
                }
                return PenTip.Ball;
            }
            set
            {
                fFlags |= FormatFlags.PenTip;
                fPenTip = value;
            }
        }        
        [Bindable(true)]
        public Color Color
        {
            get 
            { 
                if (ColorValid)
                {
                    return fColor;
                }
                return Color.Empty;
            }
            set
            {
                fFlags |= FormatFlags.Color;
                fColor = value;
            }
        }
        [Bindable(true)]
        public Color FillColor
        {
            get
            {
                if (FillColorValid)
                {
                    return fFillColor;
                }
                return Color.Empty;
            }
            set
            {
                fFlags |= FormatFlags.FillColor;
                fFillColor = value;
            }
        }
        
        [Bindable(true)]
        public String FontName
        {
            get 
            { 
                if (FontNameValid)
                {
                    return fFontName;
                }
                return String.Empty;
            }
            set
            {
                fFlags |= FormatFlags.FontName;
                fFontName = value;
            }
        }
        [Bindable(true)]
        public float FontSize
        {
            get 
            { 
                if (FontSizeValid)
                {
                    return fFontSize;
                }
                return 0.0f;
            }
            set
            {
                fFlags |= FormatFlags.FontSize;
                fFontSize = value;
            }
        }
        /// <summary>
        /// A new Font object is built on every read from FontName and FontSize. It is null whenever
        /// either is unset, the name is empty or the size is not positive. The style bits come from
        /// fStyle as stored, not from the masked Style value.
        /// </summary>
        [Bindable(true)]
        public Font Font
        {
            get
            {
                if (FontName.Length > 0 && FontSize > 0.0f)
                {
                    FontFamily family;
                    // FontFamily rejects a name it cannot resolve with ArgumentException. The
                    // generic sans-serif family stands in so that a font is still produced.
                    try
                    {
                        family = new FontFamily(fFontName);
                    }
                    catch (ArgumentException)
                    {
                        family = new FontFamily(System.Drawing.Text.GenericFontFamilies.SansSerif);
                    }
                    // GetSafeFontStyle may drop or swap style bits, so the returned font's Style
                    // can differ from fStyle.
                    Font font = new Font(family, fFontSize, GetSafeFontStyle(family, (FontStyle) fStyle));
                    // Mono's Font keeps the family it is given as its FontFamily; other runtimes
                    // keep a copy, and the one made here is released.
                    if (font.FontFamily != family)
                        family.Dispose();
                    return font;
                }
                return null;
            }
            set
            {
                // notice that we set all these here.  This is because we can't
                // know which of these is valid in the font passed.  but we
                // know the name, size and style are valid. 
                fFlags |= FormatFlags.Bold | FormatFlags.Italic |
                          FormatFlags.Underline | FormatFlags.Strikeout |
                          FormatFlags.FontName | FormatFlags.FontSize;

                // The resolved family's name is stored, and the size is taken in points whatever
                // the font's unit, so a pixel-based font is stored converted to points.
                fFontName = value.FontFamily.Name;
                fFontSize = value.SizeInPoints;
                // The whole style is overwritten, so bits set earlier through Bold or Italic are
                // replaced by the font's own style.
                fStyle = (FormatFlags)value.Style;
            }
        }
        [Bindable(true)]
        public String Link
        {
            get 
            { 
                if (LinkValid)
                {
                    return fLink;
                }
                return String.Empty;
            }
            set
            {
                fFlags |= FormatFlags.Link;
                fLink = value;   
                // A null link is stored as an empty string, so Link never returns null. It still
                // counts as set for LinkValid.
                if (value == null)
                {
                    fLink = string.Empty;
                }
            }
        }
        [Bindable(true)]
        public FormatFlags Style
        {
            get
            {
                // Masks the style bits with the validity bits, so only styles that were actually
                // set show up. If Bold was set true and ItalicValid was later cleared while fStyle
                // still has Italic, the result is Bold alone.
                return fStyle & fFlags;
            }

            set
            {
                // Assigning a whole style marks every bit in FormatFlags.AllStyles as known at
                // once, including the ones the new value leaves off.
                fFlags |= FormatFlags.AllStyles;
                fStyle = value;
            }
        }
        [Bindable(true)]
        public Alignment Alignment
        {
            get
            {
                if (AlignmentValid)
                {
                    return fAlignment;
                }
                return Alignment.Left;
            }
            set
            {
                fFlags |= FormatFlags.Alignment;
                fAlignment = value;
            }
        }
        [Bindable(true)]
        public ListFormat ListFormat
        {
            get
            {
                if (ListFormatValid)
                {
                    return fListFormat;
                }
                return ListFormat.None;
            }
            set
            {
                fFlags |= FormatFlags.ListFormat;
                fListFormat = value;
            }
        }
        [Bindable(true)]
        public FormatFlags Mask
        {
            // Exposes the validity mask directly. Assigning it replaces all validity bits at once
            // without touching any stored value.
            get
            {
                return fFlags;
            }
            set
            {
                fFlags = value;
            }
        }
        /// <summary>
        /// Reads or edits one bit of the validity mask without touching the stored value, so
        /// clearing it hides a value and setting it exposes whatever the field last held. The other
        /// Valid properties below do the same for their own bits.
        /// </summary>
        public bool BoldValid
        {
            get {
                return fFlags != 0 && (fFlags & FormatFlags.Bold) != 0;
            }
            set
            {
                if(value)
                {
                    fFlags |= FormatFlags.Bold;
                }
                else
                {
                    fFlags &= ~FormatFlags.Bold;
                }
            }
        }
        public bool ItalicValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.Italic) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.Italic;
                }
                else
                {
                    fFlags &= ~FormatFlags.Italic;
                }
            }
        }
        public bool UnderlineValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.Underline) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.Underline;
                }
                else
                {
                    fFlags &= ~FormatFlags.Underline;
                }
            }
        }
        public bool StrikeoutValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.Strikeout) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.Strikeout;
                }
                else
                {
                    fFlags &= ~FormatFlags.Strikeout;
                }
            }
        }
        public bool BaselineValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.Baseline) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.Baseline;
                }
                else
                {
                    fFlags &= ~FormatFlags.Baseline;
                }
            }
        }
        public bool AlignmentValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.Alignment) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.Alignment;
                }
                else
                {
                    fFlags &= ~FormatFlags.Alignment;
                }
            }
        }
        public bool SizeValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.Size) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.Size;
                }
                else
                {
                    fFlags &= ~FormatFlags.Size;
                }
            }
        }
        public bool PenTipValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.PenTip) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.PenTip;
                }
                else
                {
                    fFlags &= ~FormatFlags.PenTip;
                }
            }
        }
        public bool ColorValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.Color) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.Color;
                }
                else
                {
                    fFlags &= ~FormatFlags.Color;
                }
            }
        }
        public bool FillColorValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.FillColor) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.FillColor;
                }
                else
                {
                    fFlags &= ~FormatFlags.FillColor;
                }
            }
        }
        public bool FontNameValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.FontName) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.FontName;
                }
                else
                {
                    fFlags &= ~FormatFlags.FontName;
                }
            }
        }
        public bool FontSizeValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.FontSize) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.FontSize;
                }
                else
                {
                    fFlags &= ~FormatFlags.FontSize;
                }
            }
        }
        public bool LinkValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.Link) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.Link;
                }
                else
                {
                    fFlags &= ~FormatFlags.Link;
                }
            }
        }
        public bool ListFormatValid
        {
            get
            {
                return fFlags != 0 && (fFlags & FormatFlags.ListFormat) != 0;
            }
            set
            {
                if (value)
                {
                    fFlags |= FormatFlags.ListFormat;
                }
                else
                {
                    fFlags &= ~FormatFlags.ListFormat;
                }
            }
        }
        #endregion


        // Returns a style that the given font family can render, dropping the
        // qualifiers the family does not support.
        internal static FontStyle GetSafeFontStyle(FontFamily family, FontStyle style)
        {
            bool boldItalic = family.IsStyleAvailable(FontStyle.Bold) && family.IsStyleAvailable(FontStyle.Italic);
            
            // Check Bold style.
            if (!family.IsStyleAvailable(FontStyle.Bold))
            { 
                if ((style & FontStyle.Bold) == FontStyle.Bold && boldItalic)
                {
                    style |= FontStyle.Italic;  
                }

                // remove Bold from style
                style &= ~FontStyle.Bold;
            }

            // Check Italic style.
            if (!family.IsStyleAvailable(FontStyle.Italic))
            {
                if ((style & FontStyle.Italic) == FontStyle.Italic && boldItalic)
                {
                    style |= FontStyle.Italic;
                }

                // remove Italic from style
                style &= ~FontStyle.Italic;
            }

            // Check Underline style.
            if (!family.IsStyleAvailable(FontStyle.Underline))
            {
                // remove Underline from style
                style &= ~FontStyle.Underline;
            }

            // Check Strikeout style.
            if (!family.IsStyleAvailable(FontStyle.Strikeout))
            {
                // remove Strikeout from style
                style &= ~FontStyle.Strikeout;
            }

            // After trimming, a plain Regular request can still fail for families that have only
            // styled faces, so Italic and then Bold are tried. For a family with only a bold face,
            // a request for Italic loses Italic above, becomes Regular, fails, fails again as
            // Italic and ends as Bold.
            if (style == FontStyle.Regular && !family.IsStyleAvailable(style))
            {
                // Regular is not available so try Italic
                style = FontStyle.Italic;
                if (!family.IsStyleAvailable(style))
                {
                    // then try Bold
                    style = FontStyle.Bold;
                    if (!family.IsStyleAvailable(style))
                    {
                        // Reached only when Regular, Italic and Bold are all unavailable for the
                        // family, so reading Format.Font can raise this exception.
                        throw new InvalidOperationException("No valid style for font family.");
                    }
                }
            }
            return style;
        }
    }
}
