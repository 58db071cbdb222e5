/*
 * Computes the left-top start point. For IMAGE the text sits in the band at y = 0: level text at x
 * = 0, 45-degree text centred in the first cell, and other angles centred in the first column and
 * flush with y = 0. Other types use the band at 2 × height and the far edge at 3 × height instead.
 */
using System.Drawing;

namespace TORSARA.Model
{
    class LTQuadrant : AbstractQuadrant, IQuadrant
    {
        public override Point GetStartPoint()
        {
            Point startPoint = new Point();

            if (this.type == WMRK_TYPE.IMAGE)
            {
                if (this.angle == 0)
                {
                    startPoint.X = 0;
                    startPoint.Y = (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else if (this.angle == 45)
                {
                    startPoint.X = (this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    startPoint.Y = (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else
                {
                    startPoint.X = (this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    startPoint.Y = 0;
                }
            }
            else
            {
                if (this.angle == 0)
                {
                    startPoint.X = 0;
                    startPoint.Y = this.height * 2 + (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else if (this.angle == 45)
                {
                    startPoint.X = 0;
                    // Centres the text on 2.5 × height: height 100 and a scaled text height of 40
                    // give 250 − 20 = 230.
                    startPoint.Y = this.height * 5 / 2 - (int)(this.fontHeight * GetZoom() / 2);
                }
                else
                {
                    startPoint.X = (this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    startPoint.Y = 3 * this.height - (int)(this.fontHeight * GetZoom());
                }

            }
            return startPoint;
        }

    }
}
