using TORSARA.Model;
using TORSARA.Options;

namespace TORSARA.WatermarkerUtil
{
	/// <summary>
	/// 水印接口
	/// </summary>
	public interface IWatermarker
	{
		/// <summary>
		/// Stamps the file the implementation was built with and overwrites it. Returns false
		/// rather than throwing on failure.
		/// </summary>
		bool AddWMRK(WatermarkerOptions options);
	}
	/// <summary>
	/// 水印位置
	/// </summary>
	public enum WMRK_POS
	{
		/// <summary>
		/// 左上
		/// </summary>
		LEFT_TOP,
		/// <summary>
		/// 顶部
		/// </summary>
		MIDDLE_TOP,
		/// <summary>
		/// 右上
		/// </summary>
		RIGHT_TOP,
		/// <summary>
		/// 左边
		/// </summary>
		LEFT_MIDDLE,
		/// <summary>
		/// 中间
		/// </summary>
		CENTER,
		/// <summary>
		/// 右边
		/// </summary>
		RIGHT_MIDDLE,
		/// <summary>
		/// 左下
		/// </summary>
		LEFT_BOTTOM,
		/// <summary>
		/// 底部
		/// </summary>
		MIDDLE_BOTTOM,
		/// <summary>
		/// 右下
		/// </summary>
		RIGHT_BOTTOM
	}

}
