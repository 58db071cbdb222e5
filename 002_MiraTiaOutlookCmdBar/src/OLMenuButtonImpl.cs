/*
 * Adds a button to an existing menu, found by the owner's parentId, or to given parent controls,
 * and caches its visible, enabled and state values so setters skip unchanged values.
 * OLOutlookMailMenuButton creates and deletes a button per inspector. OLWordMailMenuButtonImpl
 * shares one button across all Word editors by counting them, and makes every change to Word's
 * menus with the customization context switched to the normal template and then restored. Its
 * setters reach the Word control only after Activate, finding it again by its tag.
 */
using System;
using Office = Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;
using System.Runtime.InteropServices;

namespace MiraTia.Outlook.CmdBar {
	using Outlook = Microsoft.Office.Interop.Outlook;
	abstract partial class OLMenuButtonImpl : IOLButton {
		/// <summary>
		/// Tag suffix shared by all instances; owner tag "X" gives "X1", "X2" and so on, which is
		/// what lets the Word subclass find its control by tag.
		/// </summary>
		static int counter;

		protected readonly OLMenuButton owner;
		protected Office.CommandBarButton button;
		protected string tag;
		protected bool visible;
		protected bool enabled;
		protected Office.MsoButtonState state;

		public OLMenuButtonImpl(OLMenuButton owner) {
			this.owner = owner;
		}

		void CreateMenuButton(Outlook.Inspector inspector) {
			Office.CommandBars cs = inspector.CommandBars;
		try{
			// FindControl looks the popup up by type and id across the inspector's command bars;
			// every COM object fetched here is released in the finally blocks, innermost first.
			Office.CommandBarPopup mnu = (Office.CommandBarPopup) cs.FindControl(Office.MsoControlType.msoControlPopup, owner.parentId);
		try {
			Office.CommandBarControls ctrls = mnu.Controls;
		try{
			object posIdx = Type.Missing;
			// A position above None is a control id to insert after, one below None is negated to
			// an id to insert before. Example: if that id belongs to the control at index 4,
			// posIdx becomes 5 (after) or 4 (before). If no control matches, posIdx stays
			// Type.Missing and the button goes at the end.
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
						// Runs on break too, so the matching control is released as well.
						Marshal.ReleaseComObject(ctrl);
				}
				}
			}
			// posIdx is passed as the Before argument, and Temporary is true.
			button = (Office.CommandBarButton) ctrls.Add(Office.MsoControlType.msoControlButton, Type.Missing, Type.Missing, posIdx, true);
		}finally{
			Marshal.ReleaseComObject(ctrls);
		}
		}finally{
			Marshal.ReleaseComObject(mnu);
		}
		}finally{
			Marshal.ReleaseComObject(cs);
		}
		}

		void CreateMenuButton(Office.CommandBarControls parent) {
			button = (Office.CommandBarButton) parent.Add(Office.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
		}

		/// <summary>
		/// Creates the button in the menu found by parentId when there is no parent, or in the
		/// parent's controls, and gives it the owner's settings, picture and click.
		/// </summary>
		protected void CreateMenuButton(Outlook.Inspector inspector, Office.CommandBarControls parent) {
			if (parent == null)
				CreateMenuButton(inspector);
			else
				CreateMenuButton(parent);
			button.Caption = owner.caption;
			button.Tag = tag = owner.tag + ++counter;
			button.BeginGroup = owner.beginGroup;
			button.Style = owner.style;
			// The cached values start equal to the control, because the setters skip unchanged values.
			button.State = state = owner.state;
			button.Visible = visible = owner.visible;
			button.Enabled = enabled = owner.enabled;
			if (owner.image != null)
				PictureUtil.SetButtonFace(button, owner.image, SupportPicture(button));
			button.Click += owner.DoClick;
		}

		/// <summary>
		/// Detaches the click handler first, then lets DoDeleteMenuButton remove the control, which
		/// the Word subclass does by finding it again.
		/// </summary>
		protected void DeleteMenuButton() {
			button.Click -= owner.DoClick;
			DoDeleteMenuButton();
			Marshal.ReleaseComObject(button);
			button = null;
		}

		bool SupportPicture(Office.CommandBarButton button) {
			try {
				Object picture = button.GetType().InvokeMember("Picture",
					System.Reflection.BindingFlags.GetProperty,
					null, button, new Object[] { });
				Marshal.ReleaseComObject(picture);
				return true;
			} catch {
				return false;
			}
		}

		protected virtual void DoDeleteMenuButton() {
			button.Delete(true);
		}

		#region IOLButton 멤버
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

		public Office.MsoButtonState State {
			get { return state; }
			set {
				if (value != state)
					setState(value);
			}
		}

		protected virtual void setVisible(bool visible) {
			this.visible = button.Visible = visible;
		}

		protected virtual void setEnabled(bool enabled) {
			this.enabled = button.Enabled = enabled;
		}

		protected virtual void setState(Office.MsoButtonState state) {
			this.state = button.State = state;
		}
		#endregion
	}

	partial class OLWordMailMenuButtonImpl : OLMenuButtonImpl, IOLObject {
		/// <summary>
		/// wordMailCount counts the open Word editors; DocumentChange is not used by the code here.
		/// </summary>
		Word.Application wordApp;
		int wordMailCount;

		/// <summary>
		/// Set by Activate and cleared by Close; while false the setters return without touching
		/// Word or the cache.
		/// </summary>
		bool isActive;

		public OLWordMailMenuButtonImpl(OLMenuButton owner):base(owner) {
		}

		#region IOLObject 메버
		/// <summary>
		/// Word's menus are shared by every Word editor, so the button is created for the first
		/// one, in the normal template, and deleted with the last.
		/// </summary>
		void IOLObject.NewInspector(Outlook.Inspector inspector, Office.CommandBarControls parent) {
			// With two Word editors open, the count goes 0 to 1 and creates the button, then 1 to
			// 2 and returns; Close takes it 2 to 1 and returns, then 1 to 0 and deletes.
			if (wordMailCount++ > 0)
				return;
			// The Word application is taken from the first editor's document and kept until the
			// last Close releases it.
			Word.Document doc = (Word.Document) inspector.WordEditor;
			try {
				wordApp = doc.Application;
			} finally {
				Marshal.ReleaseComObject(doc);
			}
			// The switch comes before creation so the new control lands in the normal template;
			// RestoreContext runs even if creation throws.
			object context = SwitchToNormalTemplate();
			try {
				CreateMenuButton(inspector, parent);
			} finally {
				RestoreContext(context);
			}
		}

		void IOLObject.Close(Outlook.Inspector inspector) {
			if (--wordMailCount > 0)
				return;
			object context = SwitchToNormalTemplate();
			try {
				DeleteMenuButton();
			} finally {
				RestoreContext(context);
			}
			// The shared Word reference is released only after the button is deleted, since
			// RestoreContext above still uses it.
			isActive = false;
			Marshal.ReleaseComObject(wordApp);
			wordApp = null;
		}

		void IOLObject.Activate(Outlook.Inspector inspector) {
			isActive = true;
		}

		void IOLObject.Deactivate(Outlook.Inspector inspector) {
		}
		#endregion

		#region OLMenuButtonImpl 오버라이드
		/// <summary>
		/// The Word control is found again by tag in the active menu bar instead of using the
		/// stored button, and this runs inside the normal template context that Close sets up.
		/// </summary>
		protected override void DoDeleteMenuButton() {
		Office.CommandBarButton btn = FindButtonObj();
			btn.Delete(true);
			Marshal.ReleaseComObject(btn);
		}

		void DocumentChange() {
		Word.Window wdWnd = wordApp.ActiveWindow;
		try{
			if (!wdWnd.EnvelopeVisible) {
				Visible = false;
				isActive = false;
			}
		}finally{
			Marshal.ReleaseComObject(wdWnd);
		}
		}

		Office.CommandBarButton FindButtonObj() {
		Office.CommandBars cs = wordApp.CommandBars;
		try {
			Office.CommandBar cmdMnu = cs.ActiveMenuBar;
			try {
				return (Office.CommandBarButton) cmdMnu.FindControl(Type.Missing, Type.Missing, tag, Type.Missing, true);
			} finally {
				Marshal.ReleaseComObject(cmdMnu);
			}
		} finally {
			Marshal.ReleaseComObject(cs);
		}
		}

		Office.CommandBarButton GetButtonObj(out object context) {
			context = SwitchToNormalTemplate();
			return FindButtonObj();
		}

		/// <summary>
		/// Returns the previous customization context, or null when reading it throws, so
		/// RestoreContext knows whether to put one back.
		/// </summary>
		object SwitchToNormalTemplate() {
			object context;
			try {
				context = wordApp.CustomizationContext;
			} catch {
				context = null;
			}

			Word.Template tmpl = wordApp.NormalTemplate;
		try{
			wordApp.CustomizationContext = tmpl;
		}finally{
			Marshal.ReleaseComObject(tmpl);
		}
			return context;
		}

		/// <summary>
		/// The context is restored even if releasing the button throws.
		/// </summary>
		void ReleaseButtonObj(Office.CommandBarButton button, object context) {
		try {
			Marshal.ReleaseComObject(button);
		} finally {
			RestoreContext(context);
		}
		}

		/// <summary>
		/// Marks the normal template saved and restores the context SwitchToNormalTemplate returned.
		/// </summary>
		void RestoreContext(object context) {
			Word.Template tmpl = wordApp.NormalTemplate;

			try{
				tmpl.Saved = true;    // NormalTemplate 편집에 기인한 저장 Dialog 방지
			}finally{
				Marshal.ReleaseComObject(tmpl);
			}

			if (context != null) {
				try {
					wordApp.CustomizationContext = context;
				} finally{
					Marshal.ReleaseComObject(context);
				}
			}
		}

		#region Getter / Setter 오버라이드
		/// <summary>
		/// Before Activate the call returns and the cache keeps its old value, so a later set to
		/// the same new value still reaches Word.
		/// </summary>
		protected override void setVisible(bool visible) {
			if (!isActive)
				return;
		
			object wordCustomizationContext;
			// Each setter opens the normal template context, finds the button by tag, writes the
			// control and the cache, and restores the context in ReleaseButtonObj.
			Office.CommandBarButton wordButton = GetButtonObj(out wordCustomizationContext);
		try{
			this.visible = wordButton.Visible = visible;
		}finally {
			ReleaseButtonObj(wordButton, wordCustomizationContext);
		}
		}

		protected override void setEnabled(bool enabled) {
			if (!isActive)
				return;

			object wordCustomizationContext;
			Office.CommandBarButton wordButton = GetButtonObj(out wordCustomizationContext);
		try{
			this.enabled = wordButton.Enabled = enabled;
		}finally {
			ReleaseButtonObj(wordButton, wordCustomizationContext);
		}
		}

		protected override void setState(Office.MsoButtonState state) {
			if (!isActive)
				return;

			object wordCustomizationContext;
			Office.CommandBarButton wordButton = GetButtonObj(out wordCustomizationContext);
		try{
			this.state = wordButton.State = state;
		}finally {
			ReleaseButtonObj(wordButton, wordCustomizationContext);
		}
		}
		#endregion

		#endregion
	}

	class OLOutlookMailMenuButton : OLMenuButtonImpl, IOLObject {
		public OLOutlookMailMenuButton(OLMenuButton owner):base(owner) {
		}

		/// <summary>
		/// Outlook's own editor gets a separate button per inspector, created at NewInspector and
		/// deleted at Close.
		/// </summary>
		void IOLObject.NewInspector(Outlook.Inspector inspector, Office.CommandBarControls parent) {
			CreateMenuButton(inspector, parent);
		}

		void IOLObject.Activate(Outlook.Inspector inspector) {
		}

		void IOLObject.Deactivate(Outlook.Inspector inspector) {
		}

		void IOLObject.Close(Outlook.Inspector inspector) {
			DeleteMenuButton();
		}
	}
}
