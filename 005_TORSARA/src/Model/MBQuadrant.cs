/*
 * Computes where a bottom-band watermark starts, with width and height being one third of the
 * page, so the page spans 3*width by 3*height. Every branch centres the zoom-scaled mark across
 * the page width: width 200, fontWidth 100 and zoom 1 give X = (600 - 100) / 2 = 250. Image marks
 * sit at the page bottom, and PDF marks sit within the first band.
 */
using System.Drawing;

namespace TORSARA.Model
{
	/// <summary>
	/// 页面底部
	/// </summary>
	class MBQuadrant:AbstractQuadrant,IQuadrant
	{
		public override Point GetStartPoint()
		{
			Point point = new Point();
			//水印图片
			if (this.type == WMRK_TYPE.IMAGE)
			{
				if (angle == 0)
				{
					point.X = (int)(3 * this.width - this.fontWidth*this.GetZoom()) / 2;
					// Centred inside the bottom third: height 200 and a scaled height of 60 give
					// 400 + 70 = 470.
					point.Y = 2 * this.height + (this.height - (int)(this.fontHeight * this.GetZoom())) / 2;
					return point;
				}
				else if (angle == 45)
				{
					point.X = (int)(3 * this.width - this.fontWidth * this.GetZoom()) / 2;
					point.Y = (3 * this.height - (int)(this.fontHeight * this.GetZoom()));
					return point;
				}
				else
				{
					point.X = (int)(3 * this.width - this.fontWidth * this.GetZoom()) / 2;
					point.Y = (3 * this.height - (int)(this.fontHeight * this.GetZoom()));
					return point;
				}
			}
			//水印文档区域
			else
			{
				if (angle == 0)
				{
					point.X = (int)(3 * this.width - this.fontWidth * this.GetZoom()) / 2;
					point.Y = (this.height - (int)(this.fontHeight * this.GetZoom())) / 2;
					return point;
				}
				else if (angle == 45)
				{
					point.X = (int)(3 * this.width - this.fontWidth * this.GetZoom()) / 2;
					point.Y = (this.height - (int)(this.fontHeight * this.GetZoom())) / 2;
					return point;
				}
				else
				{
					point.X = (int)(3 * this.width - this.fontWidth * this.GetZoom()) / 2;
					point.Y = 0;
					return point;
				}
			}
		}
	}
}
