/*
 * Runs the shared command-bar helpers for an inspector that uses the Word editor. Before every
 * create, activate, deactivate or delete, it points Word's customization context at that
 * inspector's document.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using IWordApplication = Microsoft.Office.Interop.Word.Application;
using IWordDocument = Microsoft.Office.Interop.Word.Document;

namespace MiraTia.Outlook.CmdBar
{
	/// <summary>
	/// Helper class for managing a Word mail system menu.
	/// </summary>
	internal class OLWordMailCommandBar : OLCommandBarImpl, IOLObject
	{
		public OLWordMailCommandBar(OLCommandBar owner)
			: base(owner)
		{
		}

		void IOLObject.NewInspector(Inspector inspector, CommandBarControls parent)
		{
			SwitchContextToDocument(inspector);
			CreateCommandBar(inspector, parent);
		}

        void IOLObject.Activate(Inspector inspector)
        {
			SwitchContextToDocument(inspector);
            ActivateCommandBar(inspector);
		}

		void IOLObject.Deactivate(Inspector inspector)
        {
			SwitchContextToDocument(inspector);
			DeactivateCommandBar(inspector);
		}

		void IOLObject.Close(Inspector inspector)
        {
			SwitchContextToDocument(inspector);
			DeleteCommandBar(inspector);
		}

		private void SwitchContextToDocument(Inspector inspector)
		{
			// The document and its Application are both COM wrappers, and each is released in a
			// finally block, so their references drop even when setting the context throws; the
			// application is released before the document it came from.
			IWordDocument doc = (IWordDocument)inspector.WordEditor;
			try
			{
				IWordApplication app = doc.Application;
				try
				{
					app.CustomizationContext = doc;
				}
            finally
            {
					Marshal.ReleaseComObject(app);
				}
			}
			finally
			{
				Marshal.ReleaseComObject(doc);
			}
		}
	}
}
