namespace WellaVia.Utilities.LogHelper
{
    /// <summary>
    /// 日志接口
    /// </summary>
    public interface ILogNet
    {
    }

    /// <summary>
    /// 日志消息
    /// </summary>
    public class PrirelinMessageItem
    {
    }
}
