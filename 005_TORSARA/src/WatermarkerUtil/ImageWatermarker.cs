/*
 * Draws a text watermark onto a raster image and writes the result back over the source file.
 * AddWMRK copies the image onto a premultiplied-alpha canvas with the source DPI and renders the
 * text to its own bitmap, which GetRotateBitmap then rotates. The quadrant from GetQuadrant
 * supplies a zoom and start point, and the text is drawn through the opacity matrix from
 * GetImageAttributes. The result is saved to a temporary file chosen by extension and copied over
 * the source. Any exception makes AddWMRK return false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using TORSARA.Options;
using TORSARA.Model;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace TORSARA.WatermarkerUtil
{
    public class ImageWatermarker : IWatermarker
    {

        /// <summary>
        /// Initializes a new instance of <see cref="ImageWatermarker"/> class.
        /// </summary>
        public ImageWatermarker(string sourceFile)
        {
            // Only stores the path; the file is opened in AddWMRK.
            this.sourceFile = sourceFile;
        }

        /// <summary>
        /// 设置水印的位置
        /// </summary>
        /// <param name="position"></param>
        /// <param name="image"></param>
        private void SetWatermarkerPosition(SquaredPosition position, Image image)
        {
            double width = image.Width;
            double height = image.Height;
            this.waterMarkerX = position.Col * width / 3;
            this.waterMarkerY = (2 - position.Row) * height / 3;
        }

        private double waterMarkerX = 0.0;

        private double waterMarkerY = 0.0;

        private string sourceFile = null;
        /// <summary>
        /// Set by AddWMRK and read by GetRotateBitmap, so the rotated bitmap keeps the canvas
        /// resolution. AddWMRK must set them before any rotation.
        /// </summary>
        private float horizontalDpi;
        private float verticalDpi;

        /// <summary>
        /// 添加水印
        /// </summary>
        public bool AddWMRK(WatermarkerOptions options)
        {
            string tempFile;
            Bitmap img = null;
            try
            {
                // Image.FromFile keeps the file locked until the image is disposed, so img is
                // disposed before the copy back onto sourceFile, or when drawing fails.
                img = (Bitmap)Image.FromFile(this.sourceFile);

                //创建新底片
                using (Bitmap newBmp = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppPArgb))
                {
                    // DPI is copied from the source so that point-sized text measures and draws at
                    // the same physical size as on the original image. libgdiplus reads no
                    // resolution from a BMP (or a JPEG that states none) and answers 0, which
                    // SetResolution refuses; GDI+'s default of 96 dpi stands in for it then.
                    horizontalDpi = img.HorizontalResolution > 0 ? img.HorizontalResolution : 96f;
                    verticalDpi = img.VerticalResolution > 0 ? img.VerticalResolution : 96f;
                    newBmp.SetResolution(horizontalDpi, verticalDpi);
                    //画图面
                    Graphics graph = Graphics.FromImage(newBmp);
                    //画高质量的图
                    graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    //消除锯齿
                    graph.SmoothingMode = SmoothingMode.HighQuality;
                    //底片的水印被处理过的质量(透明度..)
                    graph.CompositingQuality = CompositingQuality.HighQuality;
                    //给底片画图
                    graph.DrawImage(img, new Rectangle(0, 0, newBmp.Width, newBmp.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);

                    //得到新底片的Graphics来画水印
                    graph.Dispose();
                    graph = Graphics.FromImage(newBmp);

                    //获取画笔
                    Font drawFont = null;
                    // Maps the project's FontStyle: BOLD, ITALIC, and ALL as bold plus italic; any
                    // other value draws regular. Size is in points, so 36 pt is 48 px on a 96 dpi
                    // canvas and 150 px at 300 dpi.
                    switch (options.TextWaterMarker.FontStyle)
                    {
                        case FontStyle.BOLD:
                            drawFont = new Font(options.TextWaterMarker.Font, options.TextWaterMarker.Size, System.Drawing.FontStyle.Bold);
                            break;
                        case FontStyle.ITALIC:
                            drawFont = new Font(options.TextWaterMarker.Font, options.TextWaterMarker.Size, System.Drawing.FontStyle.Italic);
                            break;
                        case FontStyle.ALL:
                            System.Drawing.FontStyle style = System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic;
                            drawFont = new Font(options.TextWaterMarker.Font, options.TextWaterMarker.Size, style);
                            break;
                        default:
                            drawFont = new Font(options.TextWaterMarker.Font, options.TextWaterMarker.Size, System.Drawing.FontStyle.Regular);
                            break;
                    }

                    //文字的宽度和高度
                    SizeF sizeF = graph.MeasureString(options.TextWaterMarker.Text, drawFont);

                    //旋转字符
                    Bitmap text = new Bitmap((int)sizeF.Width, (int)sizeF.Height, PixelFormat.Format32bppPArgb);
                    // Given the canvas DPI so that DrawString on g1 renders the point-sized font
                    // at the same pixel size that was measured.
                    text.SetResolution(horizontalDpi, verticalDpi);
                    Graphics g1 = Graphics.FromImage(text);
                    // The colour's own alpha is replaced by 200. The opacity matrix scales it
                    // again later, so opacity 0.5 leaves about 100 of 255.
                    SolidBrush drawBrush = new SolidBrush(Color.FromArgb(200, options.TextWaterMarker.Color));

                    //画出文字
                    g1.DrawString(options.TextWaterMarker.Text, drawFont, drawBrush, 0.0f, 0.0f);
                    Bitmap finalImg;
                    // ±45 is rotated by its negation, so a setting of 45 turns the text
                    // counter-clockwise on screen and it rises from left to right. Other angles
                    // rotate clockwise by the value given.
                    if (Math.Abs((int)options.TextWaterMarker.Angle) == 45)
                    {
                      finalImg = this.GetRotateBitmap(text, -1 * options.TextWaterMarker.Angle);
                    }
                    else
                    {
                      finalImg = this.GetRotateBitmap(text, options.TextWaterMarker.Angle);
                    }
                    IQuadrant quadrant = this.GetQuadrant(options.TextWaterMarker.Position);
                    // The quadrant gets the absolute angle, so −45 is sized as 45 and 135 falls
                    // into the height-based branch.
                    quadrant.SetDirection(Math.Abs((int)options.TextWaterMarker.Angle));
                    // The sizes come from the rotated bitmap, not the measured text, so the
                    // rotated bounding box is what has to fit.
                    quadrant.SetFontSize(finalImg.Width, finalImg.Height);
                    // Integer thirds: a 1000 × 600 canvas gives cells of 333 × 200.
                    quadrant.SetSize(newBmp.Width / 3, newBmp.Height / 3);
                    // The character count feeds the per-character floor in GetZoom.
                    quadrant.SetTextLength(options.TextWaterMarker.Text.Length);
                    quadrant.SetType(WMRK_TYPE.IMAGE);

                    //缩小倍数
                    double rate = quadrant.GetZoom();
                    // The destination rectangle is the start point plus the rotated size times
                    // rate, so 200 × 80 at 0.5 draws 100 × 40. The attributes are disposed after
                    // the draw.
                    using (ImageAttributes attributes = this.GetImageAttributes(options.TextWaterMarker.Opacity))
                        graph.DrawImage(finalImg,
                            new Rectangle(quadrant.GetStartPoint().X, quadrant.GetStartPoint().Y, (int)(1.0d * finalImg.Width * rate), (int)(1.0d * finalImg.Height * rate)),
                            0, 0, finalImg.Width, finalImg.Height, GraphicsUnit.Pixel, attributes);
                    // finalImg is owned here, because GetRotateBitmap returns a new bitmap.
                    graph.Dispose();
                    g1.Dispose();
                    drawFont.Dispose();
                    drawBrush.Dispose();
                    text.Dispose();
                    finalImg.Dispose();

                    //保存成新的文件
                    if (this.sourceFile.ToLower().EndsWith("gif"))
                    {
                        newBmp.Save(StringManager.TempGifFile, System.Drawing.Imaging.ImageFormat.Gif);
                        tempFile = StringManager.TempGifFile;
                    }
                    else if (this.sourceFile.ToLower().EndsWith("bmp"))
                    {
                        newBmp.Save(StringManager.TempBmpFile, System.Drawing.Imaging.ImageFormat.Bmp);
                        tempFile = StringManager.TempBmpFile;
                    }
                    else
                    {
                        // Every other image keeps the format it was read in: a JPEG stays JPEG and
                        // a PNG stays PNG.
                        newBmp.Save(StringManager.TempJpgFile, img.RawFormat);
                        tempFile = StringManager.TempJpgFile;
                    }
                }
                img.Dispose();
                // Overwrites the source with the temporary copy, then deletes the temporary file.
                FileInfo fileInfo = new FileInfo(tempFile);
                fileInfo.CopyTo(this.sourceFile, true);
                fileInfo.Delete();
            }
            catch (Exception)
            {
                if (img != null) img.Dispose();
                // Any exception, from loading through to copying, ends as false, which
                // TORSARAService reports as OPERATIONERROR.
                return false;
            }

            return true;
        }

        /// <summary>
        /// 透明度
        /// </summary>
        /// <param name="opacity"></param>
        /// <returns></returns>
        private ImageAttributes GetImageAttributes(double opacity)
        {
            // Leaves red, green and blue unchanged and multiplies each pixel's alpha by opacity,
            // so alpha 200 at opacity 0.5 becomes 100. Matrix44 keeps the homogeneous term at 1.
            ImageAttributes imgAttributes = new ImageAttributes();
            System.Drawing.Imaging.ColorMatrix matrix = new System.Drawing.Imaging.ColorMatrix();
            matrix.Matrix00 = 1.0f;              //R    红
            matrix.Matrix11 = 1.0f;              //G    绿
            matrix.Matrix22 = 1.0f;              //B    蓝
            matrix.Matrix33 = (float)opacity;    //A    透明
            matrix.Matrix44 = 1.0f;

            imgAttributes.SetColorMatrix(matrix);

            return imgAttributes;
        }

        /// <summary>
        /// 得到旋转位图
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        private Bitmap GetRotateBitmap(Bitmap bmp, float angle)
        {
            //图片的长和高
            int width = bmp.Width;
            int height = bmp.Height;

            //画图面底片
            PixelFormat pixel = PixelFormat.Format32bppPArgb;
            // Given the shared DPI so that DrawImageUnscaled, which sizes by resolution, copies
            // the bitmap pixel for pixel onto a transparent canvas.
            Bitmap newBmp = new Bitmap(width, height, pixel);
            newBmp.SetResolution(horizontalDpi, verticalDpi);
            //得到新图面
            Graphics g = Graphics.FromImage(newBmp);

            //清除画布,背景设置为透明
            g.Clear(Color.Transparent);

            //画原图
            g.DrawImageUnscaled(bmp, 0, 0);
            g.Dispose();

            GraphicsPath path = new GraphicsPath();
            path.AddRectangle(new RectangleF(0, 0, width, height));
            Matrix mtrx = new Matrix();
            mtrx.Rotate(angle);
            // Bounds of the rectangle after rotation: 100 × 20 at 45 degrees gives about 84.85 ×
            // 84.85, truncated to 84 × 84 for the new bitmap.
            RectangleF rct = path.GetBounds(mtrx);

            Bitmap newBmp2 = new Bitmap((int)rct.Width, (int)rct.Height, pixel);
            newBmp2.SetResolution(horizontalDpi, verticalDpi);
            g = Graphics.FromImage(newBmp2);

            // 清除画布,背景设置为透明
            g.Clear(Color.Transparent);
            // The transforms prepend, so each point is rotated first and then shifted by −rct.X,
            // −rct.Y. This brings the rotated box's corner to (0, 0).
            g.TranslateTransform(-rct.X, -rct.Y);
            g.RotateTransform(angle);
            g.InterpolationMode = InterpolationMode.HighQualityBilinear;
            g.DrawImageUnscaled(newBmp, 0, 0);
            g.Dispose();

            // The intermediate copy is freed here. The caller owns the returned bitmap and remains
            // responsible for the input bmp.
            newBmp.Dispose();
            return newBmp2;

        }

        private IQuadrant GetQuadrant(SquaredPosition position)
        {
            //创建象限工厂
            QuadrantFactory factory = QuadrantFactory.GetInstance();
            IQuadrant quadrant;

            // Row 0 selects the *_TOP quadrants, row 1 the middle ones and row 2 the *_BOTTOM
            // ones, with columns 0 to 2 as left, middle and right. Any pair outside that grid gets
            // RIGHT_BOTTOM.
            if (position.Col == 0 && position.Row == 0)
            {
                quadrant = factory.GetQuadrant(WMRK_POS.LEFT_TOP);
            }
            else if (position.Row == 0 && position.Col == 1)
            {
                quadrant = factory.GetQuadrant(WMRK_POS.MIDDLE_TOP);
            }
            else if (position.Row == 0 && position.Col == 2)
            {
                quadrant = factory.GetQuadrant(WMRK_POS.RIGHT_TOP);
            }
            else if (position.Row == 1 && position.Col == 0)
            {
                quadrant = factory.GetQuadrant(WMRK_POS.LEFT_MIDDLE);
            }
            else if (position.Row == 1 && position.Col == 1)
            {
                quadrant = factory.GetQuadrant(WMRK_POS.CENTER);
            }
            else if (position.Row == 1 && position.Col == 2)
            {
                quadrant = factory.GetQuadrant(WMRK_POS.RIGHT_MIDDLE);
            }
            else if (position.Row == 2 && position.Col == 0)
            {
                quadrant = factory.GetQuadrant(WMRK_POS.LEFT_BOTTOM);
            }
            else if (position.Row == 2 && position.Col == 1)
            {
                quadrant = factory.GetQuadrant(WMRK_POS.MIDDLE_BOTTOM);
            }
            else
            {
                quadrant = factory.GetQuadrant(WMRK_POS.RIGHT_BOTTOM);
            }

            return quadrant;
        }

    }

}
