/*
 * Builds a popup control for one inspector inside the given parent controls and has each of the
 * owner's children create its control in the popup. Activate and Deactivate do nothing, and
 * Visible and Enabled read and write the live popup, which is null after Close.
 */
using System;
using Office = Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;
using System.Runtime.InteropServices;
using System.Reflection;

namespace MiraTia.Outlook.CmdBar {
	using Outlook = Microsoft.Office.Interop.Outlook;
	class OLCommandBarPopupImpl : IOLObject, IOLPopup {
		/// <summary>
		/// Shared across instances; tag suffixes come from it, so two popups with owner tag "X" get
		/// "X1" and "X2".
		/// </summary>
		static int counter;

		protected readonly OLCommandBarPopup owner;
		protected Office.CommandBarPopup popup;
		protected string tag;

		public OLCommandBarPopupImpl(OLCommandBarPopup owner) {
			this.owner = owner;
		}

		protected void CreateCommandBarPopup(Outlook.Inspector inspector, Office.CommandBarControls parent) {
			popup = (Office.CommandBarPopup) parent.Add(Office.MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
			popup.Caption = owner.caption;
			popup.Tag = tag = owner.tag + ++counter;
			popup.BeginGroup = owner.beginGroup;
			popup.Visible = owner.visible;
			popup.Enabled = owner.enabled;
			Office.CommandBarControls cs = popup.Controls;
		try{
			foreach (IOLObject obj in owner.buttons)
				obj.NewInspector(inspector, cs);
		}
			finally { Marshal.ReleaseComObject(cs); }
		}
		protected void DeleteCommandBarPopup(Outlook.Inspector inspector) {
			// Delete(true) removes the popup control; the children's Close is not called from
			// here.
			popup.Delete(true);
			Marshal.ReleaseComObject(popup);
			popup = null;
		}

		#region IOLObject 메버
		void IOLObject.NewInspector(Outlook.Inspector inspector, Office.CommandBarControls parent) {
			CreateCommandBarPopup(inspector, parent);
		}

		void IOLObject.Activate(Outlook.Inspector inspector) {
		}

		void IOLObject.Deactivate(Outlook.Inspector inspector) {
		}

		void IOLObject.Close(Outlook.Inspector inspector) {
			DeleteCommandBarPopup(inspector);
		}
		#endregion

		#region IOLPopup 멤버
		public virtual bool Visible {
			get { return popup.Visible; }
			set { popup.Visible = value; }
		}

		public virtual bool Enabled {
			get { return popup.Enabled; }
			set { popup.Enabled = value; }
		}
		#endregion
	}
}
