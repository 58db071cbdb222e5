/*
 * Computes the left-middle start point. Level and 45-degree text starts at x = 0, vertically
 * centred in the middle band. Other angles are centred in the first column and across the full
 * height. IMAGE and other types differ only in how the 45-degree Y is rounded.
 */
using System.Drawing;

namespace TORSARA.Model
{
    class LMQuadrant : AbstractQuadrant, IQuadrant
    {
        public override Point GetStartPoint()
        {
            Point startPoint = new Point();
            if (this.type == WMRK_TYPE.IMAGE)
            {
                if (this.angle == 0)
                {
                    startPoint.X = 0;
                    startPoint.Y = this.height + (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else if (this.angle == 45)
                {
                    startPoint.X = 0;
                    startPoint.Y = this.height + (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else
                {
                    startPoint.X = (this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    startPoint.Y = (3 * this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
            }
            else
            {
                if (this.angle == 0)
                {
                    startPoint.X = 0;
                    startPoint.Y = this.height + (this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
                else if (this.angle == 45)
                {
                    startPoint.X = 0;
                    // Centres the text on 1.5 × height: height 101 and scaled height 40 give 303/2
                    // − 20 = 131. This matches the 101 + 61/2 = 131 of the IMAGE form.
                    startPoint.Y = this.height * 3 / 2 - (int)(this.fontHeight * GetZoom() / 2);
                }
                else
                {
                    startPoint.X = (this.width - (int)(this.fontWidth * GetZoom())) / 2;
                    startPoint.Y = (3 * this.height - (int)(this.fontHeight * GetZoom())) / 2;
                }
            }
            return startPoint;
        }

    }
}
