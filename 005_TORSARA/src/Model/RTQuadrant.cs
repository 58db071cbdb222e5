/*
 * Computes the right-top start point, with the rows opposite to RBQuadrant: IMAGE uses the band at
 * y = 0, and other types use the band at 2 × height or the far edge. X is right-aligned for level
 * text and centred in the third column for other angles. At 45 degrees, IMAGE centres the text on
 * 2.5 × width while other types right-align it with a clamp at 0.
 */
using System;
using System.Drawing;

namespace TORSARA.Model
{
    class RTQuadrant : AbstractQuadrant, IQuadrant
    {
        public override Point GetStartPoint()
        {
            Point startPoint = new Point();

            if (this.type == WMRK_TYPE.IMAGE)
            {
                if (this.angle == 0)
                {
                    startPoint.X = 3 * this.width - (int)(this.fontWidth * GetZoom());
                    startPoint.Y = (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else if (this.angle == 45)
                {
                    // Width 100 and scaled width 60 give 250 − 30 = 220. Because width × 5 / 2 is
                    // integer division, width 101 gives 252 before the subtraction.
                    startPoint.X = (int)(this.width * 5 / 2 - (this.fontWidth * GetZoom()) / 2);
                    startPoint.Y = (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else
                {
                    startPoint.X = 2 * this.width + (int)(this.width - this.fontWidth * GetZoom()) / 2;
                    startPoint.Y = 0;
                }
            }
            else
            {
                if (this.angle == 0)
                {
                    // Right-aligned as in the RB case, and clamped at 0 when the scaled text is
                    // wider than the canvas.
                    startPoint.X = Math.Max(0, (int)(3 * this.width - this.fontWidth * GetZoom()));
                    startPoint.Y = 2 * this.height + (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else if (this.angle == 45)
                {
                    // Right-aligned and clamped: 300 − 320 is below 0, so X = 0.
                    startPoint.X = ((int)(3 * this.width - this.fontWidth * GetZoom() >= 0 ? (3 * this.width - this.fontWidth * GetZoom()) : 0));
                    startPoint.Y = this.height * 5 / 2 - (int)(this.fontHeight * GetZoom() / 2);
                }
                else
                {
                    startPoint.X = 2 * this.width + (int)(this.width - this.fontWidth * GetZoom()) / 2;
                    startPoint.Y = 3 * this.height - (int)(this.fontHeight * GetZoom());
                }
            }
            return startPoint;
        }

    }
}
