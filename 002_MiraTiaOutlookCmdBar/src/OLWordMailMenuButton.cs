/*
 * Gives each Word-editor inspector its own visible, enabled and state values for a menu button,
 * and writes them to the impl passed in whenever that inspector becomes active.
 */
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace MiraTia.Outlook.CmdBar
{
	internal class OLWordMailMenuButton : OLMenuButtonImpl, IOLObject
	{
		readonly OLWordMailMenuButtonImpl impl;
		bool isActive;

        public OLWordMailMenuButton(OLMenuButton owner, OLWordMailMenuButtonImpl impl)
			: base(owner)
		{
			this.impl = impl;
		}

        void IOLObject.NewInspector(Inspector inspector, CommandBarControls parent)
        {
			((IOLObject)impl).NewInspector(inspector, parent);
			// The inspector starts from the owner's current values when it appears.
			visible = owner.visible;
			enabled = owner.enabled;
			state = owner.state;
        }

        void IOLObject.Activate(Inspector inspector)
		{
			((IOLObject)impl).Activate(inspector);
			// Writes this inspector's saved values to impl, replacing any values set through it
			// while this inspector was inactive.
			isActive = true;
			impl.Visible = visible;
			impl.Enabled = enabled;
			impl.State = state;
        }

		void IOLObject.Deactivate(Inspector inspector)
        {
			isActive = false;
			((IOLObject)impl).Deactivate(inspector);
        }

        void IOLObject.Close(Inspector inspector)
		{
			((IOLObject)impl).Close(inspector);
		}

        protected override void setVisible(bool visible)
        {
			// While inactive, only the local copy changes; the new value reaches impl at the next
			// Activate.
			if (isActive)
			{
				impl.Visible = visible;
			}
			this.visible = visible;
        }

        protected override void setEnabled(bool enabled)
        {
			if (isActive)
			{
				impl.Enabled = enabled;
			}
			this.enabled = enabled;
        }

        protected override void setState(MsoButtonState state)
        {
			if (isActive)
			{
				impl.State = state;
			}
			this.state = state;
        }
    }

}
