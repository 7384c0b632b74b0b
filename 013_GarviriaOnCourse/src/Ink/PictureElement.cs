/*
 * Represents a picture placed on a page, keeping its encoded bytes as the stored form and decoding
 * them into an Image only when first drawn. The constructors turn bytes, a stream, a file or an
 * Image into those bytes, re-encoding bitmap input as PNG through CompressIfNeeded. Draw and Save
 * work from the same bytes under the base SyncRoot lock. FromXml reads back what Save writes,
 * rebuilding the element from its box, flags and Base64 data.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using System.IO;

namespace Garviria.OnCourse.Ink
{
    /// <summary>
    /// Defines a picture element
    /// </summary>
    public class PictureElement : DrawElement
    {
        /// <summary>
        /// Decoded image, built from fBytes on the first Draw and reused afterwards; the Image
        /// constructor sets it directly.
        /// </summary>
        Image fImage = null;                                                      // Our cached image
        /// <summary>
        /// Encoded image data: this is what Save writes, Clone copies and Draw decodes.
        /// </summary>
        Byte[] fBytes = null;                                                     // Our actual image.

        /// <summary>
        /// Initializes a new instance of the PictureElement class.
        /// </summary>
        public PictureElement(Page page, Rectangle boundingBox, byte[] data)
            : base(page, boundingBox)
        {
            // The array is kept as given, not copied, and is not checked here; it is first decoded
            // on the first Draw.
            fBytes = data;
        }

        /// <summary>
        /// Initializes a new instance of the PictureElement class.
        /// </summary>
        public PictureElement(Page page, Rectangle boundingBox, Stream data)
            : base(page, boundingBox)
        {
            // CompressIfNeeded sets fBytes itself when the stream holds a bitmap. Otherwise the
            // raw bytes are copied from the stream's start, so the stream must support seeking and
            // Length.
            if (!CompressIfNeeded(data))
            {
                fBytes = new byte[data.Length];
                data.Seek(0, SeekOrigin.Begin);
                data.Read(fBytes, 0, fBytes.Length);
            }
        }

        /// <summary>
        /// Initializes a new instance of the PictureElement class.
        /// </summary>
        public PictureElement(Page page, Rectangle boundingBox, string file)
            : base(page, boundingBox)
        {
            // The file is opened read-only and closed when the constructor ends, after its bytes
            // are taken.
            using (Stream data = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                if (!CompressIfNeeded(data))
                {
                    fBytes = new byte[data.Length];
                    data.Seek(0, SeekOrigin.Begin);
                    data.Read(fBytes, 0, fBytes.Length);
                }
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the PictureElement class.
        /// </summary>
        public PictureElement(Page page, Rectangle boundingBox, Image image)
            : base(page, boundingBox)
        {
            // The given image becomes the cached image, so Draw never decodes it, and a PNG copy
            // becomes the stored bytes whatever the image's own format.
            fImage = image;
            Stream data = new MemoryStream();
            fImage.Save(data, ImageFormat.Png);
            fBytes = new byte[data.Length];
            data.Seek(0, SeekOrigin.Begin);
            data.Read(fBytes, 0, fBytes.Length);
        }

        private bool CompressIfNeeded(Stream imageStream)
        {
            // Decodes the stream only to read its RawFormat; this decoded image is not kept.
            using (Image image = Image.FromStream(imageStream))
            {
                // Only BMP and in-memory bitmaps are re-encoded as lossless PNG. Returns true when
                // fBytes was set here, or false when the caller must copy the raw bytes.
                if (image.RawFormat.Equals(ImageFormat.Bmp) || image.RawFormat.Equals(ImageFormat.MemoryBmp))
                {
                    Stream out2 = new MemoryStream();
                    out2.Seek(0, SeekOrigin.Begin);
                    image.Save(out2, ImageFormat.Png);
                    this.fBytes = new byte[out2.Length];
                    out2.Seek(0, SeekOrigin.Begin);
                    out2.Read(fBytes, 0, fBytes.Length);
                    return true;
                }
                return false;
            }
        }

        #region Rendering
        /// <summary>
        /// Draws the element on a graphics area.
        /// </summary>
        /// <param name="args">The drawing data.</param>
        public override void Draw(DrawElementArgs args)
        {
            lock (SyncRoot)
            {
                // The first draw decodes fBytes. The MemoryStream stays open because an Image made
                // by FromStream needs its stream for as long as the image lives.
                if (fImage == null)
                {
                    MemoryStream data = new MemoryStream();
                    data.Write(fBytes, 0, fBytes.Length);
                    data.Seek(0, SeekOrigin.Begin);
                    fImage = Image.FromStream(data);
                }

                System.Drawing.Drawing2D.InterpolationMode oldMode = args.Graphics.InterpolationMode;
                // High interpolation applies only to this image; the caller's mode is restored
                // right after.
                args.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                // The image is stretched to fill BoundingBox whatever its own aspect ratio.
                args.Graphics.DrawImage(fImage, BoundingBox);
                args.Graphics.InterpolationMode = oldMode;

                // Indicate we're tagged....
                if (args.DrawFlags)
                {
                    Flags flags = GetFlags();
                    if (flags != null && flags.Count > 0)
                    {
                        for (int i = 0; i < flags.Count; i++)
                        {
                            Flag flag = flags[i];
                            // Only the first flag with IconIndex 80 outlines the picture, in that
                            // flag's back colour with a 2-wide pen; other flags draw no border.
                            if (flag.IconIndex == 80)
                            {
                                using (Pen p = new Pen(flag.BackColor, 2))
                                {
                                    args.Graphics.DrawRectangle(p, BoundingBox);
                                }
                                break;
                            }
                        }
                    }
                }

                // Selection and flag icons are drawn after the picture, so they appear on top of
                // it.
                DrawSelection(args.Graphics, args.ClipRectangle, args.Selection, args.HighlightElementColor);

                if (args.DrawFlags)
                {
                    DrawFlags(args.Graphics, args.ClipRectangle);
                }
            }
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Called when is being serialized.
        /// </summary>
        /// <param name="xml">The XML object.</param>
        public override void Save(XmlWriter xml)
        {
            lock (SyncRoot)
            {
                // Writes the box as invariant-culture integers so it reads back the same under any
                // locale, then the flags, then the bytes as Base64 in a data child.
                xml.WriteStartElement("picture");
                xml.WriteAttributeString("x", BoundingBox.X.ToString(System.Globalization.CultureInfo.InvariantCulture));
                xml.WriteAttributeString("y", BoundingBox.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                xml.WriteAttributeString("width", BoundingBox.Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
                xml.WriteAttributeString("height", BoundingBox.Height.ToString(System.Globalization.CultureInfo.InvariantCulture));
                SaveFlags(xml);
                string encodedImage = Convert.ToBase64String(fBytes);
                WriteLongString(xml, "data", encodedImage);
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Creates an element from the XML fragment.
        /// </summary>
        /// <param name="page">The overlay's page.</param>
        /// <param name="xml">The calling xml object.</param>
        /// <returns></returns>
        public static PictureElement FromXml(Page page, XmlReader xml)
        {
            Rectangle rect = Rectangle.Empty;
            Flags flags = null;
            byte[] pimage = null;

            // Attributes may come in any order. Unknown ones are ignored, and a missing one leaves
            // that field at zero from Rectangle.Empty.
            while (xml.MoveToNextAttribute())
            {
                switch (xml.Name)
                {
                    case "x":
                        rect.X = Convert.ToInt32(xml.Value, System.Globalization.CultureInfo.InvariantCulture);
                        break;

                    case "y":
                        rect.Y = Convert.ToInt32(xml.Value, System.Globalization.CultureInfo.InvariantCulture);
                        break;

                    case "width":
                        rect.Width = Convert.ToInt32(xml.Value, System.Globalization.CultureInfo.InvariantCulture);
                        break;

                    case "height":
                        rect.Height = Convert.ToInt32(xml.Value, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                }
            }

            // Returns to the element node so IsEmptyElement refers to the picture element itself.
            xml.MoveToElement();
            if (!xml.IsEmptyElement)
            {
                xml.Read();
                // Child nodes are read until the picture end tag. Flags and data are parsed, and
                // any other node, including text, is skipped.
                while (!(xml.NodeType == XmlNodeType.EndElement))
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {
                        if (xml.Name == "flags")
                        {
                            flags = LoadFlags(xml);
                        }
                        else if (xml.Name == "data")
                        {
                            string encodedImage = xml.ReadElementString();

                            // An optional "base64:" prefix is stripped before decoding, so data
                            // with or without it gives the same bytes.
                            if (string.Compare(encodedImage, 0, "base64:", 0, 7) == 0)
                                pimage = Convert.FromBase64String(encodedImage.Substring(7));
                            else
                                pimage = Convert.FromBase64String(encodedImage);
                        }
                        else
                        {
                            xml.Skip();
                        }
                    }
                    else
                    {
                        xml.Skip();
                    }
                }
            }

            // Moves past the end tag, or past the element itself when it was empty, so the caller
            // continues at the next node.
            xml.Read();

            // The byte constructor is used, so loaded data is stored without being re-encoded.
            PictureElement element = new PictureElement(page, rect, pimage);
            if (flags != null)
            {
                element.SetFlags(flags);
            }

            return element;
        }
        #endregion

        #region ICloneable
        /// <summary>
        /// Copies picture element.
        /// </summary>
        /// <returns>Copy of picture element.</returns>
        public override object Clone()
        {
            // Copies the byte array so the clone and the original never share a buffer; the copy
            // decodes its own image on its first draw. The flags go with it.
            PictureElement picture = new PictureElement(this.Page, BoundingBox, (byte[])fBytes.Clone());
            picture.SetFlags(GetFlags());
            return picture;
        }
        #endregion
    }
}
