/*
 * Computes where a right-edge watermark starts, with width and height being one third of the page.
 * For angles 0 and 45, the zoom-scaled mark's right edge meets the page edge and the mark is
 * centred in the middle band. Any other angle centres it inside the right column and vertically on
 * the whole page.
 */
using System.Drawing;

namespace TORSARA.Model
{
	/// <summary>
	/// 页面右边栏
	/// </summary>
	class RMQuadrant:AbstractQuadrant,IQuadrant
	{
		public override Point GetStartPoint()
		{
			Point point = new Point();
			//水印图片
			if (this.type == WMRK_TYPE.IMAGE)
			{
				if (angle == 0)
				{
					point.X = (int)(3 * this.width - this.fontWidth * this.GetZoom());
					point.Y = this.height + (this.height - (int)(this.fontHeight * this.GetZoom()))/2;
					return point;
				}
				else if (angle == 45)
				{
					point.X = (int)(3 * this.width - this.fontWidth * this.GetZoom());
					point.Y = this.height + (this.height - (int)(this.fontHeight * this.GetZoom())) / 2;
					return point;
				}
				else
				{
					// Width 200 and a scaled mark width of 80 give 400 + 60 = 460.
					point.X = 2 * this.width + (int)(this.width - this.fontWidth*this.GetZoom())/2;
					point.Y = (3 * this.height - (int)(this.fontHeight * this.GetZoom())) / 2;
					return point;
				}
			}
			//水印文档区域
			else
			{
				if (angle == 0)
				{
					point.X = (int)(3 * this.width - this.fontWidth * this.GetZoom());
					point.Y = this.height + (this.height - (int)(this.fontHeight * this.GetZoom())) / 2;
					return point;
				}
				else if (angle == 45)
				{
					point.X = (int)(3 * this.width - this.fontWidth * this.GetZoom());
					// Same centring as the 0 case, but the scaled height is halved before
					// truncating, so rounding can differ by a pixel.
					point.Y = 3*this.height/2 - (int)(this.fontHeight * this.GetZoom()/2);
					return point;
				}
				else
				{
					point.X = 2 * this.width + (int)(this.width - this.fontWidth * this.GetZoom()) / 2;
					point.Y = (3 * this.height - (int)(this.fontHeight * this.GetZoom())) / 2;
					return point;
				}
			}
		}
	}
}
