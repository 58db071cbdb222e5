/*
 * Describes add-in command bars and popups once and builds a separate live implementation for each
 * Outlook inspector window. Each public object keeps a dictionary from inspector to an
 * implementation, chosen by whether the inspector uses the Word editor, and forwards the
 * NewInspector, Activate, Deactivate and Close calls for that inspector to it. NewInspector must
 * come first for an inspector, because the other three look it up with the dictionary indexer and
 * throw KeyNotFoundException for an unknown one. Close removes the entry, so a later NewInspector
 * for the same inspector starts fresh. Popups also forward Activate, Deactivate and Close to their
 * child buttons and track which implementation is current.
 */
using System.Collections.Generic;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using IOutlookApplication = Microsoft.Office.Interop.Outlook.Application;

namespace MiraTia.Outlook.CmdBar
{
	/// <summary>
	/// Helper object for managing a command bar
	/// </summary>
	public class OLCommandBar : IOLObject
	{
		/// <summary>
		/// Settings kept for the implementations, which receive this object as their owner; buttons
		/// holds the children from AddCommandBarButton and AddCommandBarDropdown in the order they
		/// were added.
		/// </summary>
		internal readonly string name;
		internal readonly MsoBarPosition position;
		internal readonly List<IOLObject> buttons = new List<IOLObject>();
        /// <summary>
        /// Holds one implementation per inspector; the Add in NewInspector throws ArgumentException
        /// if the same inspector is registered twice without a Close in between.
        /// </summary>
        private readonly Dictionary<Inspector, OLCommandBarImpl> olCommandBarImpls = new Dictionary<Inspector, OLCommandBarImpl>();

		/// <summary>
		/// Creates a new instance of OLCommandBar.
		/// </summary>
		/// <param name="name">The name of the CommandBar</param>
		/// <param name="position">Where to place the CommandBar</param>
		public OLCommandBar(string name, MsoBarPosition position)
		{
			this.name = name;
			this.position = position;
		}

		/// <summary>
		/// Adds a new CommandBarButton to the CommandBar
		/// </summary>
		public OLCommandBarButton AddCommandBarButton(
			string caption, string tag, bool beginGroup, MsoButtonStyle style, MsoButtonState state, bool visible, bool enabled,
			System.Drawing.Bitmap image, ButtonClickEvent click)
		{
			OLCommandBarButton newButton = new OLCommandBarButton(
				caption, tag, beginGroup, style, state, visible, enabled,
				image, click);
			buttons.Add(newButton);
			return newButton;
		}

		/// <summary>
		/// Adds a new CommandBarPopup to the CommandBar
		/// </summary>
		public OLCommandBarPopup AddCommandBarDropdown(
			string caption, string tag, bool beginGroup, bool visible, bool enabled)
		{
			OLCommandBarPopup newDropdown = new OLCommandBarPopup(
				caption, tag, beginGroup, visible, enabled);
			buttons.Add(newDropdown);
			return newDropdown;
		}

        void IOLObject.NewInspector(Inspector inspector, CommandBarControls parent)
        {
			OLCommandBarImpl olCommandBarImpl;
			// Word-editor inspectors get OLWordMailCommandBar, which points Word's customization
			// context at the inspector's document before each call; all others get the plain
			// Outlook implementation.
			if (inspector.IsWordMail())
			{
				olCommandBarImpl = new OLWordMailCommandBar(this);
			}
			else
			{
				olCommandBarImpl = new OLOutlookMailCommandBar(this);
			}

			// The entry is stored before the implementation's own NewInspector runs, so it exists
			// even if that call throws.
			olCommandBarImpls.Add(inspector, olCommandBarImpl);
			((IOLObject)olCommandBarImpl).NewInspector(inspector, parent);
		}

		void IOLObject.Activate(Inspector inspector)
		{
			// Throws KeyNotFoundException if NewInspector was never called for this inspector or
			// Close has already removed it.
			OLCommandBarImpl olCommandBarImpl = olCommandBarImpls[inspector];
			((IOLObject)olCommandBarImpl).Activate(inspector);
		}

		void IOLObject.Deactivate(Inspector inspector)
        {
			OLCommandBarImpl olCommandBarImpl = olCommandBarImpls[inspector];
			((IOLObject)olCommandBarImpl).Deactivate(inspector);
		}

		void IOLObject.Close(Inspector inspector)
        {
			OLCommandBarImpl olCommandBarImpl = olCommandBarImpls[inspector];
			((IOLObject)olCommandBarImpl).Close(inspector);
			// Removed only after the implementation has closed, so the same inspector object can
			// be registered again later.
			olCommandBarImpls.Remove(inspector);
		}
	}

	/// <summary>
	/// Helper class for managing an Outlook system menu.
	/// </summary>
	internal class OLOutlookMailMenuPopup : OLMenuPopupImpl, IOLObject
	{
		public OLOutlookMailMenuPopup(OLMenuPopup owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Builds the popup directly under parent in Outlook's own menu; Activate and Deactivate
		/// below do nothing, so the control stays as built until Close deletes it.
		/// </summary>
		void IOLObject.NewInspector(Inspector inspector, CommandBarControls parent)
		{
			CreateMenuPopup(inspector, parent);
		}

        void IOLObject.Activate(Inspector inspector)
        {
        }

		void IOLObject.Deactivate(Inspector inspector)
        {
		}

		void IOLObject.Close(Inspector inspector)
        {
			DeleteMenuPopup();
		}
	}

	/// <summary>
	/// Helper object for managing a CommandBarPopup
	/// </summary>
	public sealed class OLCommandBarPopup : IOLObject, IOLPopup
	{
		/// <summary>
		/// Visible and enabled can be changed through IOLPopup, but that only records the value
		/// here and touches no existing control.
		/// </summary>
		internal string caption;
		internal string tag;
		internal bool beginGroup;
		internal bool visible;
		internal bool enabled;
		
		/// <summary>
		/// Holds the implementation of the inspector activated last; it is set at the end of
		/// Activate and cleared at the start of Deactivate, so Current is null between windows.
		/// </summary>
		private OLCommandBarPopupImpl current;

		/// <summary>
		/// All menu buttons, which are added by the developer.
		/// </summary>
		internal readonly List<IOLObject> buttons = new List<IOLObject>();
		private readonly Dictionary<Inspector, OLCommandBarPopupImpl> olCommandBarDropdownImpls = new Dictionary<Inspector, OLCommandBarPopupImpl>();

		/// <summary>
		/// Creates a new instance of OLCommandBarPopup
		/// </summary>
		/// <param name="caption">The caption for the popup</param>
		/// <param name="tag">The new tag for the command</param>
		public OLCommandBarPopup(string caption, string tag, bool beginGroup, bool visible, bool enabled)
		{
			this.caption = caption;
			this.tag = tag;
			this.beginGroup = beginGroup;
			this.visible = visible;
			this.enabled = enabled;
		}

        /// <summary>
        /// Adds a new CommandBarButton to the CommandBarPopup
        /// </summary>
        public OLCommandBarButton AddCommandBarButton(
    		string caption, string tag, bool beginGroup, MsoButtonStyle style, MsoButtonState state, bool visible, bool enabled,
    		System.Drawing.Bitmap image, ButtonClickEvent click)
        {
			OLCommandBarButton newButton = new OLCommandBarButton(
				caption, tag, beginGroup, style, state, visible, enabled,
				image, click);
			buttons.Add(newButton);
			return newButton;
        }
        
		/// <summary>
		/// Only the new implementation is given the inspector here; the child buttons are not
		/// passed NewInspector by this method.
		/// </summary>
		void IOLObject.NewInspector(Inspector inspector, CommandBarControls parent)
		{
			OLCommandBarPopupImpl olCommandBarDropdownImpl = new OLCommandBarPopupImpl(this);
			olCommandBarDropdownImpls.Add(inspector, olCommandBarDropdownImpl);
			((IOLObject)olCommandBarDropdownImpl).NewInspector(inspector, parent);
		}

		void IOLObject.Activate(Inspector inspector)
        {
			OLCommandBarPopupImpl olCommandBarDropdownImpl = olCommandBarDropdownImpls[inspector];
			((IOLObject)olCommandBarDropdownImpl).Activate(inspector);

			foreach (IOLObject button in buttons)
			{
				button.Activate(inspector);
			}

			// Assigned last, after the implementation and each child button have been activated;
			// if any of them throws, current keeps its earlier value.
			current = olCommandBarDropdownImpl;
		}

		void IOLObject.Deactivate(Inspector inspector)
        {
            // Runs in reverse of Activate: current is cleared first, then the buttons are
            // deactivated, then the implementation.
            current = null;

			foreach (IOLObject button in buttons)
			{
				button.Deactivate(inspector);
			}
			
			OLCommandBarPopupImpl olCommandBarDropdownImpl = olCommandBarDropdownImpls[inspector];
			((IOLObject)olCommandBarDropdownImpl).Deactivate(inspector);
		}

		void IOLObject.Close(Inspector inspector)
        {
			// Children close before the popup implementation that contains them, and the
			// dictionary entry is removed last.
			foreach (IOLObject button in buttons)
			{
				button.Close(inspector);
			}

			OLCommandBarPopupImpl olCommandBarDropdownImpl = olCommandBarDropdownImpls[inspector];
			((IOLObject)olCommandBarDropdownImpl).Close(inspector);
			olCommandBarDropdownImpls.Remove(inspector);
		}

        /// <summary>
        /// Explicit implementation that changes only the stored field; to change one inspector's
        /// control, use the IOLPopup returned by the indexer or by Current.
        /// </summary>
        bool IOLPopup.Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        bool IOLPopup.Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        #region IOLPopup Members

        /// <summary>
        /// Returns this object, so Visible or Enabled set through Default changes only the fields
        /// above.
        /// </summary>
        public IOLPopup Default
        {
            get { return this; }
        }

        public IOLPopup Current
        {
            get { return current; }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an inspector that has no live implementation.
        /// </summary>
        public IOLPopup this[Inspector inspector]
        {
            get { return olCommandBarDropdownImpls[inspector]; }
        }

        /// <summary>
        /// Returns null; there is no combined view across all inspectors.
        /// </summary>
        public IOLPopup All
        {
            get { return null; }
        }

        #endregion
    }
    /// <summary>
    /// Helper object for managing a menu popup
    /// </summary>
    public sealed class OLMenuPopup : IOLObject, IOLPopup
    {
		/// <summary>
		/// Fixed at construction, except visible and enabled, which IOLPopup can change.
		/// </summary>
		internal readonly string caption;
		internal readonly string tag;
		internal readonly int parentId;
		internal readonly int position;
		internal readonly bool beginGroup;
		internal bool visible;
		internal bool enabled;

		/// <summary>
		/// Created once in the constructor and passed to every per-inspector OLWordMailMenuPopup,
		/// because Word keeps one set of menus for all its editors.
		/// </summary>
		private readonly OLWordMailMenuPopupImpl olWordMenuPopupImpl;
		private OLMenuPopupImpl current;

		/// <summary>
		/// All menu buttons, which are added by the developer.
		/// </summary>
		internal readonly List<IOLObject> buttons = new List<IOLObject>();

		private readonly
			Dictionary<Inspector, OLMenuPopupImpl> olMenuPopupImpls =
				new Dictionary<Inspector, OLMenuPopupImpl>();

		/// <summary>
		/// Creates a new instance of OLMenuPopup.
		/// </summary>
		/// <param name="caption">The caption for this MenuPopup.</param>
		/// <param name="tag">The tag for this MenuPopup.</param>
		/// <param name="parentId">Id of the parent MsoControlType</param>
		/// <param name="position">Position within the parent MsoControlType</param>
		/// <param name="beginGroup">Should this MenuPopup be a the beginning of group</param>
		public OLMenuPopup(string caption, string tag, int parentId, int position, bool beginGroup, bool visible, bool enabled)
		{
			this.caption = caption;
			this.tag = tag;
			this.parentId = parentId;
			this.position = position;
			this.beginGroup = beginGroup;
			this.visible = visible;
			this.enabled = enabled;

			olWordMenuPopupImpl = new OLWordMailMenuPopupImpl(this);
		}

		/// <summary>
		/// Adds a new MenuButton to the MenuPopup
		/// </summary>
		public OLMenuButton AddMenuButton(
			string caption, string tag, bool beginGroup, MsoButtonStyle style, MsoButtonState state, bool visible, bool enabled,
			System.Drawing.Bitmap image, ButtonClickEvent click)
		{
			OLMenuButton newButton = new OLMenuButton(
				caption, tag, beginGroup, style, state, visible, enabled,
				image, click);
			buttons.Add(newButton);
			return newButton;
		}

		void IOLObject.NewInspector(Inspector inspector, CommandBarControls parent)
		{
			// Because the OLMenuPopup is one instance that can live in multiple
			// inspectors we need to share the OLWordMailMenuPopupImpl instance between
			// all inspectors.
			OLMenuPopupImpl olMenuPopupImpl;
			if (inspector.IsWordMail())
			{
				// Each Word inspector still gets its own wrapper entry, so lookups by inspector
				// work the same as for Outlook inspectors.
				olMenuPopupImpl = new OLWordMailMenuPopup(this, olWordMenuPopupImpl);
			}
			else
			{
				olMenuPopupImpl = new OLOutlookMailMenuPopup(this);
			}

			// Add throws ArgumentException if this inspector is already registered.
			olMenuPopupImpls.Add(inspector, olMenuPopupImpl);
			((IOLObject)olMenuPopupImpl).NewInspector(inspector, parent);
		}

		void IOLObject.Activate(Inspector inspector)
		{
			OLMenuPopupImpl olMenuPopupImpl = olMenuPopupImpls[inspector];
			((IOLObject)olMenuPopupImpl).Activate(inspector);

			foreach (IOLObject button in buttons)
			{
				button.Activate(inspector);
			}

			current = olMenuPopupImpl;
		}

		void IOLObject.Deactivate(Inspector inspector)
		{
			// Same reverse order as OLCommandBarPopup: current is cleared, then the buttons, then
			// the implementation is deactivated.
			current = null;

			foreach (IOLObject button in buttons)
			{
				button.Deactivate(inspector);
			}

			OLMenuPopupImpl olMenuPopupImpl = olMenuPopupImpls[inspector];
			((IOLObject)olMenuPopupImpl).Deactivate(inspector);
		}

		void IOLObject.Close(Inspector inspector)
		{
			// Buttons close before the implementation, matching the order in Deactivate.
			foreach (IOLObject button in buttons)
			{
				button.Close(inspector);
			}

			OLMenuPopupImpl olMenuPopupImpl = olMenuPopupImpls[inspector];
			((IOLObject)olMenuPopupImpl).Close(inspector);
			olMenuPopupImpls.Remove(inspector);
		}

		bool IOLPopup.Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		bool IOLPopup.Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		#region IOLPopup Members

		public IOLPopup Current
		{
			get { return current; }
		}

		public IOLPopup this[Inspector inspector]
		{
			get { return olMenuPopupImpls[inspector]; }
		}

		public IOLPopup All
		{
			get { return null; }
		}

		public IOLPopup Default
		{
			get { return this; }
		}

		#endregion
	}

	/// <summary>
	/// Helper class for managing an Outlook system menu.
	/// </summary>
	internal class OLOutlookMailCommandBar : OLCommandBarImpl, IOLObject
	{
		public OLOutlookMailCommandBar(OLCommandBar owner)
			: base(owner)
		{
		}

        /// <summary>
        /// Forwards each call unchanged to the base helpers; unlike the Word-editor version, no
        /// customization context is switched first.
        /// </summary>
        void IOLObject.NewInspector(Inspector inspector, CommandBarControls parent)
        {
			CreateCommandBar(inspector, parent);
		}

        void IOLObject.Activate(Inspector inspector)
		{
            ActivateCommandBar(inspector);
		}

		void IOLObject.Deactivate(Inspector inspector)
        {
			DeactivateCommandBar(inspector);
		}

		void IOLObject.Close(Inspector inspector)
		{
			DeleteCommandBar(inspector);
		}
	}
}
