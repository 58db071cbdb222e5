namespace TORSARA.Model
{
    /// <summary>
    /// Shared placement settings: grid cell, rotation angle in degrees and opacity.
    /// </summary>
    public abstract class Watermarker
    {

        /// <summary>
        /// Position of Transparent Watermark<br />
        /// </summary>
        public SquaredPosition Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        /// <summary>
        /// The default cell (0,0) maps to LEFT_TOP in ImageWatermarker.
        /// </summary>
        protected SquaredPosition position = new SquaredPosition(0, 0);

        /// <summary>
        /// 角度
        /// </summary>
        protected float angle = 0;

        /// <summary>
        /// Angle
        /// </summary>
        public float Angle
        {
            get { return this.angle; }
            set { this.angle = value; }
        }


        /// <summary>
        /// 透明度
        /// </summary>
        protected double opacity = 0.5;

        /// <summary>
        /// Transparent value of transparent watermarks<br />
        /// </summary>
        /// <remarks>
        /// Value range of 0 to 1.0<br />
        /// </remarks>
        public double Opacity
        {
            get { return this.opacity; }
            set { this.opacity = value; }
        }
    }
}
