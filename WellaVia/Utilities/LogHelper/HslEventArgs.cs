using System;

namespace WellaVia.Utilities.LogHelper
{
    /// <summary>
    /// 日志的事件收集
    /// </summary>
    public class HslEventArgs : EventArgs
    {
        /// <summary>
        /// 获取或设置日志消息对象
        /// </summary>
        public PrirelinMessageItem HslMessage { get; set; }
    }
}
