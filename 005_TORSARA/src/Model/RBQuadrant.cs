/*
 * Computes the right-bottom start point. Level and 45-degree text is right-aligned to 3 × width,
 * while other angles are centred in the third column. IMAGE places Y in or against the band from 2
 * × height, and other types use the band at y = 0. Only other types clamp the right-aligned X at
 * 0.
 */
using System;
using System.Drawing;

namespace TORSARA.Model
{
    class RBQuadrant : AbstractQuadrant, IQuadrant
    {
        public override Point GetStartPoint()
        {
            Point startPoint = new Point();

            if (this.type == WMRK_TYPE.IMAGE)
            {
                if (this.angle == 0)
                {
                    // Cell width 100 and scaled width 120 give X = 300 − 120 = 180. The double is
                    // truncated after the subtraction.
                    startPoint.X = (int)(3 * this.width - this.fontWidth * GetZoom());
                    startPoint.Y = 2 * this.height + (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else if (this.angle == 45)
                {
                    startPoint.X = (int)(3 * this.width - this.fontWidth * GetZoom());
                    startPoint.Y = 3 * this.height - (int)(this.fontHeight * GetZoom());
                }
                else
                {
                    // Centred in the third column: a scaled width of 60 gives 200 + (100 − 60)/2 =
                    // 220.
                    startPoint.X = 2 * this.width + (int)(this.width - this.fontWidth * GetZoom()) / 2;
                    startPoint.Y = 3 * this.height - (int)(this.fontHeight * GetZoom());
                }
            }
            else
            {
                if (this.angle == 0)
                {
                    startPoint.X = Math.Max(0, (int)(3 * this.width - this.fontWidth * GetZoom()));
                    startPoint.Y = (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else if (this.angle == 45)
                {
                    startPoint.X = ((int)(3 * this.width - this.fontWidth * GetZoom() >= 0 ? (3 * this.width - this.fontWidth * GetZoom()) : 0));
                    startPoint.Y = (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else
                {
                    startPoint.X = 2 * this.width + (int)(this.width - this.fontWidth * GetZoom()) / 2;
                    startPoint.Y = 0;
                }

            }
            return startPoint;
        }

    }
}
