/*
 * Strips every character in Unicode category Other, meaning control, format, surrogate,
 * private-use and unassigned characters, through one shared compiled regex.
 */
using System.Text.RegularExpressions;

namespace WellaVia.Utilities.Extensions;

/// <summary>
///     字符串扩展方法
/// </summary>
public static class StringExt
{
    #region 变量

    private static readonly Regex ControlCharRegex = new(@"[\p{C}]", RegexOptions.Compiled);

    #endregion

    #region 字符串处理

    /// <summary>
    ///     移除控制符
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static string RemoveControlChars(this string text)
    {
        // Tabs and line breaks go too, and because matching is per UTF-16 char, both surrogate
        // halves of an emoji are removed.
        return ControlCharRegex.Replace(text, string.Empty);
    }

    #endregion
}
