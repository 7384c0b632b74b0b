/*
 * A synchronous real-time stylus plugin that turns the dynamic renderer off whenever live ink
 * should not appear. That happens while the barrel button is held, while the pen is inverted, and
 * when a stroke starts outside writing mode or on an overlay that is not activated. For the first
 * in-air packets after the pen enters range, it compares one packet-status bit with the last known
 * state and queues a synthetic button down or up when the bit changes. At each pen-down in writing
 * mode, it scales the pen size by the overlay's view transform.
 */
using System;
using System.Drawing;
using Microsoft.Ink;
using Microsoft.StylusInput;
using Microsoft.StylusInput.DataStructures;
using Microsoft.StylusInput.PluginData;

namespace Garviria.OnCourse.Ink
{
	internal class RendererPreventer : IStylusSyncPlugin
	{
		private const int StatusNone = 0;
		/// <summary>
		/// The single status bit that is watched. A change to set is queued as a button-down, and a
		/// change to cleared as a button-up.
		/// </summary>
		private const int StatusInRange = 8;
		private const string BarrelSwitchName = "Barrel Switch";

		private RtsOverlay fOverlay;
		private DynamicRenderer fRenderer;
		/// <summary>
		/// Mirrors whether fRenderer has been disabled by this plugin.
		/// </summary>
		private bool fInvisibleMode = false;
		private int fPreviousPacketStatus = StatusNone;
		/// <summary>
		/// Limits the status check to the first in-air batch after StylusInRange re-arms it.
		/// </summary>
		private bool fFirstPackets = true;

		public RendererPreventer(RtsOverlay overlay, DynamicRenderer renderer)
		{
			fOverlay = overlay;
			fRenderer = renderer;
		}

		/******* IStylusSyncPlugin Implementation ************/
		public void TabletRemoved(RealTimeStylus sender, TabletRemovedData data) { }
		public void CustomStylusDataAdded(RealTimeStylus sender, CustomStylusData data) { }
		public void RealTimeStylusDisabled(RealTimeStylus sender, RealTimeStylusDisabledData data) { }
		public DataInterestMask DataInterest { get { return DataInterestMask.AllStylusData; } }
		public void StylusOutOfRange(RealTimeStylus sender, StylusOutOfRangeData data) { }
		public void StylusInRange(RealTimeStylus sender, StylusInRangeData data)
		{
			fFirstPackets = true;
		}
		public void RealTimeStylusEnabled(RealTimeStylus sender, RealTimeStylusEnabledData data) { }
		public void SystemGesture(RealTimeStylus sender, SystemGestureData data) { }
		public void TabletAdded(RealTimeStylus sender, TabletAddedData data) { }
		public void Error(RealTimeStylus sender, ErrorData data) { }

		public void InAirPackets(RealTimeStylus sender, InAirPacketsData data)
		{
			// Finds where PacketStatus sits among each packet's values. index ends as the number
			// of properties before it, or as the total count if it is absent.
			TabletPropertyDescriptionCollection descriptions = sender.GetTabletPropertyDescriptionCollection(data.Stylus.TabletContextId);

			int index = 0;
			foreach (TabletPropertyDescription description in descriptions)
			{
				if (description.PacketPropertyId == PacketProperty.PacketStatus)
					break;
				index++;
			}

			// The status is examined only when index is above zero, and only once per range entry.
			if (index > 0 && index < descriptions.Count)
			{
				if (fFirstPackets)
				{
					fFirstPackets = false;

					// index addresses the first packet's values, so the status comes from the
					// first packet in the batch.
					int[] packetData = data.GetData();
					int packetStatus = packetData[index];
					// When the watched bit differs from the remembered status, a button event for
					// button index 1 is queued as custom data on the input queue under a new Guid.
					if ((packetStatus & StatusInRange) != (fPreviousPacketStatus & StatusInRange))
					{
						switch (packetStatus & StatusInRange)
						{
							case StatusNone:
							{
								StylusButtonUpData customData = new StylusButtonUpData(data.Stylus, 1);
								sender.AddCustomStylusDataToQueue(StylusQueues.Input, System.Guid.NewGuid(), customData);
								break;
							}
							case StatusInRange:
							{
								StylusButtonDownData customData = new StylusButtonDownData(data.Stylus, 1);
								sender.AddCustomStylusDataToQueue(StylusQueues.Input, System.Guid.NewGuid(), customData);
								break;
							}
							default:
							{
								break;
							}
						}
					}

					fPreviousPacketStatus = packetStatus;
				}
			}

			#region Inverted + Renderer Enabled Property

			// Inverted reports the pen's eraser end. Renderer visibility follows it on every
			// in-air batch.
			bool inverted = data.Stylus.Inverted;

			if (fInvisibleMode != inverted)
			{
				if (inverted)
				{
					InvisibleMode(true);
				}
				else if ((fPreviousPacketStatus & StatusInRange) == StatusNone)
				{
					InvisibleMode(false);
				}
			}
			#endregion Inverted + Renderer Enabled Property

		}

		public void Packets(RealTimeStylus sender, PacketsData data)
		{
		}

		public void StylusButtonUp(RealTimeStylus sender, StylusButtonUpData data)
		{
			// Only the button named as the barrel switch reacts. It clears the remembered status
			// and shows ink again.
			string name = data.Stylus.Buttons.GetName(data.ButtonIndex);
			if ( name == BarrelSwitchName)
			{
				fPreviousPacketStatus = StatusNone;
				InvisibleMode(false);
			}
		}

		public void StylusButtonDown(RealTimeStylus sender, StylusButtonDownData data)
		{
			string name = data.Stylus.Buttons.GetName(data.ButtonIndex);
			if (name == BarrelSwitchName)
			{
				// Pressing the barrel switch records the in-range status and hides live ink until
				// the button is released.
				fPreviousPacketStatus = StatusInRange;
				InvisibleMode(true);
			}
		}

		public void StylusUp(RealTimeStylus sender, StylusUpData data)
		{
			// Pen-up restores the overlay's default drawing attributes, undoing the scaled copy
			// set at StylusDown, and shows ink again in writing mode.
			fOverlay.InkRenderer.DrawingAttributes = fOverlay.DefaultDrawingAttributes;

			if (fOverlay.CurrentMode is WritingInstrumentMode)
			{
				InvisibleMode(false);
			}
		}
		public void StylusDown(RealTimeStylus sender, StylusDownData data)
		{
			// The last PacketPropertyCount values belong to the final packet, and its first two
			// values are taken as X and Y.
			int length = data.GetData().Length - data.PacketPropertyCount;
			Point point = new Point(data.GetData()[length], data.GetData()[length + 1]);
			if (!(fOverlay.CurrentMode is WritingInstrumentMode) || !fOverlay.Activated)
			{
				InvisibleMode(true);
			}

			if (fOverlay.CurrentMode is WritingInstrumentMode)
			{
				DynamicRenderer renderer = fOverlay.InkRenderer;
				// Width and height go through TransformVectors, which scales without translating,
				// so ink size follows the view scale: a scale of 2 turns width 53 into 106. A
				// clone is assigned so the overlay's defaults stay unchanged.
				PointF[] points = new PointF[] { new PointF(fOverlay.DefaultDrawingAttributes.Width, fOverlay.DefaultDrawingAttributes.Height)};
				fOverlay.ViewTransform.TransformVectors(points);
				renderer.DrawingAttributes = fOverlay.DefaultDrawingAttributes.Clone();
				renderer.DrawingAttributes.Width = points[0].X;
				renderer.DrawingAttributes.Height = points[0].Y;
			}
		}

		/// <summary>
		/// fRenderer.Enabled changes only on a real state change, so repeated requests from several
		/// handlers have no further effect.
		/// </summary>
		private void InvisibleMode(bool invisible)
		{
			if (invisible)
			{
				if (!fInvisibleMode)
				{
					fInvisibleMode = true;
					fRenderer.Enabled = false;
				}
			}
			else
			{
				if (fInvisibleMode)
				{
					fInvisibleMode = false;
					fRenderer.Enabled = true;
				}
			}
		}
	}
}
