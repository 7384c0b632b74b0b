/*
 * Rewrites HTML, CSS and JavaScript text by finding each address in it and letting event handlers
 * replace that address, then writes the content back out. CrawlStream reads up to 4096 bytes to
 * settle the content type, then sends the text to CrawlHtml, CrawlCss or CrawlJavascript, or
 * copies the bytes unchanged. CrawlHtml walks HtmlReader nodes and rewrites href and src
 * attributes through the resource events. It buffers script and style bodies for the JavaScript
 * and CSS crawlers, and collects applet, object and embed subtrees into HtmlElement trees for the
 * PluginElement event. Handlers change results only by setting Url, Element or Value on the event
 * args; with no subscribers, each address comes back as it went in.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Garviria.Win32;

#endregion

namespace Garviria.OnCourse.Web
{
	/// <summary>
	/// Keeps no state between calls except event subscriptions; every crawl method builds its
	/// output in local buffers.
	/// </summary>
	public class Crawler
	{
		/// <summary>
		/// Raised for the src of img, input, script and style, the href of link, and each url(...)
		/// and src= address in CSS; a handler replaces the address by setting e.Url.
		/// </summary>
		public event ResourceEventHandler EmbeddedResource;
		/// <summary>
		/// Raised for the href of a and area, except pure fragments and links that resolve back to
		/// the source page.
		/// </summary>
		public event ResourceEventHandler LinkedResource;
		/// <summary>
		/// Receives the whole applet, object or embed subtree; whatever e.Element holds afterwards
		/// is what gets written.
		/// </summary>
		public event ElementEventHandler PluginElement;
		/// <summary>
		/// Receives each quoted JavaScript string after its escapes are decoded; the returned Value
		/// is escaped again and written with the original quote.
		/// </summary>
		public event StringEventHandler JavascriptString;

		public Crawler()
		{
		}

		// Crawl HTML
		// html - HTML string to parse, i.e., <p>some <i>HTML code</i>
		// uri - URI of folder containing the original HTML, i.e., file:///c:/example/
		public string CrawlHtml(string html, Uri uri)
		{
			// Keep track of the base URI to use when resolving relative URLs.
			Uri baseUri = uri;

			// Create HTML reader.
			HtmlReader reader = new HtmlReader(html);

			// Create output string.
			StringBuilder output = new StringBuilder();

			// Creating a Javascript string here reduces the number of strings that need to be created.
			// Creating a CSS string does not help, because CSS resources are specified in the style
			// attribute rather than between tags. In this case, a Javascript string actually increases
			// the number of strings that need to be created.
			StringBuilder js = null;
			// js and css are non-null only between a non-empty script or style start tag and its
			// end tag; while one is set, body characters collect there instead of going to output.
			StringBuilder css = null;

			// Read HTML document.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case HtmlNodeType.Comment:
						// Text already buffered is crawled and written before the comment, so
						// output keeps its order; the comment body itself is crawled as code
						// because it sits inside a script or style.
						if (js != null)
						{
							if (js.Length > 0)
							{
								output.Append(CrawlJavascript(js.ToString(), uri, baseUri));
								// A new buffer rather than null, so script text after the comment
								// still collects until the end tag.
								js = new StringBuilder();
							}
							output.Append("<!--" + CrawlJavascript(reader.String, uri, baseUri) + "-->");
						}
						else if (css != null)
						{
							if (css.Length > 0)
							{
								output.Append(CrawlCss(css.ToString(), uri));
								css = new StringBuilder();
							}
							output.Append("<!--" + CrawlCss(reader.String, uri) + "-->");
						}
						else
						{
							output.Append("<!--" + reader.String + "-->");
						}
						break;

					case HtmlNodeType.DocumentType:
						output.Append("<!DOCTYPE ");
						output.Append(reader.String);
						output.Append('>');
						break;

					case HtmlNodeType.Element:
						// The lower-case name is used only for matching; reader.String is written,
						// so the output keeps the original case.
						string name = reader.String.ToLower(CultureInfo.InvariantCulture);
						HtmlAttribute attribute;
						bool writeStart = true;

						switch (name)
						{
							case "base":
								if ((attribute = reader.Attributes["href"]) != null)
								{
									uri = new Uri(uri, attribute.Value);
								}
								// The base element itself is not written.
								writeStart = false;
								break;

							case "a":
							case "area":
								if ((attribute = reader.Attributes["href"]) != null)
								{
									attribute.Value = OnLinkedResource(baseUri, uri, attribute.Value);
								}
								break;

							case "link":
								// The type attribute, or empty when absent, goes to the handler as
								// the content type hint.
								string contentType = string.Empty;

								if ((attribute = reader.Attributes["type"]) != null)
								{
									contentType = attribute.Value;
								}

								if ((attribute = reader.Attributes["href"]) != null)
								{
									attribute.Value = OnEmbeddedResource(baseUri, uri, attribute.Value, contentType);
								}
								break;

							case "img":
							case "input":
								if ((attribute = reader.Attributes["src"]) != null)
								{
									// Only img and input reach here; their onclick is crawled too,
									// so strings inside it pass through JavascriptString.
									attribute.Value = OnEmbeddedResource(baseUri, uri, attribute.Value, String.Empty);
								}
								if ((attribute = reader.Attributes["onclick"]) != null)
								{
									attribute.Value = CrawlJavascript(attribute.Value, uri, baseUri);
								}
								break;

							case "script":
								if ((attribute = reader.Attributes["src"]) != null)
								{
									// Same content type string that CrawlStream uses to choose the
									// JavaScript crawler.
									attribute.Value = OnEmbeddedResource(baseUri, uri, attribute.Value, "application/x-javascript");
								}
								if (!reader.IsEmptyElement)
								{
									// A self-closing script has no body, so no buffer is opened
									// and its end tag finds js null.
									js = new StringBuilder();
								}
								break;

							case "style":
								if ((attribute = reader.Attributes["src"]) != null)
								{
									attribute.Value = OnEmbeddedResource(baseUri, uri, attribute.Value, "text/css");
								}
								if (!reader.IsEmptyElement)
								{
									css = new StringBuilder();
								}
								break;

							case "applet":
							case "object":
							case "embed":
								// elements is a stack of open plugin elements, innermost last;
								// text gathers runs of characters and entities so that each run
								// becomes one HtmlText node.
								List<HtmlElement> elements = new List<HtmlElement>();
								StringBuilder text = new StringBuilder();

								// Read the entire element.
								HtmlElement element = new HtmlElement(reader.String, reader.Attributes, reader.IsEmptyElement);
								// An empty plugin element is never pushed, so the loop below does
								// not run and the element is handed over with no children.
								if (!reader.IsEmptyElement)
								{
									elements.Add(element);
								}
								// Runs until the outermost plugin element is closed, which empties
								// the stack, or until input ends.
								while (!reader.Eof && elements.Count > 0)
								{
									// Read the next node.
									reader.Read();

									switch (reader.NodeType)
									{
										case HtmlNodeType.Element:
											string f = reader.String.ToLowerInvariant();
											switch (f)
											{
												case "applet":
												case "object":
												case "embed":
													if (text.Length > 0)
													{
														// Pending text is flushed into the innermost open
														// element before the child is added, which keeps
														// document order.
														elements[elements.Count - 1].Nodes.Add(new HtmlText(text.ToString()));
														text = new StringBuilder();
													}
													HtmlElement child = new HtmlElement(reader.String, reader.Attributes, reader.IsEmptyElement);
													elements[elements.Count - 1].Nodes.Add(child);
													if (!reader.IsEmptyElement)
													{
														elements.Add(child);
													}
													break;

												default:
													if (text.Length > 0)
													{
														elements[elements.Count - 1].Nodes.Add(new HtmlText(text.ToString()));
														text = new StringBuilder();
													}
													// Other elements are added as flat nodes and never
													// pushed; their end tags are stored as separate
													// HtmlEndElement nodes.
													elements[elements.Count - 1].Nodes.Add(new HtmlElement(reader.String, reader.Attributes, reader.IsEmptyElement));
													break;
											}
											break;

										case HtmlNodeType.EndElement:
											f = reader.String.ToLowerInvariant();
											switch (f)
											{
												case "applet":
												case "object":
												case "embed":
													if (text.Length > 0)
													{
														elements[elements.Count - 1].Nodes.Add(new HtmlText(text.ToString()));
														text = new StringBuilder();
													}

													// Be forgiving about mismatched tags. Pop the stack only if this end element matches the start element.
													bool pop = false;
													// Searches from the innermost element for one with
													// this name, ignoring case. E.g. stack [object,
													// embed] and </object>: j is 0, embed is removed,
													// the end tag is added to object, then object is
													// popped and the stack is empty. With no match, the
													// tag is only recorded.
													for (int j = elements.Count - 1; j >= 0; j--)
													{
														if (String.Compare(reader.String, elements[j].Name, true, CultureInfo.InvariantCulture) == 0)
														{
															// For malformed tags, write any remaining end tags and pop the stack.
															while (elements.Count > j + 1)
															{
																elements.RemoveAt(elements.Count - 1);
															}

															pop = true;
															break;
														}
													}

													// The end tag is stored as the last node of the
													// element it closes, so WriteElement writes it after
													// that element's children.
													elements[elements.Count - 1].Nodes.Add(new HtmlEndElement(reader.String));

													if (pop)
													{
														elements.RemoveAt(elements.Count - 1);
													}
													break;

												default:
													if (text.Length > 0)
													{
														elements[elements.Count - 1].Nodes.Add(new HtmlText(text.ToString()));
														text = new StringBuilder();
													}
													elements[elements.Count - 1].Nodes.Add(new HtmlEndElement(reader.String));
													break;
											}
											break;

										case HtmlNodeType.Entity:
											// Entities keep their written form, e.g. &amp; stays
											// as five characters.
											text.Append(reader.String);
											break;

										case HtmlNodeType.Text:
										case HtmlNodeType.Script:
										case HtmlNodeType.Style:
											text.Append(reader.Char);
											break;

										case HtmlNodeType.Comment:
											text.Append("<!--" + reader.String + "-->");
											break;
									}
								}

								// Raise event to allow parent application to write the element.
								element = OnPluginElement(baseUri, uri, element);
								WriteElement(output, element);
								writeStart = false;
								break;
						}

						if (writeStart)
						{
							// Non-standard attributes.
							if ((attribute = reader.Attributes["style"]) != null)
							{
								// The style attribute of every written element is crawled as CSS,
								// after the element-specific handling above.
								attribute.Value = CrawlCss(attribute.Value, uri);
							}

							output.Append(WriteStartElement(reader.String, reader.Attributes, reader.IsEmptyElement));
						}
						break;

					case HtmlNodeType.EndElement:
						// For script and style, the buffered body is crawled and written before
						// the end tag so it stays between the tags.
						name = reader.String.ToLower(CultureInfo.InvariantCulture);
						switch (name)
						{
							case "script":
								if (js != null)
								{
									if (js.Length > 0)
									{
										output.Append(CrawlJavascript(js.ToString(), uri, baseUri));
									}
									// Reset to null so text after the end tag goes straight to
									// output again.
									js = null;
								}
								break;

							case "style":
								if (css != null)
								{
									if (css.Length > 0)
									{
										output.Append(CrawlCss(css.ToString(), uri));
									}
									css = null;
								}
								break;
						}
						// Every end tag is written with its original spelling.
						output.Append(WriteEndElement(reader.String));
						break;

					case HtmlNodeType.Entity:
						output.Append(reader.String);
						break;

					case HtmlNodeType.Text:
						output.Append(reader.Char);
						break;

					case HtmlNodeType.Script:
						// js was opened when the non-empty script start tag was read; Script nodes
						// are expected only after that.
						js.Append(reader.Char);
						break;

					case HtmlNodeType.Style:
						css.Append(reader.Char);
						break;
				}
			}

			return output.ToString();
		}

		// Crawl CSS
		// css - CSS string to parse, i.e., /* some CSS code */
		// uri - URI of folder containing the original CSS, i.e., file:///c:/example/
		public string CrawlCss(string css, Uri uri)
		{
			// Crawl urls
			MatchCollection mc = Regex.Matches(css, @"url[^(]*\([\s\x22\']*(?<url>(\\\\|\\\(|\\\)|\\\,|\\\x22|\\\'|[^)\x22\'])*)[\s\x22\']*\)");
			// Matches run last to first, so replacing one address with text of another length does
			// not shift the Index of matches still waiting; e.g. with matches at 10 and 40,
			// rewriting 40 first leaves 10 valid.
			for (int i = mc.Count - 1; i >= 0; i--)
			{
				Match m = mc[i];
				Group urlGroup = m.Groups["url"];

				string url = urlGroup.Value;

				// Convert escape sequences into their actual values.
				url = Regex.Replace(url, @"\\([\\\(\)\,\x22\'])", "$1");

				// Translate url.
				url = OnEmbeddedResource(uri, uri, url, null);

				// Escape special CSS characters.
				url = Regex.Replace(url, @"([\\\(\)\,\x22\'])", "\\$1");

				// Replace url.
				css = css.Remove(urlGroup.Index, urlGroup.Length).Insert(urlGroup.Index, url);
			}

			// Javascript urls embedded in CSS filter src attribute.
			mc = Regex.Matches(css, @"src=[\x22\'](?<url>(\\\\|\\\x22|\\\'|[^)\x22\'])*)[\x22\']");
			// Second pass over text already rewritten above: quoted src= values, e.g. in filter
			// properties; only backslash and quotes are escaped here.
			for (int i = mc.Count - 1; i >= 0; i--)
			{
				Match m = mc[i];
				Group urlGroup = m.Groups["url"];

				string url = urlGroup.Value;

				// Convert escape sequences into their actual values.
				url = Regex.Replace(url, @"\\([\\\x22\'])", "$1");

				// Translate url.
				url = OnEmbeddedResource(uri, uri, url, null);

				// Escape special CSS characters.
				url = Regex.Replace(url, @"([\\\x22\'])", "\\$1");

				// Replace url.
				css = css.Remove(urlGroup.Index, urlGroup.Length).Insert(urlGroup.Index, url);
			}

			return css;
		}

		// Crawl Javascript
		// javscript - Javascript string to parse, i.e., <script language="javascript">some Javascript code</script>
		// uri - URI of Javascript string being parsed.
		// sourceUri - URI of original HTML source document.
		public string CrawlJavascript(string javascript, Uri uri, Uri sourceUri)
		{
			// Outside strings, characters are copied as they are; at a quote, the string is read
			// up to the matching unescaped quote, decoded, given to the handler and escaped again.
			StringBuilder sb = new StringBuilder();
			int i = 0;

			// Parse through each character in the javascript manually replacing any URLs found in javascript strings.
			while (i < javascript.Length)
			{
				// Get next character.
				char ch = javascript[i++];

				// Look for the start of a Javascript string.
				if (ch == '\'' || ch == '"')
				{
					// Remember what the string is quoted with.
					char quote = ch;
					int start = i - 1;

					StringBuilder str = new StringBuilder();
					// Only the same quote character ends the string, so "it's" keeps its
					// apostrophe.
					while (i < javascript.Length && javascript[i] != quote && javascript[i] != '\n' && javascript[i] != '\r')
					{
						ch = javascript[i++];

						// Process escape characters.
						if (ch == '\\' && i < javascript.Length)
						{
							ch = javascript[i];

							switch (ch)
							{
								case '"': case '\'': case '\\':
									str.Append(javascript[i++]);
									break;
								case 'b':
									str.Append('\b');
									i++;
									break;
								case 'f':
									str.Append('\f');
									i++;
									break;
								case 'n':
									str.Append('\n');
									i++;
									break;
								case 'r':
									str.Append('\r');
									i++;
									break;
								case 't':
									str.Append('\t');
									i++;
									break;
								case 'v':
									str.Append('\v');
									i++;
									break;
								// \0 followed by up to two octal digits is read as an octal
								// character code, e.g. \065 gives 53, which is '5'. With no
								// octal digits, \0 gives the NUL character.
								case '0':
									i++;
									int b = i;
									while (i < javascript.Length && javascript[i] >= '0' && javascript[i] <= '7' && i - b < 2)
									{
										i++;
									}
									if (i > b)
									{
										str.Append(Convert.ToChar(Convert.ToInt32(javascript.Substring(b, i - b), 8)));
									}
									else
									{
										str.Append('\0');
									}
									break;
								case 'x':
									i++;
									int code;
									// Needs two hex digits, e.g. \x41 gives 'A'; otherwise \x is
									// kept as text.
									if (i + 2 <= javascript.Length && Int32.TryParse(javascript.Substring(i, 2), NumberStyles.HexNumber, null, out code))
									{
										str.Append(Convert.ToChar(code));
										i += 2;
									}
									else
									{
										str.Append("\\x");
									}
									break;
								case 'u':
									i++;
									if (i + 4 <= javascript.Length && Int32.TryParse(javascript.Substring(i, 4), NumberStyles.HexNumber, null, out code))
									{
										str.Append(Convert.ToChar(code));
										i += 4;
									}
									else
									{
										str.Append("\\u");
									}
									break;
								default:
									// An unknown escape drops its backslash, e.g. \q gives q.
									str.Append(ch);
									i++;
									break;
							}
						}
						else
						{
							str.Append(ch);
						}
					}

					// A line break or the end of the script before the closing quote means this was
					// not a string, e.g. an apostrophe in a comment, so the text is copied as it is.
					if (i >= javascript.Length || javascript[i] != quote)
					{
						sb.Append(javascript, start, i - start);
						continue;
					}

					// Jump over closing quote.
					if (i < javascript.Length)
					{
						i++;
					}

					// Fire event to allow caller to process javascript string.
					string value = OnJavascriptString(sourceUri, uri, str.ToString());
					value = EscapeJavascriptString(value, quote);
					sb.Append(value);
				}
				else
				{
					sb.Append(ch);
				}
			}

			return sb.ToString();
		}

		private string EscapeJavascriptString(string str, char quote)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(quote);
			foreach (char ch in str)
			{
				if (ch < ' ')
				{
					sb.Append("\\x" + ((int)ch).ToString("X", CultureInfo.InvariantCulture).PadLeft(2, '0'));
				}
				else if (ch > 255)
				{
					sb.Append("\\u" + ((int)ch).ToString("X", CultureInfo.InvariantCulture).PadLeft(4, '0'));
				}
				else
				{
					switch (ch)
					{
						case '\'':
							sb.Append(@"\'");
							break;
						case '\"':
							sb.Append("\\\"");
							break;
						case '\\':
							sb.Append(@"\\");
							break;
						case '\b':
							sb.Append(@"\b");
							break;
						case '\f':
							sb.Append(@"\f");
							break;
						case '\n':
							sb.Append(@"\n");
							break;
						case '\r':
							sb.Append(@"\r");
							break;
						case '\t':
							sb.Append(@"\t");
							break;
						case '\v':
							sb.Append(@"\v");
							break;
						default:
							sb.Append(ch);
							break;
					}
				}
			}
			sb.Append(quote);
			return sb.ToString();
		}

		/// <summary>
		/// Needs a seekable stream: Length sizes the probe and Position is reset to 0 so the whole
		/// content is read again.
		/// </summary>
		public void CrawlStream(Stream stream, Uri uri, string contentType, Stream output)
		{
			// Read beginning of file to find content type
			byte[] bytes = new byte[Math.Min(stream.Length, 4096)];
			stream.Read(bytes, 0, bytes.Length);
			stream.Position = 0;

			// Change content type if needed.
			contentType = DetectContentType(uri.AbsoluteUri, bytes, 0, bytes.Length, contentType);

			// Null becomes empty, so none of the prefix tests below match and the bytes are
			// copied.
			if (contentType == null) { contentType = string.Empty; }

			// Crawl text/html
			if (string.Compare(contentType, 0, "text/html", 0, 9, true, CultureInfo.InvariantCulture) == 0)
			{
				// Find document encoding. Meta tags will be example of Latin-1/Western, Windows-1252.
				string line = System.Text.Encoding.GetEncoding(1252).GetString(bytes);
				// A meta content-type value, e.g. "text/html; charset=utf-8", replaces the content
				// type before HtmlReader.DetectEncoding is called; only the first 4096 bytes are
				// searched.
				Match m = Regex.Match(line, @"<meta.*?http-equiv.*?=.*?content-type.*?content.*?=.*?[""'](?<type>.*?)[""'].*?>", RegexOptions.IgnoreCase);
				if (m.Success)
				{
					string type = m.Groups["type"].Value;
					if (type.Length > 0)
					{
						contentType = type;
					}
				}

				// Read the HTML
				Encoding encoding = HtmlReader.DetectEncoding(stream, contentType);
				// One encoding serves both reading and writing, so the output uses the same
				// encoding as the input.
				StreamReader reader = new StreamReader(stream, encoding);
				string html = reader.ReadToEnd();

				// Crawl html
				html = CrawlHtml(html, uri);

				// Save results
				StreamWriter writer = new StreamWriter(output, encoding);
				writer.Write(html);
				writer.Flush();
			}
			// Crawl text/css
			else if (string.Compare(contentType, 0, "text/css", 0, 8, true, CultureInfo.InvariantCulture) == 0)
			{
				// Read the CSS
				Encoding encoding = HtmlReader.DetectEncoding(stream, contentType);
				StreamReader reader = new StreamReader(stream, encoding);
				string css = reader.ReadToEnd();

				css = CrawlCss(css, uri);

				// Save results
				StreamWriter writer = new StreamWriter(output, encoding);
				writer.Write(css);
				writer.Flush();
			}
			// Crawl application/x-javascript
			else if (string.Compare(contentType, 0, "application/x-javascript", 0, 24, true, CultureInfo.InvariantCulture) == 0)
			{
				// Read the Javascript
				Encoding encoding = HtmlReader.DetectEncoding(stream, contentType);
				StreamReader reader = new StreamReader(stream, encoding);
				string js = reader.ReadToEnd();

				// A stand-alone script uses its own uri both as source and as base.
				js = CrawlJavascript(js, uri, uri);

				// Save results
				StreamWriter writer = new StreamWriter(output, encoding);
				writer.Write(js);
				writer.Flush();
			}
			// Nothing to crawl
			else
			{
				// Any other content is copied unchanged in 4096-byte blocks from position 0.
				byte[] buffer = new byte[4096];
				int count;

				while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, count);
				}
			}
		}

		public static string DetectContentType(string url, byte[] buffer, int index, int count, string contentType)
		{
			// CrawlStream allows for a null result here.
			return InternetSession.FindMimeFromData(url, buffer, index, count, contentType);
		}

		public static string GetSafeFileName(string fileName)
		{
			return GetSafeName(fileName, true);
		}

		public static string GetSafeFolderName(string folderName)
		{
			// Folder names first get the file-name character pass, then the path-character pass,
			// and leading and trailing periods are trimmed.
			return GetSafeName(GetSafeFileName(folderName), false);
		}

		/// <summary>
		/// Builds a regex character class with each invalid character escaped by a backslash, so
		/// characters special to regex count literally; each match becomes "_", e.g. "a:b?.txt"
		/// gives "a_b_.txt".
		/// </summary>
		private static string GetSafeName(string inputName, bool isFile)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append('[');
			char[] invalidChars = isFile ? Path.GetInvalidFileNameChars() : Path.GetInvalidPathChars();
			foreach (char ch in invalidChars)
			{
				sb.Append('\\');
				sb.Append(ch);
			}
			sb.Append(']');
			string outputName = Regex.Replace(inputName, sb.ToString(), "_");

			// Reduce path length to the never-exceed-this MS limit of 256.
			if (outputName != null && outputName.Length > 255)
			{
				// Truncation comes before trimming, so the result can end up shorter than 255.
				outputName = outputName.Substring(0, 255);
			}

			// Trim all trailing periods, which are allowed in Linux but, are not allowed in Windows/Mac.
			outputName = outputName.Trim();
			if (!isFile)
			{
				outputName = outputName.Trim(new char[] { '.' });
			}

			return outputName;
		}

		#region Event Helpers

		/// <summary>
		/// Each helper raises its event only when there are subscribers; with none, the args keep
		/// their input and the private wrappers return it unchanged.
		/// </summary>
		protected void OnEmbeddedResource(ResourceEventArgs e)
		{
			if (EmbeddedResource != null) { EmbeddedResource(this, e); }
		}

		protected void OnLinkedResource(ResourceEventArgs e)
		{
			if (LinkedResource != null) { LinkedResource(this, e); }
		}

		protected void OnPluginElement(ElementEventArgs e)
		{
			if (PluginElement != null) { PluginElement(this, e); }
		}

		protected void OnJavascriptString(StringEventArgs e)
		{
			if (JavascriptString != null) { JavascriptString(this, e); }
		}

		/// <summary>
		/// Builds the args, raises the event, and returns e.Url as the handler left it.
		/// </summary>
		private string OnEmbeddedResource(Uri sourceUri, Uri baseUri, string url, string contentTypeHint)
		{
			ResourceEventArgs e = new ResourceEventArgs(sourceUri, baseUri, url, contentTypeHint);
			OnEmbeddedResource(e);
			return e.Url;
		}

		private string OnLinkedResource(Uri sourceUri, Uri baseUri, string url)
		{
			// Do not crawl about fragmetns within current document.
			if (url.StartsWith("#")) { return url; }

			// See if the desired href goes to the master page by comparing the URLs with any fragments removed.
			Uri uri;
			if (Uri.TryCreate(baseUri, url, out uri) && String.Compare(RemoveFragment(uri).AbsoluteUri, sourceUri.AbsoluteUri, true, CultureInfo.InvariantCulture) == 0)
			{
				return uri.Fragment;
			}

			// Links carry no content type hint.
			ResourceEventArgs e = new ResourceEventArgs(sourceUri, baseUri, url, null);
			OnLinkedResource(e);
			return e.Url;
		}

		private HtmlElement OnPluginElement(Uri sourceUri, Uri baseUri, HtmlElement element)
		{
			ElementEventArgs e = new ElementEventArgs(sourceUri, baseUri, element);
			OnPluginElement(e);
			// The handler may replace the whole element; the returned one is written.
			return e.Element;
		}

		private string OnJavascriptString(Uri sourceUri, Uri baseUri, string s)
		{
			StringEventArgs e = new StringEventArgs(sourceUri, baseUri, s);
			OnJavascriptString(e);
			return e.Value;
		}

		private Uri RemoveFragment(Uri uri)
		{
			if (uri.Fragment.Length > 0)
			{
				string url = uri.AbsoluteUri;
				// Cuts the fragment length off AbsoluteUri, e.g. ...page.htm#top gives
				// ...page.htm.
				url = url.Substring(0, url.Length - uri.Fragment.Length);
				uri = new Uri(url);
			}
			return uri;
		}

		/// <summary>
		/// An attribute with a null Value is written as a bare name. &amp;, &lt; and &gt; are
		/// always encoded, and the quote character in use is encoded. In an unquoted value
		/// (QuoteChar '\0'), a space becomes &amp;#32; so the value stays one token, e.g. a b gives
		/// a&amp;#32;b.
		/// </summary>
		private static string WriteStartElement(string name, HtmlAttributes attributes, bool empty)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append('<');
			sb.Append(name);
			for (int i = 0; i < attributes.Count; i++)
			{
				HtmlAttribute attribute = attributes[i];
				sb.Append(' ');
				sb.Append(attribute.Name);
				if (attribute.Value != null)
				{
					sb.Append('=');
					if (attribute.QuoteChar != '\0')
					{
						sb.Append(attribute.QuoteChar);
					}
					foreach (char ch in attribute.Value)
					{
						switch (ch)
						{
							case '&':
								sb.Append(@"&amp;");
								break;
							case '<':
								sb.Append(@"&lt;");
								break;
							case '>':
								sb.Append(@"&gt;");
								break;
							case '"':
								if (attribute.QuoteChar == '"')
								{
									sb.Append(@"&quot;");
								}
								else
								{
									sb.Append(ch);
								}
								break;
							case '\'':
								if (attribute.QuoteChar == '\'')
								{
									sb.Append(@"&#39;");
								}
								else
								{
									sb.Append(ch);
								}
								break;
							case ' ':
								if (attribute.QuoteChar != '"' && attribute.QuoteChar != '\'')
								{
									sb.Append(@"&#32;");
								}
								else
								{
									sb.Append(ch);
								}
								break;
							default:
								sb.Append(ch);
								break;
						}
					}
					if (attribute.QuoteChar != '\0')
					{
						sb.Append(attribute.QuoteChar);
					}
				}
			}
			if (empty)
			{
				// Empty elements are closed with " /", e.g. <img src=x />.
				sb.Append(@" /");
			}
			sb.Append('>');
			return sb.ToString();
		}

		private static string WriteEndElement(string name)
		{
			return "</" + name + ">";
		}

		/// <summary>
		/// Writes recursively; end tags come only from recorded HtmlEndElement nodes, so an element
		/// with no recorded end tag is written without one.
		/// </summary>
		private static void WriteElement(StringBuilder html, HtmlElement element)
		{
			html.Append(WriteStartElement(element.Name, element.Attributes, element.IsEmpty));
			if (element.Nodes.Count > 0)
			{
				foreach (HtmlNode node in element.Nodes)
				{
					switch (node.NodeType)
					{
						case HtmlNodeType.Element:
							WriteElement(html, (HtmlElement)node);
							break;
						case HtmlNodeType.EndElement:
							html.Append(WriteEndElement(((HtmlEndElement)node).Name));
							break;
						case HtmlNodeType.Text:
							html.Append(((HtmlText)node).Text);
							break;
					}
				}
			}
		}

		#endregion
	}

	#region ResourceEventArgs

	/// <summary>
	/// SourceUri and BaseUri are read-only; handlers change only Url and ContentTypeHint. In
	/// CrawlHtml the source is the crawled document's uri and the base follows any base element.
	/// </summary>
	public class ResourceEventArgs : EventArgs
	{
		private Uri fSourceUri;
		private Uri fBaseUri;
		private string fUrl;
		private string fContentTypeHint;

		public ResourceEventArgs(Uri sourceUri, Uri baseUri, string url, string contentTypeHint)
		{
			fSourceUri = sourceUri;
			fBaseUri = baseUri;
			fUrl = url;
			fContentTypeHint = contentTypeHint;
		}

		public Uri SourceUri
		{
			get { return fSourceUri; }
		}

		public Uri BaseUri
		{
			get { return fBaseUri; }
		}

		public string Url
		{
			get { return fUrl; }
			set { fUrl = value; }
		}

		public string ContentTypeHint
		{
			get { return fContentTypeHint; }
			set { fContentTypeHint = value; }
		}
	}

	#endregion

	#region ElementEventArgs

	/// <summary>
	/// A handler may set Element to a different tree, which Crawler then writes in place of the
	/// original.
	/// </summary>
	public class ElementEventArgs : EventArgs
	{
		private Uri fSourceUri;
		private Uri fBaseUri;
		private HtmlElement fElement;

		public ElementEventArgs(Uri sourceUri, Uri baseUri, HtmlElement element)
		{
			fSourceUri = sourceUri;
			fBaseUri = baseUri;
			fElement = element;
		}

		public Uri SourceUri
		{
			get { return fSourceUri; }
		}

		public Uri BaseUri
		{
			get { return fBaseUri; }
		}

		public HtmlElement Element
		{
			get { return fElement; }
			set { fElement = value; }
		}
	}

	#endregion

	#region HtmlNode

	/// <summary>
	/// NodeType lets WriteElement switch on a node without type tests.
	/// </summary>
	public abstract class HtmlNode
	{
		public abstract HtmlNodeType NodeType { get; }
	}

	#endregion

	#region HtmlElement

	public class HtmlElement : HtmlNode
	{
		private string fName;
		private HtmlAttributes fAttributes;
		private bool fEmpty;
		private List<HtmlNode> fNodes;

		public HtmlElement(string name, HtmlAttributes attributes, bool empty)
		{
			fName = name;
			fAttributes = attributes;
			fEmpty = empty;
			fNodes = new List<HtmlNode>();
		}

		public override HtmlNodeType NodeType
		{
			get { return HtmlNodeType.Element; }
		}

		public string Name
		{
			get { return fName; }
		}

		public HtmlAttributes Attributes
		{
			get { return fAttributes; }
		}

		public List<HtmlNode> Nodes
		{
			get { return fNodes; }
		}

		public bool IsEmpty
		{
			// True only when marked empty and still without children, so an element that gains
			// children is written with a full start tag.
			get { return fEmpty && fNodes.Count == 0; }
		}
	}

	#endregion

	#region HtmlEndElement

	/// <summary>
	/// A recorded end tag inside a plugin subtree, written as it was named.
	/// </summary>
	public class HtmlEndElement : HtmlNode
	{
		private string fName;

		public HtmlEndElement(string name)
		{
			fName = name;
		}

		public override HtmlNodeType NodeType
		{
			get { return HtmlNodeType.EndElement; }
		}

		public string Name
		{
			get { return fName; }
		}
	}

	#endregion

	#region HtmlText

	public class HtmlText : HtmlNode
	{
		private string fText;

		public HtmlText(char c)
		{
			fText = new string(c, 1);
		}

		public HtmlText(string s)
		{
			fText = s;
		}

		public override HtmlNodeType NodeType
		{
			get { return HtmlNodeType.Text; }
		}

		public string Text
		{
			get { return fText; }
			set { fText = value; }
		}
	}

	#endregion

	#region StringEventArgs

	/// <summary>
	/// Value starts as the decoded string; whatever the handler leaves there is escaped and
	/// written.
	/// </summary>
	public class StringEventArgs : EventArgs
	{
		private Uri fSourceUri;
		private Uri fBaseUri;
		private string fValue;

		public StringEventArgs(Uri sourceUri, Uri baseUri, string s)
		{
			fSourceUri = sourceUri;
			fBaseUri = baseUri;
			fValue = s;
		}

		public Uri SourceUri
		{
			get { return fSourceUri; }
		}

		public Uri BaseUri
		{
			get { return fBaseUri; }
		}

		public string Value
		{
			get { return fValue; }
			set { fValue = value; }
		}
	}

	#endregion
}
