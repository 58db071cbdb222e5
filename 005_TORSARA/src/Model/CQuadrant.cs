/*
 * Handles the centre cell: the text is centred on the whole canvas, and GetZoom is overridden so
 * that 45-degree text may fill all three cells in each direction instead of one.
 */
using System;
using System.Drawing;

namespace TORSARA.Model
{
    class CQuadrant : AbstractQuadrant, IQuadrant
    {
        public override Point GetStartPoint()
        {
            // With cells of 100×100 and a scaled text image of 120×40, the start point is ((300 −
            // 120)/2, (300 − 40)/2) = (90, 130). GetZoom runs once for each coordinate.
            Point startPoint = new Point()
            {
                X = (3 * this.width - (int)(this.fontWidth * GetZoom())) / 2,
                Y = (3 * this.height - (int)(this.fontHeight * GetZoom())) / 2
            };
            return startPoint;
        }

        public override double GetZoom()
        {
            double zoom = 1;

            if (this.angle == 0)
            {
                zoom = (3.0 * this.width) / this.fontWidth > 1 ? 1 : (3.0 * this.width) / this.fontWidth;
                if ((this.fontWidth * zoom) / this.length < DPI_LIMIT)
                {
                    zoom = (1.0 * DPI_LIMIT * this.length) / this.fontWidth;
                }
                return zoom;
            }

            if (this.angle == 45)
            {
                // Uses 3.0 × the cell size: width 100 and fontWidth 600 give w = 0.5, where the
                // base class would give about 0.17.
                double w = 3.0 * this.width / this.fontWidth;
                double h = 3.0 * this.height / this.fontHeight;
                zoom = w < 1.0 || h < 1 ? (w < h ? w : h) : 1;

                if ((Math.Sqrt(2) * this.fontWidth * zoom) / this.length < DPI_LIMIT)
                {
                    zoom = (DPI_LIMIT * this.length) / (Math.Sqrt(2) * this.fontWidth);
                }
                return zoom;
            }

            // Vertical text may span the full column of three cells, as in the base class.
            zoom = (3.0 * this.height) / this.fontHeight > 1 ? 1 : (3.0 * this.height) / this.fontHeight;
            if ((this.fontHeight * zoom) / this.length < DPI_LIMIT)
            {
                zoom = (1.0 * DPI_LIMIT * this.length) / this.fontHeight;
            }
            return zoom;
        }

    }
}
