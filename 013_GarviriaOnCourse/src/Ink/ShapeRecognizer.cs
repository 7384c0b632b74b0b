/*
 * Turns a pen stroke drawn in shape mode into a drawing element. As a RealTimeStylus async plugin,
 * it collects each stroke's packets from StylusDown through Packets to StylusUp, converts them
 * with the overlay's TransformPoints, and on pen-up passes them to Recognize. Recognize tries, in
 * order, a straight line (optionally with arrowheads), a fill stroke that paints an enclosing
 * shape, and then closed shapes scored against templates, with a corner-count fallback. Corners
 * come from SegmentPoints, which marks sharp direction changes, and TrimSegments, which merges
 * corners that lie close together.
 */
using System;
using System.Collections;
using System.Drawing;
using Microsoft.StylusInput;
using Microsoft.StylusInput.PluginData;
using Garviria.OnCourse.Ink.Tools;

namespace Garviria.OnCourse.Ink
{
    class ShapeRecognizer : IStylusAsyncPlugin
    {
        private Scribble fScribble;
        /// <summary>
        /// Points of the stroke in progress; null when no shape stroke is being collected, which
        /// makes Packets and StylusUp ignore their packets.
        /// </summary>
        private ArrayList fPointList;

        public ShapeRecognizer(Scribble scribble)
        {
            fScribble = scribble;
            // Inserted at index 0, so this plugin comes first in the overlay's async plugin
            // collection.
            scribble.Overlay.RealTimeStylus.AsyncPluginCollection.Insert(0, this);
        }

        public void Recognize(Point[] points)
        {
            ShapeElement element = null;

            // Computed before recognition, so the whole stroke area is repainted at the end
            // whatever is recognized.
            Rectangle boundingBox = GetBoundingBox( points );
            // Order matters: a straight stroke would also pass the fill test, so lines are tried
            // first, and fills come before closed shapes.
            element = RecognizeLine( points );
            if (element == null)
            {
                element = RecognizeFill(points);
            }
            if (element == null)
            {
                element = RecognizeShapes(points);
            }

            if (element != null)
            {
                // Every recognized element takes the colour from the shape mode's attributes.
                element.LineColor = (fScribble.StylusMode as ShapeMode).Attributes.Color;
                if (element is FillElement)
                {
                    ArrayList fills = new ArrayList();
                    lock (element.SyncRoot)
                    {
                        // Scans from the last element backwards and stops at the first
                        // ShapeElement whose box contains the fill stroke's box, so at most one
                        // shape is filled.
                        for (int i = fScribble.Page.DrawElements.Count - 1; i >= 0; i--)
                        {
                            DrawElement element2 = (DrawElement)fScribble.Page.DrawElements[i];
                            if (element2 is ShapeElement)
                            {
                                ShapeElement shape = element2 as ShapeElement;
                                if (shape.BoundingBox.Contains(element.BoundingBox))
                                {
                                    fills.Add(element2);
                                    fScribble.InternalInvalidate(fScribble.Page, shape.BoundingBox);
                                    break;
                                }
                            }
                        }
                    }
                    if (fills.Count > 0)
                    {
                        // The target shape is selected, given the stroke colour as its fill
                        // through the normal FormatCommand path, then deselected; the fill stroke
                        // itself is never inserted.
                        fScribble.SelectElements(null, fills.ToArray(typeof(DrawElement)) as DrawElement[]);
                        FormatCommand cmdFormat = new FormatCommand();
                        cmdFormat.State.FillColor = element.LineColor;
                        fScribble.ExecuteCommand(cmdFormat);
                        fScribble.SelectNone();
                    }
                }
                else
                {
                    element.AlignWithPage();
                    fScribble.InsertElement(element);
                }
            }
            // Repaints the area the stroke covered.
            fScribble.InternalInvalidate(fScribble.Page, boundingBox);
        }

        private ShapeElement RecognizeShapes(Point[] points)
        {
            Rectangle boundingBox = this.GetBoundingBox(points);

            // Six or more points after trimming count as a star; a square gives five (start, three
            // corners, end).
            Point[] segments = this.TrimSegments(this.SegmentPoints(points), 0.2);
            if (segments.Length >= 6)
            {
                return new StarElement(fScribble.Page, boundingBox);
            }

            // Normalize size of shape between 0 and 1000 on the x and y axis.
            int tx = -boundingBox.X;
            int ty = -boundingBox.Y;
            double xScale = 1000d / (double)boundingBox.Width;
            double yScale = 1000d / (double)boundingBox.Height;
            Point[] normalPoints = new Point[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                normalPoints[i].X = (int)(((double)points[i].X + tx) * xScale);
                normalPoints[i].Y = (int)(((double)points[i].Y + ty) * yScale);
            }

            // Each score is the mean squared distance from the points to a template, where lower
            // is better; ties keep the earlier candidate because the comparisons are strict.
            double circleScore = ScoreCircle(normalPoints);
            int bestChoice = 0;

            double testScore = ScoreSquare(normalPoints);
            if (testScore < circleScore)
            {
                circleScore = testScore;
                bestChoice = 1;
            }
            testScore = ScoreDiamond(normalPoints);
            if (testScore < circleScore)
            {
                circleScore = testScore;
                bestChoice = 2;
            }
            testScore = ScoreTriangle(normalPoints);
            if (testScore < circleScore)
            {
                circleScore = testScore;
                bestChoice = 3;
            }
            testScore = ScoreYield(normalPoints);
            if (testScore < circleScore)
            {
                circleScore = testScore;
                bestChoice = 4;
            }

            // The best template is accepted only when its mean squared distance is under 10000, an
            // RMS distance of 100 units or 10% of the box; otherwise corner counting decides.
            if (circleScore < 10000d)
            {
                switch (bestChoice)
                {
                    case 0:
                        return new EllipseElement(fScribble.Page, boundingBox);
                    case 1:
                        return new RectangleElement(fScribble.Page, boundingBox);
                    case 2:
                        return new DiamondElement(fScribble.Page, boundingBox);
                    case 3:
                        return new TriangleElement(fScribble.Page, boundingBox, TriangleType.IsoscelesUp);
                    case 4:
                        return new TriangleElement(fScribble.Page, boundingBox, TriangleType.IsoscelesDown);
                }
            }
            return this.RecognizeShapesBySegments(points);
        }

        /// <summary>
        /// Circle of radius 500 centred in the box; a point at (1000, 500) scores 0, and the centre
        /// scores 500 squared.
        /// </summary>
        private double ScoreCircle(Point[] points)
        {
            double score = 0d;
            Point center = new Point(500, 500);

            foreach (Point point in points)
            {
                double distance = 500 - Distance(center, point);
                score += distance * distance;
            }

            score /= (double)points.Length;

            return score;
        }

        /// <summary>
        /// Each point is measured to the nearest of the four box edges.
        /// </summary>
        private double ScoreSquare(Point[] points)
        {
            double score = 0d;

            foreach (Point point in points)
            {
                double currentScore = LineDistance(point, new Point(0, 0), new Point(0, 1000));
                currentScore = Math.Min(currentScore, LineDistance(point, new Point(0, 1000), new Point(1000, 1000)));
                currentScore = Math.Min(currentScore, LineDistance(point, new Point(1000, 1000), new Point(1000, 0)));
                currentScore = Math.Min(currentScore, LineDistance(point, new Point(1000, 0), new Point(0, 0)));
                score += (currentScore * currentScore);
            }

            score /= (double)points.Length;
            
            return score;
        }

        /// <summary>
        /// The edges join the midpoints of the box sides.
        /// </summary>
        private double ScoreDiamond(Point[] points)
        {
            double score = 0d;

            foreach (Point point in points)
            {
                double currentScore = LineDistance(point, new Point(0, 500), new Point(500, 0));
                currentScore = Math.Min(currentScore, LineDistance(point, new Point(500, 0), new Point(1000, 500)));
                currentScore = Math.Min(currentScore, LineDistance(point, new Point(1000, 500), new Point(500, 1000)));
                currentScore = Math.Min(currentScore, LineDistance(point, new Point(500, 1000), new Point(0, 500)));
                score += (currentScore * currentScore);
            }

            score /= (double)points.Length;

            return score;
        }

        /// <summary>
        /// Apex at top middle, base along the bottom: the IsoscelesUp template.
        /// </summary>
        private double ScoreTriangle(Point[] points)
        {
            double score = 0d;

            foreach (Point point in points)
            {
                double currentScore = LineDistance(point, new Point(500, 0), new Point(1000, 1000));
                currentScore = Math.Min(currentScore, LineDistance(point, new Point(1000, 1000), new Point(0, 1000)));
                currentScore = Math.Min(currentScore, LineDistance(point, new Point(0, 1000), new Point(500, 0)));
                score += (currentScore * currentScore);
            }

            score /= (double)points.Length;

            return score;
        }

        /// <summary>
        /// Base along the top, apex at bottom middle: the IsoscelesDown template.
        /// </summary>
        private double ScoreYield(Point[] points)
        {
            double score = 0d;

            foreach (Point point in points)
            {
                double currentScore = LineDistance(point, new Point(0, 0), new Point(1000, 0));
                currentScore = Math.Min(currentScore, LineDistance(point, new Point(1000, 0), new Point(500, 1000)));
                currentScore = Math.Min(currentScore, LineDistance(point, new Point(500, 1000), new Point(0, 0)));
                score += (currentScore * currentScore);
            }

            score /= (double)points.Length;

            return score;
        }

        /// <summary>
        /// Classifies by the number of trimmed points, start and end included: up to three is an
        /// ellipse, four a triangle, and five a rectangle or diamond.
        /// </summary>
        private ShapeElement RecognizeShapesBySegments(Point[] points)
        {
            Point[] segments = TrimSegments( SegmentPoints( points ), 0.2 );
            if (segments.Length <= 3)
            {
                return new EllipseElement(fScribble.Page, GetBoundingBox(points));
            }
            else if (segments.Length == 4)
            {
                TriangleElement triangle = new TriangleElement(fScribble.Page, GetBoundingBox(segments), TriangleType.IsoscelesUp);
                bool type = true;

                int[] testPoints = new int[] { segments[0].Y, segments[1].Y, segments[2].Y };
                Array.Sort(testPoints);
                // With the Y values sorted, a large gap below the top point and a small one
                // between the other two means one high apex over a level base; for Ys 10, 200 and
                // 205, 190 > 5 gives IsoscelesUp.
                type = (testPoints[1] - testPoints[0]) > (testPoints[2] - testPoints[1]);

                triangle.Type = type ? TriangleType.IsoscelesUp : TriangleType.IsoscelesDown;
                return triangle;
            }
            else if (segments.Length == 5)
            {
                int[] testPoints = new int[] { segments[0].Y, segments[1].Y, segments[2].Y, segments[3].Y };
                Array.Sort(testPoints);
                // A rectangle has two near-equal top Ys and two near-equal bottom Ys, e.g. 0, 2,
                // 100, 102 (2 < 98); a diamond has one top, a middle pair and one bottom, e.g. 0,
                // 50, 52, 100 (50 > 2).
                if ((testPoints[1] - testPoints[0]) < (testPoints[2] - testPoints[1]))
                {
                    return new RectangleElement(fScribble.Page, GetBoundingBox(segments));
                }
                else
                {
                    return new DiamondElement(fScribble.Page, GetBoundingBox(segments));
                }
            }
            return null;
        }

        private ShapeElement RecognizeLine(Point[] points)
        {
            Rectangle boundingBox = GetBoundingBox(points);

            double diagonal = Distance(boundingBox.Location, new Point(boundingBox.Right, boundingBox.Bottom));

            // Line should be a straight line.
            Point[] segments = SegmentPoints(points);
            // 15% keeps shorter pieces than the 20% used for shapes, so small arrowheads survive
            // as segments.
            segments = TrimSegments(segments, 0.15);

            // Scan for the longest segment
            double farthest = 0;
            int segment = 0;
            for (int i=0; i < segments.Length - 1; i++)
            {
                if (Distance(segments[i], segments[i + 1]) > farthest)
                {
                    farthest = Distance(segments[i], segments[i + 1]);
                    segment = i;
                }
            }

            // Count the segments longer than 40% of the longest one
            int count = 0;
            // The longest segment always counts itself (ratio 1), so a count above 1 means a
            // second long segment and the stroke isn't a line; the longest must also span at least
            // 80% of the box diagonal.
            for (int i = 0; i < segments.Length - 1; i++)
            {
                double test = Distance(segments[i], segments[i + 1]) / farthest;
                if (test > 0.4)
                {
                    count++;
                }
            }
            
            if (count > 1 || (farthest / diagonal) < 0.8)
            {
                return null;
            }

            // Two points give a plain line from start to end.
            if (segments.Length == 2)
            {
                LineElement line = new LineElement(fScribble.Page, Rectangle.Empty);
                line.Start = segments[0];
                line.End = segments[1];
                return line;
            }
            else
            {
                LineElement line = new LineElement(fScribble.Page, Rectangle.Empty);
                line.Start = segments[segment];
                line.End = segments[segment + 1];
                // With more points, the longest segment is the shaft and the shorter pieces before
                // or after it become arrowheads; for four points with the longest at index 1, both
                // StartArrow and EndArrow are set.
                line.StartArrow = (segment > 0);
                line.EndArrow = (segment < (segments.Length - 2));
                return line;
            }
        }

        /// <summary>
        /// Treats the stroke as a fill when its end point is still more than 75% as far from the
        /// start as the farthest point; closed outlines come back near their start and fail this
        /// test.
        /// </summary>
        private ShapeElement RecognizeFill(Point[] points)
        {
            double diagonal = 0;
            for (int i = 1; i < points.Length; i++)
            {
                diagonal = Math.Max(diagonal, Distance(points[0], points[i]));
            }

            double test = Distance(points[0], points[points.Length - 1]) / diagonal;
            if (test > 0.75)
            {
                return new FillElement(fScribble.Page, GetBoundingBox(points));
            }
            return null;
        }

        private Point[] SegmentPoints(Point[] points)
        {
            ArrayList segments = new ArrayList();
            // -1 means no direction yet; Angle never returns a negative value, so the two can't
            // clash.
            int angle = -1;

            // Zero, so every point that moved at all updates the direction.
            double minimumDistance = 0d;

            segments.Add(points[0]);
            Point lastPoint = points[0];
            // A point becomes a corner when the direction turns by more than 35 degrees;
            // differences of 325 or more count as small turns across the 0/360 wrap, e.g. 350 to
            // 10 degrees.
            int epsilon = 35;
            for (int i = 1; i < points.Length; i++)
            {
                if (Distance(lastPoint, points[i]) > minimumDistance)
                {
                    int currentAngle = Angle(lastPoint, points[i]);
                    if (angle != -1)
                    {
                        if ((Math.Abs(angle - currentAngle) > epsilon) && (Math.Abs(angle - currentAngle) < (360 - epsilon)))
                        {
                            segments.Add(points[i]);
                        }
                    }
                    angle = currentAngle;
                    lastPoint = points[i];
                }
            }
            // The first and last points are always included, so at least two points are returned.
            segments.Add(points[points.Length - 1]);

            return segments.ToArray(typeof(Point)) as Point[];
        }

        /// <summary>
        /// Drops each point closer than threshold times the box diagonal to the last kept point;
        /// with a threshold of 0.2 and a diagonal of 500, points within 100 are dropped. At least
        /// two points are always returned.
        /// </summary>
        private Point[] TrimSegments(Point[] segments, double threshold)
        {
            ArrayList trimmedSegments = new ArrayList();

            Rectangle bounds = GetBoundingBox(segments);
            double diagonal = Distance(bounds.Location, new Point(bounds.Right, bounds.Bottom));
            int index = 0;

            trimmedSegments.Add(segments[0]);
            for (int i = 1; i < segments.Length; i++)
            {
                double distance = Distance(segments[index], segments[i]);
                if ((distance / diagonal) < threshold) { continue; }

                trimmedSegments.Add(segments[i]);
                index = i;
            }
            if ( trimmedSegments.Count < 2 )
            {
                trimmedSegments.Add( segments[ segments.Length - 1 ] );
            }

            return trimmedSegments.ToArray(typeof(Point)) as Point[];
        }

        private double Distance(Point a, Point b)
        {
            return Math.Sqrt(Math.Pow(a.Y - b.Y, 2) + Math.Pow(a.X - b.X, 2));
        }

        private double LineDistance(Point a, Point start, Point end)
        {
            // Avoids dividing by zero for a degenerate line.
            if (start == end) return Distance(a, start);

            double deltaX = end.X - start.X;
            double deltaY = end.Y - start.Y;

            // b is the projection parameter along the infinite line, not clamped to the segment;
            // point (200, 300) against (0, 0)-(0, 1000) gives b 0.3, foot (0, 300) and distance
            // 200.
            double b = ((a.X - start.X) * deltaX + (a.Y - start.Y) * deltaY) / (deltaX * deltaX + deltaY * deltaY);
            return Distance(a, new Point((int)((1d - b) * start.X + b * end.X), (int)((1d - b) * start.Y + b * end.Y)));
        }

        private int Angle(Point a, Point b)
        {
            // Atan2 takes X first, so the angle is measured from the +Y axis; the result is
            // converted to degrees, and negative values are shifted up by 360 for the turn test in
            // SegmentPoints.
            double rads = Math.Atan2(b.X - a.X, b.Y - a.Y);

            double angle = rads / 3.14 * 180d;

            if (angle < 0) angle += 360;

            return (int)angle;
        }

        private Rectangle GetBoundingBox(Point[] points)
        {
            // Grows from a zero-size box at the first point; the array must not be empty.
            Rectangle rect = new Rectangle(points[0], new Size(0, 0));
            foreach (Point point in points)
            {
                if (!rect.Contains(point))
                {
                    rect = Rectangle.FromLTRB(Math.Min(point.X, rect.X), Math.Min(point.Y, rect.Y), Math.Max(point.X, rect.Right), Math.Max(point.Y, rect.Bottom));
                }
            }
            return rect;
        }

        public void TabletRemoved(RealTimeStylus sender, TabletRemovedData data) { }

        public void CustomStylusDataAdded(RealTimeStylus sender, CustomStylusData data) {}

        public void RealTimeStylusDisabled(RealTimeStylus sender, RealTimeStylusDisabledData data) {}

        /// <summary>
        /// Requests all notifications; only StylusDown, Packets and StylusUp do any work.
        /// </summary>
        public DataInterestMask DataInterest
        {
            get {return DataInterestMask.AllData;}
        }

        public void StylusOutOfRange(RealTimeStylus sender, StylusOutOfRangeData data) {}

        public void StylusButtonUp(RealTimeStylus sender, StylusButtonUpData data) {}

        public void StylusInRange(RealTimeStylus sender, StylusInRangeData data) {}

        public void RealTimeStylusEnabled(RealTimeStylus sender, RealTimeStylusEnabledData data) {}

        public void SystemGesture(RealTimeStylus sender, SystemGestureData data) {}

        public void StylusDown(RealTimeStylus sender, StylusDownData data)
        {
            // Collects only in shape mode, outside lasso mode and while the overlay is activated;
            // a new list starts with each stroke.
            if (fScribble.StylusMode is ShapeMode && !(fScribble.Overlay.CurrentMode is LassoMode) && fScribble.Overlay.Activated)
            {
                fPointList = new ArrayList();
                // Packet data is flat: each packet holds PacketPropertyCount values, the first two
                // being X and Y.
                for (int i = 0; i < data.GetData().Length; i += data.PacketPropertyCount)
                {
                    Point[] pts = new Point[1] { new Point(data.GetData()[i], data.GetData()[i + 1]) };
                    fScribble.Overlay.TransformPoints(pts, true);
                    fPointList.Add(pts[0]);
                }
            }
        }

        public void TabletAdded(RealTimeStylus sender, TabletAddedData data) {}

        public void Error(RealTimeStylus sender, ErrorData data) {}

        public void InAirPackets(RealTimeStylus sender, InAirPacketsData data) {}

        public void Packets(RealTimeStylus sender, PacketsData data)
        {
            // Needs a list started by StylusDown; otherwise the packets are ignored.
            if (fScribble.StylusMode is ShapeMode && fPointList != null && !(fScribble.Overlay.CurrentMode is LassoMode) && fScribble.Overlay.Activated)
            {
                for (int i = 0; i < data.GetData().Length; i += data.PacketPropertyCount)
                {
                    Point[] pts = new Point[1] { new Point(data.GetData()[i], data.GetData()[i + 1]) };
                    fScribble.Overlay.TransformPoints(pts, true);
                    fPointList.Add(pts[0]);
                }
            }
        }

        public void StylusUp(RealTimeStylus sender, StylusUpData data)
        {
            // A data[0] equal to int.MinValue marks a packet already handled; that is the value
            // written after recognition below.
            if (fScribble.StylusMode is ShapeMode && fPointList != null && data[0] != int.MinValue && !(fScribble.Overlay.CurrentMode is LassoMode) && fScribble.Overlay.Activated)
            {
                for (int i = 0; i < data.GetData().Length; i += data.PacketPropertyCount)
                {
                    Point[] pts = new Point[1] { new Point(data.GetData()[i], data.GetData()[i + 1]) };
                    fScribble.Overlay.TransformPoints(pts, true);
                    fPointList.Add(pts[0]);
                }
                Recognize( fPointList.ToArray( typeof( Point ) ) as Point[] );
                // Clearing the list makes further packets ignored until the next StylusDown.
                fPointList = null;
                data[ 0 ] = int.MinValue;
            }
        }

        public void StylusButtonDown(RealTimeStylus sender, StylusButtonDownData data) {}
    }
}
