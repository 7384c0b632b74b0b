/*
 * Keeps compiled templates by name and locks every access; Add replaces any existing entry, and
 * the indexer returns null for an unknown name.
 */
using System.Collections;

namespace Garviria.OnCourse.Web {
	internal class AspCache {
		private Hashtable fList;

		public AspCache() {
			fList = new Hashtable();
		}

		public AspScript this[string name] {
			get {
				lock (fList) {
					return fList[name] as AspScript;
				}
			}
		}

		public void Add(string name, AspScript script) {
			lock (fList) {
				fList.Remove(name);
				fList.Add(name, script);
			}
		}

		public void Remove(string name) {
			lock (fList) {
				fList.Remove(name);
			}
		}
	}
}
