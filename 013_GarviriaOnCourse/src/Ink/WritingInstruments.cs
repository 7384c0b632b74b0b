/*
 * Holds five pen and five highlighter presets, converts them to and from an XML string, and
 * defines the stylus mode classes that describe the current input. WritingInstruments fills the
 * presets with defaults and exposes them through InstrumentCollection wrappers over the same
 * arrays. Load overwrites the presets in document order from text produced by Save. Pen and
 * highlighter presets carry Microsoft.Ink DrawingAttributes, while the other modes hold eraser
 * settings, insert-space offsets, drag anchors, keyboard-move state, shape preview geometry or
 * text-cursor selection state.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Xml;
using System.Text;
using System.IO;
using System.Globalization;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink
{

    public class WritingInstruments : object
    {
        public WritingInstruments() : base()
        {
            // Pens start black at 30 x 30 and highlighters yellow at 250 x 500 from their
            // constructors. Only the differences are set below, so slot 0 of each kind keeps those
            // defaults.
            fPens = new PenMode[] {
				new PenMode(), new PenMode(), new PenMode(), new PenMode(), new PenMode() };
            fHighlighters = new HighlighterMode[] {
				new HighlighterMode(), new HighlighterMode(), new HighlighterMode(), new HighlighterMode(), new HighlighterMode() };

            fPens[1].Attributes.Color = System.Drawing.Color.Navy;
            fPens[2].Attributes.Color = System.Drawing.Color.Red;
            fPens[3].Attributes.Color = System.Drawing.Color.Green;
            // Slot 4 stays black but is much wider: 200 x 200 HIMETRIC units against the default
            // 30 x 30.
            fPens[4].Size = new Size( 200, 200 );

            fHighlighters[1].Attributes.Color = System.Drawing.Color.Lime;
            fHighlighters[2].Attributes.Color = System.Drawing.Color.Aqua;
            fHighlighters[3].Attributes.Color = System.Drawing.Color.Fuchsia;
            // These sizes keep the highlighter default's 1:2 width-to-height ratio: 400 x 800 and
            // 525 x 1050 against 250 x 500.
            fHighlighters[3].Size = new Size( 400, 800 );
            fHighlighters[4].Attributes.Color = System.Drawing.Color.Orange;
            fHighlighters[4].Size = new Size( 525, 1050 );

            // The collections wrap these arrays, not copies, so edits made through Pens or
            // Highlighters are what Save writes and what Load overwrites.
            fPenCollection = new InstrumentCollection( fPens );
            fHighlighterCollection = new InstrumentCollection( fHighlighters );
        }

        public InstrumentCollection Pens
        {
            get
            {
                return fPenCollection;
            }
        }

        public InstrumentCollection Highlighters
        {
            get
            {
                return fHighlighterCollection;
            }
        }

        /// <summary>
        /// Reads text in Save's format. Each child of &lt;pens&gt; or &lt;highlighters&gt; fills
        /// the next slot whatever its element name, wrapping modulo the array length, so a sixth
        /// &lt;pen&gt; overwrites slot 0 again. Other top-level elements are skipped.
        /// </summary>
        public void Load( string data )
        {
            // An empty string leaves all presets unchanged.
            if( data.Length == 0 )
                return;

            int penIndex = 0;
            int hlIndex = 0;
            // Malformed XML, or a child lacking one of the attributes (Attributes[...] then
            // returns null), ends loading quietly; presets read before that point keep their new
            // values.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load( new StringReader( data ) );
                XmlNode root = doc.DocumentElement;

                foreach( XmlNode node1 in root.ChildNodes )
                {
                    if( node1.Name == "pens" )
                    {
                        foreach( XmlNode node2 in node1.ChildNodes )
                        {
                            ReadPen( node2, fPens[penIndex] );
                            penIndex = ( penIndex + 1 ) % fPens.Length;
                        }
                    }
                    else if( node1.Name == "highlighters" )
                    {
                        foreach( XmlNode node2 in node1.ChildNodes )
                        {
                            ReadPen( node2, fHighlighters[hlIndex] );
                            hlIndex = ( hlIndex + 1 ) % fHighlighters.Length;
                        }
                    }
                }
            }
            catch( XmlException )
            {
            }
            catch( NullReferenceException )
            {
            }
        }

        /// <summary>
        /// Writes compact XML with no declaration, five entries per group, in the shape
        /// &lt;writingInstruments&gt;&lt;pens&gt;&lt;pen color=...
        /// /&gt;&lt;/pens&gt;&lt;highlighters&gt;&lt;highlighter ...
        /// /&gt;&lt;/highlighters&gt;&lt;/writingInstruments&gt;.
        /// </summary>
        public string Save()
        {
            StringBuilder sb = new StringBuilder();
            XmlTextWriter xw = new XmlTextWriter( new StringWriter( sb, CultureInfo.InvariantCulture ) );

            xw.WriteStartElement( "writingInstruments" );

            xw.WriteStartElement( "pens" );
            foreach( PenMode pen in fPens )
            {
                xw.WriteStartElement( "pen" );
                WritePen( xw, pen );
                xw.WriteEndElement();
            }
            xw.WriteEndElement();

            xw.WriteStartElement( "highlighters" );
            foreach( HighlighterMode pen in fHighlighters )
            {
                xw.WriteStartElement( "highlighter" );
                WritePen( xw, pen );
                xw.WriteEndElement();
            }
            xw.WriteEndElement();

            xw.WriteEndElement();

            xw.Close();

            return sb.ToString();
        }

        /// <summary>
        /// Writes each attribute in a form ReadPen parses back: ColorTranslator HTML text for the
        /// colour, True/False, the PenTip name, and invariant integers for width and height.
        /// </summary>
        static void WritePen( XmlWriter writer, WritingInstrumentMode pen )
        {
            writer.WriteAttributeString( "color", ColorTranslator.ToHtml( pen.Attributes.Color ) );
            writer.WriteAttributeString( "ignorepressure", pen.Attributes.IgnorePressure.ToString() );
            writer.WriteAttributeString( "pentip", pen.Attributes.PenTip.ToString() );
            writer.WriteAttributeString( "width", pen.Size.Width.ToString( CultureInfo.InvariantCulture ) );
            writer.WriteAttributeString( "height", pen.Size.Height.ToString( CultureInfo.InvariantCulture ) );
        }

        /// <summary>
        /// Parses each attribute and writes it into the mode's own DrawingAttributes object.
        /// </summary>
        static void ReadPen( XmlNode node, WritingInstrumentMode pen )
        {
            pen.Attributes.Color = ColorTranslator.FromHtml( node.Attributes["color"].Value );
            pen.Attributes.IgnorePressure = bool.Parse( node.Attributes["ignorepressure"].Value );
            pen.Attributes.PenTip = (PenTip)Enum.Parse( typeof( PenTip ), node.Attributes["pentip"].Value );
            pen.Size = new Size( int.Parse( node.Attributes["width"].Value, CultureInfo.InvariantCulture ),
              int.Parse( node.Attributes["height"].Value, CultureInfo.InvariantCulture ) );
        }


        private PenMode[] fPens;
        private HighlighterMode[] fHighlighters;
        private InstrumentCollection fPenCollection;
        private InstrumentCollection fHighlighterCollection;
    }

    /// <summary>
    /// A read-only view over a preset array held by reference: Count is the array length (five
    /// here), and the items are the live mode objects.
    /// </summary>
    public class InstrumentCollection : ICollection
    {
        internal InstrumentCollection( WritingInstrumentMode[] pens )
            : base()
        {
            fPens = pens;
        }

        public WritingInstrumentMode this[int index]
        {
            get
            {
                return fPens[index];
            }
        }

		#region ICollection Members
        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public int Count
        {
            get
            {
                return fPens.Length;
            }
        }

        public void CopyTo( Array array, int index )
        {
            fPens.CopyTo( array, index );
        }

        public void CopyTo( WritingInstrumentMode[] array, int index )
        {
            fPens.CopyTo( array, index );
        }

        public Object SyncRoot
        {
            get
            {
                return null;
            }
        }

		#endregion

		#region IEnumerable Members
        public IEnumerator GetEnumerator()
        {
            return fPens.GetEnumerator();
        }
		#endregion

        private WritingInstrumentMode[] fPens;
    }

    /// <summary>
    /// Base of every input mode. Temporary is false unless a subclass passes true, as
    /// InsertSpaceMode, RubberBandMode (and so SelectionMode) and InsertShapeMode do.
    /// </summary>
    public abstract class StylusMode
    {
        protected StylusMode()
        {
        }

        protected StylusMode( bool temporary )
        {
            this.fTemporary = temporary;
        }


        public bool Temporary
        {
            get
            {
                return fTemporary;
            }
        }
        private bool fTemporary = false;
    }

    public abstract class WritingInstrumentMode : StylusMode
    {
        /// <summary>
        /// Shared defaults for drawing modes: black, pressure-sensitive, ball tip, 30 x 30, and
        /// CopyPen so the ink paints over whatever lies beneath.
        /// </summary>
        protected WritingInstrumentMode()
        {
            fAttributes = new DrawingAttributes();
            fAttributes.Color = Color.Black;
            fAttributes.IgnorePressure = false;
            fAttributes.PenTip = PenTip.Ball;
            fAttributes.Height = 30;
            fAttributes.Width = 30;
            fAttributes.RasterOperation = RasterOperation.CopyPen;
        }

        public DrawingAttributes Attributes
        {
            get
            {
                return fAttributes;
            }
        }

        /// <summary>
        /// The DrawingAttributes width and height as whole numbers; the getter truncates, so a
        /// width of 30.7 reads as 30.
        /// </summary>
        public Size Size
        {
            get
            {
                return new Size( (int)Attributes.Width, (int)Attributes.Height );
            }
            set
            {
                fAttributes.Width = value.Width;
                fAttributes.Height = value.Height;
            }
        }

        private DrawingAttributes fAttributes;
    }

    public class PenMode : WritingInstrumentMode
    {
        public PenMode()
            : base()
        {
        }

        /// <summary>
        /// Uses the name that PenWidth.GetInfoByHeight gives for the pen's height and appends " - "
        /// plus the colour name only for named colours, as with Navy. Custom colours get no suffix.
        /// </summary>
        public string GetDisplayName()
        {
            string name = PenWidth.GetInfoByHeight( Size.Height ).Name;
            if( Attributes.Color.IsNamedColor )
            {
                name += " - " + Attributes.Color.Name;
            }
            return name;
        }
    }

    public class HighlighterMode : WritingInstrumentMode
    {
        public HighlighterMode()
            : base()
        {
            Attributes.Color = Color.Yellow;
            Attributes.Width = 250;
            Attributes.Height = 500;
            Attributes.PenTip = PenTip.Rectangle;
            Attributes.IgnorePressure = true;
            // MaskPen combines pen and background with a bitwise AND, so dark content under the
            // stroke stays visible. The rectangle tip and ignored pressure keep the band a uniform
            // width.
            Attributes.RasterOperation = RasterOperation.MaskPen;
        }

        public string GetDisplayName()
        {
            // Same naming rule as PenMode, with the size name looked up through HighlighterWidth.
            string name = HighlighterWidth.GetInfoByHeight( Size.Height ).Name;
            if( Attributes.Color.IsNamedColor )
            {
                name += " - " + Attributes.Color.Name;
            }
            return name;
        }


    }

    /// <summary>
    /// Eraser settings, defaulting to StrokeErase and a width of 400; the constructors chain, each
    /// setting one more field.
    /// </summary>
    public class EraserMode : StylusMode
    {
        public EraserMode()
            : base()
        {
        }

        public EraserMode( InkOverlayEraserMode mode )
            : this()
        {
            fMode = mode;
        }

        public EraserMode( InkOverlayEraserMode mode, int width )
            : this( mode )
        {
            fWidth = width;
        }

        public int Size
        {
            get
            {
                return fWidth;
            }
            set
            {
                fWidth = value;
            }
        }

        public InkOverlayEraserMode Mode
        {
            get
            {
                return fMode;
            }
            set
            {
                fMode = value;
            }
        }

        private int fWidth = 400;
        private InkOverlayEraserMode fMode = InkOverlayEraserMode.StrokeErase;
    }

    public class LassoMode : StylusMode
    {
        public LassoMode()
            : base()
        {
        }
    }

    public class MouseMode : StylusMode
    {
        public MouseMode()
            : base()
        {
        }
    }

    public class InsertSpaceMode : StylusMode
    {
        public InsertSpaceMode()
            : base( true )
        {
        }

        public int OffsetY
        {
            get
            {
                return fOffsetY;
            }
            set
            {
                fOffsetY = value;
            }
        }

        public int StartY
        {
            get
            {
                return fStartY;
            }
            set
            {
                fStartY = value;
            }
        }

        public int EndY
        {
            get
            {
                return fEndY;
            }
            set
            {
                fEndY = value;
            }
        }

        private int fOffsetY = 0;
        /// <summary>
        /// StartY and EndY stay -1 until assigned; OffsetY starts at 0.
        /// </summary>
        private int fStartY = -1;
        private int fEndY = -1;

    }

    /// <summary>
    /// Temporary mode that holds the anchor point of a rubber-band drag.
    /// </summary>
    class RubberBandMode : StylusMode
    {
        public RubberBandMode()
            : base( true )
        {
        }

        public Point Anchor
        {
            get
            {
                return fAnchor;
            }
            set
            {
                fAnchor = value;
            }
        }

        Point fAnchor = Point.Empty;
    }

    /// <summary>
    /// Carries a move position and an associated data object; X and Y adjust one coordinate of that
    /// position.
    /// </summary>
    class KeyboardMoveMode : MouseMode
    {
        public KeyboardMoveMode()
            : base()
        {
        }

        public KeyboardMoveMode( Point initialPoint, System.Windows.Forms.IDataObject data )
        {
            fMovePoint = initialPoint;
            fData = data;
        }

        public Point MovePoint
        {
            get
            {
                return fMovePoint;
            }
            set
            {
                fMovePoint = value;
            }
        }
        public int X
        {
            get
            {
                return fMovePoint.X;
            }
            set
            {
                // Assigns into the field in place. This works because fMovePoint is a field;
                // MovePoint.X = value would not compile on the copy the property returns.
                fMovePoint.X = value;
            }
        }
        public int Y
        {
            get
            {
                return fMovePoint.Y;
            }
            set
            {
                fMovePoint.Y = value;
            }
        }

        public System.Windows.Forms.IDataObject Data
        {
            get
            {
                return fData;
            }
            set
            {
                fData = value;
            }
        }

        private Point fMovePoint = Point.Empty;
        private System.Windows.Forms.IDataObject fData = null;
    }

    public class ShapeMode : WritingInstrumentMode
    {
        public ShapeMode()
            : base()
        {
            // Shapes draw with a 50 x 50 ball pen instead of the 30 x 30 default.
            Size = new Size( 50, 50 );
            Attributes.PenTip = PenTip.Ball;
        }

    }

    public class InsertShapeMode : StylusMode
    {
        /// <summary>
        /// Changes the given shape object itself: its line colour keeps its RGB but gets alpha 128,
        /// making it half transparent. Start and End begin as Point.Empty, which the Start setter
        /// treats as unset.
        /// </summary>
        public InsertShapeMode( ShapeElement shape )
            : base( true )
        {
            fShape = shape;
            shape.LineColor = Color.FromArgb( 128, shape.LineColor );

            fStart = Point.Empty;
            fEnd = Point.Empty;
        }

        public ShapeElement ShapeElement
        {
            get
            {
                return fShape;
            }
        }

        public Point Start
        {
            get
            {
                return fStart;
            }
            set
            {
                fStart = value;
                // A first Start with no End yet sets both points, so the shape begins as a
                // zero-size drag at that point. An End at (0,0) also counts as unset here.
                if( fEnd == Point.Empty )
                {
                    fEnd = value;
                }
                SetPosition();
            }
        }

        public Point End
        {
            get
            {
                return fEnd;
            }
            set
            {
                fEnd = value;
                SetPosition();
            }
        }

        /// <summary>
        /// A line takes the two points as they are. Any other shape gets the rectangle they span,
        /// normalised for drag direction and at least 100 x 100. Example: Start (300,200) and End
        /// (250,240) give left 250, top 200, 50 x 40, which is enlarged to 100 x 100, growing right
        /// and down.
        /// </summary>
        void SetPosition()
        {
            if( fShape is LineElement )
            {
                LineElement line = fShape as LineElement;
                line.Start = fStart;
                line.End = fEnd;
            }
            else
            {
                Rectangle r = Rectangle.FromLTRB( Math.Min( fStart.X, fEnd.X ), Math.Min( fStart.Y, fEnd.Y ), Math.Max( fStart.X, fEnd.X ), Math.Max( fStart.Y, fEnd.Y ) );
                r.Width = Math.Max( r.Width, 100 );
                r.Height = Math.Max( r.Height, 100 );
                fShape.BoundingBox = r;
            }
        }

        private Point fStart;
        private Point fEnd;
        private ShapeElement fShape;
    }

    /// <summary>
    /// Rubber-band mode that also keeps a text cursor (page, text element, position and
    /// SelectionModeState). It starts in state Element with the cursor at 0 and keyboard mode off.
    /// </summary>
    class SelectionMode : RubberBandMode
    {
        public SelectionMode()
            : base()
        {
        }

        public Page CursorPage
        {
            get
            {
                return fCursorPage;
            }
            set
            {
                fCursorPage = value;
            }
        }

        public TextElement CursorElement
        {
            get
            {
                return fCursorElement;
            }
            set
            {
                fCursorElement = value;
            }
        }

        public int Cursor
        {
            get
            {
                return fCursor;
            }
            set
            {
                fCursor = value;
            }
        }

        public SelectionModeState State
        {
            get
            {
                return fState;
            }
            set
            {
                fState = value;
            }
        }

        public bool KeyboardMode
        {
            get
            {
                return fKeyboardMode;
            }
            set
            {
                fKeyboardMode = value;
            }
        }

        Page fCursorPage = null;
        TextElement fCursorElement = null;
        int fCursor = 0;
        SelectionModeState fState = SelectionModeState.Element;
        bool fKeyboardMode = false;

    }

}
