/*
 * Appends one line per call to a daily log file. The English text is chosen when the language
 * manager is not Chinese and an English message is given. Writes are serialized by one lock, and
 * IO failures are swallowed so that logging never stops the process.
 */
using Application.Share.Prisms;
using Cores.Ioc;

namespace Application.Share.Loggers;

/// <summary>
/// 日志：每次调用在当天的日志文件中写一行，当前语言为英文时写英文消息
/// </summary>
public static class LoggerService
{
    private static readonly object _lock = new();

    /// <summary>
    /// 日志目录，默认在程序旁的Logs
    /// </summary>
    public static string LogDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Logs");

    /// <summary>
    /// 当天的日志文件
    /// </summary>
    public static string LogFile => Path.Combine(LogDirectory, $"{DateTime.Now:yyyy-MM-dd}.log");

    public static void LoggerInfo(string msg, string? barcode = null, string? method = null, string? enMsg = null,
        Exception? ex = null)
    {
        Write("INFO", msg, barcode, method, enMsg, ex);
    }

    public static void LoggerError(string msg, Exception ex, string? barcode, string method, string enMsg)
    {
        Write("ERROR", msg, barcode, method, enMsg, ex);
    }

    private static void Write(string level, string msg, string? barcode, string? method, string? enMsg, Exception? ex)
    {
        // The pattern is false when LanguageManager is null or of another type, so the Chinese
        // message is used then.
        var english = PrismProvider.LanguageManager is LanguageManager { IsChinese: false };
        // Without an enMsg, the Chinese text is written even in English mode.
        var text = english && !string.IsNullOrEmpty(enMsg) ? enMsg : msg;
        if (ex != null) text += " " + ex.Message;

        // Line breaks are flattened so each entry stays on one line; for example, a two-line
        // exception message becomes a single line.
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{method}] [{barcode}] {text}"
            .Replace("\r", " ").Replace("\n", " ");
        try
        {
            lock (_lock)
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(LogDirectory);
                File.AppendAllText(LogFile, line + Environment.NewLine);
            }
        }
        catch (IOException)
        {
            // 日志写不进去时不影响流程
        }
    }
}
