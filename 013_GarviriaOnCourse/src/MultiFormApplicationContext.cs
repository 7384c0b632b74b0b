/*
 * Application context that keeps several main windows of one Form type open and ends the message
 * loop when the last one closes. The first instance becomes the static Instance. Every form it
 * creates reports its activation, which LastActiveForm reads. All shared state is guarded by
 * locking fForms.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

namespace Garviria.OnCourse
{
	public class MultiFormApplicationContext : ApplicationContext
	{
		private List<Form> fForms = new List<Form>();
		private Type fFormType = null;
		private Form fLastActiveForm = null;
		private static MultiFormApplicationContext sContext = null;

		public MultiFormApplicationContext(Type formType)
		{
			if (sContext == null)
			{
				sContext = this;
			}
			if (!formType.IsSubclassOf(typeof(Form)))
			{
				throw new ArgumentException("formType must inherit from System.Windows.Forms.Form", "formType");
			}
			fFormType = formType;
		}

		public void AddFrame()
		{
			AddFrame(new System.Collections.ArrayList());
		}

		public void AddFrame(System.Collections.ArrayList args)
		{
			AddFrame((string[])(args.ToArray(typeof(string))));
		}

		public void AddFrame(string[] args)
		{
			lock (fForms)
			{
				// The form type needs a public parameterless constructor; after the form is shown,
				// its public ProcessCommandLine(string[]) method, if the type has one, receives
				// the arguments.
				Form newForm = (Form)Activator.CreateInstance(fFormType);
				newForm.FormClosed += Form_FormClosed;
				newForm.Activated += Form_Activated;
				fForms.Add(newForm);

				newForm.Show();
				// The first form counts as active before any Activated event arrives.
				if (fLastActiveForm == null)
				{
					fLastActiveForm = newForm;
				}
				MethodInfo method = fFormType.GetMethod("ProcessCommandLine",
					new Type[] { typeof(string[]) });
				if (method != null)
				{
					method.Invoke(newForm, new object[] { args });
				}
			}
		}

		public static Form LastActiveForm
		{
			get
			{
				if (sContext != null)
				{
					lock (sContext.fForms)
					{
						return sContext.fLastActiveForm;
					}
				}
				return null;
			}
		}

		public static MultiFormApplicationContext Instance
		{
			get
			{
				return sContext;
			}
		}

		private void Form_Activated(object sender, EventArgs e)
		{
			lock (fForms)
			{
				fLastActiveForm = sender as Form;
			}
		}

		private void Form_FormClosed(object sender, FormClosedEventArgs e)
		{
			lock (fForms)
			{
				Form form = sender as Form;
				form.Activated -= Form_Activated;
				fForms.Remove(form);
				if (fForms.Count == 0)
				{
					ExitThread();
					fLastActiveForm = null;
				}
				else if (fLastActiveForm == form)
				{
					// Activating the newest remaining form raises Activated, which resets
					// fLastActiveForm.
					fForms[fForms.Count - 1].Activate();
				}
			}
		}
	}
}
