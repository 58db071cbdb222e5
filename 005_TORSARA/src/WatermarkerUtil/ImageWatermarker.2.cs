/*
 * Draws a text watermark onto a raster image. AddWMRK loads the source, and ConvertWMRKImage
 * copies it into a new 200-DPI bitmap of the same size and pixel format, then draws the text at a
 * point from GetLocation, which maps the 3x3 Row/Col position to pixels. The output path comes
 * from CopyFile.GetCopyFile; when it equals the source, the result goes to a .tmp file that then
 * replaces the source. Each stage returns false on any exception.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using TORSARA.Helper;
using TORSARA.Model;
using TORSARA.Options;
using Image = System.Drawing.Image;
using Point = System.Drawing.Point;
using TORSARA;

namespace TORSARA.WatermarkerUtil
{
	/// <summary>
	/// 图片水印器
	/// </summary>
	public class ImageWatermarker : IWatermarker
	{
		/// <summary>
		/// Resolution given to the output bitmap; point-sized fonts cover more pixels as this
		/// rises.
		/// </summary>
		private const float DEFAULT_DPI = 200;
		//源文件
		private string sourceFile;
		//目标文件
		private string destFile;
		//判断目标文件和源问价是否相同
		private bool isSame = false;
		/// <summary>
		/// The isSame flag set here decides whether AddWMRK overwrites the source through a
		/// temporary file.
		/// </summary>
		public ImageWatermarker(string sourceFile)
		{
			this.sourceFile = sourceFile;
			this.destFile = CopyFile.GetCopyFile(sourceFile);
			if (this.sourceFile.Equals(this.destFile))
				this.isSame = true;
		}
		//添加水印操作
		public bool AddWMRK(WatermarkerOptions options)
		{
			Image srcImage;

			try
			{
				srcImage = Bitmap.FromFile(this.sourceFile);
			}
			catch (Exception)
			{
				return false;
			}
			Image destImage = null;
			try
			{
				destImage = this.ConvertWMRKImage(srcImage, options);
			}
			catch (Exception)
			{
				if(destImage!=null)
					destImage.Dispose();
				return false;
			}
			finally 
			{
				if(srcImage!=null)
					srcImage.Dispose();
			}
			try
			{
				// With the same path the image is saved beside the source first, then moved over it.
				destImage.Save(isSame ? this.destFile + ".tmp" : this.destFile, GetImageFormat(this.destFile));
				if (isSame)
				{
					// File.Move does not overwrite an existing file, so the source is deleted
					// first.
					System.IO.File.Delete(this.sourceFile);
					File.Move(this.destFile + ".tmp", this.sourceFile);
				}
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				if(destImage!=null)
					destImage.Dispose();
			
			}

			return true;
		}
		//获取输出图片的类型
		private ImageFormat GetImageFormat(string file)
		{
			ImageFormat imageFormat;
			// Takes the text after the last dot, lowercased; jpg selects Jpeg, gif selects Gif,
			// and every other extension saves as Bmp.
			String extension = file.Substring(file.LastIndexOf(".") + 1).ToLower();
			if (extension.Equals("jpg"))
				imageFormat = ImageFormat.Jpeg;
			else if (extension.Equals("gif"))
				imageFormat = ImageFormat.Gif;
			else
				imageFormat = ImageFormat.Bmp;
			return imageFormat;
		}
		//获得水印图片
		private Bitmap ConvertWMRKImage(Image img, WatermarkerOptions options)
		{
			int srcWidth;
			int srcHeight;
			Font waterFont;
			System.Drawing.FontStyle fontStyle;    //加载字体样式 
			Brush brush = null;     //画笔刷子

			Bitmap bitmap;      //位图 

			// 源宽度\高度 
			srcWidth = img.Width;
			srcHeight = img.Height;

			//创建文字大小的图片  
			bitmap = new Bitmap(srcWidth, srcHeight, img.PixelFormat);
			bitmap.SetResolution(DEFAULT_DPI, DEFAULT_DPI);
			Graphics g = Graphics.FromImage(bitmap);

			//定义格式
			switch (options.TextWaterMarker.FontStyle)
			{
				case TORSARA.FontStyle.ALL:
					fontStyle = System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic;
					break;
				case TORSARA.FontStyle.BOLD:
					fontStyle = System.Drawing.FontStyle.Bold;
					break;
				case TORSARA.FontStyle.ITALIC:
					fontStyle = System.Drawing.FontStyle.Italic;
					break;
				default:
					fontStyle = System.Drawing.FontStyle.Regular;
					break;
			}

			//初始化画布  
			g.Clear(Color.Transparent);
			g.CompositingQuality = CompositingQuality.Default;//必须
			g.DrawImageUnscaled(img, 0, 0, srcWidth, srcHeight);
			//设置字体
            waterFont = new Font(options.TextWaterMarker.Font, options.TextWaterMarker.Size, fontStyle);
			
			brush = new SolidBrush(options.TextWaterMarker.Color);

			//定义点
			Point point = this.GetLocation(options.TextWaterMarker.Text, waterFont, srcWidth, srcHeight, options.TextWaterMarker.Position);
			//开始画图

			g.DrawString(options.TextWaterMarker.Text, waterFont, brush, point.X, point.Y);
			g.Dispose();
			waterFont.Dispose();
			brush.Dispose();


			return bitmap;
		}
		//获取位置
		private Point GetLocation(String text, Font font, int width, int height, SquaredPosition position)
		{
			Point point = new Point();
			// The UTF-16 byte count is twice the character count. Halving it for multi-character
			// text gives one font-size unit per character, while a single character keeps 2.
			ByteBuffer buffer = new ByteBuffer();
			byte[] bytes = System.Text.Encoding.Unicode.GetBytes(text);
			foreach (byte b in bytes)
			{
				buffer.AddByte(b);
			}
			// Empty text leaves the point at the origin.
			if (buffer.GetLength() == 0)
				return point;
			double temp;
			temp = buffer.GetLength();
			if (text.Length != 1)
				temp = temp / 2;
			// Estimated text width: "AB" at size 20 gives 4 bytes, halved to 2, so 40; "A" gives 2
			// bytes, also 40.
			double actWidth = Math.Ceiling(temp * font.Size);
			// Row picks top, middle or bottom, and Col picks left, centre or right, with a 1-pixel
			// margin at the edges. A Row or Col outside 0 to 2 leaves both coordinates at 0.
			if (position!=null &&position.Row == 0)
			{
				switch (position.Col)
				{
					case 0:
						{
							point.X = 1;
							point.Y = 1;
							break;
						}
					case 1:
						{
							point.X = (int)((width - actWidth) / 2);
							point.Y = 1;
							break;
						}
					case 2:
						{
							point.X = (int)(width - actWidth - 1);
							point.Y = 1;
							break;
						}
				}
			}
			else if (position.Row == 1)
			{
				switch (position.Col)
				{
					case 0:
						{
							point.X = 1;
							// Vertical centring uses the font's line height: height 600 and font
							// height 40 give 280.
							point.Y = (int)((height - font.Height) / 2);
							break;
						}
					case 1:
						{
							point.X = (int)(((width - actWidth) / 2));
							point.Y = (int)((height - font.Height) / 2);
							break;
						}
					case 2:
						{
							point.X = (int)(width - actWidth - 1);
							point.Y = (int)((height - font.Height) / 2);
							break;
						}
				}
			}
			else if (position.Row == 2)
			{
				switch (position.Col)
				{
					case 0:
						{
							point.X = 1;
							point.Y = (int)(height - font.Height - 1);
							break;
						}
					case 1:
						{
							point.X = (int)((width - actWidth) / 2);
							point.Y = (int)(height - font.Height - 1);
							break;
						}
					case 2:
						{
							point.X = (int)(width - actWidth - 1);
							point.Y = (int)(height - font.Height - 1);
							break;
						}
				}
			}
			return point;
		}
	}
}
