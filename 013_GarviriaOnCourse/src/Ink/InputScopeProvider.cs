/*
 * Lets a dialog tell the pen input panel what kind of text a box takes (digits, a number ...), so
 * handwriting there is read as that kind. It keeps one input scope per control; no input panel
 * reads it on a system without handwriting recognition.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Garviria.OnCourse.Ink
{
	[ProvideProperty("InputScope", typeof(Control))]
	public class InputScopeProvider : Component, IExtenderProvider
	{
		private Hashtable fScopes = new Hashtable();

		public InputScopeProvider()
		{
		}

		public InputScopeProvider(IContainer container)
		{
			container.Add(this);
		}

		public bool CanExtend(object extendee)
		{
			return extendee is Control;
		}

		public InputScope GetInputScope(Control control)
		{
			return fScopes.ContainsKey(control) ? (InputScope)fScopes[control] : InputScope.Default;
		}

		public void SetInputScope(Control control, InputScope scope)
		{
			fScopes[control] = scope;
		}
	}
}
