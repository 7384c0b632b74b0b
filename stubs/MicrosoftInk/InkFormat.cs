/*
 * Part of the Tablet PC SDK stand-in: its own simple binary ink format (not the SDK's ISF). A
 * header, then each stroke's id, drawing attributes, points and extended properties, then the
 * ink's extended properties. Load also takes the base64 text of it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.Ink
{
	internal static class InkFormat
	{
		// Six fixed bytes, so the first eight characters of the base64 form never change.
		private static readonly byte[] Magic = { (byte)'I', (byte)'N', (byte)'K', (byte)'P', 1, 0 };

		/// <summary>
		/// Every persistence format passed to Save ends up as this one layout. The SDK's Gif and
		/// Base64Gif formats produce a GIF image with the ink embedded, which this stub never
		/// makes.
		/// </summary>
		public static byte[] Write(Ink ink, IEnumerable strokes)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			writer.Write(Magic);
			List<Stroke> list = new List<Stroke>();
			foreach (Stroke stroke in strokes)
			{
				list.Add(stroke);
			}
			writer.Write(list.Count);
			foreach (Stroke stroke in list)
			{
				writer.Write(stroke.Id);
				WriteAttributes(writer, stroke.DrawingAttributes);
				writer.Write(stroke.fPoints.Count);
				foreach (Point point in stroke.fPoints)
				{
					writer.Write(point.X);
					writer.Write(point.Y);
				}
				WriteProperties(writer, stroke.ExtendedProperties);
			}
			WriteProperties(writer, ink.ExtendedProperties);
			writer.Flush();
			return stream.ToArray();
		}

		public static void Read(Ink ink, byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return;
			}
			// Only this layout and its base64 text are recognised. The SDK's Load also accepts ISF
			// and GIF data holding ink, which here fail either in Convert.FromBase64String or at
			// the second header check.
			if (!StartsWithMagic(data))
			{
				string text = Encoding.ASCII.GetString(data).Trim('\0', ' ', '\r', '\n', '\t');
				if (text.Length == 0)
				{
					return;
				}
				data = Convert.FromBase64String(text);
				if (!StartsWithMagic(data))
				{
					throw new ArgumentException("The data is not ink saved by this library.", "data");
				}
			}
			BinaryReader reader = new BinaryReader(new MemoryStream(data, Magic.Length, data.Length - Magic.Length), Encoding.UTF8);
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				int id = reader.ReadInt32();
				DrawingAttributes attributes = ReadAttributes(reader);
				int points = reader.ReadInt32();
				List<Point> list = new List<Point>(points);
				for (int p = 0; p < points; p++)
				{
					int x = reader.ReadInt32();
					list.Add(new Point(x, reader.ReadInt32()));
				}
				Stroke stroke = ink.AddNewStroke(list, attributes, id);
				ReadProperties(reader, stroke.ExtendedProperties);
			}
			ReadProperties(reader, ink.ExtendedProperties);
		}

		private static bool StartsWithMagic(byte[] data)
		{
			if (data.Length < Magic.Length)
			{
				return false;
			}
			for (int i = 0; i < Magic.Length; i++)
			{
				if (data[i] != Magic[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>The saved ink a data object holds, as a stream, bytes or base64 text.</summary>
		public static byte[] FromDataObject(IDataObject data)
		{
			if (data == null || !data.GetDataPresent(Ink.InkSerializedFormat))
			{
				return null;
			}
			object value = data.GetData(Ink.InkSerializedFormat);
			if (value is MemoryStream)
			{
				return ((MemoryStream)value).ToArray();
			}
			if (value is Stream)
			{
				Stream stream = (Stream)value;
				MemoryStream copy = new MemoryStream();
				if (stream.CanSeek) stream.Position = 0;
				stream.CopyTo(copy);
				return copy.ToArray();
			}
			if (value is byte[])
			{
				return (byte[])value;
			}
			if (value is string)
			{
				return Encoding.ASCII.GetBytes((string)value);
			}
			return null;
		}

		private static void WriteAttributes(BinaryWriter writer, DrawingAttributes attributes)
		{
			writer.Write(attributes.Color.ToArgb());
			writer.Write(attributes.Width);
			writer.Write(attributes.Height);
			writer.Write((int)attributes.PenTip);
			writer.Write((int)attributes.RasterOperation);
			writer.Write(attributes.Transparency);
			writer.Write(attributes.AntiAliased);
			writer.Write(attributes.FitToCurve);
			writer.Write(attributes.IgnorePressure);
			WriteProperties(writer, attributes.ExtendedProperties);
		}

		private static DrawingAttributes ReadAttributes(BinaryReader reader)
		{
			DrawingAttributes attributes = new DrawingAttributes(Color.FromArgb(reader.ReadInt32()));
			attributes.Width = reader.ReadSingle();
			attributes.Height = reader.ReadSingle();
			attributes.PenTip = (PenTip)reader.ReadInt32();
			attributes.RasterOperation = (RasterOperation)reader.ReadInt32();
			attributes.Transparency = reader.ReadInt32();
			attributes.AntiAliased = reader.ReadBoolean();
			attributes.FitToCurve = reader.ReadBoolean();
			attributes.IgnorePressure = reader.ReadBoolean();
			ReadProperties(reader, attributes.ExtendedProperties);
			return attributes;
		}

		/// <summary>
		/// Data of a type outside the list below is written as its ToString text and read back as a
		/// string. The SDK refuses such data when it is added.
		/// </summary>
		private static void WriteProperties(BinaryWriter writer, ExtendedProperties properties)
		{
			writer.Write(properties.Count);
			foreach (ExtendedProperty property in properties)
			{
				writer.Write(property.Id.ToByteArray());
				object data = property.Data;
				if (data == null) { writer.Write((byte)0); }
				else if (data is string) { writer.Write((byte)1); writer.Write((string)data); }
				else if (data is int) { writer.Write((byte)2); writer.Write((int)data); }
				else if (data is bool) { writer.Write((byte)3); writer.Write((bool)data); }
				else if (data is byte[]) { writer.Write((byte)4); writer.Write(((byte[])data).Length); writer.Write((byte[])data); }
				else if (data is double) { writer.Write((byte)5); writer.Write((double)data); }
				else if (data is float) { writer.Write((byte)6); writer.Write((float)data); }
				else if (data is long) { writer.Write((byte)7); writer.Write((long)data); }
				else if (data is short) { writer.Write((byte)8); writer.Write((short)data); }
				else if (data is Guid) { writer.Write((byte)9); writer.Write(((Guid)data).ToByteArray()); }
				else if (data is DateTime) { writer.Write((byte)10); writer.Write(((DateTime)data).ToBinary()); }
				else if (data is char) { writer.Write((byte)11); writer.Write((char)data); }
				else if (data is byte) { writer.Write((byte)12); writer.Write((byte)data); }
				else if (data is int[])
				{
					int[] values = (int[])data;
					writer.Write((byte)13);
					writer.Write(values.Length);
					foreach (int value in values) writer.Write(value);
				}
				else { writer.Write((byte)1); writer.Write(data.ToString()); }
			}
		}

		private static void ReadProperties(BinaryReader reader, ExtendedProperties properties)
		{
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				Guid id = new Guid(reader.ReadBytes(16));
				object data;
				switch (reader.ReadByte())
				{
					case 1: data = reader.ReadString(); break;
					case 2: data = reader.ReadInt32(); break;
					case 3: data = reader.ReadBoolean(); break;
					case 4: data = reader.ReadBytes(reader.ReadInt32()); break;
					case 5: data = reader.ReadDouble(); break;
					case 6: data = reader.ReadSingle(); break;
					case 7: data = reader.ReadInt64(); break;
					case 8: data = reader.ReadInt16(); break;
					case 9: data = new Guid(reader.ReadBytes(16)); break;
					case 10: data = DateTime.FromBinary(reader.ReadInt64()); break;
					case 11: data = reader.ReadChar(); break;
					case 12: data = reader.ReadByte(); break;
					case 13:
					{
						int[] values = new int[reader.ReadInt32()];
						for (int v = 0; v < values.Length; v++) values[v] = reader.ReadInt32();
						data = values;
						break;
					}
					default: data = null; break;
				}
				properties.Add(id, data);
			}
		}
	}
}
