/*
 * COM-visible entry point that collects watermark settings into one TextWatermarker through setter
 * calls and applies them to a file in AddWatermark. AddWatermark picks an image or PDF worker by
 * file name and snapshots the settings into WatermarkerOptions. It records OPERATIONERROR on
 * failure, and InitLicense records INITERROR. Settings persist between AddWatermark calls.
 * errorNum keeps the last failure until a later failure replaces it, because a success does not
 * reset it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using TORSARA.Model;
using System.Drawing;
using TORSARA.Options;
using TORSARA.WatermarkerUtil;

namespace TORSARA
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients see only TORSARAInterface, under the fixed class
    /// GUID.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("E5EEF3A5-0D17-4251-93B8-D9BA39105C55")]
    [ComDefaultInterface(typeof(TORSARAInterface))]
    public class TORSARAService : TORSARAInterface
    {
        private ErrorNum errorNum;
        private TextWatermarker watermarker = new TextWatermarker();
        private WatermarkerUtil.IWatermarker watermarkerUtil;

        public TORSARAService()
        {
        }

        /// <summary>
        /// Filled once, when the type is first used, from the fonts installed at that time.
        /// </summary>
        static List<string> fontNames = GetSystemFontNames();

        static List<string> GetSystemFontNames()
        {
            List<string> fontNames = new List<string>();
            FontFamily[] fonts = FontFamily.Families;
            foreach (FontFamily font in fonts)
            {
                fontNames.Add(font.Name);
            }
            return fontNames;

        }

        public bool InitLicense()
        {
            if (!License.Init())
            {
                this.errorNum = ErrorNum.INITERROR;
                return false;
            }
            return true;
        }

        public bool AddWatermark(string sourceFile)
        {
            // The worker is chosen on each call from the file name, so one service can handle
            // images and PDFs in turn.
            watermarkerUtil = WatermarkerFactory.CreateUtil(sourceFile);
            WatermarkerOptions options = new WatermarkerOptions(this.watermarker);
            if (!watermarkerUtil.AddWMRK(options))
            {
                this.errorNum = ErrorNum.OPERATIONERROR;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Swaps the red and blue bytes of a COLORREF-style 0x00BBGGRR value into ARGB order, as an
        /// opaque colour: 0x000000FF becomes 0xFFFF0000, red. The watermarkers may lower its alpha.
        /// </summary>
        public void SetColor(int color)
        {
            // Forces alpha to 0xFF and keeps green where it is. For example, 0x00336699 becomes
            // 0xFF996633, which is red 0x99, green 0x66 and blue 0x33.
            int constMask = unchecked((int)0xff000000) | (0x0000ff00 & color);
            int rMask = (0xff & color) << 16;
            int bMask = (0xff0000 & color) >> 16;
            int finalColor = constMask | rMask | bMask;
            this.watermarker.Color = Color.FromArgb(finalColor);
        }

        public void SetSize(int size)
        {
            this.watermarker.Size = size;
        }

        public void SetText(string text)
        {
            this.watermarker.Text = text;
        }

        public void SetFont(string font)
        {
            // Names are matched case-sensitively against the installed families; any other name
            // falls back to Arial.
            if (fontNames.Contains(font))
            {
                this.watermarker.Font = font;
            }
            else
            {
                this.watermarker.Font = "Arial";
            }
        }

        public void SetFontStyle(int style)
        {
            // Casts to the project's FontStyle enum with no range check. ImageWatermarker draws
            // any unknown value as regular.
            this.watermarker.FontStyle = (FontStyle)style;
        }

        public void SetLocation(int location)
        {
            // Row is location / 3 and column is location % 3, so 5 gives row 1, column 2. Values
            // outside 0–8 give a row or column outside 0–2.
            SquaredPosition watermarkerPos = new SquaredPosition(location / 3, location % 3);
            this.watermarker.Position = watermarkerPos;
        }

        public void SetDirection(int angle)
        {
            this.watermarker.Angle = angle;
        }

        public int GetErrorCode()
        {
            return (int)errorNum;
        }

        public string GetErrorDescription()
        {
            switch (errorNum)
            {
                case ErrorNum.INITERROR:
                    return "Initializing add watermark component failed!";
                case ErrorNum.OPERATIONERROR:
                    return "Add watermark failed!";
                default:
                    return "";
            }
        }

        /// <summary>
        /// 设置是否加入日期
        /// </summary>
        /// <param name="dateStamp">是否加入日期</param>
        public void SetDateStamp(bool dateStamp)
        {
            this.watermarker.DateStamp = dateStamp;
        }

        /// <summary>
        /// 设置是否加入时间
        /// </summary>
        /// <param name="timeStamp">是否加入时间</param>

        public void SetTimeStamp(bool timeStamp)
        {
            this.watermarker.TimeStamp = timeStamp;
        }

        /// <summary>
        /// 设置透明度
        /// </summary>
        /// <param name="opacity"></param>
        public void SetOpacity(int opacity)
        {
            // Converts a percentage to a fraction, so 50 becomes 0.5. The value is not clamped.
            this.watermarker.Opacity = (double)opacity / 100;
        }

    }
}
