namespace Cores.Extensions;

public static class DateTimeExtensions
{
    /// <summary>
    /// 时间格式化为 yyyy-MM-dd HH:mm:ss
    /// </summary>
    public static string ToDateTimeString(this DateTime dateTime) => dateTime.ToString("yyyy-MM-dd HH:mm:ss");
}
