/*
 * Part of the Tablet PC SDK stand-in: handwriting recognition and ink division. No handwriting
 * recognizer is installed here (Recognizers is empty, and a context recognizes nothing); the
 * Divider really divides ink by geometry into drawings, words (segments), lines and paragraphs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Microsoft.Ink
{
	/// <summary>The installed recognizers: none on this system.</summary>
	public class Recognizers : IEnumerable, IDisposable
	{
		/// <summary>
		/// This list is never filled, so Count is 0 and the indexer throws for any index, unlike
		/// the SDK, whose collection lists the recognizers installed on the system.
		/// </summary>
		private List<Recognizer> fList = new List<Recognizer>();

		public int Count
		{
			get { return fList.Count; }
		}

		public Recognizer this[int index]
		{
			get { return fList[index]; }
		}

		public Recognizer GetDefaultRecognizer()
		{
			// Here this always throws; the SDK returns the system's default recognizer when one is
			// installed.
			throw new InvalidOperationException("No handwriting recognizer is installed.");
		}

		public IEnumerator GetEnumerator()
		{
			return fList.GetEnumerator();
		}

		public void Dispose()
		{
		}
	}

	public class Recognizer
	{
		public string Name
		{
			// Always empty here, where the SDK gives the recognizer's name.
			get { return string.Empty; }
		}

		public RecognizerContext CreateRecognizerContext()
		{
			return new RecognizerContext();
		}
	}

	public delegate void RecognizerContextRecognitionWithAlternatesEventHandler(object sender, RecognizerContextRecognitionWithAlternatesEventArgs e);

	public class RecognizerContextRecognitionWithAlternatesEventArgs : EventArgs
	{
		private RecognitionResult fResult;
		private object fCustomData;
		private RecognitionStatus fStatus;

		public RecognizerContextRecognitionWithAlternatesEventArgs(RecognitionResult result, object customData, RecognitionStatus status)
		{
			fResult = result;
			fCustomData = customData;
			fStatus = status;
		}

		public RecognitionResult Result
		{
			get { return fResult; }
		}

		public object CustomData
		{
			get { return fCustomData; }
		}

		public RecognitionStatus RecognitionStatus
		{
			get { return fStatus; }
		}
	}

	/// <summary>A recognition context with no recognizer behind it: every result is empty.</summary>
	public class RecognizerContext : IDisposable
	{
		private Strokes fStrokes;

		public event RecognizerContextRecognitionWithAlternatesEventHandler RecognitionWithAlternates;

		public Strokes Strokes
		{
			get { return fStrokes; }
			set { fStrokes = value; }
		}

		/// <summary>
		/// Reports NoError with a result whose text is empty, whatever the strokes; the SDK returns
		/// the text recognized from them.
		/// </summary>
		public RecognitionResult Recognize(out RecognitionStatus status)
		{
			status = RecognitionStatus.NoError;
			return new RecognitionResult(fStrokes);
		}

		/// <summary>
		/// Raises RecognitionWithAlternates at once, on the calling thread and before this method
		/// returns, with an empty result; the SDK recognizes in the background and raises the event
		/// later on another thread.
		/// </summary>
		public void BackgroundRecognizeWithAlternates(object customData)
		{
			if (RecognitionWithAlternates != null)
			{
				RecognitionWithAlternates(this, new RecognizerContextRecognitionWithAlternatesEventArgs(new RecognitionResult(fStrokes), customData, RecognitionStatus.NoError));
			}
		}

		public void BackgroundRecognizeWithAlternates()
		{
			BackgroundRecognizeWithAlternates(null);
		}

		/// <summary>
		/// Does nothing, as background recognition here finishes inside the call that starts it.
		/// </summary>
		public void StopBackgroundRecognition()
		{
		}

		public RecognizerContext Clone()
		{
			RecognizerContext copy = new RecognizerContext();
			copy.fStrokes = fStrokes;
			return copy;
		}

		public void Dispose()
		{
		}
	}

	public class RecognitionResult
	{
		private RecognitionAlternate fTop;

		internal RecognitionResult(Strokes strokes)
		{
			fTop = new RecognitionAlternate(string.Empty, strokes);
		}

		public string TopString
		{
			get { return fTop.ToString(); }
		}

		public RecognitionAlternate TopAlternate
		{
			get { return fTop; }
		}

		public RecognitionConfidence TopConfidence
		{
			// Fixed at Poor whatever the strokes; the SDK reports the recognizer's confidence.
			get { return RecognitionConfidence.Poor; }
		}

		/// <summary>
		/// The arguments are ignored and the collection is always empty; the SDK returns alternates
		/// for the selected text range.
		/// </summary>
		public RecognitionAlternates GetAlternatesFromSelection(int selectionStart, int selectionLength, int maximumAlternates)
		{
			return new RecognitionAlternates();
		}

		public RecognitionAlternates GetAlternatesFromSelection()
		{
			return new RecognitionAlternates();
		}
	}

	public class RecognitionAlternates : IEnumerable
	{
		private List<RecognitionAlternate> fList = new List<RecognitionAlternate>();

		public int Count
		{
			get { return fList.Count; }
		}

		public RecognitionAlternate this[int index]
		{
			get { return fList[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return fList.GetEnumerator();
		}
	}

	public class Line
	{
		private Point fBegin;
		private Point fEnd;

		public Line(Point begin, Point end)
		{
			fBegin = begin;
			fEnd = end;
		}

		public Point BeginPoint
		{
			get { return fBegin; }
			set { fBegin = value; }
		}

		public Point EndPoint
		{
			get { return fEnd; }
			set { fEnd = value; }
		}
	}

	public class RecognitionAlternate
	{
		private string fText;
		private Strokes fStrokes;

		internal RecognitionAlternate(string text, Strokes strokes)
		{
			fText = text;
			fStrokes = strokes;
		}

		public RecognitionConfidence Confidence
		{
			get { return RecognitionConfidence.Poor; }
		}

		public Strokes Strokes
		{
			get { return fStrokes; }
		}

		/// <summary>The bottom edge of the strokes, as no recognizer finds a baseline here.</summary>
		public Line Baseline
		{
			get
			{
				Rectangle box = fStrokes != null ? fStrokes.GetBoundingBox() : Rectangle.Empty;
				return new Line(new Point(box.Left, box.Bottom), new Point(box.Right, box.Bottom));
			}
		}

		/// <summary>
		/// The strokes argument is ignored and the range always covers the whole text; the SDK
		/// gives the range that the given strokes map to.
		/// </summary>
		public void GetTextRangeFromStrokes(Strokes strokes, ref int selectionStart, ref int selectionLength)
		{
			selectionStart = 0;
			selectionLength = fText.Length;
		}

		public override string ToString()
		{
			return fText;
		}
	}

	/// <summary>Divides strokes by their layout into drawings, words, lines and paragraphs.</summary>
	public class Divider : IDisposable
	{
		private Strokes fStrokes;
		private RecognizerContext fContext;
		private int fLineHeight = 1200;

		public Divider()
		{
		}

		public Divider(Strokes strokes)
		{
			fStrokes = strokes;
		}

		public Divider(Strokes strokes, RecognizerContext context)
		{
			fStrokes = strokes;
			fContext = context;
		}

		public Strokes Strokes
		{
			get { return fStrokes; }
			set { fStrokes = value; }
		}

		/// <summary>
		/// Divide never reads this context and RecognitionString stays empty; the SDK uses it to
		/// recognize the text of each unit.
		/// </summary>
		public RecognizerContext RecognizerContext
		{
			get { return fContext; }
			set { fContext = value; }
		}

		/// <summary>Expected height of one written line, in ink space.</summary>
		public int LineHeight
		{
			get { return fLineHeight; }
			set { fLineHeight = value; }
		}

		public DivisionResult Divide()
		{
			DivisionResult result = new DivisionResult();
			if (fStrokes == null || fStrokes.Count == 0)
			{
				return result;
			}
			Ink ink = fStrokes.Ink;
			// Strokes much taller than a line, or long and flat ones, are drawings.
			List<Stroke> writing = new List<Stroke>();
			foreach (Stroke stroke in fStrokes)
			{
				Rectangle box = stroke.GetBoundingBox();
				if (box.Height > fLineHeight * 2 || box.Width > fLineHeight * 8)
				{
					result.Add(InkDivisionType.Drawing, new DivisionUnit(ink, new Stroke[] { stroke }, InkDivisionType.Drawing));
				}
				else
				{
					writing.Add(stroke);
				}
			}
			// Lines: strokes whose vertical centres fall within one band.
			writing.Sort((a, b) => Center(a).Y.CompareTo(Center(b).Y));
			List<List<Stroke>> lines = new List<List<Stroke>>();
			List<Rectangle> lineBoxes = new List<Rectangle>();
			foreach (Stroke stroke in writing)
			{
				Rectangle box = stroke.GetBoundingBox();
				int centre = box.Top + box.Height / 2;
				int found = -1;
				for (int i = 0; i < lines.Count; i++)
				{
					Rectangle line = lineBoxes[i];
					int band = Math.Max(line.Height, fLineHeight / 2) / 2;
					if (Math.Abs(centre - (line.Top + line.Height / 2)) <= band)
					{
						found = i;
						break;
					}
				}
				if (found < 0)
				{
					lines.Add(new List<Stroke>());
					lineBoxes.Add(box);
					found = lines.Count - 1;
				}
				lines[found].Add(stroke);
				lineBoxes[found] = Rectangle.Union(lineBoxes[found], box);
			}
			// Words: within a line, strokes left to right, split at gaps wider than a third of the line height.
			List<DivisionUnit> lineUnits = new List<DivisionUnit>();
			for (int i = 0; i < lines.Count; i++)
			{
				List<Stroke> line = lines[i];
				line.Sort((a, b) => a.GetBoundingBox().Left.CompareTo(b.GetBoundingBox().Left));
				int gap = Math.Max(lineBoxes[i].Height, fLineHeight / 2) / 3;
				List<Stroke> word = new List<Stroke>();
				int right = int.MinValue;
				foreach (Stroke stroke in line)
				{
					Rectangle box = stroke.GetBoundingBox();
					if (word.Count > 0 && box.Left - right > gap)
					{
						result.Add(InkDivisionType.Segment, new DivisionUnit(ink, word, InkDivisionType.Segment));
						word = new List<Stroke>();
					}
					word.Add(stroke);
					right = Math.Max(right, box.Right);
				}
				if (word.Count > 0)
				{
					result.Add(InkDivisionType.Segment, new DivisionUnit(ink, word, InkDivisionType.Segment));
				}
				DivisionUnit lineUnit = new DivisionUnit(ink, line, InkDivisionType.Line);
				lineUnits.Add(lineUnit);
				result.Add(InkDivisionType.Line, lineUnit);
			}
			// Paragraphs: lines top to bottom, joined while the gap between them is under a line height.
			lineUnits.Sort((a, b) => a.Box.Top.CompareTo(b.Box.Top));
			List<Stroke> paragraph = new List<Stroke>();
			int bottom = int.MinValue;
			foreach (DivisionUnit line in lineUnits)
			{
				if (paragraph.Count > 0 && line.Box.Top - bottom > Math.Max(line.Box.Height, fLineHeight / 2))
				{
					result.Add(InkDivisionType.Paragraph, new DivisionUnit(ink, paragraph, InkDivisionType.Paragraph));
					paragraph = new List<Stroke>();
				}
				foreach (Stroke stroke in line.Strokes)
				{
					paragraph.Add(stroke);
				}
				bottom = Math.Max(bottom, line.Box.Bottom);
			}
			if (paragraph.Count > 0)
			{
				result.Add(InkDivisionType.Paragraph, new DivisionUnit(ink, paragraph, InkDivisionType.Paragraph));
			}
			return result;
		}

		private static Point Center(Stroke stroke)
		{
			Rectangle box = stroke.GetBoundingBox();
			return new Point(box.Left + box.Width / 2, box.Top + box.Height / 2);
		}

		public void Dispose()
		{
		}
	}

	public class DivisionResult
	{
		private Dictionary<InkDivisionType, DivisionUnits> fUnits = new Dictionary<InkDivisionType, DivisionUnits>();

		internal void Add(InkDivisionType type, DivisionUnit unit)
		{
			DivisionUnits units;
			if (!fUnits.TryGetValue(type, out units))
			{
				units = new DivisionUnits();
				fUnits[type] = units;
			}
			units.Add(unit);
		}

		public DivisionUnits ResultByType(InkDivisionType divisionType)
		{
			DivisionUnits units;
			return fUnits.TryGetValue(divisionType, out units) ? units : new DivisionUnits();
		}
	}

	public class DivisionUnits : IEnumerable
	{
		private List<DivisionUnit> fList = new List<DivisionUnit>();

		internal void Add(DivisionUnit unit)
		{
			fList.Add(unit);
		}

		public int Count
		{
			get { return fList.Count; }
		}

		public DivisionUnit this[int index]
		{
			get { return fList[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return fList.GetEnumerator();
		}
	}

	public class DivisionUnit
	{
		private Strokes fStrokes;
		private InkDivisionType fType;
		private Matrix fTransform = new Matrix();
		internal Rectangle Box;

		internal DivisionUnit(Ink ink, IEnumerable<Stroke> strokes, InkDivisionType type)
		{
			fStrokes = new Strokes(ink, strokes);
			fType = type;
			Box = fStrokes.GetBoundingBox();
		}

		public Strokes Strokes
		{
			get { return fStrokes; }
		}

		public InkDivisionType DivisionType
		{
			get { return fType; }
		}

		/// <summary>The rotation of written ink to the horizontal; division here finds none.</summary>
		public Matrix Transform
		{
			get { return fTransform; }
		}

		/// <summary>
		/// Always empty here; the SDK gives the text recognized for the unit.
		/// </summary>
		public string RecognitionString
		{
			get { return string.Empty; }
		}
	}
}
