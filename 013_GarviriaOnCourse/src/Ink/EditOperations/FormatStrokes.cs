/*
 * Restyles the selected strokes as an undoable step. Do clones the requested attributes, and
 * LoadAttributes records the stroke ids plus a clone of each stroke's current attributes in the
 * same order. Redo and Undo read the strokes back by id and pass each to ChangeStroke, with the
 * saved attributes as old and the requested ones as new, or the reverse. The Format mask of the
 * requested attributes decides which of colour, size, pen tip, bold and italic are touched. The
 * ink is first split by Divider into segments and drawings, so that each group's bounding box
 * serves as the origin for italic shear.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using Microsoft.Ink;

namespace Garviria.OnCourse.Ink.EditOperations
{
	internal class FormatStrokes:EditOperation
	{
		/// <summary>
		/// One cloned attribute set per stroke, in the order the strokes come back from fStrokeIds;
		/// the Debug.Assert in ApplyFont and RestoreFont checks that the counts match.
		/// </summary>
		private ArrayList fOldAttributes=new ArrayList();
		private StrokeIds fStrokeIds;
		private Selection fSelection;
		private DrawingAttributes fNewAttributes;

		public FormatStrokes (Doodle doodle):base(doodle)
		{
		}

		public override Selection Undo (Selection selection)
		{
			return StrokeSelection.CreateSelection(this.Doodle.InkIds, RestoreFont());
		}

		public override Selection Redo (Selection selection)
		{
			return StrokeSelection.CreateSelection(this.Doodle.InkIds, ApplyFont());
		}

		public Selection Do (Selection selection, DrawingAttributes attributes)
		{
			// The clone keeps later changes to the caller's object out of what Redo reapplies.
			fNewAttributes=attributes.Clone();
			LoadAttributes(selection);
			return Redo(selection);
		}

		/// <summary>
		/// True only when at least one stroke uses MaskPen and none uses another raster operation;
		/// null or empty input gives false, and two MaskPen strokes plus one other stroke also give
		/// false.
		/// </summary>
		private bool IsAllHighlighters(Strokes strokes)
		{
			bool notHighlighters=false;
			bool highlighters=false;
			if (strokes!=null)
			{
				foreach (Stroke stroke in strokes)
				{
					if (stroke.DrawingAttributes.RasterOperation != Microsoft.Ink.RasterOperation.MaskPen)
					{
						notHighlighters=true;
					}
					else
					{
						highlighters=true;
					}
				}
			}

			//If none, then if its all highlighters, then all is highlighter
			if (notHighlighters)
				return false;
			else
				return highlighters;
		}
		
		/// <summary>
		/// Undo path: the strokes' current attributes are passed as old and the saved originals as
		/// new, so bold and italic toggle back; returns null when no strokes come back from the
		/// stored ids.
		/// </summary>
		private Strokes RestoreFont()
		{
			Strokes strokes=fStrokeIds.GetStrokes();
			if (strokes==null)
				return null;

			// The box before the change is later united with the box after it, so the repainted
			// area covers both.
			System.Drawing.Rectangle rect=strokes.GetBoundingBox();
			System.Diagnostics.Debug.Assert(strokes.Count==fOldAttributes.Count);
			bool allHighlighters=IsAllHighlighters(strokes);
			Divider divider=new Divider(strokes);
			DivisionResult result=divider.Divide();

			DivisionUnits units=result.ResultByType(InkDivisionType.Segment);
			foreach (DivisionUnit unit in units)
			{
				System.Drawing.Rectangle rectUnit=unit.Strokes.GetBoundingBox();
				for(int i=0; i<unit.Strokes.Count; ++i)
				{
					// index finds the stroke's position in strokes, which is also the position of
					// its saved attributes in fOldAttributes.
					int index=strokes.IndexOf(unit.Strokes[i]);
					ChangeStroke(unit.Strokes[i], rectUnit, unit.Strokes[i].DrawingAttributes, fOldAttributes[index] as Microsoft.Ink.DrawingAttributes, allHighlighters, true);
				}
			}

			units=result.ResultByType(InkDivisionType.Drawing);
			foreach (DivisionUnit unit in units)
			{
				System.Drawing.Rectangle rectUnit=unit.Strokes.GetBoundingBox();
				for(int i=0; i<unit.Strokes.Count; ++i)
				{
					int index=strokes.IndexOf(unit.Strokes[i]);
					ChangeStroke(unit.Strokes[i], rectUnit, unit.Strokes[i].DrawingAttributes, fOldAttributes[index] as Microsoft.Ink.DrawingAttributes, allHighlighters, true);
				}
			}

			divider.Dispose();

			rect=System.Drawing.Rectangle.Union(rect, strokes.GetBoundingBox());
			this.Doodle.InternalInvalidate(rect);
			this.Doodle.InternalChanged();
			return strokes;
		}

		/// <summary>
		/// Redo path: the saved originals are passed as old and fNewAttributes as new.
		/// </summary>
		private Strokes ApplyFont()
		{
			Strokes strokes=fStrokeIds.GetStrokes();
			if (strokes==null)
				return null;

			System.Drawing.Rectangle rect=strokes.GetBoundingBox();
			System.Diagnostics.Debug.Assert(strokes.Count==fOldAttributes.Count);
			bool allHighlighters=IsAllHighlighters(strokes);
			Divider divider=new Divider(strokes);
			DivisionResult result=divider.Divide();

			DivisionUnits units=result.ResultByType(InkDivisionType.Segment);
			foreach (DivisionUnit unit in units)
			{
				System.Drawing.Rectangle rectUnit=unit.Strokes.GetBoundingBox();
				for(int i=0; i<unit.Strokes.Count; ++i)
				{
					int index=strokes.IndexOf(unit.Strokes[i]);
					ChangeStroke(unit.Strokes[i], rectUnit, fOldAttributes[index] as Microsoft.Ink.DrawingAttributes, fNewAttributes, allHighlighters, false);
				}
			}

			units=result.ResultByType(InkDivisionType.Drawing);
			foreach (DivisionUnit unit in units)
			{
				System.Drawing.Rectangle rectUnit=unit.Strokes.GetBoundingBox();
				for(int i=0; i<unit.Strokes.Count; ++i)
				{
					int index=strokes.IndexOf(unit.Strokes[i]);
					ChangeStroke(unit.Strokes[i], rectUnit, fOldAttributes[index] as Microsoft.Ink.DrawingAttributes, fNewAttributes, allHighlighters, false);
				}
			}

			divider.Dispose();

			rect=System.Drawing.Rectangle.Union(rect, strokes.GetBoundingBox());
			this.Doodle.InternalInvalidate(rect);
			this.Doodle.InternalChanged();
			return strokes;
		}

		private void ChangeStroke(Stroke stroke, System.Drawing.Rectangle boundingBox, DrawingAttributes oldAttributes, DrawingAttributes newAttributes, bool allHighlighters, bool undo)
		{
			// The mask always comes from fNewAttributes, so on undo the same properties are
			// touched as on the original change.
			FormatFlags mask=Format.GetMask(fNewAttributes);
			FormatFlags oldStyle=Format.GetStyle(oldAttributes);
			FormatFlags newStyle=Format.GetStyle(newAttributes);

			//Apply new style
			FormatFlags style=(FormatFlags)((int)(Format.GetStyle(newAttributes)&mask) | (int)Format.GetStyle(oldAttributes)&~(int)mask);
			// Whether a stroke is a highlighter is read from its current attributes, not from the
			// old or new sets.
			bool highlighter=(stroke.DrawingAttributes.RasterOperation == Microsoft.Ink.RasterOperation.MaskPen);

			//apply color if necessary
			if((mask & FormatFlags.Color) != 0)
			{
				stroke.DrawingAttributes.Color=newAttributes.Color;
			}

			//apply size if necessary
			if((mask & FormatFlags.Size)!=0 && (!highlighter || allHighlighters))
			{
				float width=newAttributes.Width;
				// A stroke that is already bold is kept 1.5 times wider: a new width of 40 becomes
				// 60, while the height is used unscaled.
				if((Format.GetStyle(stroke.DrawingAttributes) & FormatFlags.Bold) != 0)
				{
					width*=1.5f;
				}
				stroke.DrawingAttributes.Width=width;
				stroke.DrawingAttributes.Height=newAttributes.Height;
			}

			//apply pen tip if necessary
			if((mask & FormatFlags.PenTip)!=0 && (!highlighter || allHighlighters))
			{
				stroke.DrawingAttributes.PenTip=newAttributes.PenTip;
			}

			//highlighter removes all other styles besides color, size and position
			if(!highlighter && style!=Format.GetStyle(oldAttributes))
			{
				//apply bold if necessary
				if(((int)style & (int)FormatFlags.Bold) != ((int)Format.GetStyle(oldAttributes) & (int)FormatFlags.Bold) && (mask & FormatFlags.Bold)!=0)
				{
					float width=stroke.DrawingAttributes.Width;
					float height=stroke.DrawingAttributes.Height;
					if ((style & FormatFlags.Bold)!=0)
					{
						// Adding bold multiplies width and height by 1.5 and removing it divides
						// them by 1.5, so a toggle and its reverse restore the size up to float
						// rounding.
						width*=1.5f;
						height*=1.5f;
					}
					else
					{
						width/=1.5f;
						height/=1.5f;
					}
					stroke.DrawingAttributes.Width=width;
					stroke.DrawingAttributes.Height=height;
				}

				//apply italic if necessary
				if(((int)style & (int)FormatFlags.Italic) != ((int)Format.GetStyle(oldAttributes) & (int)FormatFlags.Italic) && (mask & FormatFlags.Italic)!=0)
				{
					// A shear factor of -0.35 adds italic and +0.35 removes it; the stroke is
					// moved so the unit's bottom-left corner sits at the origin, sheared, then
					// moved back, which keeps that corner in place.
					float shearFactor=((style & FormatFlags.Italic)!=0)?-0.35f:0.35f;
					float x=boundingBox.Left;
					float y=boundingBox.Bottom;
					//use shear X so that EVM doesn't re-italicize it later
					stroke.Move(-x, -y);
					stroke.Shear(shearFactor, 0);
					stroke.Move(x, y);
				}

				//Protect bold and italic
				style |= (Format.GetStyle(oldAttributes) & ~mask);
				style &= ~(FormatFlags.ItalicByTextFormat | FormatFlags.BoldByTextFormat);
				Microsoft.Ink.DrawingAttributes attributes=stroke.DrawingAttributes.Clone();
				Format.SetStyle(attributes, style);
				Format.SetMask(attributes, FormatFlags.All);
				stroke.DrawingAttributes=attributes;
			}
		}

		/// <summary>
		/// An empty selection records an empty id set and no attributes. Otherwise
		/// InternalGetSelectionStrokes is called twice, and both calls must list the strokes in the
		/// same order for the attributes to line up with the ids.
		/// </summary>
		private void LoadAttributes(Selection selection)
		{
			fSelection=selection;

			if (selection.IsEmpty)
			{
				fStrokeIds=this.Doodle.InkIds.CreateStrokeIds();
			}
			else
			{
				fStrokeIds=this.Doodle.InkIds.CreateStrokeIds(this.Doodle.InternalGetSelectionStrokes(selection));
				foreach (Stroke stroke in this.Doodle.InternalGetSelectionStrokes(selection))
				{
					fOldAttributes.Add(stroke.DrawingAttributes.Clone());
				}
			}
		}
	}
}
