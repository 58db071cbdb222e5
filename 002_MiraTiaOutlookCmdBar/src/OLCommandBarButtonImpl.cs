/*
 * Creates and removes one command bar button for one inspector, copying the owner's settings onto
 * it at creation and sending its Click events to the owner's DoClick. Its IOLButton members read
 * and write the live control, so they work only between NewInspector and Close; after Close the
 * button field is null.
 */
using System;
using Office = Microsoft.Office.Core;
using System.Runtime.InteropServices;
using System.Reflection;

namespace MiraTia.Outlook.CmdBar {
	using Outlook = Microsoft.Office.Interop.Outlook;
	partial class OLCommandBarButtonImpl : IOLObject, IOLButton {
		/// <summary>
		/// Shared by all instances so each control gets a distinct tag: an owner tag of "X" gives
		/// "X1" for the first control and "X2" for the next.
		/// </summary>
		static int counter;

		protected readonly OLCommandBarButton owner;
		protected Office.CommandBarButton button;
		protected string tag;

		public OLCommandBarButtonImpl(OLCommandBarButton owner) {
			this.owner = owner;
		}

		/// <summary>
		/// Reads Picture by late binding; a throw from the read counts as no support, and the
		/// answer is passed to PictureUtil.SetButtonFace.
		/// </summary>
		bool SupportPicture(Office.CommandBarButton button) {
			try {
				Object picture = button.GetType().InvokeMember("Picture",
					BindingFlags.GetProperty,
					null, button, new Object[] { });
				Marshal.ReleaseComObject(picture);
				return true;
			} catch {
				return false;
			}

		}

		/// <summary>
		/// Adds the button to the parent's controls with the owner's settings and picture, and
		/// routes its clicks to the owner.
		/// </summary>
		void CreateCommandBarButton(Outlook.Inspector inspector, Office.CommandBarControls parent) {
			// The last argument is Temporary, so Office deletes the control when the application
			// closes instead of keeping it.
			button = (Office.CommandBarButton) parent.Add(Office.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
			button.Caption = owner.caption;
			button.Tag = tag = owner.tag + ++counter;
			button.BeginGroup = owner.beginGroup;
			button.Style = owner.style;
			button.State = owner.state;
			button.Visible = owner.visible;
			button.Enabled = owner.enabled;
			if (owner.image != null)
				PictureUtil.SetButtonFace(button, owner.image, SupportPicture(button));
			button.Click += owner.DoClick;
		}

		void DeleteCommandBarButton(Outlook.Inspector inspector) {
			// The handler is detached before Delete so the removed control no longer calls into
			// the owner.
			button.Click -= owner.DoClick;
			button.Delete(true);
			Marshal.ReleaseComObject(button);
			button = null;
		}

		#region IOLObject 멤버
		void IOLObject.NewInspector(Outlook.Inspector inspector, Office.CommandBarControls parent) {
			CreateCommandBarButton(inspector, parent);
		}

		void IOLObject.Activate(Outlook.Inspector inspector) {
		}

		void IOLObject.Deactivate(Outlook.Inspector inspector) {
		}

		void IOLObject.Close(Outlook.Inspector inspector) {
			DeleteCommandBarButton(inspector);
		}
		#endregion

		#region IOLButton 멤버
		public virtual bool Visible {
			get { return button.Visible; }
			set { button.Visible = value; }
		}

		public virtual bool Enabled {
			get { return button.Enabled; }
			set { button.Enabled = value; }
		}

		public virtual Office.MsoButtonState State {
			get { return button.State; }
			set { button.State = value; }
		}
		#endregion
	}
}
