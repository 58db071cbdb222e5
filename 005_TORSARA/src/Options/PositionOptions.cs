/*
 * Names the 3×3 grid positions as (row, column) pairs. Top names carry row 2, middle names row 1
 * and bottom names row 0, with columns 0 to 2 running left to right.
 */
using TORSARA.Model;

namespace TORSARA.Options
{
    public sealed class PositionOptions
    {
        public static SquaredPosition LeftTop = new SquaredPosition(2, 0);
        public static SquaredPosition MiddileTop = new SquaredPosition(2, 1);
        public static SquaredPosition RightTop = new SquaredPosition(2, 2);
        public static SquaredPosition LeftMiddle = new SquaredPosition(1, 0);
        public static SquaredPosition Center = new SquaredPosition(1, 1);
        public static SquaredPosition RightMiddle = new SquaredPosition(1, 2);
        public static SquaredPosition LeftBottom = new SquaredPosition(0, 0);
        public static SquaredPosition MiddleBottom = new SquaredPosition(0, 1);
        public static SquaredPosition RightBottom = new SquaredPosition(0, 2);
    }
}
