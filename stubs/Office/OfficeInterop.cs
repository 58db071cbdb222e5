// Stand-in for the Office (Microsoft.Office.Core), Outlook and Word primary interop assemblies and
// stdole, which are not served here. It declares only the types and members that
// MiraTia.Outlook.CmdBar calls. Every object of these types comes from a running Outlook (through
// the Inspector it hands to the add-in); nothing here implements them.
using System.Runtime.InteropServices;

namespace stdole
{
    public interface IPictureDisp { }
}

namespace Microsoft.Office.Core
{
    public enum MsoBarPosition { msoBarLeft = 0, msoBarTop = 1, msoBarRight = 2, msoBarBottom = 3, msoBarFloating = 4, msoBarPopup = 5, msoBarMenuBar = 6 }
    /// <summary>
    /// Office's MsoButtonStyle has more styles than these four; only these are declared in this
    /// stub.
    /// </summary>
    public enum MsoButtonStyle { msoButtonAutomatic = 0, msoButtonIcon = 1, msoButtonCaption = 2, msoButtonIconAndCaption = 3 }
    public enum MsoButtonState { msoButtonUp = 0, msoButtonDown = -1, msoButtonMixed = 2 }
    /// <summary>
    /// Office's MsoControlType has many more control types, such as msoControlEdit and
    /// msoControlDropdown; this stub declares only the button and the popup.
    /// </summary>
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public interface CommandBars
    {
        CommandBar Add([Optional] object Name, [Optional] object Position, [Optional] object MenuBar, [Optional] object Temporary);
        CommandBarControl FindControl([Optional] object Type, [Optional] object Id, [Optional] object Tag, [Optional] object Visible);
        CommandBar ActiveMenuBar { get; }
    }

    public interface CommandBar
    {
        CommandBarControls Controls { get; }
        bool Visible { get; set; }
        void Delete();
        CommandBarControl FindControl([Optional] object Type, [Optional] object Id, [Optional] object Tag, [Optional] object Visible, [Optional] object Recursive);
    }

    public interface CommandBarControls
    {
        CommandBarControl Add([Optional] object Type, [Optional] object Id, [Optional] object Parameter, [Optional] object Before, [Optional] object Temporary);
        int Count { get; }
        CommandBarControl this[object Index] { get; }
    }

    public interface CommandBarControl
    {
        int Id { get; }
        string Caption { get; set; }
        string Tag { get; set; }
        bool BeginGroup { get; set; }
        bool Visible { get; set; }
        bool Enabled { get; set; }
        void Delete([Optional] object Temporary);
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public interface CommandBarButton : CommandBarControl
    {
        MsoButtonStyle Style { get; set; }
        MsoButtonState State { get; set; }
        stdole.IPictureDisp Picture { get; set; }
        stdole.IPictureDisp Mask { get; set; }
        void PasteFace();
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    public interface CommandBarPopup : CommandBarControl
    {
        CommandBarControls Controls { get; }
    }
}

namespace Microsoft.Office.Interop.Outlook
{
    public interface Application { }

    public interface Inspector
    {
        Microsoft.Office.Core.CommandBars CommandBars { get; }
        bool IsWordMail();
        object WordEditor { get; }
    }
}

namespace Microsoft.Office.Interop.Word
{
    public interface Application
    {
        object CustomizationContext { get; set; }
        Template NormalTemplate { get; }
        Window ActiveWindow { get; }
        Microsoft.Office.Core.CommandBars CommandBars { get; }
    }

    public interface Document
    {
        Application Application { get; }
    }

    public interface Template
    {
        bool Saved { get; set; }
    }

    public interface Window
    {
        bool EnvelopeVisible { get; }
    }
}
