using System;
using System.Drawing;

namespace TORSARA.Model
{
    /// <summary>
    /// Text watermark settings. Clone is shallow: strings are immutable, but Position is shared
    /// with the clone.
    /// </summary>
    public class TextWatermarker : Watermarker, ICloneable
    {

        /// <summary>
        /// An empty text gives length 0, and GetZoom divides by it.
        /// </summary>
        private string text = ""; //默认文字为空

        /// <summary>
        /// Clone this instance
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return MemberwiseClone();
        }

        private Color color = Color.Orange;//默认颜色橙色
        private string font = "Arial";//默认Arial
        /// <summary>
        /// The size is in points and is passed straight to the Font constructor, where values of
        /// zero or less throw.
        /// </summary>
        private int size = 36;//默认字号36
        private FontStyle fontStyle = FontStyle.REGULAR;//规则
        private bool dateStamp;
        private bool timeStamp;

        /// <summary>
        /// 水印字体模式
        /// </summary>
        public FontStyle FontStyle
        {
            get { return this.fontStyle; }
            set { this.fontStyle = value; }
        }

        /// <summary>
        /// 字号
        /// </summary>
        public int Size
        {
            get { return this.size; }
            set { this.size = value; }
        }

        /// <summary>
        /// 字体
        /// </summary>
        public string Font
        {
            // Returns the stored name only if a Font can be built from it and falls back to Arial
            // otherwise.
            get
            {
                //判断字体是否存在
                try
                {
                    using (Font fc = new Font(this.font, 10.0f))
                        return this.font;
                }
                catch (Exception)
                {
                    return "Arial";
                }
            }
            set { this.font = value; }

        }

        /// <summary>
        /// 字体颜色
        /// </summary>
        public Color Color
        {
            get { return this.color; }
            set { this.color = value; }
        }

        /// <summary>
        /// 文本
        /// </summary>
        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        /// <summary>
        /// 是否加入日期
        /// </summary>
        public bool DateStamp
        {
            get { return this.dateStamp; }
            set { this.dateStamp = value; }
        }

        /// <summary>
        /// 是否加入时间
        /// </summary>
        public bool TimeStamp
        {
            get { return this.timeStamp; }
            set { this.timeStamp = value; }
        }

    }
}
