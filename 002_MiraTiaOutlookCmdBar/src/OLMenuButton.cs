/*
 * Describes one menu button once (caption, tag, style, state, image and click handler) and keeps a
 * separate button object for each Outlook inspector window. Calls arrive through IOLObject:
 * NewInspector picks a Word-mail or Outlook-mail implementation and stores it by inspector,
 * Activate marks it current, Deactivate clears that mark and Close removes it. Callers change the
 * look through IOLButton views: Default changes the shared fields, the indexer changes one
 * inspector's button, Current changes the active one and All changes every stored one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Core;
using Office = Microsoft.Office.Core;
using System.Runtime.InteropServices;

namespace MiraTia.Outlook.CmdBar
{
    public interface IOLButton
    {
        Boolean Visible { get; set; }
        Boolean Enabled { get; set; }
        MsoButtonState State { get; set; }
    }

    /// <summary>
    /// For a given inspector, NewInspector must come first; Activate, Deactivate and Close look it
    /// up in the dictionary and throw KeyNotFoundException otherwise.
    /// </summary>
    internal interface IOLObject
    {
        void NewInspector(Inspector inspector, CommandBarControls parent);
        void Activate(Inspector inspector);
        void Deactivate(Inspector inspector);
        void Close(Inspector inspector);
    }

    public sealed class OLMenuButton : IOLObject, IOLButton
    {
        internal readonly string caption;
        internal readonly string tag;
        /// <summary>
        /// Both stay 0 when the constructor without parentId and position is used.
        /// </summary>
        internal readonly int parentId;
        internal readonly int position;
        internal readonly bool beginGroup;
        internal readonly MsoButtonStyle style;
        internal MsoButtonState state;
        internal bool visible;
        internal bool enabled;
        internal readonly System.Drawing.Bitmap image;

        /// <summary>
        /// Raised only by DoClick; a null handler passed to a constructor leaves it empty.
        /// </summary>
        private event ButtonClickEvent click;

        /// <summary>
        /// Created once per OLMenuButton and handed to every Word-mail button it creates.
        /// </summary>
        private readonly OLWordMailMenuButtonImpl olWordMenuButtonImpl;
        /// <summary>
        /// Add throws ArgumentException if NewInspector is called twice for the same inspector.
        /// </summary>
        private readonly Dictionary<Inspector, OLMenuButtonImpl>
            olMenuButtonImpls = new Dictionary<Inspector, OLMenuButtonImpl>();

        /// <summary>
        /// Null whenever no inspector is active; Activate sets it and Deactivate clears it.
        /// </summary>
        private OLMenuButtonImpl current;

        public OLMenuButton(string caption, string tag, bool beginGroup,
            MsoButtonStyle style, MsoButtonState state,
            Boolean visible, Boolean enabled,
            System.Drawing.Bitmap image, ButtonClickEvent click)
        {
            this.caption = caption;
            this.tag = tag;
            this.beginGroup = beginGroup;
            this.style = style;
            this.state = state;
            this.visible = visible;
            this.enabled = enabled;
            this.image = image;
            this.click += click;
            this.olWordMenuButtonImpl = new OLWordMailMenuButtonImpl(this);
        }

        public OLMenuButton(string caption, string tag, int parentId, int position,
            bool beginGroup, MsoButtonStyle style, MsoButtonState state,
            Boolean visible, Boolean enabled,
            System.Drawing.Bitmap image, ButtonClickEvent click)
        {
            this.caption = caption;
            this.tag = tag;
            this.parentId = parentId;
            this.position = position;
            this.beginGroup = beginGroup;
            this.style = style;
            this.state = state;
            this.visible = visible;
            this.enabled = enabled;
            this.image = image;
            this.click += click;
            this.olWordMenuButtonImpl = new OLWordMailMenuButtonImpl(this);
        }

        void IOLObject.NewInspector(Inspector inspector, CommandBarControls parent)
        {
            OLMenuButtonImpl olMenuButtonImpl;
            // A Word-mail inspector gets a button that shares olWordMenuButtonImpl; any other
            // inspector gets its own Outlook-mail button.
            if (inspector.IsWordMail())
            {
                olMenuButtonImpl = new OLWordMailMenuButton(this, olWordMenuButtonImpl);
            }
            else
            {
                olMenuButtonImpl = new OLOutlookMailMenuButton(this);
            }
            olMenuButtonImpls.Add(inspector, olMenuButtonImpl);
            ((IOLObject)olMenuButtonImpl).NewInspector(inspector, parent);
        }

        void IOLObject.Activate(Inspector inspector)
        {
            OLMenuButtonImpl olMenuButtonImpl = olMenuButtonImpls[inspector];
            ((IOLObject)olMenuButtonImpl).Activate(inspector);
            // Set only after the implementation's Activate returns, so a throwing Activate leaves
            // current unchanged.
            current = olMenuButtonImpl;
        }

        void IOLObject.Deactivate(Inspector inspector)
        {
            current = null;
            ((IOLObject)olMenuButtonImpls[inspector]).Deactivate(inspector);
        }

        void IOLObject.Close(Inspector inspector)
        {
            OLMenuButtonImpl olMenuButtonImpl = olMenuButtonImpls[inspector];
            ((IOLObject)olMenuButtonImpl).Close(inspector);
            olMenuButtonImpls.Remove(inspector);
        }

        /// <summary>
        /// Runs the click handlers, then releases the COM reference to Ctrl in finally, even when a
        /// handler throws; CancelDefault is left unchanged.
        /// </summary>
        internal void DoClick(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // Null when no handler was supplied, so the click does nothing beyond the release.
                if (click != null)
                    click();
            }
            finally
            {
                Marshal.ReleaseComObject(Ctrl);
            }
        }

        /// <summary>
        /// These setters write only this object's fields, which is what Default exposes.
        /// </summary>
        Boolean IOLButton.Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        Boolean IOLButton.Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        MsoButtonState IOLButton.State
        {
            get { return state; }
            set { state = value; }
        }

        public IOLButton Current
        {
            get { return current; }
        }

        public IOLButton this[Inspector inspector]
        {
            // Throws KeyNotFoundException for an inspector that never got NewInspector or was
            // already closed.
            get { return olMenuButtonImpls[inspector]; }
        }

        public IOLButton All
        {
            // Captures current at the time of the call, while Values is a live view of the
            // dictionary, so later NewInspector and Close calls change which buttons a kept
            // OLAllButton reaches.
            get { return new OLAllButton(olMenuButtonImpls.Values, current); }
        }

        public IOLButton Default
        {
            get { return this; }
        }
    }

    /// <summary>
    /// Reads come from the active button; writes go to every button in the collection.
    /// </summary>
    class OLAllButton : IOLButton
    {
        private System.Collections.IEnumerable buttons;
        private IOLButton current;

        public OLAllButton(System.Collections.IEnumerable buttons, IOLButton current)
        {
            this.buttons = buttons;
            this.current = current;
        }

        Boolean IOLButton.Visible
        {
            // With no active inspector, current is null and this read throws
            // NullReferenceException.
            get { return current.Visible; }
            set
            {
                // With three open inspectors, setting false writes false to each of the three
                // buttons.
                foreach (IOLButton button in buttons)
                    button.Visible = value;
            }
        }

        Boolean IOLButton.Enabled
        {
            get { return current.Enabled; }
            set
            {
                foreach (IOLButton button in buttons)
                    button.Enabled = value;
            }
        }

        MsoButtonState IOLButton.State
        {
            get { return current.State; }
            set
            {
                foreach (IOLButton button in buttons)
                    button.State = value;
            }
        }
    }
}
