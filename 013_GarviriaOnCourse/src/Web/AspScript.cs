/*
 * Turns the results of preprocessing and compiling one template into a request handler. The
 * constructor checks that both steps succeeded, finds the generated type by its full name, and
 * requires it to derive from AspPage and have a public parameterless constructor. It also records
 * which Page_ methods match the type's events. Each request then builds a fresh page, wires those
 * methods to its events and runs it; if any step failed, the request instead gets an HTML table
 * listing template, C# and type errors.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace Garviria.OnCourse.Web {
	internal class AspScript : ILocalHttpHandler {
		private enum State {
			Html,
			Escape,
			Render,
			Expression,
			DeclCode,
			Directive,
			Attr,
			Assign,
			Value,
			Script,
			Comment,
		}

		/// <summary>
		/// Pairs an event of the page type with the method to attach to it on every new instance.
		/// </summary>
		private class Wire {
			public readonly EventInfo EventInfo;
			public readonly MethodInfo MethodInfo;

			public Wire(EventInfo eventInfo, MethodInfo methodInfo) {
				EventInfo = eventInfo;
				MethodInfo = methodInfo;
			}
		}

		/// <summary>
		/// Stays null whenever any error was recorded, which is what sends ProcessRequest to the
		/// error table.
		/// </summary>
		private ConstructorInfo fConstructor = null;
		private CompilerErrorCollection fAspErrors;
		private CompilerErrorCollection fCsharpErrors;
		private CompilerErrorCollection fOtherErrors;
		private ArrayList fWires;

		public AspScript(AspPreprocessorResults aspResults, CompilerResults csharpResults) {
			fAspErrors = aspResults.Errors;
			fCsharpErrors = csharpResults.Errors;
			fOtherErrors = new CompilerErrorCollection();
			fWires = new ArrayList();

			if (!aspResults.Errors.HasErrors && !csharpResults.Errors.HasErrors) {
				Type type = csharpResults.CompiledAssembly.GetType(aspResults.FullName);
				if (type != null) {
					if (type.IsSubclassOf(typeof(AspPage))) {
						fConstructor = type.GetConstructor(new Type[0]);
						if (fConstructor != null) {
							EventInfo[] eventInfos = type.GetEvents();
							foreach (EventInfo eventInfo in eventInfos) {
								// For an event named Load this looks for a public or non-public
								// instance method named Page_Load.
								string methodName = "Page_" + eventInfo.Name;
								Type eventHandlerType = eventInfo.EventHandlerType;

								MethodInfo method = type.GetMethod(
									methodName, BindingFlags.Instance |
									BindingFlags.Public | BindingFlags.NonPublic);

								if (method != null) {
									ParameterInfo[] methodParameters = method.GetParameters();
									MethodInfo invoke = eventHandlerType.GetMethod("Invoke");
									ParameterInfo[] eventParameters = invoke.GetParameters();
									// A method is wired only if it has as many parameters as the
									// delegate's Invoke and every parameter type is identical;
									// e.g. Page_Load(object sender, EventArgs e) matches
									// EventHandler, while Page_Load() is skipped without an error.
									if (methodParameters.Length == eventParameters.Length) {
										bool compatible = false;
										for (int i = 0; i < methodParameters.Length; i++) {
											if (methodParameters[i].ParameterType !=
												eventParameters[i].ParameterType) {
												compatible = true;
												break;
											}
										}
										if (!compatible) {
											fWires.Add(new Wire(eventInfo, method));
										}
									}
								}
							}
						}
						else {
							fOtherErrors.Add(new CompilerError("", 0, 0, "",
								string.Format(CultureInfo.InvariantCulture,
								"Type '{0}' does not have an empty constructor",
								type.FullName)));
						}
					}
					else {
						fOtherErrors.Add(new CompilerError("", 0, 0, "",
							string.Format(CultureInfo.InvariantCulture,
							"Type '{0}' does not inherit from '{1}'",
							type.FullName, typeof(AspPage).FullName)));
					}
				}
				else {
					fOtherErrors.Add(new CompilerError("", 0, 0, "",
						string.Format(CultureInfo.InvariantCulture,
						"Type '{0}' not found", aspResults.FullName)));
				}
			}
		}

		public void ProcessRequest(LocalHttpContext context) {
			I18N.SetThreadCulture();
			
			if (fConstructor != null) {
				// A new instance per request keeps page fields from carrying over between
				// requests; using disposes the Component when rendering ends, even on an
				// exception.
				using (AspPage page = fConstructor.Invoke(new object[0]) as AspPage) {
					foreach (Wire wire in fWires) {
						// Each delegate is bound to this instance, because the recorded MethodInfo
						// is not tied to any object.
						wire.EventInfo.AddEventHandler(
							page,
							Delegate.CreateDelegate(wire.EventInfo.EventHandlerType,
							page, wire.MethodInfo));
					}
					page.ProcessRequest(context);
				}
			}
			else {
				LocalHttpResponse response = context.Response;
				response.Write("<html><body>");
				response.Write("<b>Errors In Script</b><br><br>");
				response.Write("<table width=\"100%\" cellspacing=0 cellpadding=2 border=1>");
				response.Write("<tr style=\"font: bold\"><td>Error</td><td>File</td><td>Line</td></tr>");
				foreach (object error in fAspErrors) {
					CompilerError e = error as CompilerError;
					response.Write(string.Format(
						CultureInfo.InvariantCulture,
						"<tr valign=\"top\"><td>{0}</td><td>{1}</td><td>{2}</td></tr>",
						e.ErrorText, e.FileName, e.Line));
				}
				
				foreach (object error in fCsharpErrors) {
					CompilerError e = error as CompilerError;
					response.Write(string.Format(
						CultureInfo.InvariantCulture,
						"<tr valign=\"top\"><td>{0}</td><td>{1}</td><td>{2}</td></tr>",
						e.ErrorText, e.FileName, e.Line));
				}

				foreach (object error in fOtherErrors) {
					CompilerError e = error as CompilerError;
					response.Write(string.Format(
						CultureInfo.InvariantCulture,
						"<tr valign=\"top\"><td>{0}</td><td>{1}</td><td>{2}</td></tr>",
						e.ErrorText, e.FileName, e.Line));
				}
				response.Write("</table>");
				response.Write("</body></html>");
			}
		}
	}
}
