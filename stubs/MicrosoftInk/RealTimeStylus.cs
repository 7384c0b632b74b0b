/*
 * Part of the Tablet PC SDK stand-in (Microsoft.StylusInput): a real-time stylus fed by the mouse
 * events of the control it is attached to. The left button is the pen tip. Positions become
 * packets in ink space (HIMETRIC of the window), laid out as the desired packet description
 * says, and go to the synchronous plug-ins, then to the asynchronous ones, all on the window's
 * thread (a drag's release, which the drag loop keeps from the control, comes from its
 * continue query). A dynamic renderer draws the ink as it comes; a gesture recognizer
 * recognizes nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Ink;
using Microsoft.StylusInput.PluginData;

namespace Microsoft.StylusInput
{
	/// <summary>The plug-ins of one kind that a real-time stylus calls, in order.</summary>
	public abstract class StylusPluginCollection<TPlugin> : CollectionBase
	{
		public int Add(TPlugin plugin)
		{
			return List.Add(plugin);
		}

		public void Insert(int index, TPlugin plugin)
		{
			List.Insert(index, plugin);
		}

		public void Remove(TPlugin plugin)
		{
			List.Remove(plugin);
		}

		public TPlugin this[int index]
		{
			get { return (TPlugin)List[index]; }
		}
	}

	public class StylusSyncPluginCollection : StylusPluginCollection<IStylusSyncPlugin>
	{
	}

	public class StylusAsyncPluginCollection : StylusPluginCollection<IStylusAsyncPlugin>
	{
	}

	public sealed class RealTimeStylus : IDisposable
	{
		private const int TabletContextId = 1;
		/// <summary>
		/// Every down packet and every packet of a drag carries this fixed pressure, and up and
		/// in-air packets carry 0. The SDK reports the pressure the pen measured.
		/// </summary>
		private const int PressureDown = 512;
		private Control fControl;
		private bool fEnabled;
		private bool fHooked;
		private bool fDown;
		private bool fInRange;
		private Rectangle fWindowInputRectangle = Rectangle.Empty;
		private Guid[] fDescription = { PacketProperty.X, PacketProperty.Y, PacketProperty.NormalPressure };
		/// <summary>
		/// There is one stylus, with a fixed id, and it is never inverted, because the mouse is the
		/// only input. The SDK reports a stylus for each pen and marks the eraser end as inverted.
		/// </summary>
		private Stylus fStylus = new Stylus(1, TabletContextId, false);
		private StylusSyncPluginCollection fSync = new StylusSyncPluginCollection();
		private StylusAsyncPluginCollection fAsync = new StylusAsyncPluginCollection();
		private Queue<CustomStylusData> fInputQueue = new Queue<CustomStylusData>();
		private Queue<CustomStylusData> fOutputQueue = new Queue<CustomStylusData>();

		public RealTimeStylus()
		{
		}

		public RealTimeStylus(Control attachedControl)
		{
			fControl = attachedControl;
		}

		/// <summary>
		/// useMouseForInput is ignored, and the control's mouse events are the input either way; in
		/// the SDK, the flag decides whether the mouse counts as input alongside the tablets.
		/// </summary>
		public RealTimeStylus(Control attachedControl, bool useMouseForInput) : this(attachedControl)
		{
		}

		/// <summary>
		/// The tablet argument is ignored and the mouse is used; the SDK limits input to that
		/// tablet.
		/// </summary>
		public RealTimeStylus(Control attachedControl, Tablet tablet) : this(attachedControl)
		{
		}

		public RealTimeStylus(IntPtr handle)
		{
			fControl = Control.FromHandle(handle);
		}

		public RealTimeStylus(IntPtr handle, bool useMouseForInput) : this(handle)
		{
		}

		public RealTimeStylus(IntPtr handle, Tablet tablet) : this(handle)
		{
		}

		public StylusSyncPluginCollection SyncPluginCollection
		{
			get { return fSync; }
		}

		public StylusAsyncPluginCollection AsyncPluginCollection
		{
			get { return fAsync; }
		}

		/// <summary>Where input is taken, in client pixels; empty means the whole control.</summary>
		public Rectangle WindowInputRectangle
		{
			get { return fWindowInputRectangle; }
			set { fWindowInputRectangle = value; }
		}

		public bool Enabled
		{
			get { return fEnabled; }
			set
			{
				if (value == fEnabled)
				{
					return;
				}
				fEnabled = value;
				Hook(value);
				if (value)
				{
					Dispatch(DataInterestMask.RealTimeStylusEnabled, new RealTimeStylusEnabledData(new int[] { TabletContextId }));
				}
				else
				{
					fDown = false;
					Dispatch(DataInterestMask.RealTimeStylusDisabled, new RealTimeStylusDisabledData(new int[] { TabletContextId }));
				}
			}
		}

		public Guid[] GetDesiredPacketDescription()
		{
			return (Guid[])fDescription.Clone();
		}

		public void SetDesiredPacketDescription(Guid[] packetDescription)
		{
			fDescription = (Guid[])packetDescription.Clone();
		}

		/// <summary>
		/// The context id is ignored, and every property gets default metrics. The SDK gives the
		/// tablet's real range, units and resolution for each property.
		/// </summary>
		public TabletPropertyDescriptionCollection GetTabletPropertyDescriptionCollection(int tabletContextId)
		{
			TabletPropertyDescriptionCollection descriptions = new TabletPropertyDescriptionCollection();
			foreach (Guid id in fDescription)
			{
				descriptions.Add(new TabletPropertyDescription(id, new TabletPropertyMetrics()));
			}
			return descriptions;
		}

		/// <summary>
		/// The id is ignored, and each call returns a new Tablet; the SDK returns the tablet the
		/// context belongs to.
		/// </summary>
		public Tablet GetTabletFromTabletContextId(int tabletContextId)
		{
			return new Tablet();
		}

		/// <summary>Queues data for the plug-ins; it is handed on after the notification being handled.</summary>
		public void AddCustomStylusDataToQueue(StylusQueues queue, Guid guid, object data)
		{
			CustomStylusData custom = new CustomStylusData(guid, data);
			if (queue == StylusQueues.Input)
			{
				fInputQueue.Enqueue(custom);
			}
			else
			{
				fOutputQueue.Enqueue(custom);
			}
		}

		private void Hook(bool on)
		{
			if (fControl == null || fHooked == on)
			{
				return;
			}
			fHooked = on;
			if (on)
			{
				fControl.MouseDown += new MouseEventHandler(OnMouseDown);
				fControl.MouseMove += new MouseEventHandler(OnMouseMove);
				fControl.MouseUp += new MouseEventHandler(OnMouseUp);
				fControl.QueryContinueDrag += new QueryContinueDragEventHandler(OnQueryContinueDrag);
				fControl.MouseEnter += new EventHandler(OnMouseEnter);
				fControl.MouseLeave += new EventHandler(OnMouseLeave);
			}
			else
			{
				fControl.MouseDown -= new MouseEventHandler(OnMouseDown);
				fControl.MouseMove -= new MouseEventHandler(OnMouseMove);
				fControl.MouseUp -= new MouseEventHandler(OnMouseUp);
				fControl.QueryContinueDrag -= new QueryContinueDragEventHandler(OnQueryContinueDrag);
				fControl.MouseEnter -= new EventHandler(OnMouseEnter);
				fControl.MouseLeave -= new EventHandler(OnMouseLeave);
			}
		}

		private bool InInputRectangle(Point point)
		{
			return fWindowInputRectangle.IsEmpty || fWindowInputRectangle.Contains(point);
		}

		/// <summary>One packet at a client pixel position, in HIMETRIC, in the order of the packet description.</summary>
		private int[] Packet(Point pixel, bool down)
		{
			float dpiX = 96f, dpiY = 96f;
			try
			{
				using (Graphics graphics = fControl.CreateGraphics())
				{
					dpiX = graphics.DpiX;
					dpiY = graphics.DpiY;
				}
			}
			catch (Exception)
			{
			}
			int[] packet = new int[fDescription.Length];
			// Only X, Y and NormalPressure carry input; PacketStatus and any property not listed
			// stay 0, and TimerTick is the system tick count, where the SDK fills each from the
			// device.
			for (int i = 0; i < fDescription.Length; i++)
			{
				Guid id = fDescription[i];
				if (id == PacketProperty.X) packet[i] = (int)Math.Round(pixel.X * 2540.0 / dpiX);
				else if (id == PacketProperty.Y) packet[i] = (int)Math.Round(pixel.Y * 2540.0 / dpiY);
				else if (id == PacketProperty.NormalPressure) packet[i] = down ? PressureDown : 0;
				else if (id == PacketProperty.PacketStatus) packet[i] = 0;
				else if (id == PacketProperty.TimerTick) packet[i] = Environment.TickCount;
			}
			return packet;
		}

		private void OnMouseEnter(object sender, EventArgs e)
		{
			if (!fInRange)
			{
				fInRange = true;
				Dispatch(DataInterestMask.StylusInRange, new StylusInRangeData(fStylus));
			}
		}

		private void OnMouseLeave(object sender, EventArgs e)
		{
			if (fInRange && !fDown)
			{
				fInRange = false;
				Dispatch(DataInterestMask.StylusOutOfRange, new StylusOutOfRangeData(fStylus));
			}
		}

		/// <summary>
		/// Only the left button acts as the tip. Button, system gesture and tablet notifications
		/// are never raised here, though the SDK raises them.
		/// </summary>
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || fDown || !InInputRectangle(e.Location))
			{
				return;
			}
			OnMouseEnter(sender, e);
			fDown = true;
			Dispatch(DataInterestMask.StylusDown, Packet(e.Location, true));
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (fDown)
			{
				Dispatch(DataInterestMask.Packets, Packet(e.Location, true));
			}
			else if (InInputRectangle(e.Location))
			{
				OnMouseEnter(sender, e);
				Dispatch(DataInterestMask.InAirPackets, Packet(e.Location, false));
			}
		}

		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || !fDown)
			{
				return;
			}
			fDown = false;
			Dispatch(DataInterestMask.StylusUp, Packet(e.Location, false));
		}

		/// <summary>
		/// While the control drags something the drag's own loop takes the mouse, and the button's
		/// release reaches the control only as this query: the pen comes up there, as the pen
		/// itself would tell.
		/// </summary>
		private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			if ((Control.MouseButtons & MouseButtons.Left) == 0)
			{
				Point point = fControl.PointToClient(Control.MousePosition);
				OnMouseUp(sender, new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
			}
		}

		/// <summary>
		/// The synchronous plug-ins share one data object, in order, so each sees what the ones
		/// before it changed; the asynchronous ones then share a copy of it.
		/// </summary>
		private void Dispatch(DataInterestMask kind, int[] packets)
		{
			int count = fDescription.Length;
			StylusDataBase data = Packets(kind, count, packets);
			foreach (IStylusSyncPlugin plugin in Snapshot(fSync))
			{
				Call(plugin, kind, data);
			}
			DrainQueue(fInputQueue, true);
			data = Packets(kind, count, (int[])data.GetData().Clone());
			foreach (IStylusAsyncPlugin plugin in Snapshot(fAsync))
			{
				Call(plugin, kind, data);
			}
			DrainQueue(fOutputQueue, false);
		}

		private StylusDataBase Packets(DataInterestMask kind, int count, int[] packets)
		{
			switch (kind)
			{
				case DataInterestMask.StylusDown: return new StylusDownData(fStylus, count, packets);
				case DataInterestMask.StylusUp: return new StylusUpData(fStylus, count, packets);
				case DataInterestMask.Packets: return new PacketsData(fStylus, count, packets);
				default: return new InAirPacketsData(fStylus, count, packets);
			}
		}

		private void Dispatch(DataInterestMask kind, object data)
		{
			foreach (IStylusSyncPlugin plugin in Snapshot(fSync))
			{
				Call(plugin, kind, data);
			}
			DrainQueue(fInputQueue, true);
			foreach (IStylusAsyncPlugin plugin in Snapshot(fAsync))
			{
				Call(plugin, kind, data);
			}
			DrainQueue(fOutputQueue, false);
		}

		private void DrainQueue(Queue<CustomStylusData> queue, bool toSync)
		{
			while (queue.Count > 0)
			{
				CustomStylusData custom = queue.Dequeue();
				if (toSync)
				{
					foreach (IStylusSyncPlugin plugin in Snapshot(fSync))
					{
						Call(plugin, DataInterestMask.CustomStylusDataAdded, custom);
					}
				}
				foreach (IStylusAsyncPlugin plugin in Snapshot(fAsync))
				{
					Call(plugin, DataInterestMask.CustomStylusDataAdded, custom);
				}
			}
		}

		private static object[] Snapshot(CollectionBase plugins)
		{
			object[] list = new object[plugins.Count];
			((ICollection)plugins).CopyTo(list, 0);
			return list;
		}

		private void Call(IStylusSyncPlugin plugin, DataInterestMask kind, object data)
		{
			Call(typeof(IStylusSyncPlugin), plugin, plugin.DataInterest, kind, data);
		}

		private void Call(IStylusAsyncPlugin plugin, DataInterestMask kind, object data)
		{
			Call(typeof(IStylusAsyncPlugin), plugin, plugin.DataInterest, kind, data);
		}

		/// <summary>
		/// Calls the method of the plug-in interface named as the notification; what it throws goes to
		/// the plug-in's Error method.
		/// </summary>
		private void Call(Type pluginInterface, object plugin, DataInterestMask interest, DataInterestMask kind, object data)
		{
			if ((interest & kind) == 0 && kind != DataInterestMask.Error)
			{
				return;
			}
			try
			{
				pluginInterface.GetMethod(kind.ToString()).Invoke(plugin, new object[] { this, data });
			}
			catch (Exception caught)
			{
				Exception exception = caught is TargetInvocationException ? caught.InnerException : caught;
				Trace.WriteLine(exception.ToString());
				if (kind != DataInterestMask.Error)
				{
					Call(pluginInterface, plugin, interest, DataInterestMask.Error, new ErrorData(plugin, kind, exception));
				}
			}
		}

		public void Dispose()
		{
			Hook(false);
			fEnabled = false;
		}
	}

	/// <summary>Draws the ink of the stroke being written, straight from the packets, on the window.</summary>
	public sealed class DynamicRenderer : IStylusSyncPlugin, IDisposable
	{
		private Control fControl;
		private bool fEnabled;
		private DrawingAttributes fDrawingAttributes = new DrawingAttributes();
		private Rectangle fClipRectangle = Rectangle.Empty;
		private List<Point> fPoints = new List<Point>();

		public DynamicRenderer(Control control)
		{
			fControl = control;
		}

		public DynamicRenderer(IntPtr handle)
		{
			fControl = Control.FromHandle(handle);
		}

		public bool Enabled
		{
			get { return fEnabled; }
			set { fEnabled = value; }
		}

		public DrawingAttributes DrawingAttributes
		{
			get { return fDrawingAttributes; }
			set { fDrawingAttributes = value ?? new DrawingAttributes(); }
		}

		public Rectangle ClipRectangle
		{
			get { return fClipRectangle; }
			set { fClipRectangle = value; }
		}

		public void Refresh()
		{
			Draw(fPoints.Count > 0 ? 0 : -1);
		}

		/// <summary>
		/// The id is ignored, and all points of the current stroke are dropped. In the SDK, only
		/// the cached data with that id is released.
		/// </summary>
		public void ReleaseCachedData(int cachedDataId)
		{
			fPoints.Clear();
		}

		private void AddPackets(StylusDataBase data)
		{
			int[] packets = data.GetData();
			int start = Math.Max(0, fPoints.Count - 1);
			for (int i = 0; i + 1 < packets.Length; i += Math.Max(2, data.PacketPropertyCount))
			{
				fPoints.Add(new Point(packets[i], packets[i + 1]));
			}
			if (fEnabled)
			{
				Draw(start);
			}
		}

		private void Draw(int from)
		{
			if (from < 0 || fControl == null || !fControl.IsHandleCreated || fControl.IsDisposed)
			{
				return;
			}
			try
			{
				using (Graphics graphics = fControl.CreateGraphics())
				{
					if (!fClipRectangle.IsEmpty)
					{
						graphics.SetClip(fClipRectangle);
					}
					graphics.SmoothingMode = fDrawingAttributes.AntiAliased ? SmoothingMode.AntiAlias : SmoothingMode.None;
					float sx = graphics.DpiX / 2540f, sy = graphics.DpiY / 2540f;
					PointF[] points = new PointF[fPoints.Count - from];
					for (int i = 0; i < points.Length; i++)
					{
						points[i] = new PointF(fPoints[from + i].X * sx, fPoints[from + i].Y * sy);
					}
					int alpha = 255 - Math.Max(0, Math.Min(255, fDrawingAttributes.Transparency));
					if (fDrawingAttributes.RasterOperation == RasterOperation.MaskPen)
					{
						alpha = Math.Min(alpha, 110);
					}
					float width = Math.Max(1f, fDrawingAttributes.Width * sx);
					using (Pen pen = new Pen(Color.FromArgb(alpha, fDrawingAttributes.Color), width))
					{
						pen.StartCap = LineCap.Round;
						pen.EndCap = LineCap.Round;
						pen.LineJoin = LineJoin.Round;
						if (points.Length == 1)
						{
							graphics.DrawLine(pen, points[0], new PointF(points[0].X + 0.5f, points[0].Y));
						}
						else if (points.Length > 1)
						{
							graphics.DrawLines(pen, points);
						}
					}
				}
			}
			catch (Exception exception)
			{
				Trace.WriteLine(exception.Message);
			}
		}

		public DataInterestMask DataInterest
		{
			get { return DataInterestMask.StylusDown | DataInterestMask.Packets | DataInterestMask.StylusUp; }
		}

		public void StylusDown(RealTimeStylus sender, StylusDownData data)
		{
			fPoints.Clear();
			AddPackets(data);
		}

		public void Packets(RealTimeStylus sender, PacketsData data)
		{
			AddPackets(data);
		}

		public void StylusUp(RealTimeStylus sender, StylusUpData data)
		{
			AddPackets(data);
			fPoints.Clear();
		}

		public void RealTimeStylusEnabled(RealTimeStylus sender, RealTimeStylusEnabledData data) {}
		public void RealTimeStylusDisabled(RealTimeStylus sender, RealTimeStylusDisabledData data) {}
		public void StylusInRange(RealTimeStylus sender, StylusInRangeData data) {}
		public void StylusOutOfRange(RealTimeStylus sender, StylusOutOfRangeData data) {}
		public void StylusButtonDown(RealTimeStylus sender, StylusButtonDownData data) {}
		public void StylusButtonUp(RealTimeStylus sender, StylusButtonUpData data) {}
		public void InAirPackets(RealTimeStylus sender, InAirPacketsData data) {}
		public void SystemGesture(RealTimeStylus sender, SystemGestureData data) {}
		public void TabletAdded(RealTimeStylus sender, TabletAddedData data) {}
		public void TabletRemoved(RealTimeStylus sender, TabletRemovedData data) {}
		public void CustomStylusDataAdded(RealTimeStylus sender, CustomStylusData data) {}
		public void Error(RealTimeStylus sender, ErrorData data) {}

		public void Dispose()
		{
			fPoints.Clear();
		}
	}

	/// <summary>Gesture recognition needs a recognizer, and none is installed: it reports no gesture.</summary>
	public sealed class GestureRecognizer : IStylusSyncPlugin, IDisposable
	{
		private bool fEnabled;
		private ApplicationGesture[] fGestures = new ApplicationGesture[0];

		public bool Enabled
		{
			get { return fEnabled; }
			set { fEnabled = value; }
		}

		/// <summary>
		/// The list is stored but never read, so enabling gestures changes nothing here. In the
		/// SDK, it selects which gestures the recognizer reports.
		/// </summary>
		public void EnableGestures(ApplicationGesture[] gestures)
		{
			fGestures = gestures ?? new ApplicationGesture[0];
		}

		public DataInterestMask DataInterest
		{
			get { return DataInterestMask.None; }
		}

		public void RealTimeStylusEnabled(RealTimeStylus sender, RealTimeStylusEnabledData data) {}
		public void RealTimeStylusDisabled(RealTimeStylus sender, RealTimeStylusDisabledData data) {}
		public void StylusInRange(RealTimeStylus sender, StylusInRangeData data) {}
		public void StylusOutOfRange(RealTimeStylus sender, StylusOutOfRangeData data) {}
		public void StylusDown(RealTimeStylus sender, StylusDownData data) {}
		public void StylusUp(RealTimeStylus sender, StylusUpData data) {}
		public void StylusButtonDown(RealTimeStylus sender, StylusButtonDownData data) {}
		public void StylusButtonUp(RealTimeStylus sender, StylusButtonUpData data) {}
		public void InAirPackets(RealTimeStylus sender, InAirPacketsData data) {}
		public void Packets(RealTimeStylus sender, PacketsData data) {}
		public void SystemGesture(RealTimeStylus sender, SystemGestureData data) {}
		public void TabletAdded(RealTimeStylus sender, TabletAddedData data) {}
		public void TabletRemoved(RealTimeStylus sender, TabletRemovedData data) {}
		public void CustomStylusDataAdded(RealTimeStylus sender, CustomStylusData data) {}
		public void Error(RealTimeStylus sender, ErrorData data) {}

		public void Dispose()
		{
		}
	}
}
