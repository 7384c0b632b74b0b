/*
 * Draws a dotted lasso live while the pen moves, as a real-time stylus plugin that paints straight
 * onto a window. StylusDown and Packets feed AddPacketData, which walks the pen path in fixed
 * steps, stores each step as a window point and paints a small highlight dot there. It then draws
 * a dashed closing line from the newest dot back to the first. That line is drawn with XOR, so
 * drawing it again erases it. StylusUp clears the trail for the next stroke, and Refresh repaints
 * the stored dots. fMutex guards the points and Enabled, fLineMutex guards the line state, and
 * whenever both are held they are taken in that order.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Threading;

using Microsoft.StylusInput;
using Microsoft.StylusInput.PluginData;

namespace Garviria.OnCourse.Ink
{
	public sealed class LassoRenderer : IStylusSyncPlugin
	{
		/// <summary>
		/// Dot radius in pixels; dots are spaced three radii, 6 pixels, apart before that spacing
		/// is converted to ink units.
		/// </summary>
		private const int LASSO_BUBBLE_RADIUS = 2;

		private IntPtr fHandle;
		/// <summary>
		/// Dots already placed, in window pixels and in drawing order; index 0 is where every
		/// closing line ends.
		/// </summary>
		private ArrayList fPoints = new ArrayList();
		private bool fEnabled = false;
		private bool fDrawLine = true;
		/// <summary>
		/// Index in fPoints of the dot where the closing line on screen starts; 0 is treated as no
		/// line to erase.
		/// </summary>
		private int fLastDrawnLineIndex = 0;
		/// <summary>
		/// Last position reached along the path, in ink units; (0,0) marks that the next packet
		/// starts a new trail.
		/// </summary>
		private Point fLastPoint = new Point(0,0);
		private Mutex fMutex = new Mutex();
		private Mutex fLineMutex = new Mutex();

		public LassoRenderer(Control control)
		{ fHandle = control.Handle; }
		
		public LassoRenderer(IntPtr handle)
		{ fHandle = handle; }
		
		public bool Enabled
		{
			get { return fEnabled; }
			set 
			{
				fMutex.WaitOne();
				fEnabled = value;
				fMutex.ReleaseMutex();
			}
		}
		
		public bool DrawLine
		{
			get { return fDrawLine; }
			set 
			{
				fLineMutex.WaitOne();
				fDrawLine = value; 
				// With the index reset, the next packets do not erase the line already on screen,
				// and Refresh will draw a new one.
				fLastDrawnLineIndex = 0;
				fLineMutex.ReleaseMutex();
			}
		}

		public void ReleaseCachedData()
		{
			fMutex.WaitOne();
			// Forgets the trail as StylusUp does.
			fPoints.Clear();
			fLastPoint = new Point(0,0);

			fLineMutex.WaitOne();
			fLastDrawnLineIndex = 0;
			fLineMutex.ReleaseMutex();

			fMutex.ReleaseMutex();
		}
	
		public void Refresh()
		{
			fMutex.WaitOne();

			// Repaints every stored dot, for example after the window has been redrawn over them.
			using (Graphics graphics = Graphics.FromHwnd(fHandle))
			{
				Rectangle bubbleRect;
				foreach (Point point in fPoints)
				{
					bubbleRect = new Rectangle(point.X - LASSO_BUBBLE_RADIUS, point.Y - LASSO_BUBBLE_RADIUS, 
						LASSO_BUBBLE_RADIUS * 2, LASSO_BUBBLE_RADIUS * 2);
					using (SolidBrush brush = new SolidBrush(Color.FromKnownColor(KnownColor.Highlight)))
						graphics.FillEllipse(brush, bubbleRect);
				}

				fLineMutex.WaitOne();
				// The line is drawn only when none is recorded as on screen, because drawing an
				// existing XOR line again would erase it.
				if (fLastDrawnLineIndex == 0 && fPoints.Count > 0)
				{
					DrawLassoLine(graphics, (Point)fPoints[fPoints.Count - 1], (Point)fPoints[0]);
					fLastDrawnLineIndex = fPoints.Count - 1;
				}
			}

			fLineMutex.ReleaseMutex();
			fMutex.ReleaseMutex();
		}

		DataInterestMask IStylusSyncPlugin.DataInterest
		{ get { return DataInterestMask.StylusDown | DataInterestMask.Packets | DataInterestMask.StylusUp; } }

		void IStylusSyncPlugin.StylusDown(RealTimeStylus sender, StylusDownData data)
		{ AddPacketData(data.GetData(), data.PacketPropertyCount); }

		void IStylusSyncPlugin.Packets(RealTimeStylus sender, PacketsData data)
		{ AddPacketData(data.GetData(), data.PacketPropertyCount); }

		void IStylusSyncPlugin.StylusUp(RealTimeStylus sender, StylusUpData data)
		{
			fMutex.WaitOne();
			// Clearing the points and resetting fLastPoint makes the next stroke seed a new trail;
			// dots and the line already on screen are left as drawn.
			fPoints.Clear();
			fLastPoint = new Point(0,0);
			
			fLineMutex.WaitOne();
			fLastDrawnLineIndex = 0;
			fLineMutex.ReleaseMutex();

			fMutex.ReleaseMutex();
		}

		void IStylusSyncPlugin.StylusButtonDown(RealTimeStylus sender, StylusButtonDownData data) {}
		void IStylusSyncPlugin.TabletRemoved(RealTimeStylus sender, TabletRemovedData data) {}
		void IStylusSyncPlugin.CustomStylusDataAdded(RealTimeStylus sender, CustomStylusData data) {}
		void IStylusSyncPlugin.RealTimeStylusDisabled(RealTimeStylus sender, RealTimeStylusDisabledData data) {}
		void IStylusSyncPlugin.StylusOutOfRange(RealTimeStylus sender, StylusOutOfRangeData data) {}
		void IStylusSyncPlugin.StylusButtonUp(RealTimeStylus sender, StylusButtonUpData data) {}
		void IStylusSyncPlugin.StylusInRange(RealTimeStylus sender, StylusInRangeData data) {}
		void IStylusSyncPlugin.RealTimeStylusEnabled(RealTimeStylus sender, RealTimeStylusEnabledData data) {}
		void IStylusSyncPlugin.SystemGesture(RealTimeStylus sender, SystemGestureData data) {}
		void IStylusSyncPlugin.TabletAdded(RealTimeStylus sender, TabletAddedData data) {}
		void IStylusSyncPlugin.Error(RealTimeStylus sender, ErrorData data) {}
		void IStylusSyncPlugin.InAirPackets(RealTimeStylus sender, InAirPacketsData data) {}

		private void AddPacketData(int[] packetData, int propertyCount)
		{
			// Packets that arrive while disabled are dropped and do not advance fLastPoint.
			if (!Enabled)
			{
				return;
			}

			fMutex.WaitOne();
			
			using (Graphics graphics = Graphics.FromHwnd(fHandle))
			{
				PixelMapX xPixelMap = new PixelMapX(graphics);
				PixelMapY yPixelMap = new PixelMapY(graphics);
				
				// The 6-pixel spacing is converted to ink units along the x axis, and that one
				// value is used for both directions.
				int goalDistance = xPixelMap.P2H(LASSO_BUBBLE_RADIUS * 3);

				// The packet array is flat, propertyCount values per packet, and X and Y are the
				// first two values of each packet.
				for (int index = 0; index < packetData.Length; index += propertyCount)
				{		

					// Seeding fLastPoint one spacing to the left puts the first dot on the first
					// packet; e.g. with spacing 100 and a first point (1000,500) the seed is
					// (900,500) and the dot lands at (1000,500). A real packet at (0,0) also
					// triggers this seeding.
					Point curPoint = new Point(packetData[index], packetData[index+1]);
				
					//Special case first or only point to draw (Point is defaulted to 0,0 at this spot)
					if ( fLastPoint.X == 0 && fLastPoint.Y == 0 ) 
					{
						//break the first few spots into small dots.
						fLastPoint = new Point(curPoint.X - goalDistance , curPoint.Y);
					}
				
					// get the distance
					int changeX = curPoint.X - fLastPoint.X;
					int changeY = curPoint.Y - fLastPoint.Y;
					// Straight-line distance in ink units, truncated to an integer.
					int distance = (int)Math.Sqrt(Math.Abs(changeX) * Math.Abs(changeX) + Math.Abs(changeY) * Math.Abs(changeY));

					// fLastPoint is not moved here, so short moves add up until the pen is a full
					// spacing away.
					if ( distance < goalDistance ) 
					{
						//too close to draw next point.
						continue;
					}

					// get the ratio to work with for moving small interval
					int moveX = (int)(goalDistance * (double)(changeX) / (double)(distance)); 
					// Each step is the unit direction scaled to the spacing and truncated, so
					// diagonal steps can fall slightly short.
					int moveY = (int)(goalDistance * (double)(changeY) / (double)(distance)); 

					// Places one dot for each whole spacing covered and carries the rest over;
					// e.g. a distance of 350 with spacing 100 adds three dots and leaves
					// fLastPoint 50 short of the pen.
					while (distance >= goalDistance) 
					{
						//Get the new point
						Point nextPoint = new Point(fLastPoint.X + moveX, fLastPoint.Y + moveY );

						// Only the stored and drawn point is converted to pixels, while fLastPoint
						// stays in ink units for the next step.
						nextPoint = new Point(xPixelMap.H2P(nextPoint.X), yPixelMap.H2P(nextPoint.Y));

						//Add the point to the buffer.
						fPoints.Add(nextPoint);

						Rectangle bubbleRect = new Rectangle(nextPoint.X - LASSO_BUBBLE_RADIUS, nextPoint.Y - LASSO_BUBBLE_RADIUS, 
							LASSO_BUBBLE_RADIUS * 2, LASSO_BUBBLE_RADIUS * 2);
						using (SolidBrush brush = new SolidBrush(Color.FromKnownColor(KnownColor.Highlight)))
							graphics.FillEllipse(brush, bubbleRect);
						
						fLastPoint.X = fLastPoint.X + moveX;
						fLastPoint.Y = fLastPoint.Y + moveY;
						
						// now has the distance gone past the goal yet?
						distance = distance - goalDistance;
					}
				}
			
				fLineMutex.WaitOne();

				// Redraws the closing line only when closing lines are on and dots were added
				// since it was last drawn. The old line is drawn again first to erase it, then the
				// new one runs from the newest dot to the first.
				if ((fPoints.Count > 0) && (fPoints.Count != fLastDrawnLineIndex + 1) && (DrawLine))
				{
					if (fLastDrawnLineIndex > 0)
					{
						DrawLassoLine(graphics, (Point)fPoints[fLastDrawnLineIndex], (Point)fPoints[0]);
					}
	
					DrawLassoLine(graphics, (Point)fPoints[fPoints.Count - 1], (Point)fPoints[0]);
				
					// record the last drawn index
					fLastDrawnLineIndex = fPoints.Count - 1;
				}

				fLineMutex.ReleaseMutex();
			}

			fMutex.ReleaseMutex();
		}


		private void DrawLassoLine(Graphics graphics, Point start, Point end)
		{
			// Pixels are read and written one at a time on the raw device context.
			IntPtr dc = graphics.GetHdc();

			// Bresenham's line calculations
			int diffX = Math.Abs(end.X - start.X);
			int diffY = Math.Abs(end.Y - start.Y);

			int x = start.X;
			int y = start.Y;

			// Step of +1 or -1 on each axis, toward the end point.
			int velX = (start.X > end.X) ? -1 : 1;
			int velY = (start.Y > end.Y) ? -1 : 1;

			// Fill Color
			int fillColor = System.Drawing.ColorTranslator.ToWin32(Color.White);

			// length of each ON or OFF colored dot
			int onLength = 3;

			// current iteration/stage in the cycle
			int itn = 0;

			// current mode ON/OFF
			bool isOn = true;
			
			// if the horizontal distance is greater than the vertical distance,
			// distribute the points horizontally.  otherwise, distribute the 
			// points vertically.
			if (diffX >= diffY)
			{
				// The minor coordinate moves with the major one only while test is positive;
				// otherwise only the major axis advances.
				int mid = diffY / 2;
				int relMid = mid - (diffX / 2);
				int test = mid - diffX;

				// Runs diffX + 1 times, so both end pixels are covered. Because a toggle resets
				// itn to -1, the first dash is 3 pixels and every later gap and dash is 4.
				for ( ; diffX >= 0; diffX--, itn++)
				{
					// if we have gone past the preset on/off dote length
					if (itn == onLength)
					{
						// toggle the switch for the on/off dote mode and reset the current mode length.
						isOn = !isOn;
						itn = -1;
					}
					if (isOn)
					{
						// get the current color.
						int pixel = Win32.GetPixel(dc, x, y);
					
						// this is the magic .. we xor the original color and the fill color.  This is applied
						// repeatedly to the same spot just about any color will appear to be the inverse.
						pixel ^= fillColor;
						// XOR with white inverts the pixel's RGB, and doing it twice on the same
						// pixels restores them; AddPacketData erases an old closing line this way.
						Win32.SetPixel(dc, x, y, pixel);
					}

					if (test > 0)
					{
						x += velX;
						y += velY;
						test += relMid;
					}
					else
					{
						x += velX;
						test += mid;
					}
				}	
			}
			else
			{
				// Same as the branch above, with y as the major axis for steep lines.
				int mid = diffX / 2;
				int relMid = mid - (diffY / 2);
				int test = mid - diffY;

				for ( ; diffY >= 0; diffY--, itn++)
				{
					// if we have gone past the preset on/off dote length
					if (itn == onLength)
					{
						// toggle the switch for the on/off dote mode and reset the current mode length.
						isOn = !isOn;
						itn = -1;
					}
					if (isOn)
					{
						// get the current color.
						int pixel = Win32.GetPixel(dc, x, y);
					
						// this is the magic .. we xor the original color and the fill color.  This is applied
						// repeatedly to the same spot just about any color will appear to be the inverse.
						pixel ^= fillColor;
						Win32.SetPixel(dc, x, y, pixel);
					}

					if (test > 0)
					{
						x += velX;
						y += velY;
						test += relMid;
					}
					else
					{
						y += velY;
						test += mid;
					}
				}	
			}

			// The HDC must be released before the Graphics is used again or disposed by its owner.
			graphics.ReleaseHdc(dc);
		}
	}
}
