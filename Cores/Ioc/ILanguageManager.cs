namespace Cores.Ioc;

/// <summary>
/// 多语言文本：键为中文，返回当前语言的文本
/// </summary>
public interface ILanguageManager
{
    string this[string key] { get; }
}
