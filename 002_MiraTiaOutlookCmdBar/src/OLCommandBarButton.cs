/*
 * Keeps one button's settings and click handler, and gives each Outlook inspector its own
 * OLCommandBarButtonImpl, held in a dictionary keyed by inspector. The IOLObject calls must come
 * in order for each inspector: NewInspector creates and registers the impl, Activate and
 * Deactivate forward to it and set or clear the current one, and Close forwards and then drops it.
 * Clicks from each inspector's control come back through DoClick.
 */
using System.Collections.Generic;
using Office = Microsoft.Office.Core;
using System.Drawing;

namespace MiraTia.Outlook.CmdBar {
	using Outlook = Microsoft.Office.Interop.Outlook;
	public sealed class OLCommandBarButton : IOLObject, IOLButton {
		/// <summary>
		/// Stays null when the constructor is given a null handler, which is why DoClick checks it
		/// before calling.
		/// </summary>
		event ButtonClickEvent click;

		internal string caption;
		internal string tag;
		internal bool beginGroup;
		internal Office.MsoButtonStyle style;
		internal Office.MsoButtonState state;
		internal bool visible;
		internal bool enabled;
		internal Bitmap image;
		/// <summary>
		/// Adding the same inspector twice makes Dictionary.Add throw, and Activate, Deactivate,
		/// Close or the indexer on an inspector never passed to NewInspector throw
		/// KeyNotFoundException.
		/// </summary>
		readonly Dictionary<Outlook.Inspector, OLCommandBarButtonImpl> olCommandBarButtonImpls =
				new Dictionary<Outlook.Inspector, OLCommandBarButtonImpl>();

		public OLCommandBarButton(string caption, string tag, bool beginGroup, Office.MsoButtonStyle style, Office.MsoButtonState state,
				bool visible, bool enabled, Bitmap image, ButtonClickEvent click) {
			this.caption = caption;
			this.tag = tag;
			this.beginGroup = beginGroup;		
			this.style = style;
			this.state = state;			
			this.visible = visible;
			this.image = image;
			this.enabled = enabled;
			this.click += click;
		}

		void IOLObject.NewInspector(Outlook.Inspector inspector, Office.CommandBarControls parent) {
			OLCommandBarButtonImpl impl = new OLCommandBarButtonImpl(this);
			olCommandBarButtonImpls.Add(inspector, impl);
			((IOLObject)impl).NewInspector(inspector, parent);
		}

		void IOLObject.Activate(Outlook.Inspector inspector) {
			OLCommandBarButtonImpl impl = olCommandBarButtonImpls[inspector];
			((IOLObject)impl).Activate(inspector);
			current = impl;
		}

		void IOLObject.Deactivate(Outlook.Inspector inspector) {
			current = null;
			((IOLObject)(olCommandBarButtonImpls[inspector])).Deactivate(inspector);
		}

		void IOLObject.Close(Outlook.Inspector inspector) {
			OLCommandBarButtonImpl impl = olCommandBarButtonImpls[inspector];
			((IOLObject)impl).Close(inspector);
			olCommandBarButtonImpls.Remove(inspector);
		}

		#region IOLButton 멤버
		/// <summary>
		/// These members change only the stored settings, which impls read when they create a
		/// control, so they affect buttons made for later inspectors and not controls that already
		/// exist.
		/// </summary>
		bool IOLButton.Visible {
			get { return visible; }
			set { visible = value; }
		}

		bool IOLButton.Enabled {
			get { return enabled; }
			set { enabled = value; }
		}

		Office.MsoButtonState IOLButton.State {
			get { return state; }
			set { state = value; }
		}
		#endregion

		#region 클릭 처리.
		/// <summary>
		/// The COM reference to the clicked control is released even when a handler throws;
		/// CancelDefault is left unchanged.
		/// </summary>
		internal void DoClick(Office.CommandBarButton Ctrl, ref bool CancelDefault) {
		try{
			if (click != null)
				click();
		}
			finally { System.Runtime.InteropServices.Marshal.ReleaseComObject(Ctrl); }		
		}
		#endregion

		#region 포인터 생성.
		OLCommandBarButtonImpl current;

		public IOLButton Default {
			get { return this; }
		}

		public IOLButton Current {
			get { return current; }
		}

		public IOLButton this[Outlook.Inspector inspector] {
			get { return olCommandBarButtonImpls[inspector]; }
		}

		public IOLButton All {
			get { return new OLAllButton(olCommandBarButtonImpls.Values, current); }
		}
		#endregion
	}
}
