/*
 * Draws, saves, loads, clones and measures a group of child elements as one unit, with its
 * bounding box and snap rectangle taken as the union of its children. Save writes a group XML
 * element with position, size, an optional automatic attribute, flags and then each child; FromXml
 * reads that layout back, building children through the page's Factory before constructing the
 * group. Draw and GetStrokes walk the children in list order, handling nested groups by calling
 * the same method on them.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Globalization;

using Microsoft.Ink;

namespace Garviria.OnCourse.Ink
{
	/// <summary>
	/// Summary description for GroupElement.
	/// </summary>
	public class GroupElement : DrawElement
	{
		public GroupElement( Page page, Rectangle boundingBox, Elements elements ) : base( page, boundingBox, elements )
		{
		}

		#region Properties
		
		public override Rectangle BoundingBox
		{
			get
			{
				return base.BoundingBox;
			}
		
			// The assigned value is stored first and then replaced by the union of the children's
			// boxes, so the box that ends up stored comes from the children.
			set
			{
				base.BoundingBox = value;
				UpdateBoundingBox();
			}
		}
	
		/// <summary>
		/// Folds the children's boxes with Rectangle.Union, starting from the first; an empty group
		/// yields Rectangle.Empty. Children at (0,0,10,10) and (20,5,5,5) give (0,0,25,10).
		/// </summary>
		public virtual void UpdateBoundingBox()
		{
			Rectangle boundingBox = Rectangle.Empty;
		
			foreach( Element element in this.Elements )
			{
				if ( boundingBox.IsEmpty )
				{
					boundingBox = element.BoundingBox;
				}
				else
				{
					boundingBox = Rectangle.Union( boundingBox, element.BoundingBox );
				}
			}
		
			base.BoundingBox = boundingBox;
		}
	
		public bool Automatic
		{
			get { return fAutomatic; }
			set { fAutomatic = value; }
		}
	
		public virtual bool CanAutomaticallyUngroup
		{
			get 
			{
				// True only for a group marked Automatic that carries no flags.
				return fAutomatic && this.GetFlags().Count == 0;
			}
		}
	
		/// <summary>
		/// Drawable children contribute their own snap rectangles, which recurses into nested
		/// groups; other children contribute their bounding boxes.
		/// </summary>
		public override Rectangle GetSnapRectangle()
		{
			Rectangle snapRect = Rectangle.Empty;
			DrawElement element;
		
			foreach( Element e in this.Elements )
			{
				if ( e is DrawElement )
				{
					element = e as DrawElement;

					snapRect = snapRect.IsEmpty ? element.GetSnapRectangle() : Rectangle.Union( snapRect, element.GetSnapRectangle() );
				}
				else
				{
					snapRect = snapRect.IsEmpty ? e.BoundingBox : Rectangle.Union( snapRect, e.BoundingBox );
				}
			}
		
			return snapRect;
		}
	
		private bool fAutomatic = false;
		#endregion Properties
	
		#region Methods
		public override void Save( System.Xml.XmlWriter xml )
		{
			xml.WriteStartElement( "group" );
		
			xml.WriteAttributeString( "x", this.BoundingBox.X.ToString( CultureInfo.InvariantCulture ) );
			xml.WriteAttributeString( "y", this.BoundingBox.Y.ToString( CultureInfo.InvariantCulture ) );
			xml.WriteAttributeString( "width", this.BoundingBox.Width.ToString( CultureInfo.InvariantCulture ) );
			xml.WriteAttributeString( "height", this.BoundingBox.Height.ToString( CultureInfo.InvariantCulture ) );
			
			// Written only when true; FromXml treats a missing attribute as false.
			if ( this.Automatic == true )
			{
				xml.WriteAttributeString( "automatic", true.ToString( CultureInfo.InvariantCulture ) );
			}
					
			this.SaveFlags( xml );
		
			foreach( Element element in this.Elements )
			{
				element.Save( xml );
			}
		
			xml.WriteEndElement();
		}
	
		public static GroupElement FromXml( Page page, System.Xml.XmlReader xml )
		{
			Rectangle boundingBox = Rectangle.Empty;
			Flags flags = null;
			bool automatic = false;

			// Attributes may come in any order; unknown ones are ignored and missing coordinates
			// stay zero.
			while ( xml.MoveToNextAttribute() == true )
			{
				switch( xml.Name )
				{
					case "x":
						boundingBox.X = Convert.ToInt32( xml.Value, System.Globalization.CultureInfo.InvariantCulture );
						break;
					case "y":
						boundingBox.Y = Convert.ToInt32( xml.Value, System.Globalization.CultureInfo.InvariantCulture );
						break;
					case "width":
						boundingBox.Width = Convert.ToInt32( xml.Value, System.Globalization.CultureInfo.InvariantCulture );
						break;
					case "height":
						boundingBox.Height = Convert.ToInt32( xml.Value, System.Globalization.CultureInfo.InvariantCulture );
						break;
					case "automatic":
						automatic = bool.Parse( xml.Value );
						break;
				}
			}
		
			// Moves from the last attribute back to the element node so IsEmptyElement and Read
			// act on the group element itself.
			xml.MoveToElement();
		
			// Children are added with page.Document as root, so each element the Factory builds
			// must report that same SyncRoot or Add throws.
			Elements elements = new Elements( page.Document, typeof( Element ) );
		
			if ( !xml.IsEmptyElement ) 
			{
				xml.Read();
				// Reads until the group's end tag; LoadFlags and the Factory must advance the
				// reader past the node they handle for this loop to progress, while other node
				// kinds such as whitespace are skipped.
				while ( xml.NodeType != XmlNodeType.EndElement )
				{
					if ( xml.NodeType == XmlNodeType.Element )
					{
						if ( xml.Name == "flags" )
						{
							flags = DrawElement.LoadFlags( xml );
						}
						else
						{
							Element element = page.Factory( xml );

							// A child the Factory returns as null is dropped.
							if ( element != null )
							{
								elements.Add( element );
							}
						}
					}
					else
					{
						xml.Skip();
					}
				}
			}

			// Consumes the end tag, or the empty group element itself when it had no children,
			// leaving the reader past the group.
			xml.Read();

			GroupElement group = new GroupElement( page, boundingBox, elements );
			group.Automatic = automatic;

			if ( flags != null )
			{
				group.SetFlags( flags );
			}
		
			return group;
		}
	
		/// <summary>
		/// Order matters: flag highlights go under the children, selection and flags are drawn over
		/// them. Children get DrawFlags false so nested groups draw no flags of their own, and only
		/// drawable children are painted.
		/// </summary>
		public override void Draw( DrawElementArgs args )
		{
			if ( args.DrawFlags )
			{
				this.DrawHighlightFlags( args.Graphics, args.ClipRectangle );
			}
		
			DrawElementArgs childArgs = new DrawElementArgs( args.Graphics, args.ClipRectangle, args.Selection, args.HighlightElementColor );
			childArgs.DrawFlags = false;
		
			foreach( Element e in this.Elements )
			{
				if ( e is DrawElement )
				{
					(e as DrawElement).Draw( childArgs );
				}
			}
		
			this.DrawSelection( args.Graphics, args.ClipRectangle, args.Selection, args.HighlightElementColor );

			if ( args.DrawFlags )
			{
				this.DrawFlags( args.Graphics, args.ClipRectangle );
			}
		}
	
		/// <summary>
		/// Gathers strokes into a new collection from the page's Ink; nested groups are searched
		/// only when recursive is true, and empty results are skipped.
		/// </summary>
		public Microsoft.Ink.Strokes GetStrokes( bool recursive )
		{
			Microsoft.Ink.Strokes strokes = this.Page.Ink.CreateStrokes();
			Microsoft.Ink.Strokes subStrokes;

			foreach( Element element in this.Elements )
			{
				subStrokes = null;
			
				if ( element is GroupElement && recursive == true )
				{
					subStrokes = ( element as GroupElement ).GetStrokes( recursive );
				}
				if ( element is InkElement )
				{
					subStrokes = ( element as InkElement ).GetStrokes();
				}

				if ( subStrokes != null && subStrokes.Count > 0 )
				{
					strokes.Add( subStrokes );
				}
			}
		
			return strokes;
		}
	
		/// <summary>
		/// Deep copy: each child is cloned into a new collection with the same root and Type, then
		/// Automatic and flags are copied onto the new group.
		/// </summary>
		public override object Clone()
		{
			Elements elements = new Elements( this.SyncRoot, this.Elements.Type );
		
			foreach( Element element in this.Elements )
			{
				elements.Add( (Element)element.Clone() );
			}
	
			GroupElement group = new GroupElement( this.Page, this.BoundingBox, elements );
			group.Automatic = this.Automatic;
			group.SetFlags( this.GetFlags() );

			return group;
		}
		#endregion Methods
	}
}
