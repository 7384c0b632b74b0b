/*
 * Declares the delegates and enums shared by the ink notes control and its tools. Event handlers
 * cover color, eraser, selection, rectangle, stroke, lasso and page changes, and one handler per
 * stylus notification passes the matching Microsoft.StylusInput plugin data type straight through.
 * The formatting, stationery, find and input scope enums hold the options callers pass to the
 * notes control. FormatFlags lets one value state which parts of a format apply, with style bits
 * kept apart from property bits. IBinder and IBinderTokenizer describe content that can be drawn
 * with a selection, measured, and walked token by token with a bounding box for each token.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.IO;
using Microsoft.StylusInput.PluginData;

using Garviria.OnCourse.Ink;

namespace Garviria.OnCourse
{
    namespace Ink
    {
        /// <summary>Represents the method that handles the the color changed event of a notes control</summary>
        public delegate void ColorChangedEventHandler(object sender, ColorChangedEventArgs e);

        /// <summary>Represents the method that handles the eraser event of a notes control</summary>
        public delegate void EraserEventHandler(object sender, EraserEventArgs e);

        /// <summary>
        /// Represents the method that handles the selection event of a notes control.
        /// </summary>
        public delegate void SelectionEventHandler(Object sender, SelectionEventArgs e);

        /// <summary>Represents the method that handles the rectangle event of a notes control</summary>
        public delegate void RectangleEventHandler(object sender, RectangleEventArgs e);

        /// <summary>Represents the method that handles the stroke event of a notes control</summary>
        public delegate void StrokeEventHandler(object sender, StrokeEventArgs e);

        /// <summary>Represents the method that handles the strokes event of a notes control</summary>
        public delegate void StrokesEventHandler(object sender, StrokesEventArgs e);

        /// <summary>Represents the method that handles the stroke selected event of a notes control</summary>
        public delegate void StrokeSelectionEventHandler(object sender, StrokeSelectionEventArgs e);


        /// <summary>Represents the method that handles the RealTimeStylusEnabled event.</summary>
        public delegate void RealTimeStylusEnabledEventHandler(Object sender, RealTimeStylusEnabledData e);

        /// <summary>Represents the method that handles the RealTimeStylusDisabled event.</summary>
        public delegate void RealTimeStylusDisabledEventHandler(Object sender, RealTimeStylusDisabledData e);

        /// <summary>Represents the method that handles the StylusInRange event.</summary>
        public delegate void StylusInRangeEventHandler(Object sender, StylusInRangeData e);

        /// <summary>Represents the method that handles the StylusOutOfRange event.</summary>
        public delegate void StylusOutOfRangeEventHandler(Object sender, StylusOutOfRangeData e);

        /// <summary>Represents the method that handles the StylusDown event.</summary>
        public delegate void StylusDownEventHandler(Object sender, StylusDownData e);

        /// <summary>Represents the method that handles the StylusUp event.</summary>
        public delegate void StylusUpEventHandler(Object sender, StylusUpData e);

        /// <summary>Represents the method that handles the Packets event.</summary>
        public delegate void PacketsEventHandler(Object sender, PacketsData e);

        /// <summary>Represents the method that handles the InAirPackets event.</summary>
        public delegate void InAirPacketsEventHandler(Object sender, InAirPacketsData e);

        /// <summary>Represents the method that handles the TabletAdded event.</summary>
        public delegate void TabletAddedEventHandler(Object sender, TabletAddedData e);

        /// <summary>Represents the method that handles the TabletRemoved event.</summary>
        public delegate void TabletRemovedEventHandler(Object sender, TabletRemovedData e);

        /// <summary>Represents the method that handles the Error event.</summary>
        public delegate void ErrorEventHandler(Object sender, ErrorData e);

        /// <summary>Represents the method that handles the CustomStylusDataAdded event.</summary>
        public delegate void CustomStylusDataAddedEventHandler(Object sender, CustomStylusData e);

        /// <summary>Represents the method that handles the StylusButtonDown event.</summary>
        public delegate void StylusButtonDownEventHandler(Object sender, StylusButtonDownData e);

        /// <summary>Represents the method that handles the StylusButtonUp event.</summary>
        public delegate void StylusButtonUpEventHandler(Object sender, StylusButtonUpData e);

        /// <summary>Represents the method that handles the SystemGesture event.</summary>
        public delegate void SystemGestureEventHandler(Object sender, SystemGestureData e);

        /// <summary>Represents the method used to handle progress callback from Tools.</summary>
        public delegate bool ProgressCallback(int percent);

        /// <summary>Represents the method that handles the page event of a notes control</summary>
        public delegate void PageEventHandler(object sender, PageEventArgs e);

        /// <summary>Represents the method that handles the hyperlink cancel event of a notes control</summary>
        public delegate void HyperlinkCancelEventHandler(Object sender, HyperlinkCancelEventArgs e);

        /// <summary>
        /// Takes no arguments and returns nothing, so any data the handler works on must come from
        /// the object the delegate is bound to. It is internal and cannot be used outside this
        /// assembly.
        /// </summary>
        internal delegate void ReconstituteHandler();

        /// <summary>
        /// Specifies the text font alignment for Windows Journal NoteTaker.
        /// </summary>
        public enum Alignment
        {
            /// <summary>Specifies left alignment</summary>
            Left, 
            
            /// <summary>Specifies center alignment</summary>
            Center, 
            
            /// <summary>Specifies right alignment</summary>
            Right
        }

        /// <summary>
        /// Specifies the text font baseline positioning for Windows Journal NoteTaker.
        /// </summary>
        public enum Baseline
        {
            /// <summary>Specifies normal baseline</summary>
            Normal,

            /// <summary>Specifies superscript</summary>
            Superscript,

            /// <summary>Specifies subscript</summary>
            Subscript
        }

        /// <summary>
        /// This is a plain enum with the values 0 to 2, so it holds one mode at a time.
        /// SelectionTypes, by contrast, is a Flags enum whose kinds can be combined.
        /// </summary>
        internal enum SelectionModeState
        {
            /// <summary>
            /// Text is zero, so an unset mode state reads as Text.
            /// </summary>
            Text = 0,
            Element = 1,
            Page = 2,
        }

        /// <summary>Specifies the selection types for Windows Journal NoteTaker</summary>
        [Flags]
        public enum SelectionTypes
        {
            /// <summary>Specifies that no selections are included.</summary>
            None = 0,

            /// <summary>Specifies that inked text selected should be included.</summary>
            Ink = 1,

            /// <summary>Specifies that real (unicode) text should be included.</summary>
            Text = 2,

            /// <summary>Specifies that shapes should be included</summary>
            Shape = 4,

            /// <summary>
            /// Specifies that all Windows Journal NoteTaker elements on the page 
            /// should be included.
            /// </summary>
            Page = 8,

            /// <summary>Specifies that pictures should be included.</summary>
            Picture = 16,

            /// <summary>all other types (forms, etc.)</summary>
            Other = 128,
        }

        /// <summary>Specifies the defaults for the StationeryImageStyle</summary>
        public enum StationeryImageStyle
        {
            /// <summary>no image</summary>
            None = 0,

            /// <summary>tile</summary>
            Tile = 1,

            /// <summary>center</summary>
            Center,

            /// <summary>stretch</summary>
            Stretch,

            /// <summary>top left</summary>
            TopLeft,

            /// <summary>top right</summary>
            TopRight,

            /// <summary>bottom left</summary>
            BottomLeft,

            /// <summary>bottom right</summary>
            BottomRight,

            /// <summary>top</summary>
            Top,

            /// <summary>bottom</summary>
            Bottom,

            /// <summary>left</summary>
            Left,

            /// <summary>right</summary>
            Right
        }

        /// <summary>Specifies the stationery stock types</summary>
        public enum StationeryStockType
        {
            /// <summary>blank stationery</summary>
            Blank = 0,

            /// <summary>standard stationery</summary>
            Standard = 1,

            /// <summary>narrow stationery</summary>
            Narrow = 2,

            /// <summary>college stationery</summary>
            College = 3,

            /// <summary>wide stationery</summary>
            Wide = 4,

            /// <summary>grid stationery</summary>
            Grid = 5,

            /// <summary>small grid stationery</summary>
            SmallGrid = 6,
        }

        /// <summary>Specifies the defaults for the StationeryLineStyle</summary>
        public enum StationeryLineStyle
        {
            /// <summary>no lines</summary>
            None = 0,

            /// <summary>solid line</summary>
            Solid,

            /// <summary>dash</summary>
            Dash,

            /// <summary>dot</summary>
            Dot,

            /// <summary>dash dot</summary>
            DashDot,

            /// <summary>dash dot dot</summary>
            DashDotDot,

            /// <summary>double</summary>
            Double
        }

        /// <summary>Specifies the defaults for the StationeryRectangleStyle</summary>
        public enum StationeryRectangleStyle
        {
            /// <summary>no rectangle</summary>
            None = 0,

            /// <summary>solid square</summary>
            SolidSquare,

            /// <summary>outline square</summary>
            OutlineSquare,

            /// <summary>solid round rectangle</summary>
            SolidRoundRectangle,

            /// <summary>outline round rectangle</summary>
            OutlineRoundRectangle,

            /// <summary>solid round rectangle dotted baseline</summary>
            SolidRoundRectangleDottedBaseline,

            /// <summary>no title rectangle and no title baseline</summary>
            Hidden
        }

        /// <summary>Specifies the defaults for the StationeryColorStyle</summary>
        public enum StationeryColorStyle
        {
            /// <summary>no color</summary>
            None = 0, 

            /// <summary>Specifies the solid style</summary>
            Solid
        }

        /// <summary>Specifies the defaults for the StationeryDateStyle</summary>
        public enum StationeryDateStyle
        {
            /// <summary>no date</summary>
            None = 0,

            /// <summary>short date format</summary>
            Short
        }

        /// <summary>
        /// Specifies the form of triangle.
        /// </summary>
        public enum TriangleType
        {
            /// <summary>Specifies an isosceles triangle that points up</summary>
            IsoscelesUp,

            /// <summary>Specifies an isosceles triangle that points down </summary>
            IsoscelesDown,
        }

        /// <summary>Represents the method that handles the application gesture event</summary>
        public delegate void ApplicationGestureEventHandler(Object sender, ApplicationGestureEventArgs e);

        /// <summary>
        /// Specifies the font formatting flags for Windows Journal NoteTaker.
        /// </summary>
        [Flags]
        public enum FormatFlags
        {
            /// <summary> Specifies none of the properties.</summary>
            None              = 0x000000,
            
            /// <summary> Specifies the property for format.bold</summary>
            Bold              = 0x000001,
            
            /// <summary> Specifies the property for format.italic</summary>
            Italic            = 0x000002,
            
            /// <summary> Specifies the property for format.underline</summary>
            Underline         = 0x000004,
            
            /// <summary> Specifies the property for format.strikeout</summary>
            Strikeout         = 0x000008,
            
            /// <summary> Specifies the property for all format.strokes or
            /// Bold, Italic, Underline, Strikeout properties.</summary>
            AllStyles         = 0x00000F,

            /// <summary>Bold given to ink strokes by a text format, not by the pen</summary>
            BoldByTextFormat  = 0x000010,

            /// <summary>Italic given to ink strokes by a text format, not by the pen</summary>
            ItalicByTextFormat = 0x000020,
            
            // above bits match font.style.(bold, italic, underline, strikethrough),
            // so font.style flags and charformatflags style flags are compatible

            /// <summary> Specifies the property for format.size.</summary>
            Size              = 0x0000100,
            
            /// <summary> Specifies the property for format.color</summary>
            Color             = 0x0000200,
            
            /// <summary> Specifies the property for the format.face</summary>
            FontName          = 0x0000400,
            
            /// <summary> Specifies the property for the format.cy. This 
            /// property denotes Font Size; and not the size of the font.</summary>
            FontSize          = 0x0000800,

            /// <summary> Specifies the property for the format.url</summary>
            Link              = 0x0001000,

            /// <summary>The hyperlink property: the same bit as Link</summary>
            Hyperlink         = Link,

            /// <summary>Specifies the property for the baseline</summary>
            Baseline          = 0x0002000,

            /// <summary>Specifies the property for the alignment</summary>
            Alignment         = 0x0004000,
            /// <summary>
            /// ListFormat, FillColor and PenTip continue the run of single bits that starts with
            /// Size at 0x100. AllProperties therefore covers bits 8 to 17, which is 0x3FF00, and
            /// All adds AllStyles to give 0x3FF0F; bits 4 to 7 belong to neither group. Inside this
            /// enum ListFormat names this member, not the ListFormat enum declared below, so code
            /// outside refers to it as FormatFlags.ListFormat.
            /// </summary>
            ListFormat        = 0x0008000,
            /// <summary>
            /// Bit 16 (0x10000). It combines with Color, so Color | FillColor gives 0x10200 and
            /// marks both color properties at once.
            /// </summary>
            FillColor         = 0x0010000,
            /// <summary>
            /// Bit 17, the highest bit in AllProperties. AllProperties lists its members one by
            /// one, so a property flag added above this one has to be added to AllProperties as
            /// well, or neither AllProperties nor All will include it.
            /// </summary>
            PenTip            = 0x0020000,
           
            /// <summary>Specifies all properties</summary>
            AllProperties     = Size | Color | FontName | FontSize | 
                                Link | Baseline | Alignment | ListFormat 
                                | FillColor | PenTip,

            
            /// <summary>Specifies all properties including styles</summary>
            All               = AllProperties | AllStyles,
        };


        /// <summary>
        /// Specifies the list formatting for selections.
        /// </summary>
        public enum ListFormat
        {
            /// <summary>None indicates the starting list format for parargraphs
            /// within selected text.</summary>
            None = 0, 

            /// <summary>Bullet indicates insertion of bullet characters before
            /// the text within the paragraphs.</summary>
            Bullet,

            /// <summary>Numbered indicates insertion of numbers before
            /// the text within the paragraphs.</summary>
            Numbered
        }

        /// <summary>Specifies the font names that can be substituted</summary>
        public enum FontSwapLevel
        {
            /// <summary>Do not perform any font substitution</summary>
            None,

            /// <summary>Attempt name matching substitution</summary>
            NameMatch,

            /// <summary>Attempt closest match substitution</summary>
            ClosestMatch,

            /// <summary>Always substitute a font, regardless of whether 
            /// the font exists or not</summary>
            ForceReplace,

            /// <summary>Look for a similar font, then force the replacement font</summary>
            FindSimilarWithForce = ForceReplace
        }

        /// <summary>Specifies the flags to be used in the Find method</summary>
        [Flags]
        public enum FindFlags
        {
            /// <summary>Specifies none of the find flags</summary>
            None = 0,

            /// <summary>Specifies that find will match case</summary>
            MatchCase = 1,

            /// <summary>Specifies that find will not highlight text</summary>
            NoHighlight = 2,

            /// <summary>Specifies that find should run in reverse direction</summary>
            Reverse = 4,

            /// <summary>Specifies that find should not prompt the user if 
            /// the text is not found.</summary>
            NoPrompt = 8
        }

        /// <summary>Represents the method that handles the lasso event of a notes control</summary>
        public delegate void LassoEventHandler(object sender, LassoEventArgs e);

        /// <summary>
        /// Draw and GetSelectionInfo take the same pair of selection Points, so a caller that
        /// tracks one selection start and end can pass it to both and get drawing and selection
        /// data for the same range. Width and Height are read-only ints, so sizing comes from the
        /// binder and is never set by the caller.
        /// </summary>
        public interface IBinder
        {
            /// <summary>
            /// The clip Rectangle is passed alongside the Graphics, so an implementation can limit
            /// drawing to the area that needs painting.
            /// </summary>
            void Draw(Graphics graphics, Rectangle clipRectangle, Point selectionStart, Point selectionEnd);
            int Width { get; }
            int Height { get; }
            /// <summary>
            /// Returns the IBinderTokenizer subtype rather than a plain ITokenizer, so callers get
            /// a BoundingBox for each token without casting.
            /// </summary>
            IBinderTokenizer GetTokenizer();
            /// <summary>
            /// Returns a BinderSelectionInfo for the range between the two Points; whether the
            /// Points must be ordered is not fixed by this interface.
            /// </summary>
            BinderSelectionInfo GetSelectionInfo(Point selectionStart, Point selectionEnd);
        }

        /// <summary>
        /// Adds only a bounding box to ITokenizer, so a binder's tokens can be stepped with
        /// MoveNext like any enumerator and each one located as a Rectangle.
        /// </summary>
        public interface IBinderTokenizer : ITokenizer
        {
            /// <summary>
            /// A read-only Rectangle, exposed next to Token through the same tokenizer.
            /// </summary>
            Rectangle BoundingBox { get; }
        }

        /// <summary>
        /// Specifies the types of input scopes for controls.
        /// </summary>
        public enum InputScope
        {
            /// <summary>
            /// This value is the default InputScope and indicates standard, general-input text.
            /// </summary>
            Default = 0,
            /// <summary>
            /// Indicates an Internet or intranet URL.
            /// </summary>
            Url = 1,
            /// <summary>
            /// Indicates an entire file path in the local file system.
            /// </summary>
            FileFullFilePath = 2,
            /// <summary>
            /// Indicates a file name in the local file system.
            /// </summary>
            FileFilename = 3,
            /// <summary>
            /// Indicates a user name portion of an email address.
            /// </summary>
            EmailUsername = 4,
            /// <summary>
            /// Indicates the portion of an email address at an Simple Mail Transfer Protocol (SMTP). 
            /// When spoken, "." becomes "dot", "@" becomes "at" and the word following the "@" becomes
            /// "server dot", as in "gmail dot com".
            /// </summary>
            EmailSmtpEmailAddress = 5,
            /// <summary>
            /// Indicates a user name.
            /// </summary>
            LoginName = 6,
            /// <summary>
            /// Indicates an entire personal name.
            /// </summary>
            PersonalNameFullName = 7,
            /// <summary>
            /// Indicates a name prefix, which is a title that appears before a personal name (for example, "Mr.", "Mrs.", "Dr.").
            /// </summary>
            PersonalNamePrefix = 8,
            /// <summary>
            /// Indicates the first name portion of a personal name.
            /// </summary>
            PersonalNameGivenName = 9,
            /// <summary>
            /// Indicates a middle name portion of a personal name.
            /// </summary>
            PersonalNameMiddleName = 10,
            /// <summary>
            /// Indicates a surname (last name) portion of a personal name.
            /// </summary>
            PersonalNameSurname = 11,
            /// <summary>
            /// Indicates a name suffix, which is a title that appears after a personal name (for example "Jr.", "M.D.", "RN.").
            /// </summary>
            PersonalNameSuffix = 12,
            /// <summary>
            /// Indicates an entire street name with postal address (street, city, state or province, postal code).
            /// Information should be formatted for US addresses.
            /// </summary>
            AddressFullPostalAddress = 13,
            /// <summary>
            /// Indicates a postal code.
            /// </summary>
            AddressPostalCode = 14,
            /// <summary>
            /// Indicates the street or house name.
            /// </summary>
            AddressStreet = 15,
            /// <summary>
            /// Indicates a state or province.
            /// Information should be formatted for US addresses.
            /// </summary>
            AddressStateOrProvince = 16,
            /// <summary>
            /// Indicates a city or town.
            /// </summary>
            AddressCity = 17,
            /// <summary>
            /// Indicates an entire country name.
            /// </summary>
            AddressCountryName = 18,
            /// <summary>
            /// Indicates the common abbreviation of a country name.
            /// </summary>
            AddressCountryShortName = 19,
            /// <summary>
            /// Indicates an entire currency symbol and number.
            /// </summary>
            CurrencyAmountAndSymbol = 20,
            /// <summary>
            /// Indicates a numeral that represents money.
            /// </summary>
            CurrencyAmount = 21,
            /// <summary>
            /// Indicates an entire date. When spoken the fragments are spoken in the following general order: month, day and year.
            /// </summary>
            DateFullDate = 22,
            /// <summary>
            /// Indicates a numeral that represents the month portion of a date.
            /// </summary>
            DateMonth = 23,
            /// <summary>
            /// Indicates a numeral that represents the day portion of a date.
            /// </summary>
            DateDay = 24,
            /// <summary>
            /// Indicates a numeral that represents the year portion of a date.
            /// </summary>
            DateYear = 25,
            /// <summary>
            /// Indicates the text name of the month in a date.
            /// </summary>
            DateMonthName = 26,
            /// <summary>
            /// Indicates the text name of the day in a date.
            /// </summary>
            DateDayName = 27,
            /// <summary>
            /// Indicates numerals with no grammatical rules applied.
            /// Standard speech synthesis pronounces numbers according to grammatical rules, with "123,456" being recognized as "one hundred twenty-three thousand four hundred fifty-six" and "0123" being recognized as "one hundred twenty-three".
            /// </summary>
            Digits = 28,
            /// <summary>
            /// Indicates a number.
            /// </summary>
            Number = 29,
            /// <summary>
            /// Indicates just one character, with no known context.
            /// </summary>
            OneChar = 30,
            /// <summary>
            /// Indicates a password, with a different method of handling than other text fields.
            /// </summary>
            Password = 31,
            /// <summary>
            /// Indicates an entire telephone number with country code, area code and local number.
            /// </summary>
            TelephoneFullTelephoneNumber = 32,
            /// <summary>
            /// Indicates the country code in a telephone number.
            /// </summary>
            TelephoneCountryCode = 33,
            /// <summary>
            /// Indicates the area code in a telephone number.
            /// </summary>
            TelephoneAreaCode = 34,
            /// <summary>
            /// Indicates the local telephone number portion of a telephone number.
            /// </summary>
            TelephoneLocalNumber = 35,
            /// <summary>
            /// Indicates a numeral and symbols that represent a time.
            /// </summary>
            TimeFullTime = 36,
            /// <summary>
            /// Indicates the hour portion of a time numeral.
            /// </summary>
            TimeHour = 37,
            /// <summary>
            /// Indicates the minute or second portion of a time numeral.
            /// </summary>
            TimeMinOrSec = 38,
            /// <summary>
            /// Indicates numbers that are to be recognized in full width script. The designation of "full width" is used to differentiate from alphanumeric recognition formats. Candidate chracters are all from the Unicode numbers block using the Full Form symbols.
            /// </summary>
            NumberFullWidth = 39,
            /// <summary>
            /// Indicates alphanumeric characters that are to be recognized in half width script. The designation of "half width" is used to differentiate from full width recognition formats. Candidate characters are alphanumeric from the Latin Extended-A Unicode block. Example includes the English letters of a-z, A-Z and the numbers 0-9.
            /// </summary>
            AlphanumericHalfWidth = 40,
            /// <summary>
            /// Indicates alphanumeric characters that are to be recognized in full width script. The designation of "full width" is used to differentiate from the other alphanumeric recognition formats (full width, half width, symbol alphanumeric). Candidate characters are alphanumeric from the Latin 1 Unicode block. Example includes the single byte characters of the English letters of a-z, A-Z and the numbers 0-9.
            /// </summary>
            AlphanumericFullWidth = 41,
        }
    }
}
