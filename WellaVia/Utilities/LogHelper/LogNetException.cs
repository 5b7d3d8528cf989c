using System;

namespace WellaVia.Utilities.LogHelper
{
    /// <summary>
    /// 日志里的异常信息
    /// </summary>
    public class LogNetException : Exception
    {
        /// <summary>
        /// 实例化一个日志里的异常对象
        /// </summary>
        /// <param name="innerException">系统自带的异常对象</param>
        public LogNetException(Exception innerException) : base(innerException.Message, innerException)
        { }


    }
}
