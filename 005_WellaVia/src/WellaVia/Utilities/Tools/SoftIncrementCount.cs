namespace WellaVia.Utilities.Tools
{
    /// <summary>
    /// 自增计数器，超过最大值后从起始值重新开始
    /// </summary>
    public class SoftIncrementCount
    {
        private readonly long _max;
        private readonly long _start;
        private long _current;

        public SoftIncrementCount(long max, long start)
        {
            _max = max;
            _start = start;
            _current = start;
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
