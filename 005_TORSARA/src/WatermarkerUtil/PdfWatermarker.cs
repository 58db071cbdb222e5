/*
 * Stamps a text watermark on every page of a PDF with Aspose.Pdf. GDI+ draws the text into a
 * bitmap sized by MeasureString, GetRotateBitmap rotates it, and it is encoded as PNG and added to
 * each page as an ImageStamp. The stamp's offset and zoom come from the IQuadrant that GetQuadrant
 * picks for the 3x3 position. The quadrant is sized from thirds of page 1, so all pages share one
 * placement. The document is saved back into the stream it was read from, and that stream is
 * closed whether or not saving succeeds.
 */
using System;
using System.Drawing;
using Aspose.Pdf;
using TORSARA.Model;
using System.Drawing.Imaging;
using TORSARA.Options;
using System.IO;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using GraphicsPath = System.Drawing.Drawing2D.GraphicsPath;
using Matrix = System.Drawing.Drawing2D.Matrix;


namespace TORSARA.WatermarkerUtil
{
    public class PdfWatermarker : IWatermarker
    {
        private const float DEFAULT_DPI = 200;
        private string sourceFile;
        public PdfWatermarker(string sourceFile)
        {
            this.sourceFile = sourceFile;
        }
        public bool AddWMRK(WatermarkerOptions options)
        {
            // Opened read-write because AddWatermarker saves into this same stream and closes it;
            // an exception while opening the file escapes instead of returning false.
            Stream iStream = new FileStream(sourceFile, FileMode.Open, FileAccess.ReadWrite);
            return AddWatermarker(iStream,options);
        }
        /// <summary>
        /// With no TextWaterMarker, the document is still saved back unchanged; any exception
        /// yields false.
        /// </summary>
        public bool AddWatermarker(Stream srcStream, WatermarkerOptions options)
        {
			try
			{
				//获得PDF对象
				Document pdfDocument = new Document(srcStream);
				if (options.TextWaterMarker != null)
				{
					PixelFormat imgPixelFormat = PixelFormat.Format32bppPArgb;
					// This small bitmap only supplies a 200-DPI Graphics for measuring the text.
					Bitmap bmp = new Bitmap(30, 30, imgPixelFormat);
					bmp.SetResolution(DEFAULT_DPI, DEFAULT_DPI);
					Graphics g = Graphics.FromImage(bmp);
					Font f;
					switch (options.TextWaterMarker.FontStyle)
					{
						case TORSARA.FontStyle.BOLD:
							f = new Font(options.TextWaterMarker.Font, options.TextWaterMarker.Size, System.Drawing.FontStyle.Bold);
							break;
						case TORSARA.FontStyle.ITALIC:
							f = new Font(options.TextWaterMarker.Font, options.TextWaterMarker.Size, System.Drawing.FontStyle.Italic);
							break;
						case TORSARA.FontStyle.ALL:
							System.Drawing.FontStyle style = System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic;
							f = new Font(options.TextWaterMarker.Font, options.TextWaterMarker.Size, style);
							break;
						default:
							f = new Font(options.TextWaterMarker.Font, options.TextWaterMarker.Size, System.Drawing.FontStyle.Regular);
							break;
					}
					SizeF textSize = g.MeasureString(options.TextWaterMarker.Text, f);
					bmp.Dispose();
					g.Dispose();
					// The canvas is exactly the measured size, truncated to whole pixels.
					Bitmap newBmp = new Bitmap((int)textSize.Width, (int)textSize.Height, imgPixelFormat);
					newBmp.SetResolution(DEFAULT_DPI, DEFAULT_DPI);
					g = Graphics.FromImage(newBmp);
					// Alpha 200 of 255 makes the text partly transparent before the stamp's own
					// Opacity applies.
					Brush brush = new SolidBrush(Color.FromArgb(200, options.TextWaterMarker.Color));
					g.DrawString(options.TextWaterMarker.Text, f, brush, 0, 0);
					f.Dispose();
					brush.Dispose();
					Bitmap rotatedBmp;
					// GDI+ rotates clockwise for positive angles, so negating 45 or -45 reverses
					// the turn (45 becomes -45), while other angles such as 90 pass unchanged.
					if (Math.Abs(options.TextWaterMarker.Angle) == 45)
					{
						rotatedBmp = this.GetRotateBitmap(newBmp, -1 * options.TextWaterMarker.Angle);
					}
					else
						rotatedBmp = this.GetRotateBitmap(newBmp, options.TextWaterMarker.Angle);
					newBmp.Dispose();
					g.Dispose();
					using (MemoryStream textMs = new MemoryStream())
					{
						// PNG keeps the transparent background, and rewinding lets each stamp read
						// the image from the start.
						rotatedBmp.Save(textMs, ImageFormat.Png);
						textMs.Position = 0;
						SquaredPosition position = options.TextWaterMarker.Position;
						IQuadrant quadrant = this.GetQuadrant(position);
						// The absolute angle lets 45 and -45 choose the same placement branch.
						quadrant.SetDirection(Math.Abs((int)options.TextWaterMarker.Angle));
						quadrant.SetFontSize(rotatedBmp.Width, rotatedBmp.Height);
						// Aspose page indexes start at 1; a 612 by 792 page gives a 204 by 264
						// cell.
						quadrant.SetSize((int)(pdfDocument.Pages[1].Rect.Width / 3), (int)(pdfDocument.Pages[1].Rect.Height / 3));
						quadrant.SetTextLength(options.TextWaterMarker.Text.Length);
						quadrant.SetType(WMRK_TYPE.PDF);
						foreach (Page page in pdfDocument.Pages)
						{
							ImageStamp stamp = new ImageStamp(textMs);
							stamp.Opacity = options.TextWaterMarker.Opacity;
							stamp.XIndent = quadrant.GetStartPoint().X;
							stamp.YIndent = quadrant.GetStartPoint().Y;
							stamp.Zoom = quadrant.GetZoom();
							page.AddStamp(stamp);
						}
					}
					rotatedBmp.Dispose();
				}

				//保存文档
				pdfDocument.Save(srcStream);
			}
			catch (Exception)
			{

				return false;
			}
			finally 
			{
				srcStream.Close();
			}
			return true;
        }
        /// <summary>
        /// 获得经过角度旋转后的图片
        /// </summary>
        /// <param name="bmp">位图</param>
        /// <param name="angle">角度</param>
        /// <returns></returns>
        private Bitmap GetRotateBitmap(Bitmap bmp, float angle)
        {
            int width = bmp.Width;
            int height = bmp.Height;
            PixelFormat imgPixelFormat = PixelFormat.Format32bppPArgb;
            Bitmap orgBmp = new Bitmap(width, height, imgPixelFormat);
            orgBmp.SetResolution(DEFAULT_DPI, DEFAULT_DPI);

            Graphics g = Graphics.FromImage(orgBmp);
            g.Clear(Color.Transparent);
            g.DrawImageUnscaled(bmp, 0, 0);
            g.Dispose();

            GraphicsPath path = new GraphicsPath();
            path.AddRectangle(new RectangleF(0f, 0f, width, height));

            Matrix mtrx = new Matrix();
            mtrx.Rotate(angle);

            RectangleF rct = path.GetBounds(mtrx);

            Bitmap dstBmp = new Bitmap((int)rct.Width, (int)rct.Height
                , imgPixelFormat);
            dstBmp.SetResolution(DEFAULT_DPI, DEFAULT_DPI);

            g = Graphics.FromImage(dstBmp);
            g.Clear(Color.Transparent);
            g.TranslateTransform(-rct.X, -rct.Y);
            g.RotateTransform(angle);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            g.DrawImageUnscaled(orgBmp, 0, 0);
            g.Dispose();

            orgBmp.Dispose();
            return dstBmp;
        }
        /// <summary>
        /// 获得水印位置
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private IQuadrant GetQuadrant(SquaredPosition position)
        {
            QuadrantFactory instance = QuadrantFactory.GetInstance();
            IQuadrant quadrant;
            if (position.Col == 0 && position.Row == 0)
            {
                quadrant = instance.GetQuadrant(WMRK_POS.LEFT_TOP);
            }
            else if (position.Row == 0 && position.Col == 1)
            {
                quadrant = instance.GetQuadrant(WMRK_POS.MIDDLE_TOP);
            }
            else if (position.Row == 0 && position.Col == 2)
            {
                quadrant = instance.GetQuadrant(WMRK_POS.RIGHT_TOP);
            }
            else if (position.Row == 1 && position.Col == 0)
            {
                quadrant = instance.GetQuadrant(WMRK_POS.LEFT_MIDDLE);
            }
            else if (position.Row == 1 && position.Col == 1)
            {
                quadrant = instance.GetQuadrant(WMRK_POS.CENTER);
            }
            else if (position.Row == 1 && position.Col == 2)
            {
                quadrant = instance.GetQuadrant(WMRK_POS.RIGHT_MIDDLE);
            }
            else if (position.Row == 2 && position.Col == 0)
            {
                quadrant = instance.GetQuadrant(WMRK_POS.LEFT_BOTTOM);
            }
            else if (position.Row == 2 && position.Col == 1)
            {
                quadrant = instance.GetQuadrant(WMRK_POS.MIDDLE_BOTTOM);
            }
            else
            {
                quadrant = instance.GetQuadrant(WMRK_POS.RIGHT_BOTTOM);
            }
            return quadrant;
        }
    }
}
