/*
 * Builds a toolbar, a dropdown, a menu button and a menu popup on a Manager with no Outlook
 * inspector, prints the Default state of each, then calls the click delegate twice and prints the
 * counter. Every button is given the same delegate from MakeSTAButtonClickEventCall, so a click on
 * any of them bumps the one counter. The dropdown and popup take no delegate. The Manager is
 * disposed when the using block ends, before Run returns 0.
 */
using System;
using Microsoft.Office.Core;
using MiraTia.Outlook.CmdBar;

namespace Example
{
    /// <summary>
    /// MiraTia.Outlook.CmdBar, as the add-in sets it up. Inspectors come from a running Outlook,
    /// so only the set-up and a click run here.
    /// </summary>
    static class CmdBarExample
    {
        public static int Run()
        {
            // Every add, print and click below happens inside this block, so all of them run while
            // the Manager is still alive.
            using (Manager manager = new Manager())
            {
                int clicks = 0;
                // The lambda captures the local clicks, so each run of the wrapped lambda changes
                // the value that the final WriteLine reads.
                ButtonClickEvent send = manager.MakeSTAButtonClickEventCall(() => clicks++);

                OLCommandBar toolbar = manager.AddCommandBar("Courier", MsoBarPosition.msoBarTop);
                OLCommandBarButton sendButton = toolbar.AddCommandBarButton("Send with Courier", "courier.send", false,
                    MsoButtonStyle.msoButtonIconAndCaption, MsoButtonState.msoButtonUp, true, true, null, send);
                OLCommandBarPopup more = toolbar.AddCommandBarDropdown("More", "courier.more", true, true, true);
                more.AddCommandBarButton("Options", "courier.options", false,
                    MsoButtonStyle.msoButtonCaption, MsoButtonState.msoButtonUp, true, false, null, send);
                OLMenuButton menuButton = manager.AddMenuButton("Courier options", "courier.menu", 30007, -30017, true,
                    MsoButtonStyle.msoButtonCaption, MsoButtonState.msoButtonUp, true, true, null, send);
                OLMenuPopup popup = manager.AddMenuPopup("Courier", "courier.popup", 30002, 0, true, true, true);
                // This is the only button that starts in msoButtonDown, which is -1 in
                // MsoButtonState. Every other button starts in msoButtonUp.
                popup.AddMenuButton("Check status", "courier.status", false,
                    MsoButtonStyle.msoButtonCaption, MsoButtonState.msoButtonDown, true, true, null, send);

                Console.WriteLine("toolbar button: visible " + sendButton.Default.Visible + ", state " + sendButton.Default.State);
                Console.WriteLine("dropdown:       enabled " + more.Default.Enabled);
                // Current is checked for null before use and printed as none when no current
                // instance exists.
                Console.WriteLine("menu button:    visible " + menuButton.Default.Visible + ", current " + (menuButton.Current == null ? "none" : "set"));
                Console.WriteLine("menu popup:     visible " + popup.Default.Visible);

                // Calling the delegate directly plays the part of two clicks. The printed count is
                // 2 only if the delegate runs the lambda once per call and has finished by the
                // time the call returns.
                send();
                send();
                Console.WriteLine("clicks run on the UI thread: " + clicks);
                Console.WriteLine("NewInspector, Activate, Deactivate and Close take an Outlook Inspector: they run inside Outlook.");
            }
            return 0;
        }
    }
}
