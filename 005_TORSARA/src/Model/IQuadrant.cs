using System.Drawing;

namespace TORSARA.Model
{
	/// <summary>
	/// 象限
	/// </summary>
	public interface IQuadrant
	{
		//设置水印类型
		void SetType(WMRK_TYPE type);
		//设置页面大小
		void SetSize(int width,int height);
		//设置字体大小
		void SetFontSize(int fontWidth,int fontHeight);
		//设置水印角度
		void SetDirection(int angle);
		//设置水印长度
		void SetTextLength(int length);
		//Graphics调用的起始位置
		Point GetStartPoint();
		//计算缩放比例
		double GetZoom();
	}
	//设置水印类型
	public enum WMRK_TYPE
	{
		/// <summary>
		/// IMAGE and PDF select which placement formulas a quadrant uses.
		/// </summary>
		IMAGE,PDF
	}
}
