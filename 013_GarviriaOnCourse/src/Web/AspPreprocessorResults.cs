/*
 * Carries one template's preprocessing output: the generated class's full name and C# source, the
 * assemblies named by assembly directives, and the errors found while scanning. The collections
 * start empty and are only added to, and the name and source stay null until Preprocess finishes.
 */
using System.CodeDom.Compiler;
using System.Collections.Specialized;

namespace Garviria.OnCourse.Web {
	internal class AspPreprocessorResults {
		private string fFullName;
		private string fCompiledScript;
		private StringCollection fReferencedAssemblies;
		private CompilerErrorCollection fErrors;
		
		public AspPreprocessorResults() {
			fReferencedAssemblies = new StringCollection();
			fErrors = new CompilerErrorCollection();
		}

		public string FullName {
			get { return fFullName; }
			set { fFullName = value; }
		}

		public string CompiledScript {
			get { return fCompiledScript; }
			set { fCompiledScript = value; }
		}

		public StringCollection ReferencedAssemblies {
			get { return fReferencedAssemblies; }
		}

		public CompilerErrorCollection Errors {
			get { return fErrors; }
		}
	}
}
