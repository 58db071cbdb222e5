/*
 * Names the watermark rotation angles in degrees: 0, 45, 90 and 135.
 */
namespace TORSARA.Options
{
    public sealed class DirectionOptions
    {
        public static float Rotate0 = 0F;
        public static float Rotate45 = 45F;
        public static float Rotate90 = 90F;
        public static float Rotate135 = 135F;
    }
}
