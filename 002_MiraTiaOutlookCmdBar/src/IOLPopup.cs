/*
 * Gives callers read and write access to a popup control's visibility and enabled flag.
 */
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace MiraTia.Outlook.CmdBar
{
    public interface IOLPopup
    {
        Boolean Visible { get; set; }
        Boolean Enabled { get; set; }
    }
}
