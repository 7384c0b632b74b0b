/*
 * Builds an RTF document that holds pictures, one paragraph a picture, so that a reader without
 * the ink control still sees an Infinote's pages. Each picture is embedded as PNG data in hex, with
 * its size in twips taken from the picture's pixels at the owner control's screen resolution.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace NordeRixSuiteForms
{
	public class RtfWrapImage
	{
		private const int TWIPS_PER_INCH = 1440;
		private const int HIMETRIC_PER_INCH = 2540;

		private float fDpiX = 96;
		private float fDpiY = 96;
		private StringBuilder fRtf = null;

		/// <summary>
		/// The owner gives the resolution that picture sizes are converted with.
		/// </summary>
		public RtfWrapImage(Control owner)
		{
			using (Graphics g = owner.CreateGraphics())
			{
				fDpiX = g.DpiX;
				fDpiY = g.DpiY;
			}
		}

		public void BeginMultipleImageWrap()
		{
			fRtf = new StringBuilder();
			fRtf.Append(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0\fnil\fcharset0 Tahoma;}}\viewkind4\uc1\pard\f0\fs20 ");
		}

		public void AddImageToMultipleImageWrap(Image image)
		{
			byte[] png;
			using (MemoryStream stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Png);
				png = stream.ToArray();
			}
			fRtf.AppendFormat(@"{{\pict\pngblip\picw{0}\pich{1}\picwgoal{2}\pichgoal{3} ",
				(int)(image.Width * HIMETRIC_PER_INCH / fDpiX), (int)(image.Height * HIMETRIC_PER_INCH / fDpiY),
				(int)(image.Width * TWIPS_PER_INCH / fDpiX), (int)(image.Height * TWIPS_PER_INCH / fDpiY));
			for (int i = 0; i < png.Length; i++)
			{
				if (i % 64 == 0)
					fRtf.Append("\r\n");
				fRtf.Append(png[i].ToString("x2"));
			}
			fRtf.Append(@"}\par ");
		}

		public string EndMultipleImageWrap()
		{
			fRtf.Append("}");
			string rtf = fRtf.ToString();
			fRtf = null;
			return rtf;
		}
	}
}
