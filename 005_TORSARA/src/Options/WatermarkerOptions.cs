/*
 * Builds a per-call copy of a TextWatermarker and appends the date and time to its text when those
 * stamps are switched on. The caller's object is left unchanged.
 */
using System;
using System.Text;
using TORSARA.Model;

namespace TORSARA.Options
{
    public sealed class WatermarkerOptions
    {
        public WatermarkerOptions(TextWatermarker twm)
        {
            // Text is reassigned only on the clone, so repeated calls never pile stamps onto the
            // caller's text.
            this.textWatermarker = (TextWatermarker)twm.Clone();
            DateTime now = DateTime.Now;
            // Cleared so that the culture formats below use the current regional settings, not
            // cached ones.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
            if (this.textWatermarker.DateStamp)
            {
                this.textWatermarker.Text += " " + now.ToString("d");
            }
            string timeStamp;
            //For Windows 7+ and the specified .net version
            //use the customized api for getting time
            if (Environment.OSVersion.Version >= new Version(6, 1)
                && Environment.Version.Major < 4)
            {
                StringBuilder sb = new StringBuilder(100);
                NativeMethods.GetTimeFormat(
                    NativeMethods.LOCALE_USER_DEFAULT,
                    NativeMethods.TIME_NOSECONDS,
                    IntPtr.Zero, IntPtr.Zero, sb, 100);
                timeStamp = sb.ToString();
            }
            else
            {
                // "t" is the short time pattern. The date and time stamps both come from the
                // single captured now.
                timeStamp = now.ToString("t");
            }
            if (this.textWatermarker.TimeStamp)
            {
                this.textWatermarker.Text += " " + timeStamp;
            }
        }

        private readonly TextWatermarker textWatermarker;

        /// <summary>
        /// Watermark attrbutes(Read only);
        /// </summary>
        public TextWatermarker TextWaterMarker
        {
            get { return textWatermarker; }
        }

    }
}
