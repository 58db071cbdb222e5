/*
 * Holds the shared sizing state and zoom rule for placing a rotated text image on a canvas split
 * into a 3×3 grid. The drawing code sets the cell size, text image size, angle, character count
 * and type through the setters. It then calls GetZoom for a scale factor and GetStartPoint, which
 * each position subclass implements, for the top-left corner of the scaled text.
 */
using System;
using System.Drawing;

namespace TORSARA.Model
{
    public abstract class AbstractQuadrant
    {
        //水印比例
        protected const int DPI_LIMIT = 8;

        //宽度
        protected int width;

        //高度
        protected int height;

        //字体宽度
        protected int fontWidth;

        //字体高度
        protected int fontHeight;
        
        //旋转角度
        protected int angle;

        //区域类型
        protected WMRK_TYPE type;

        public abstract Point GetStartPoint();

        /// <summary>
        /// 设置区域大小
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void SetSize(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// 设置字体大小
        /// </summary>
        /// <param name="fontWidth"></param>
        /// <param name="fontHeight"></param>
        public void SetFontSize(int fontWidth, int fontHeight)
        {
            this.fontWidth = fontWidth;
            this.fontHeight = fontHeight;
        }

        /// <summary>
        /// 设置旋转的角度
        /// </summary>
        /// <param name="angle"></param>
        public void SetDirection(int angle)
        {
            this.angle = angle;
        }

        /// <summary>
        /// 设置区域类型
        /// </summary>
        /// <param name="type"></param>
        public void SetType(WMRK_TYPE type)
        {
            this.type = type;
        }

        protected int length = 190;

        public void SetTextLength(int length)
        {
            this.length = length;
        }

        public virtual double GetZoom()
        {
            double zoom = 1;

            if (this.angle == 0)
            {
                // Level text may span all three cells. With width 100 and fontWidth 600 the zoom
                // is 300/600 = 0.5, and the cap at 1 means text is never enlarged just to fit.
                zoom = (3.0 * this.width) / this.fontWidth > 1 ? 1 : (3.0 * this.width) / this.fontWidth;
                if ((this.fontWidth * zoom) / this.length < DPI_LIMIT)
                {
                    // If the scaled text gives under DPI_LIMIT pixels per character, zoom is
                    // raised to exactly that floor, even above 1. For example, fontWidth 600 and
                    // length 100 give 600×0.5/100 = 3, so zoom becomes 8×100/600 ≈ 1.33.
                    zoom = (1.0 * DPI_LIMIT * this.length) / this.fontWidth;
                }
                return zoom;
            }

            if (this.angle == 45)
            {
                // At 45 degrees the rotated image must fit one cell in both directions, so the
                // smaller ratio wins once either is below 1. The floor here uses √2 × fontWidth.
                double w = 1.0 * this.width / this.fontWidth;
                double h = 1.0 * this.height / this.fontHeight;
                zoom = w < 1.0 || h < 1 ? (w < h ? w : h) : 1;

                if ((Math.Sqrt(2) * this.fontWidth * zoom) / this.length < DPI_LIMIT)
                {
                    zoom = (DPI_LIMIT * this.length) / (Math.Sqrt(2) * this.fontWidth);
                }
                return zoom;
            }

            // Any other angle, 90 and 135 included, is sized by height across three cells, in the
            // same way as the level case.
            zoom = (3.0 * this.height) / this.fontHeight > 1 ? 1 : (3.0 * this.height) / this.fontHeight;
            if ((this.fontHeight * zoom) / this.length < DPI_LIMIT)
            {
                zoom = (1.0 * DPI_LIMIT * this.length) / this.fontHeight;
            }
            return zoom;
        }
    }
}
