/*
 * Base for a command bar that belongs to one inspector: it builds a bar from the owner's name and
 * position, lets each of the owner's children create its control inside it, and forwards Activate,
 * Deactivate and Close to those children.
 */
using System;
using Office = Microsoft.Office.Core;
using System.Runtime.InteropServices;

namespace MiraTia.Outlook.CmdBar {
	using Outlook = Microsoft.Office.Interop.Outlook;
	abstract class OLCommandBarImpl {
		protected readonly OLCommandBar owner;
		protected internal Office.CommandBar commandBar;

		public OLCommandBarImpl(OLCommandBar owner) {
			this.owner = owner;
		}

		protected void CreateCommandBar(Outlook.Inspector inspector, Office.CommandBarControls parent) {
			Office.CommandBars commandBars = inspector.CommandBars;
		try{
			commandBar = commandBars.Add(owner.name, owner.position, Type.Missing, true);
		}
		finally {
			Marshal.ReleaseComObject(commandBars);
		}
			// The bar is shown only after every child control has been added.
			Office.CommandBarControls cs = commandBar.Controls;
		try {
			foreach (IOLObject obj in owner.buttons)
				obj.NewInspector(inspector, cs);
		} finally {
			Marshal.ReleaseComObject(cs);
		}
			commandBar.Visible = true;
		}

		protected void DeleteCommandBar(Outlook.Inspector inspector) {
			commandBar.Visible = false;

			// Children are closed before the bar is deleted, so each removes its own control
			// first.
			foreach (IOLObject obj in owner.buttons)
				obj.Close(inspector);

			commandBar.Delete();
			Marshal.ReleaseComObject(commandBar);
			commandBar = null;
		}


		protected void ActivateCommandBar(Outlook.Inspector inspector) {
			foreach (IOLObject obj in owner.buttons)
				obj.Activate(inspector);
		}

		protected void DeactivateCommandBar(Outlook.Inspector inspector) {
			foreach (IOLObject obj in owner.buttons)
				obj.Deactivate(inspector);
		}
	}
}
