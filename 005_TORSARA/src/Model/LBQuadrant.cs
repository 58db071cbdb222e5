/*
 * Computes the bottom-left start point. For IMAGE, level and 45-degree text starts at the left
 * edge, centred in the band from 2 × height. Other angles are centred in the first column and
 * flush with 3 × height. Any other type uses the band and edge at y = 0 instead.
 */
using System.Drawing;

namespace TORSARA.Model
{
    class LBQuadrant : AbstractQuadrant, IQuadrant
    {
        public override Point GetStartPoint()
        {
            Point startPoint = new Point();

            if (this.type == WMRK_TYPE.IMAGE)
            {
                if (this.angle == 0)
                {
                    startPoint.X = 0;
                    // With height 100 and a scaled text height of 40, Y = 200 + (100 − 40)/2 =
                    // 230.
                    startPoint.Y = 2 * this.height + (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else if (this.angle == 45)
                {
                    startPoint.X = 0;
                    startPoint.Y = 2 * this.height + (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else
                {
                    startPoint.X = (this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    // Flush with the far edge: the same numbers give 300 − 40 = 260.
                    startPoint.Y = 3 * this.height - (int)(this.fontHeight * GetZoom());
                }
            }
            else
            {
                if (this.angle == 0)
                {
                    startPoint.X = 0;
                    startPoint.Y = (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else if (this.angle == 45)
                {
                    startPoint.X = 0;
                    startPoint.Y = (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else
                {
                    startPoint.X = (this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    startPoint.Y = 0;
                }
            }
            return startPoint;
        }

    }
}
