/*
 * Adds a popup submenu to an existing menu found by the owner's parentId, at a position set
 * relative to a control id, and has the owner's children create their controls inside it. Visible
 * and Enabled are cached and skip unchanged values. OLWordMailMenuPopup creates no control of its
 * own: it forwards the IOLObject calls to an OLWordMailMenuPopupImpl and passes the cached values
 * to it only while active.
 */
using System;
using Office = Microsoft.Office.Core;
using System.Runtime.InteropServices;

namespace MiraTia.Outlook.CmdBar {
	using Outlook = Microsoft.Office.Interop.Outlook;
	class OLMenuPopupImpl :IOLPopup {
		static int counter;

		protected readonly OLMenuPopup owner;
		protected Office.CommandBarPopup popup;
		protected string tag;
		protected bool visible;
		protected bool enabled;

		public OLMenuPopupImpl(OLMenuPopup owner) {
			this.owner = owner;
		}

		protected void CreateMenuPopup(Outlook.Inspector inspector, Office.CommandBarControls parent) {
			Office.CommandBars cs = inspector.CommandBars;
		try{
			Office.CommandBarPopup mnu = (Office.CommandBarPopup) cs.FindControl(Office.MsoControlType.msoControlPopup, owner.parentId);
		try{

			Office.CommandBarControls ctrls = mnu.Controls;
			object posIdx;
			try {
				posIdx = Type.Missing;
				// Same rule as for menu buttons: above None means insert after the control with
				// that id, below None means insert before the negated id, and None or no match
				// appends at the end.
				if (owner.position != OLMenuItemPosition.None) {
					int findId, idxDelta;

					if (owner.position > OLMenuItemPosition.None) {
						findId = owner.position;
						idxDelta = 1;
					} else {
						findId = -owner.position;
						idxDelta = 0;
					}

					int count = ctrls.Count;
					for (int i = 1; i <= count; ++i) {
						Office.CommandBarControl ctrl = ctrls[i];
					try{
						if (ctrl.Id == findId) {
							posIdx = i + idxDelta;
							break;
						}
					}finally{
						Marshal.ReleaseComObject(ctrl);
					}
					}
				}
				popup = (Office.CommandBarPopup) ctrls.Add(Office.MsoControlType.msoControlPopup, Type.Missing, Type.Missing, posIdx, true);
			}finally{
				Marshal.ReleaseComObject(ctrls);
			}
		}finally{
			Marshal.ReleaseComObject(mnu);
		}
		}finally{
			Marshal.ReleaseComObject(cs);
		}
			// Settings are applied after every lookup object has been released, and the caches
			// start equal to the control so the first set of an unchanged value is skipped.
			popup.Caption = owner.caption;
			popup.Tag = tag = owner.tag + ++counter;
			popup.BeginGroup = owner.beginGroup;
			popup.Visible = visible = owner.visible;
			popup.Enabled = enabled = owner.enabled;

			// Children are created only after the popup exists, in the popup's own control
			// collection.
			Office.CommandBarControls cs2 = popup.Controls;
		try{
			foreach(IOLObject e in owner.buttons)
				e.NewInspector(inspector, cs2);

		}
			finally { Marshal.ReleaseComObject(cs2); }
		}

		protected void DeleteMenuPopup() {
			DoDeleteMenuPopup();
			Marshal.ReleaseComObject(popup);
			popup = null;
		}


		protected virtual void DoDeleteMenuPopup() {
			popup.Delete(true);
		}

		#region IOLPopup 멤버
		public bool Visible {
			get { return visible; }
			set {
				if (value != visible)
					setVisible(value);
			}
		}

		public bool Enabled {
			get { return enabled; }
			set {
				if (value != enabled)
					setEnabled(value);
			}
		}

		protected virtual void setVisible(bool visible) {
			this.visible = popup.Visible = visible;
		}

		protected virtual void setEnabled(bool enabled) {
			this.enabled = popup.Enabled = enabled;
		}
		#endregion
	}

	class OLWordMailMenuPopup: OLMenuPopupImpl, IOLObject {
		readonly OLWordMailMenuPopupImpl impl;

		bool isActive;

		public OLWordMailMenuPopup(OLMenuPopup owner, OLWordMailMenuPopupImpl impl):base(owner) {
			this.impl = impl;
		}

		#region IOLObject 메버
		void IOLObject.NewInspector(Outlook.Inspector inspector, Office.CommandBarControls parent) {
			((IOLObject)impl).NewInspector(inspector, parent);
			// The caches are set directly, not through the setters, so nothing is sent to impl
			// before Activate.
			visible = owner.visible;
			enabled = owner.enabled;
		}

		void IOLObject.Activate(Outlook.Inspector inspector) {
			((IOLObject)impl).Activate(inspector);
			isActive = true;
			// On activation the cached values, including any set while inactive, are pushed to
			// impl.
			impl.Visible = visible;
			impl.Enabled = enabled;
		}

		void IOLObject.Deactivate(Outlook.Inspector inspector) {
			isActive = false;
			((IOLObject)impl).Deactivate(inspector);
		}

		void IOLObject.Close(Outlook.Inspector inspector) {
			((IOLObject)impl).Close(inspector);
		}
		#endregion

		#region OLMenuPopupImpl 오버라이드
		/// <summary>
		/// While inactive only the cache changes; the value reaches impl at the next Activate.
		/// </summary>
		protected override void setVisible(bool visible) {
			if(isActive)
				impl.Visible = visible;
			this.visible = visible;
		}

		protected override void setEnabled(bool enabled) {
			if (isActive)
				impl.Enabled = enabled;
			this.enabled = enabled;
		}
		#endregion
	}
}
