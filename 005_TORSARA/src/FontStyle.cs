namespace TORSARA
{
	/// <summary>
	/// 水印字体格式
	/// </summary>
	public enum FontStyle
	{
		/// <summary>
		/// Starts at 1, so an unset value of 0 matches no member and the switches treat it as
		/// Regular.
		/// </summary>
		REGULAR = 1,
		BOLD = 2,
		ITALIC = 3,
		ALL = 4
	}
}
