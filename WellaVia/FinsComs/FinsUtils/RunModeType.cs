namespace WellaVia.FinsComs.FinsUtils
{
    /// <summary>
    /// 模式类型
    /// </summary>
    public enum RunModeType
    {
        /// <summary>
        /// Debug模式
        /// </summary>
        DEBUG = 0X01,
        /// <summary>
        /// 监控模式
        /// </summary>
        MONITOR = 0X02,
        /// <summary>
        /// RUN模式
        /// </summary>
        RUN = 0X04,
    }
}
