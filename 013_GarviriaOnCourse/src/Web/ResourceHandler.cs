/*
 * Serves files embedded in the program's assembly for the local web handler by turning each
 * request path into a manifest resource name. Ordinary resources are streamed back with a content
 * type taken from the registry. Pages ending in .aspx are preprocessed and compiled on first
 * request, then stored in the shared AspCache under their resource name, so later requests reuse
 * the compiled script. The handler also acts as the IAspStreamer passed to the compiler, and its
 * Exists and Open use the same path-to-name mapping.
 */
using System;
using System.Net;
using System.Globalization;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.CodeDom.Compiler;

namespace Garviria.OnCourse.Web
{
	/// <summary>
	/// Summary description for ResourceHandler.
	/// </summary>
	internal class ResourceHandler : ILocalHttpHandler, IAspStreamer
	{
		private Assembly fAssembly;
		private string fNameSpace;
		private AspCache fAspCache;

		public ResourceHandler(Assembly assembly, string nameSpace, AspCache aspCache)
		{
			fAssembly = assembly;
			// Leading and trailing dots are trimmed so that GetResName can join the namespace and
			// the path with exactly one dot.
			fNameSpace = nameSpace.Trim(new char[] {'.'});
			fAspCache = aspCache;
		}

		public void ProcessRequest(LocalHttpContext context)
		{
			LocalHttpRequest request = context.Request;
			LocalHttpResponse response = context.Response;
			try
			{
				if (request.HttpMethod == "GET" || request.HttpMethod == "POST") 
				{
					string path = request.LocalPath;
					path = path.Replace('/','\\');
					string ext = Path.GetExtension(path);
					string resName = GetResName(path);

					//look in the assembly resources
					if (fAssembly.GetManifestResourceInfo(resName) != null)
					{
						//ASP?
						if (string.Compare(ext,".aspx",true,CultureInfo.InvariantCulture) == 0) 
						{
							//lookup the assembly compile it
							AspScript aspScript = fAspCache[resName];
							if (aspScript == null)
							{
								// Removes the five characters of ".aspx". For example,
								// "Garviria.OnCourse.Web.index.aspx" becomes the class name
								// "Garviria.OnCourse.Web.index".
								string className = resName.Substring( 0, resName.Length-5 );
								AspCompiler analyzer = new AspCompiler();
								// The handler passes itself as the IAspStreamer, so the page
								// source is read through Exists and Open.
								AspPreprocessorResults preprocResults = analyzer.Preprocess(this, path, className);
								// The resource assembly's file location is the only extra
								// reference given to the compile step.
								CompilerResults compilerResults = analyzer.Compile(preprocResults, new string[] {fAssembly.Location});
								aspScript = new AspScript(preprocResults,compilerResults); 
								fAspCache.Add(resName,aspScript);
							}

							//run ASP!
							aspScript.ProcessRequest(context);
						} 
						else 
						{
							using (Stream stream = fAssembly.GetManifestResourceStream(resName))
							{
								if (stream != null)
								{
									// Looks up the extension under HKEY_CLASSES_ROOT and reads its
									// "Content Type" value. For an unregistered extension,
									// ContentType is left unset.
									RegistryKey rk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext);
									if (rk != null)
									{
										response.ContentType = rk.GetValue("Content Type",string.Empty) as string;
										rk.Close();
									}
									// Content-Length is the full resource size, even though the
									// copy loop below stops early if the client disconnects.
									response.AddHeader("Content-Length",stream.Length.ToString(CultureInfo.InvariantCulture));
									byte[] buffer = new byte[4096];
									int numBytes = 0;
									while(response.IsClientConnected && (numBytes = stream.Read(buffer,0,buffer.Length)) > 0) 
									{
										response.BinaryWrite(buffer,0,numBytes);
									}
								}
								else
								{
									response.SendError(HttpStatusCode.NotFound,"Not Found");
								}//stream
							}//using
						}//not aspx
					}
					else
					{
						response.SendError(HttpStatusCode.NotFound,"Not Found");
					}//resource found
				}
				else
				{
					// Any method other than GET or POST gets a 501 response without looking up a
					// resource.
					response.SendError(HttpStatusCode.NotImplemented,"Not Implemented");
				}
			} 
			catch (Exception e) 
			{
				// Every failure, including a failed page compile, ends as a 500 response. Only the
				// message is written to the debug output.
				Debug.WriteLine(string.Format(CultureInfo.InvariantCulture,"Error processing ResourceHandler request: {0}",e.Message));
				response.SendError(HttpStatusCode.InternalServerError,"Internal Server Error");
			} 
		}

		public bool Exists(string path)
		{
			return (fAssembly.GetManifestResourceInfo(GetResName(path))!=null);
		}

		public Stream Open(string path)
		{
			return fAssembly.GetManifestResourceStream(GetResName(path));
		}

		private string GetResName(string path)
		{
			//clean up the path
			path = path.Replace('/','\\');
			// For example, with namespace "Garviria.OnCourse.Web", "/images/logo.gif" becomes
			// "\images\logo.gif", then ".images.logo.gif", then "images.logo.gif", and finally
			// "Garviria.OnCourse.Web.images.logo.gif".
			path = path.Replace('\\','.');
			path = path.Trim(new char[]{'.'});
			if (fNameSpace != null && fNameSpace.Length > 0)
			{
				path = fNameSpace + '.' + path;
			}
			return path;
		}
	}
}
