/*
 * Computes the middle-top start point; X always centres the scaled text across all three columns.
 * For IMAGE, Y centres level and 45-degree text in the band at y = 0 and puts other angles at y =
 * 0. For other types, Y centres the text in the band at 2 × height or puts it flush with 3 ×
 * height.
 */
using System.Drawing;

namespace TORSARA.Model
{
    class MTQuadrant : AbstractQuadrant, IQuadrant
    {
        public override Point GetStartPoint()
        {
            Point startPoint = new Point();

            if (this.type == WMRK_TYPE.IMAGE)
            {
                if (this.angle == 0)
                {
                    // With cell width 100 and scaled width 120, X = (300 − 120)/2 = 90. Text wider
                    // than the canvas gives a negative X, for example (300 − 400)/2 = −50.
                    startPoint.X = (3 * this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    startPoint.Y = (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else if (this.angle == 45)
                {
                    startPoint.X = (3 * this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    startPoint.Y = (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else
                {
                    startPoint.X = (3 * this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    startPoint.Y = 0;
                }
            }
            else
            {
                if (this.angle == 0)
                {
                    //不旋转，文字应该放在中间位置
                    startPoint.X = (3 * this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    startPoint.Y = this.height * 2 + (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else if (this.angle == 45)
                {
                    startPoint.X = (3 * this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    startPoint.Y = this.height * 5 / 2 - (int)(this.fontHeight * GetZoom() / 2);
                }
                else
                {
                    startPoint.X = (3 * this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    // Flush with the far edge: height 100 and a scaled height of 40 give 260.
                    startPoint.Y = 3 * this.height - (int)(this.fontHeight * GetZoom());
                }
            }
            return startPoint;
        }

    }
}
