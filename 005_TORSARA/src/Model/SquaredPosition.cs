namespace TORSARA.Model
{
    /// <summary>
    /// 二维空间坐标
    /// </summary>
    public class SquaredPosition
    {
        private int col;
        private int row;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="row">0, 1, 2</param>
        /// <param name="col">0, 1, 2</param>
        public SquaredPosition(int row, int col)
        {
            this.col = col;
            this.row = row;
        }

        /// <summary>
        /// 列
        /// </summary>
        public int Col
        {
            get { return this.col; }
        }

        /// <summary>
        /// 行
        /// </summary>
        public int Row
        {
            get { return this.row; }
        }

    }
}
