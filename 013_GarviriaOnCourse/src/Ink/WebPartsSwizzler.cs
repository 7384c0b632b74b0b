/*
 * Makes a page's web parts servable from the notes control's local web handler. Swizzle gives
 * every part a short relative location and rewrites the references to the old locations inside
 * the text parts, so a page captured from the web loads its pictures and styles from the handler.
 * SendWebPart answers one request with the part whose location matches its path.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Garviria.OnCourse.Web;

namespace Garviria.OnCourse.Ink
{
	internal class WebPartsSwizzler
	{
		public WebPartsSwizzler()
		{
		}

		/// <summary>
		/// Returns the parts with relative locations ("part0.htm", "part1.png" ...) and their text
		/// rewritten to use them. Parts already swizzled come back as they are.
		/// </summary>
		public WebParts Swizzle(WebParts webParts)
		{
			if (webParts == null || webParts.Swizzled)
			{
				return webParts;
			}
			int count = webParts.Count;
			string[] oldLocations = new string[count];
			string[] newLocations = new string[count];
			for (int i = 0; i < count; i++)
			{
				string location = webParts[i].Location ?? string.Empty;
				oldLocations[i] = location;
				string extension = string.Empty;
				try
				{
					extension = Path.GetExtension(new Uri(location, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(location).AbsolutePath : location);
				}
				catch (Exception)
				{
				}
				if (extension.Length > 5 || extension.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				{
					extension = string.Empty;
				}
				newLocations[i] = "part" + i.ToString(CultureInfo.InvariantCulture) + extension;
			}
			// Longest locations first, so one location that begins another is not replaced inside it.
			int[] order = new int[count];
			for (int i = 0; i < count; i++) order[i] = i;
			Array.Sort(order, delegate(int a, int b) { return oldLocations[b].Length.CompareTo(oldLocations[a].Length); });

			WebPart[] parts = new WebPart[count];
			for (int i = 0; i < count; i++)
			{
				WebPart part = webParts[i];
				string data = part.Data;
				bool text = part.ContentType != null && part.ContentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase)
					&& string.Compare(part.ContentTransferEncoding, "base64", true, CultureInfo.InvariantCulture) != 0;
				if (text && data != null)
				{
					StringBuilder builder = new StringBuilder(data);
					foreach (int j in order)
					{
						if (oldLocations[j].Length > 0)
						{
							builder.Replace(oldLocations[j], newLocations[j]);
						}
					}
					data = builder.ToString();
				}
				parts[i] = new WebPart(data, part.ContentType, part.ContentTransferEncoding, newLocations[i]);
			}
			return new WebParts(parts, webParts.Size, true);
		}

		/// <summary>
		/// Sends the part whose location is the request's local path (without its slashes, any
		/// case); base64 parts are decoded, UTF-8 text gets a byte order mark, other text goes as
		/// code page 1252. A path that matches nothing gets 404.
		/// </summary>
		public static void SendWebPart(LocalHttpRequest request, LocalHttpResponse response, WebParts webParts)
		{
			if (webParts != null)
			{
				string localPath = request.LocalPath.Trim(new char[] { '/' });
				int slash = localPath.LastIndexOf('/');
				string name = slash >= 0 ? localPath.Substring(slash + 1) : localPath;
				foreach (WebPart webPart in webParts)
				{
					if (string.Compare(webPart.Location, localPath, true, CultureInfo.InvariantCulture) != 0
						&& string.Compare(webPart.Location, name, true, CultureInfo.InvariantCulture) != 0)
					{
						continue;
					}
					byte[] data;
					if (string.Compare(webPart.ContentTransferEncoding, "base64", true, CultureInfo.InvariantCulture) == 0)
					{
						data = Convert.FromBase64String(webPart.Data);
					}
					else if (string.Compare(webPart.ContentTransferEncoding, "utf-8", true, CultureInfo.InvariantCulture) == 0)
					{
						byte[] text = Encoding.UTF8.GetBytes(webPart.Data);
						data = new byte[text.Length + 3];
						data[0] = 0xef;
						data[1] = 0xbb;
						data[2] = 0xbf;
						text.CopyTo(data, 3);
					}
					else
					{
						data = Encoding.GetEncoding(1252).GetBytes(webPart.Data);
					}
					response.ContentType = webPart.ContentType;
					response.AddHeader("Content-Length", data.Length.ToString(CultureInfo.InvariantCulture));
					response.BinaryWrite(data, 0, data.Length);
					return;
				}
			}
			response.StatusCode = HttpStatusCode.NotFound;
			response.StatusDescription = "Not Found";
			response.Write("404 Not Found");
		}
	}
}
