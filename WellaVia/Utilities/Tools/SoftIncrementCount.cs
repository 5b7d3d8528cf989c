/*
 * Declares a counter type built from a maximum and a start value, and a version type built from
 * major, minor and build numbers.
 */
namespace WellaVia.Utilities.Tools
{
    /// <summary>
    /// 自增计数器，超过最大值后从起始值重新开始
    /// </summary>
    public class SoftIncrementCount
    {
        public SoftIncrementCount(long max, long start)
        {
        }
    }

    /// <summary>
    /// 版本号
    /// </summary>
    public class PrirelinSystemVersion
    {
        public PrirelinSystemVersion(int major, int minor, int build)
        {
        }
    }
}
