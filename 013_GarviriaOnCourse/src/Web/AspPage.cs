/*
 * Base class for compiled template pages. ProcessRequest stores the request and response, raises
 * Load and PreRender, calls Render, which generated subclasses override to write the page, and
 * then raises Unload. A static store shared by all pages keeps objects between requests under
 * generated keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Garviria.OnCourse.Web {
	public class AspPage : Component, ILocalHttpHandler {
		/// <summary>
		/// Shared by every page and thread, so each access locks it; entries stay until DeleteState
		/// removes them.
		/// </summary>
		private static Dictionary<string, object> sStates = new Dictionary<string, object>();

		private LocalHttpRequest fRequest;
		private LocalHttpResponse fResponse;

		public void ProcessRequest(LocalHttpContext context) {
			fRequest = context.Request;
			fResponse = context.Response;
			// Every page is sent as UTF-8 HTML unless a handler sets ContentType again.
			fResponse.ContentType = "text/html; charset=utf-8";

			OnLoad(EventArgs.Empty);
			OnPreRender(EventArgs.Empty);
			Render();
			OnUnload(EventArgs.Empty);
		}
		
		public void HtmlEditor(string component) {
			Response.Write(Garviria.OnCourse.Web.HtmlEditor.InitPage(component));   
		}

		public LocalHttpRequest Request {
			get { return fRequest; }
		}

		public LocalHttpResponse Response {
			get { return fResponse; }
		}

		public event EventHandler Load;
		public event EventHandler PreRender;
		public event EventHandler Unload;

		protected virtual void OnLoad(EventArgs e) {
			if (Load != null) {
				Load(this, e);
			}
		}

		protected virtual void OnPreRender(EventArgs e) {
			if (PreRender != null) {
				PreRender(this, e);
			}
		}

		protected virtual void OnUnload(EventArgs e) {
			if (Unload != null) {
				Unload(this, e);
			}
		}

		protected virtual void Render() {
		}

		/// <summary>
		/// Draws fresh GUID strings until one is unused, so an existing entry is never overwritten.
		/// </summary>
		public static string SaveState(object state) {
			string key = Guid.NewGuid().ToString();
			lock (sStates) {
				while (sStates.ContainsKey(key)) {
					key = Guid.NewGuid().ToString();
				}
				sStates.Add(key, state);
			}
			return key;
		}

		/// <summary>
		/// Returns null for an unknown key, the same result as for a key stored with a null value.
		/// </summary>
		public static object GetState(string key) {
			lock (sStates) {
				if (sStates.ContainsKey(key)) {
					return sStates[key];
				}
			}
			return null;
		}

		public static void DeleteState(string key) {
			lock (sStates) {
				if (sStates.ContainsKey(key)) {
					sStates.Remove(key);
				}
			}
		}
	}
}
