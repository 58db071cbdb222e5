/*
 * A lazily created single factory that turns each of the nine WMRK_POS values into a new quadrant
 * object; any other value yields null. Every call constructs a fresh quadrant, so state set on one
 * is never seen by another caller.
 */
using TORSARA.Model;

namespace TORSARA.WatermarkerUtil
{
    public class QuadrantFactory
    {
        private static QuadrantFactory factory;

        private QuadrantFactory()
        {

        }

        /// <summary>
        /// 单例模式获取工厂类实例
        /// </summary>
        /// <returns></returns>
        public static QuadrantFactory GetInstance()
        {
            // Built on the first call and reused after that. The private constructor makes
            // GetInstance the only way to get an instance.
            if (factory == null)
            {
                factory = new QuadrantFactory();

            }
            return factory;
        }

        /// <summary>
        /// 通过给定的象限名获取象限
        /// </summary>
        /// <param name="pos">给定的象限枚举值</param>
        /// <returns></returns>
        public IQuadrant GetQuadrant(WMRK_POS pos)
        {
            switch (pos)
            {
                case WMRK_POS.LEFT_TOP:
                    return new LTQuadrant();
                case WMRK_POS.MIDDLE_TOP:
                    return new MTQuadrant();
                case WMRK_POS.RIGHT_TOP:
                    return new RTQuadrant();
                case WMRK_POS.LEFT_MIDDLE:
                    return new LMQuadrant();
                case WMRK_POS.CENTER:
                    return new CQuadrant();
                case WMRK_POS.RIGHT_MIDDLE:
                    return new RMQuadrant();
                case WMRK_POS.LEFT_BOTTOM:
                    return new LBQuadrant();
                case WMRK_POS.MIDDLE_BOTTOM:
                    return new MBQuadrant();
                case WMRK_POS.RIGHT_BOTTOM:
                    return new RBQuadrant();
                default:
                    return null;
            }
        }
    }
}
