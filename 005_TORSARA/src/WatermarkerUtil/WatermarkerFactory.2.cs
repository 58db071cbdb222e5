/*
 * Picks the watermarker from the text after the last dot, lowercased: "pdf" gives PdfWatermarker
 * and anything else gives ImageWatermarker. A path without a dot is compared whole.
 */
using System;
using System.Drawing.Imaging;
using TORSARA.Helper;
using TORSARA.Model;

namespace TORSARA.WatermarkerUtil
{
	public class WatermarkerFactory
	{
		/// <summary>
		/// 根据文件扩展名判断使用哪个实现类
		/// </summary>
		/// <param name="sourceFile"></param>
		/// <returns></returns>
		public static IWatermarker CreateUtil(string sourceFile)
		{
			string extension = sourceFile.Substring(sourceFile.LastIndexOf(".")+1).ToLower();
			if (extension.Equals("pdf"))
			{
				return new PdfWatermarker(sourceFile);
			}
			return new ImageWatermarker(sourceFile);
		}
	}
}
