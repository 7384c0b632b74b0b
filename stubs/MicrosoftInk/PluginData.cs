/*
 * Part of the Tablet PC SDK stand-in: the data a real-time stylus hands its plug-ins
 * (Microsoft.StylusInput.PluginData), the stylus that produced it and the plug-in interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Ink;
using Microsoft.StylusInput.DataStructures;
using Microsoft.StylusInput.PluginData;

namespace Microsoft.StylusInput.DataStructures
{
	/// <summary>The buttons of a stylus: the tip and the barrel switch.</summary>
	public class StylusButtons
	{
		private static readonly string[] Names = { "Tip Switch", "Barrel Switch" };

		public int Count
		{
			get { return Names.Length; }
		}

		public string GetName(int index)
		{
			return index >= 0 && index < Names.Length ? Names[index] : string.Empty;
		}

		public Guid GetId(int index)
		{
			// The ids here are built from the index alone, not read from the device as the SDK
			// does, so they match no button id the SDK would report.
			return new Guid(index + 1, 0, 0, new byte[8]);
		}
	}
}

namespace Microsoft.StylusInput
{
	[Flags]
	public enum DataInterestMask
	{
		None = 0,
		Error = 0x1,
		RealTimeStylusEnabled = 0x2,
		RealTimeStylusDisabled = 0x4,
		StylusNew = 0x8,
		StylusInRange = 0x10,
		InAirPackets = 0x20,
		StylusOutOfRange = 0x40,
		StylusDown = 0x80,
		Packets = 0x100,
		StylusUp = 0x200,
		StylusButtonUp = 0x400,
		StylusButtonDown = 0x800,
		SystemGesture = 0x1000,
		TabletAdded = 0x2000,
		TabletRemoved = 0x4000,
		CustomStylusDataAdded = 0x8000,
		AllStylusData = 0x1FF8,
		AllData = 0xFFFF,
		DefaultStylusData = 0x1FF8
	}

	public enum StylusQueues
	{
		Input = 1,
		Output = 2,
		OutputImmediate = 4
	}

	public enum SystemGesture
	{
		None = 0,
		Tap = 16,
		RightTap = 18,
		Drag = 19,
		RightDrag = 20,
		HoldEnter = 21,
		HoldLeave = 22,
		HoverEnter = 23,
		HoverLeave = 24,
		Flick = 31
	}

	/// <summary>The pen that sends packets; here the mouse.</summary>
	public class Stylus
	{
		private int fId;
		private int fTabletContextId;
		private bool fInverted;
		private StylusButtons fButtons = new StylusButtons();

		public Stylus(int id, int tabletContextId, bool inverted)
		{
			fId = id;
			fTabletContextId = tabletContextId;
			fInverted = inverted;
		}

		public int Id
		{
			get { return fId; }
		}

		public string Name
		{
			// Every stylus here is named Mouse, whatever its id; in the SDK, the name comes from
			// the device that sent the packets.
			get { return "Mouse"; }
		}

		public int TabletContextId
		{
			get { return fTabletContextId; }
		}

		public bool Inverted
		{
			get { return fInverted; }
		}

		public StylusButtons Buttons
		{
			get { return fButtons; }
		}
	}

	/// <summary>A plug-in called as the stylus data arrives.</summary>
	public interface IStylusSyncPlugin
	{
		DataInterestMask DataInterest { get; }
		void RealTimeStylusEnabled(RealTimeStylus sender, RealTimeStylusEnabledData data);
		void RealTimeStylusDisabled(RealTimeStylus sender, RealTimeStylusDisabledData data);
		void StylusInRange(RealTimeStylus sender, StylusInRangeData data);
		void StylusOutOfRange(RealTimeStylus sender, StylusOutOfRangeData data);
		void StylusDown(RealTimeStylus sender, StylusDownData data);
		void StylusUp(RealTimeStylus sender, StylusUpData data);
		void StylusButtonDown(RealTimeStylus sender, StylusButtonDownData data);
		void StylusButtonUp(RealTimeStylus sender, StylusButtonUpData data);
		void InAirPackets(RealTimeStylus sender, InAirPacketsData data);
		void Packets(RealTimeStylus sender, PacketsData data);
		void SystemGesture(RealTimeStylus sender, SystemGestureData data);
		void TabletAdded(RealTimeStylus sender, TabletAddedData data);
		void TabletRemoved(RealTimeStylus sender, TabletRemovedData data);
		void CustomStylusDataAdded(RealTimeStylus sender, CustomStylusData data);
		void Error(RealTimeStylus sender, ErrorData data);
	}

	/// <summary>A plug-in called after the synchronous ones, on the window's thread.</summary>
	public interface IStylusAsyncPlugin
	{
		DataInterestMask DataInterest { get; }
		void RealTimeStylusEnabled(RealTimeStylus sender, RealTimeStylusEnabledData data);
		void RealTimeStylusDisabled(RealTimeStylus sender, RealTimeStylusDisabledData data);
		void StylusInRange(RealTimeStylus sender, StylusInRangeData data);
		void StylusOutOfRange(RealTimeStylus sender, StylusOutOfRangeData data);
		void StylusDown(RealTimeStylus sender, StylusDownData data);
		void StylusUp(RealTimeStylus sender, StylusUpData data);
		void StylusButtonDown(RealTimeStylus sender, StylusButtonDownData data);
		void StylusButtonUp(RealTimeStylus sender, StylusButtonUpData data);
		void InAirPackets(RealTimeStylus sender, InAirPacketsData data);
		void Packets(RealTimeStylus sender, PacketsData data);
		void SystemGesture(RealTimeStylus sender, SystemGestureData data);
		void TabletAdded(RealTimeStylus sender, TabletAddedData data);
		void TabletRemoved(RealTimeStylus sender, TabletRemovedData data);
		void CustomStylusDataAdded(RealTimeStylus sender, CustomStylusData data);
		void Error(RealTimeStylus sender, ErrorData data);
	}
}

namespace Microsoft.StylusInput.PluginData
{
	/// <summary>Packets of one stylus notification: PacketPropertyCount ints a packet, changed in place by plug-ins.</summary>
	public class StylusDataBase
	{
		private Stylus fStylus;
		private int fPacketPropertyCount;
		private int[] fData;

		public StylusDataBase(Stylus stylus, int packetPropertyCount, int[] packetData)
		{
			fStylus = stylus;
			fPacketPropertyCount = packetPropertyCount;
			fData = packetData ?? new int[0];
		}

		public Stylus Stylus
		{
			get { return fStylus; }
		}

		public int PacketPropertyCount
		{
			get { return fPacketPropertyCount; }
		}

		public int Count
		{
			get { return fData.Length; }
		}

		public int this[int index]
		{
			get { return fData[index]; }
			set { fData[index] = value; }
		}

		public int[] GetData()
		{
			return fData;
		}

		public void SetData(int[] value)
		{
			fData = value ?? new int[0];
		}
	}

	public class StylusDownData : StylusDataBase
	{
		public StylusDownData(Stylus stylus, int packetPropertyCount, int[] packetData) : base(stylus, packetPropertyCount, packetData) {}
	}

	public class StylusUpData : StylusDataBase
	{
		public StylusUpData(Stylus stylus, int packetPropertyCount, int[] packetData) : base(stylus, packetPropertyCount, packetData) {}
	}

	public class PacketsData : StylusDataBase
	{
		public PacketsData(Stylus stylus, int packetPropertyCount, int[] packetData) : base(stylus, packetPropertyCount, packetData) {}
	}

	public class InAirPacketsData : StylusDataBase
	{
		public InAirPacketsData(Stylus stylus, int packetPropertyCount, int[] packetData) : base(stylus, packetPropertyCount, packetData) {}
	}

	/// <summary>A notification about one stylus and nothing more.</summary>
	public abstract class StylusNotificationData
	{
		private Stylus fStylus;

		protected StylusNotificationData(Stylus stylus)
		{
			fStylus = stylus;
		}

		public Stylus Stylus
		{
			get { return fStylus; }
		}
	}

	public class StylusInRangeData : StylusNotificationData
	{
		public StylusInRangeData(Stylus stylus) : base(stylus) {}
	}

	public class StylusOutOfRangeData : StylusNotificationData
	{
		public StylusOutOfRangeData(Stylus stylus) : base(stylus) {}
	}

	/// <summary>A press or release of one of the stylus's buttons.</summary>
	public abstract class StylusButtonData : StylusNotificationData
	{
		private int fButtonIndex;

		protected StylusButtonData(Stylus stylus, int buttonIndex) : base(stylus)
		{
			fButtonIndex = buttonIndex;
		}

		public int ButtonIndex
		{
			get { return fButtonIndex; }
		}
	}

	public class StylusButtonDownData : StylusButtonData
	{
		public StylusButtonDownData(Stylus stylus, int buttonIndex) : base(stylus, buttonIndex) {}
	}

	public class StylusButtonUpData : StylusButtonData
	{
		public StylusButtonUpData(Stylus stylus, int buttonIndex) : base(stylus, buttonIndex) {}
	}

	public class CustomStylusData
	{
		private Guid fId;
		private object fData;

		public CustomStylusData(Guid customDataId, object data)
		{
			fId = customDataId;
			fData = data;
		}

		public Guid CustomDataId
		{
			get { return fId; }
		}

		public object Data
		{
			get { return fData; }
		}
	}

	public class TabletAddedData
	{
		private Tablet fTablet;

		public TabletAddedData(Tablet tablet)
		{
			fTablet = tablet;
		}

		public Tablet Tablet
		{
			get { return fTablet; }
		}
	}

	public class TabletRemovedData
	{
		private int fIndex;

		public TabletRemovedData(int tabletIndex)
		{
			fIndex = tabletIndex;
		}

		public int TabletIndex
		{
			get { return fIndex; }
		}
	}

	public class RealTimeStylusEnabledData
	{
		public RealTimeStylusEnabledData(int[] tabletContextIds)
		{
			TabletContextIds = tabletContextIds;
		}

		public int[] TabletContextIds { get; private set; }
	}

	public class RealTimeStylusDisabledData
	{
		public RealTimeStylusDisabledData(int[] tabletContextIds)
		{
			TabletContextIds = tabletContextIds;
		}

		public int[] TabletContextIds { get; private set; }
	}

	public class SystemGestureData
	{
		public SystemGestureData(Stylus stylus, SystemGesture id, Point location)
		{
			Stylus = stylus;
			Id = id;
			Location = location;
		}

		public Stylus Stylus { get; private set; }
		public SystemGesture Id { get; private set; }
		public Point Location { get; private set; }
	}

	public class ErrorData
	{
		public ErrorData(object plugin, DataInterestMask dataId, Exception exception)
		{
			Plugin = plugin;
			DataId = dataId;
			InnerException = exception;
		}

		public object Plugin { get; private set; }
		public DataInterestMask DataId { get; private set; }
		public Exception InnerException { get; private set; }
	}

	public class GestureAlternate
	{
		public GestureAlternate(ApplicationGesture id, RecognitionConfidence confidence, int strokeCount)
		{
			Id = id;
			Confidence = confidence;
			StrokeCount = strokeCount;
		}

		public ApplicationGesture Id { get; private set; }
		public RecognitionConfidence Confidence { get; private set; }
		public int StrokeCount { get; private set; }
	}

	/// <summary>
	/// Nothing in this stub adds an alternate, so Count is always 0 and enumeration yields nothing.
	/// In the SDK, the collection holds the alternates the recognizer returned.
	/// </summary>
	public class GestureRecognitionData : IEnumerable
	{
		private List<GestureAlternate> fList = new List<GestureAlternate>();

		public int Count
		{
			get { return fList.Count; }
		}

		public GestureAlternate this[int index]
		{
			get { return fList[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return fList.GetEnumerator();
		}
	}
}
