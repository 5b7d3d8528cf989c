/*
 * Translates Chinese keys through a per-language JSON dictionary loaded from the given folder.
 * Setting Language reloads that dictionary, and a key that is not found is returned as itself.
 */
using Cores.Ioc;
using Newtonsoft.Json;

namespace Application.Share.Prisms;

/// <summary>
/// 多语言：键为中文文本，其他语言的文本在 Languages/{语言}.json 中，没有的返回键本身
/// </summary>
public class LanguageManager : ILanguageManager
{
    private readonly string _directory;
    private Dictionary<string, string> _texts = new();
    private string _language = string.Empty;

    public LanguageManager(string directory, string language)
    {
        _directory = directory;
        // Assigning through the property loads the dictionary right away.
        Language = language;
    }

    /// <summary>
    /// 当前语言，例如 zh-CN、en-US；设置时加载该语言的数据文件
    /// </summary>
    public string Language
    {
        get => _language;
        set
        {
            var file = Path.Combine(_directory, value + ".json");
            // A missing file or a null JSON result leaves an empty dictionary, so every lookup
            // then returns the Chinese key.
            _texts = File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) ?? new()
                : new();
            _language = value;
        }
    }

    /// <summary>
    /// For example, zh-CN and ZH-TW count as Chinese, while en-US does not.
    /// </summary>
    public bool IsChinese => _language.StartsWith("zh", StringComparison.OrdinalIgnoreCase);

    public string this[string key] => _texts.TryGetValue(key, out var text) ? text : key;
}
