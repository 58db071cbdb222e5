using System;

namespace TORSARA.WatermarkerUtil
{
    /// <summary>
    /// Picks the watermarker from the file extension alone.
    /// </summary>
    public class WatermarkerFactory
    {
        private static WatermarkerFactory factory;

        private WatermarkerFactory()
        {

        }

        /// <summary>
        /// 根据文件类型创建水印工具
        /// </summary>
        /// <returns></returns>
        public static IWatermarker CreateUtil(string sourceFile)
        {
            // Only a ".pdf" suffix, in any case, goes to PdfWatermarker. Every other name is
            // treated as an image, and a null path throws.
            String fileName = sourceFile.ToLower();
            if (!fileName.EndsWith(".pdf"))
            {
                return new ImageWatermarker(sourceFile);
            }
            else
            {
                return new PdfWatermarker(sourceFile);
            }
        }
    }

}
