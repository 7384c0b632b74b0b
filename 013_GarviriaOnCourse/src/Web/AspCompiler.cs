/*
 * Converts a page template into C# source and compiles it in memory. Preprocess scans the template
 * line by line with a state machine. Literal markup becomes Response.Write calls in Render, <% %>
 * code and <%= %> expressions go into Render, runat=server script blocks go into the class body,
 * <%@ %> directives are applied, and <!-- #include --> files are expanded recursively. The public
 * Preprocess must set up the shared builders and results before the private overload runs. Every
 * template line is preceded by a #line directive, so compiler errors point back to the template
 * file and line.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Garviria.OnCourse.Web {
	internal class AspCompiler {
		/// <summary>
		/// The current state carries over from one line to the next, so a code block or directive
		/// may span several lines.
		/// </summary>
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
			Include
		}

		private IAspStreamer fStreamer;
		private string fFullName;

		/// <summary>
		/// Collects referenced assemblies and errors during scanning; the public Preprocess fills
		/// in the name and source at the end.
		/// </summary>
		private AspPreprocessorResults fResults;
		/// <summary>
		/// Base class of the generated page: AspPage unless a page directive sets inherits.
		/// </summary>
		private string fInherits;
		private StringBuilder fRenderCode;
		private StringBuilder fDeclCode;
		private StringCollection fImports;

		public AspCompiler() {
		}

		public AspPreprocessorResults Preprocess(IAspStreamer streamer, string path, string fullName) {
			fStreamer = streamer;
			fFullName = fullName;
			fResults = new AspPreprocessorResults();
			// All builders are reset on each call, so one compiler can process several templates
			// in turn.
			fInherits = typeof(AspPage).FullName;
			fRenderCode = new StringBuilder();
			fDeclCode = new StringBuilder();
			fImports = new StringCollection();

			Preprocess(path);

			string ns = string.Empty;
			string tn = fullName;
			// Splits at the last dot: "A.B.Page" gives namespace "A.B" and class "Page"; a name
			// with no dot gives a class in the global namespace.
			int n = fullName.LastIndexOf('.');
			if (n >= 0) {
				ns = fullName.Substring(0, n);
				tn = fullName.Substring(n + 1);
			}

			StringBuilder script = new StringBuilder();
			// #line default before the fixed parts makes errors there refer to the generated
			// source rather than the last template line.
			script.Append("#line default\n");
			script.Append("using System;\n");
			foreach (string import in fImports) {
				script.AppendFormat("using {0};\n", import);
			}
			if (ns.Length > 0) {
				script.AppendFormat("namespace {0}\n", ns);
				script.Append("{\n");
			}
			script.AppendFormat("public class {0} : {1}\n", tn, fInherits);
			script.Append("{\n");
			// The generated constructor is public and parameterless, which AspScript requires to
			// create pages.
			script.AppendFormat("public {0}()\n", tn);
			script.Append("{\n");
			script.Append("}\n");
			// Declaration code goes inside the class, so its fields and methods, such as Page_
			// event handlers, are members usable from Render.
			script.Append(fDeclCode.ToString());
			script.Append('\n');
			script.Append("#line default\n");
			script.Append("protected override void Render()\n");
			script.Append("{\n");
			script.Append(fRenderCode.ToString());
			script.Append('\n');
			script.Append("#line default\n");
			script.Append("}\n");
			script.Append("}\n");
			if (ns.Length > 0) {
				script.Append("}\n");
			}

			fResults.FullName = fullName;
			fResults.CompiledScript = script.ToString();
			return fResults;
		}

		private void Preprocess(string path) {
			using (Stream stream = fStreamer.Open(path)) {
				string name = null;
				string attr = null;
				string value = null;
				StringBuilder script = null;
				string includePath = null;
				StreamReader reader = new StreamReader(stream, Encoding.UTF8);
				State state = State.Html;
				int lineNumber = 1;
				string line;
				while ((line = reader.ReadLine()) != null) {
					// Both builders get the same #line for every line and a newline after it, so
					// code from any line compiles with this file's line number.
					fRenderCode.Append(string.Format(CultureInfo.InvariantCulture,
						"#line {0} \"{1}\"\n", lineNumber, path));
					fDeclCode.Append(string.Format(CultureInfo.InvariantCulture,
						"#line {0} \"{1}\"\n", lineNumber, path));
					// Each case advances i and may change state; the loop ends when the line is
					// used up, and the state is kept for the next line.
					for (int i = 0; i < line.Length || state == State.Include; ) {
						switch (state) {
						case State.Html:
							{
								// Html: emits the text up to the next "<%", "<script" or include
								// comment as one Response.Write; any other '<' stays part of the
								// text, e.g. "<p><%=" writes "<p>" and moves to Escape.
								int firstIndex = i;
								int lastIndex = firstIndex;
								while (i < line.Length) {
									i = line.IndexOf('<', i);
									if (i < 0) {
										i = line.Length;
										lastIndex = i;
										break;
									}
									lastIndex = i;
									i++;
									if (i < line.Length && line[i] == '%') {
										i++;
										state = State.Escape;
										break;
									}
									else if (string.Compare(line, i, "script", 0, 6, true,
										CultureInfo.InvariantCulture) == 0) {
										script = new StringBuilder();
										script.Append('<');
										script.Append(line, i, 6);
										i += 6;
										state = State.Script;
										break;
									}
									else if (string.Compare(line, i, "!--", 0, 3, false,
										CultureInfo.InvariantCulture) == 0) {
										i += 3;
										while (i < line.Length && char.IsWhiteSpace(line[i])) {
											i++;
										}
										if (string.Compare(line, i, "#include", 0, 8, true,
											CultureInfo.InvariantCulture) == 0) {
											i+=8;
											while (i < line.Length && char.IsWhiteSpace(line[i])) {
												i++;
											}
											if (i < line.Length && line[i] == '"') {
												i++;
												StringBuilder sb = new StringBuilder();
												while (i < line.Length && line[i] != '"') {
													sb.Append(line[i++]);
												}
												includePath = sb.ToString();
												if (i < line.Length && line[i] == '"') {
													i++;
													while (i < line.Length && char.IsWhiteSpace(line[i])) {
														i++;
													}
													if (string.Compare(line, i, "-->", 0, 3) == 0) {
														i+=3;
														state = State.Include;
														break;
													}
													else {
														fResults.Errors.Add(new CompilerError(
															path, lineNumber, i, "", "'-->' expected"));
													}
												}
												else {
													fResults.Errors.Add(new CompilerError(
														path, lineNumber, i, "", "'\"' expected"));
												}
											}
											else {
												fResults.Errors.Add(new CompilerError(
													path, lineNumber, i, "", "'\"' expected"));
											}
										}
									}
									lastIndex = i;
								}
								if (lastIndex > firstIndex) {
									String s = line.Substring(firstIndex, lastIndex - firstIndex);
									// Escapes for a C# string literal, backslashes first so the
									// backslashes added before quotes are not doubled; e.g. a"b\c
									// becomes a\"b\\c. The lost line break is restored only when
									// the text runs to the end of the line.
									s = s.Replace("\\", "\\\\");
									s = s.Replace("\"", "\\\"");
									if (lastIndex == line.Length) {
										s += "\\n";
									}
									fRenderCode.AppendFormat(
										"Response.Write(\"{0}\");", s);
								}
								break;
							}
						// Escape: the character after "<%" picks the block: '=' expression, '@'
						// directive, "--" comment, anything else plain code.
						case State.Escape:
							if (i < line.Length && line[i] == '=') {
								i++;
								state = State.Expression;
								// "<%= n + 1 %>" becomes Response.Write(( n + 1 ).ToString()); and
								// the closing part is added only once "%>" is found, so an
								// expression may run over several lines.
								fRenderCode.Append("Response.Write((");
							}
							else if (i < line.Length && line[i] == '@') {
								i++;
								state = State.Directive;
							}
							else if (i + 1 < line.Length &&
								line[i] == '-' && line[i + 1] == '-') {
								i += 2;
								state = State.Comment;
							}
							else {
								state = State.Render;
							}
							break;
						case State.Expression:
							{
								int firstIndex = i;
								int lastIndex = firstIndex;
								i = line.IndexOf("%>", i);
								if (i >= 0) {
									lastIndex = i;
									i += 2;
									state = State.Html;
								}
								else {
									i = line.Length;
									lastIndex = i;
								}
								
								fRenderCode.Append(line.Substring(firstIndex, lastIndex - firstIndex));
								if (state != State.Expression) {
									fRenderCode.Append(").ToString());");
								}
								break;
							}
						case State.Render:
							{
								int firstIndex = i;
								int lastIndex = firstIndex;
								i = line.IndexOf("%>", i);
								if (i >= 0) {
									lastIndex = i;
									i += 2;
									state = State.Html;
								}
								else {
									i = line.Length;
									lastIndex = i;
								}
								
								fRenderCode.Append(line.Substring(firstIndex, lastIndex - firstIndex));
								break;
							}
						// Directive: the letters after "<%@" are the name, compared
						// case-insensitively; a line ending in whitespace leaves the state waiting
						// for the next line.
						case State.Directive:
							{
								while (i < line.Length && char.IsWhiteSpace(line[i])) {
									i++;
								}
								if (i == line.Length) {
									break;
								}
								StringBuilder sb = new StringBuilder();
								while (i < line.Length && char.IsLetter(line[i])) {
									sb.Append(line[i++]);
								}
								name = sb.ToString().ToLower(CultureInfo.InvariantCulture);
								switch (name) {
								case "assembly":
								case "import":
								case "page":
									state = State.Attr;
									break;
								default:
									fResults.Errors.Add(new CompilerError(path, lineNumber,
										i - name.Length, "", string.Format(
										CultureInfo.InvariantCulture, "Invalid directive '{0}'",
										name)));
									// After an unknown directive, scanning returns to Html, so the
									// rest of its text is treated as markup.
									state = State.Html;
									break;
								}
								break;
							}
						case State.Attr:
							{
								while (i < line.Length && char.IsWhiteSpace(line[i])) {
									i++;
								}
								if (i == line.Length) {
									break;
								}
								if (i + 1 < line.Length && line[i] == '%' && line[i + 1] == '>') {
									i += 2;
									state = State.Html;
								}
								else {
									StringBuilder sb = new StringBuilder();
									while (i < line.Length && char.IsLetter(line[i])) {
										sb.Append(line[i++]);
									}
									attr = sb.ToString().ToLower(CultureInfo.InvariantCulture);
									state = State.Assign;
								}
								break;
							}
						case State.Assign:
							{
								while (i < line.Length && char.IsWhiteSpace(line[i])) {
									i++;
								}
								if (i == line.Length) {
									break;
								}
								// A missing '=' is reported but the value is still read, so one
								// mistake does not stop parsing.
								if (line[i] != '=') {
									fResults.Errors.Add(new CompilerError(path, lineNumber,
										i - 1, "", "'=' expected"));
								}
								else {
									i++;
								}
								state = State.Value;
								break;
							}
						case State.Value:
							{
								while (i < line.Length && char.IsWhiteSpace(line[i])) {
									i++;
								}
								if (i == line.Length) {
									break;
								}
								// Value: a missing opening or closing quote is reported, and an
								// unclosed value takes the rest of the line.
								if (line[i] != '"') {
									fResults.Errors.Add(new CompilerError(path, lineNumber,
										i - 1, "", "'\"' expected"));
								}
								else {
									i++;
								}
								StringBuilder sb = new StringBuilder();
								while (i < line.Length && line[i] != '"') {
									sb.Append(line[i++]);
								}
								value = sb.ToString();
								if (i == line.Length) {
									fResults.Errors.Add(new CompilerError(path, lineNumber,
										i - 1, "", "'\"' expected"));
								}
								else {
									i++;
								}
								// The assembly src attribute adds a reference for Compile, import
								// namespace adds a using, page language must be C# in any case,
								// and page inherits replaces the base class; anything else is an
								// error. Scanning then returns to Attr for the next attribute or
								// "%>".
								switch (name) {
								case "assembly":
									switch (attr) {
									case "src":
										fResults.ReferencedAssemblies.Add(value);
										break;
									default:
										fResults.Errors.Add(new CompilerError(path, lineNumber, i, "",
											string.Format(CultureInfo.InvariantCulture,
											"Invalid attribute '{0}' for directive '{1}'",
											attr, name)));
										break;
									}
									break;
								case "import":
									switch (attr) {
									case "namespace":
										fImports.Add(value);
										break;
									default:
										fResults.Errors.Add(new CompilerError(path, lineNumber, i, "",
											string.Format(CultureInfo.InvariantCulture,
											"Invalid attribute '{0}' for directive '{1}'",
											attr, name)));
										break;
									}
									break;
								case "page":
									switch (attr) {
									case "language":
										if (string.Compare(value, "C#", true,
											CultureInfo.InvariantCulture) != 0) {
											fResults.Errors.Add(new CompilerError(path, lineNumber, i, "",
												"C# is the only language supported."));
										}
										break;
									case "inherits":
										fInherits = value;
										break;
									default:
										fResults.Errors.Add(new CompilerError(path, lineNumber, i, "",
											string.Format(CultureInfo.InvariantCulture,
											"Invalid attribute '{0}' for directive '{1}'",
											attr, name)));
										break;
									}
									break;
								}
								state = State.Attr;
								break;
							}
						// Script: collects the opening tag up to '>'. With runat=server, as in
						// <script runat="server">, the contents become class members; otherwise
						// the tag is written out as literal markup.
						case State.Script:
							{
								while (i < line.Length && line[i] != '>') {
									script.Append(line[i++]);
								}
								if (i == line.Length) {
									break;
								}
								script.Append('>');
								i++;
								Match match = Regex.Match(script.ToString(),
									"runat.*?\\=[\\s\\\"]*server[\\s\\\"]*",
									RegexOptions.IgnoreCase);
								if (match.Success) {
									state = State.DeclCode;
								}
								else {
									String s = script.ToString();
									s = s.Replace("\\", "\\\\");
									s = s.Replace("\"", "\\\"");
									if (i == line.Length) {
										s += "\\n";
									}
									fRenderCode.AppendFormat(
										"Response.Write(\"{0}\");", s);
									state = State.Html;
								}
								break;
							}
						case State.DeclCode:
							{
								int firstIndex = i;
								int lastIndex = firstIndex;
								// The search is case-sensitive, so only a lowercase "</script>"
								// ends declaration code, and the closing tag itself is dropped.
								i = line.IndexOf("</script>", i);
								if (i >= 0) {
									lastIndex = i;
									i += 9;
									state = State.Html;
								}
								else {
									i = line.Length;
									lastIndex = i;
								}
								fDeclCode.Append(line.Substring(firstIndex, lastIndex - firstIndex));
								break;
							}
						case State.Comment:
							{
								i = line.IndexOf("--%>", i);
								if (i >= 0) {
									i += 4;
									state = State.Html;
								}
								else {
									i = line.Length;
								}
								break;
							}
						case State.Include:
							// A path not starting with a backslash is relative to the including
							// file's directory; e.g. "parts\head.inc" in "pages\index.asp" becomes
							// "pages\parts\head.inc". The nested call adds its own #line lines,
							// and the outer file's next line gets its own again.
							if (includePath.Length > 0 && includePath[0] != '\\') {
								includePath = Path.Combine(Path.GetDirectoryName(path), includePath);
							}
							if (fStreamer.Exists(includePath)) {
								Preprocess(includePath);
							}
							else {
								fResults.Errors.Add(new CompilerError(path, lineNumber, i, "",
									string.Format(CultureInfo.InvariantCulture,
									"Include file \"{0}\" not found", includePath)));
							}
							state = State.Html;
							break;
						}
					}
					fRenderCode.Append("\n");
					fDeclCode.Append("\n");
					lineNumber++;
				}
			}
		}

		/// <summary>
		/// Compiles the source into an in-memory library. It references System.dll, the assembly
		/// holding AspPage so pages can derive from it, the caller's list (null allowed) and any
		/// assembly directives.
		/// </summary>
		public CompilerResults Compile(AspPreprocessorResults script, string[] referencedAssemblies) {
			CompilerParameters parameters = new CompilerParameters();
			parameters.GenerateInMemory = true;
			parameters.GenerateExecutable = false;
			parameters.ReferencedAssemblies.Add("System.dll");
			parameters.ReferencedAssemblies.Add(typeof(AspScript).Assembly.Location);
			if (referencedAssemblies != null) {
				parameters.ReferencedAssemblies.AddRange(referencedAssemblies);
			}
			foreach (string assemblyName in script.ReferencedAssemblies) {
				parameters.ReferencedAssemblies.Add(assemblyName);
			}
			// /lib points at the entry application's folder, so bare assembly names in directives
			// resolve there as well.
			string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			parameters.CompilerOptions = "/lib:\"" + path + "\"";

			Microsoft.CSharp.CSharpCodeProvider cscp = new Microsoft.CSharp.CSharpCodeProvider();
			return cscp.CompileAssemblyFromSource(parameters, new string[]{script.CompiledScript});
		}
	}
}
