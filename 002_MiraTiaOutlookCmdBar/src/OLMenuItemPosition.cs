namespace MiraTia.Outlook.CmdBar
{
	/// <summary>
	/// Position of a menu item in its parent menu: None appends it, a positive id inserts it after
	/// the control with that id and a negative one before it.
	/// </summary>
	internal static class OLMenuItemPosition
	{
		internal const int None = 0;
	}
}
