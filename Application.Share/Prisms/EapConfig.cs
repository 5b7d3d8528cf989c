/*
 * Static settings that Load reads from settings.json. Each value falls back to its default when
 * the file or its key is missing. Load must run before the database or language values are used.
 */
using Newtonsoft.Json.Linq;

namespace Application.Share.Prisms;

/// <summary>
/// 程序旁的设置文件（settings.json）中的设置
/// </summary>
public static class EapConfig
{
    public const string FileName = "settings.json";

    /// <summary>
    /// 到位信号通过GaltaVo读取
    /// </summary>
    public static bool UseGaltavoArrived { get; set; }

    /// <summary>
    /// GaltaVo的IP，空时用GaltaVo自己的地址
    /// </summary>
    public static string? GaltaVoIp { get; set; }

    /// <summary>
    /// GaltaVo的端口，空时用GaltaVo自己的端口
    /// </summary>
    public static int? GaltaVoPort { get; set; }

    /// <summary>
    /// 数据库文件，相对路径时在设置文件旁
    /// </summary>
    public static string DatabaseFile { get; set; } = "prirelin.db";

    /// <summary>
    /// 语言
    /// </summary>
    public static string Language { get; set; } = "zh-CN";

    /// <summary>
    /// 读取设置文件，文件中没有的设置取默认值
    /// </summary>
    public static void Load(string file)
    {
        // A missing file yields an empty object, so every setting takes its default; a malformed
        // file makes JObject.Parse throw.
        var settings = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        UseGaltavoArrived = settings.Value<bool?>(nameof(UseGaltavoArrived)) ?? false;
        GaltaVoIp = settings.Value<string?>(nameof(GaltaVoIp));
        GaltaVoPort = settings.Value<int?>(nameof(GaltaVoPort));
        // The database path is resolved against the settings file's folder. Path.Combine returns
        // the configured value unchanged when it is already rooted.
        DatabaseFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file))!,
            settings.Value<string?>(nameof(DatabaseFile)) ?? "prirelin.db");
        // As with the other keys, a missing Language falls back to zh-CN.
        Language = settings.Value<string?>(nameof(Language)) ?? "zh-CN";
    }
}
