namespace NordeRixSuiteForms.AxViewCtl{internal interface IAxViewCtlHostParent{void HandleTransparentPanelDrop(string[] entryIds);}public delegate void ViewCtlEvents_BeforeViewSwitchEventHandler(object sender,ViewCtlEvents_BeforeViewSwitchEvent e);}
/*
 * Hosts the Outlook View Control (OLXLib.ViewCtl) on a page the way the ActiveX wrapper did: it
 * creates the control, docks it, and passes the folder, view, view XML, selection and the item
 * commands through to it. The control's BeforeViewSwitch is raised again as this wrapper's, and a
 * handler can cancel the switch.
 */
namespace NordeRixSuiteForms.AxViewCtl
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class ViewCtlEvents_BeforeViewSwitchEvent
	{
		public object newView;
		public bool cancel;

		public ViewCtlEvents_BeforeViewSwitchEvent(object newView, bool cancel)
		{
			this.newView = newView;
			this.cancel = cancel;
		}
	}

	public class AxViewCtlHost : Control, ISupportInitialize
	{
		private OLXLib.ViewCtl ocx;
		private AxHost.State ocxState;

		public event ViewCtlEvents_BeforeViewSwitchEventHandler BeforeViewSwitch;

		public AxViewCtlHost()
		{
			ocx = new OLXLib.ViewCtl();
			ocx.Dock = DockStyle.Fill;
			ocx.PreviewKeyDown += new PreviewKeyDownEventHandler(Ocx_PreviewKeyDown);
			ocx.BeforeViewSwitch += new OLXLib.ViewCtlEvents_BeforeViewSwitchEventHandler(Ocx_BeforeViewSwitch);
			Controls.Add(ocx);
		}

		public AxHost.State OcxState
		{
			get { return ocxState; }
			set { ocxState = value; }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		/// <summary>
		/// The folder path shown, "" for none.
		/// </summary>
		public object Folder
		{
			get { return ocx.Folder; }
			set { ocx.Folder = (string)value; }
		}

		/// <summary>
		/// The name of the view shown.
		/// </summary>
		public object View
		{
			get { return ocx.View; }
			set { ocx.View = (string)value; }
		}

		public string ViewXML
		{
			get { return ocx.ViewXML; }
			set { ocx.ViewXML = value; }
		}

		public bool DeferUpdate
		{
			get { return ocx.DeferUpdate; }
			set { ocx.DeferUpdate = value; }
		}

		public object Selection
		{
			get { return ocx.Selection; }
		}

		public object ActiveFolder
		{
			get { return ocx.ActiveFolder; }
		}

		public void ForceUpdate() { ocx.ForceUpdate(); }
		public void GoToDate(string date) { ocx.GoToDate(date); }
		public void MoveItem() { ocx.MoveItem(); }
		public void Reply() { ocx.Reply(); }
		public void ReplyAll() { ocx.ReplyAll(); }
		public void Forward() { ocx.Forward(); }
		public void SendAndReceive() { ocx.SendAndReceive(); }
		public void PrintItem() { ocx.PrintItem(); }
		public void AdvancedFind() { ocx.AdvancedFind(); }

		private void Ocx_BeforeViewSwitch(object newView, ref bool cancel)
		{
			if (BeforeViewSwitch != null)
			{
				ViewCtlEvents_BeforeViewSwitchEvent e = new ViewCtlEvents_BeforeViewSwitchEvent(newView, cancel);
				BeforeViewSwitch(this, e);
				cancel = e.cancel;
			}
		}

		/// <summary>
		/// Keys pressed in the hosted control reach the page's handlers as this control's own.
		/// </summary>
		private void Ocx_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			OnPreviewKeyDown(e);
		}
	}
}
