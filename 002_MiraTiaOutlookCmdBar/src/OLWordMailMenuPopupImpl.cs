using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using IOutlookApplication = Microsoft.Office.Interop.Outlook.Application;
using IWordApplication = Microsoft.Office.Interop.Word.Application;

namespace MiraTia.Outlook.CmdBar
{
	/// <summary>
	/// Helper class for managing a Word mail system menu popup.
	/// </summary>
	internal class OLWordMailMenuPopupImpl : OLMenuPopupImpl, IOLObject
	{
		/// <summary>
		/// Taken from the first Word editor's document; wordMailCount counts the open Word editors.
		/// </summary>
		private IWordApplication wordApp;
		private int wordMailCount = 0;
		private bool isActive;

		public OLWordMailMenuPopupImpl(OLMenuPopup owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Word's menus are shared by every Word editor, so the popup is created for the first one,
		/// in the normal template, and deleted with the last; later editors only register its
		/// buttons.
		/// </summary>
		void IOLObject.NewInspector(Inspector inspector, CommandBarControls parent)
		{
			if (wordMailCount++ > 0)
			{
				foreach (IOLObject button in owner.buttons)
				{
					button.NewInspector(inspector, null);
				}
				return;
			}
			Document doc = (Document)inspector.WordEditor;
			try
			{
				wordApp = doc.Application;
			}
			finally
			{
				Marshal.ReleaseComObject(doc);
			}
			object context = SwitchToNormalTemplate();
			try
			{
				CreateMenuPopup(inspector, parent);
			}
			finally
			{
				RestoreContext(context);
			}
		}

		void IOLObject.Close(Inspector inspector)
		{
			if (--wordMailCount > 0)
			{
				return;
			}
			object context = SwitchToNormalTemplate();
			try
			{
				DeleteMenuPopup();
			}
			finally
			{
				RestoreContext(context);
			}
			isActive = false;
			Marshal.ReleaseComObject(wordApp);
			wordApp = null;
		}

        /// <summary>
        /// Only marks the popup active; setVisible and setEnabled do nothing until then.
        /// </summary>
        void IOLObject.Activate(Inspector inspector)
        {
            isActive = true;
        }

        void IOLObject.Deactivate(Inspector inspector)
        {
        }

        protected override void DoDeleteMenuPopup()
        {
			// FindControl returns null when no control has the tag; there is then nothing to delete.
			CommandBarControl oControl = FindControlObj();
			if (oControl == null)
			{
				return;
			}
			oControl.Delete(true);
			Marshal.ReleaseComObject(oControl);
		}

		/// <summary>
		/// Hides the popup and marks it inactive when the active window's envelope is no longer
		/// shown.
		/// </summary>
		private void DocumentChange()
		{
			Window win = wordApp.ActiveWindow;
			try
			{
				if (!win.EnvelopeVisible)
				{
					// The envelope was closed without a CommandBarClose event,
					// so the popup is hidden and marked inactive here.
					Visible = false;
					isActive = false;
				}
			}
			finally
			{
				Marshal.ReleaseComObject(win);
			}
		}

		/// <summary>
		/// Searches the active menu bar recursively by tag; the result must be released by the
		/// caller.
		/// </summary>
		private CommandBarControl FindControlObj()
		{
			CommandBars commandBars = wordApp.CommandBars;
			try
			{
				CommandBar mainMenu = commandBars.ActiveMenuBar;
				try
				{
					return mainMenu.FindControl(
						Type.Missing,
						Type.Missing,
						tag,
						Type.Missing,
						true
						);
				}
				finally
				{
					Marshal.ReleaseComObject(mainMenu);
				}
			}
			finally
			{
				Marshal.ReleaseComObject(commandBars);
			}
		}

		/// <summary>
		/// Saves the current customization context and switches it to the Normal template so the
		/// control is found and changed there.
		/// </summary>
		private CommandBarControl GetControlObj(out object context)
		{
			context = SwitchToNormalTemplate();
			// The control is looked up only after the context has changed.
			return FindControlObj();
		}

		/// <summary>
		/// Switches the customization context to the Normal template and returns the previous one,
		/// or null if it could not be read.
		/// </summary>
		private object SwitchToNormalTemplate()
		{
			object context;
			try
			{
				// Reading this property can throw; null then means nothing is restored later.
				context = wordApp.CustomizationContext;
			}
			catch
			{
				// undocument Word property
				// accessing will cause any exceptions
				context = null;
			}

			Template normalTemplate = wordApp.NormalTemplate;
			try
			{
				// The template reference is released right after it is set as the context.
				wordApp.CustomizationContext = normalTemplate;
			}
			finally
			{
				Marshal.ReleaseComObject(normalTemplate);
			}
			return context;
		}

		/// <summary>
		/// Releases the control, if one was found, marks Normal as saved and restores the earlier
		/// context, even when the control release throws.
		/// </summary>
		private void ReleaseControlObj(CommandBarControl control, object context)
		{
			try
			{
				if (control != null)
				{
					Marshal.ReleaseComObject(control);
				}
			}
			finally
			{
				RestoreContext(context);
			}
		}

		/// <summary>
		/// Marks Normal as saved and restores the context SwitchToNormalTemplate returned.
		/// </summary>
		private void RestoreContext(object context)
		{
			Template normalTemplate = wordApp.NormalTemplate;
			try
			{
				// Mark the template as saved so Word does not prompt about our changes.
				normalTemplate.Saved = true;
			}
			finally
			{
				Marshal.ReleaseComObject(normalTemplate);
			}

			if (context != null)
			{
				// Restore the context to what it was before the GetControlObj call
				try
				{
					// The saved context is released after being restored, so it can be used
					// only once.
					wordApp.CustomizationContext = context;
				}
				finally
				{
					Marshal.ReleaseComObject(context);
				}
			}
		}


        protected override void setVisible(bool visible)
        {
			// While inactive the request is dropped, and the cached value is not updated either.
			if (!isActive)
			{
				return;
			}

			object context;
			CommandBarControl control = GetControlObj(out context);
			try
			{
				// The cached value and the control change together, inside the switched context; with
				// no control on the active menu bar neither changes.
				if (control != null)
				{
					this.visible = control.Visible = visible;
				}
			}
			finally
			{
				ReleaseControlObj(control, context);
			}
        }

        protected override void setEnabled(bool enabled)
        {
			if (!isActive)
			{
				return;
			}

			object context;
			CommandBarControl control = GetControlObj(out context);
			try
			{
				// Same as setVisible: the context is switched to Normal for the change and always
				// restored.
				if (control != null)
				{
					this.enabled = control.Enabled = enabled;
				}
			}
			finally
			{
				ReleaseControlObj(control, context);
			}
        }
    }
}
