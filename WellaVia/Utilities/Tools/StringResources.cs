/*
 * Holds one process-wide language object that the rest of the code reads UI text from, chosen once
 * when the class is first used. Either setter can later replace that shared instance for all
 * readers.
 */
using WellaVia.Languages;
using System;

namespace WellaVia.Utilities.Tools
{
    /// <summary>
    /// 整个框架类的语言文本信息
    /// </summary>
    public static class StringResources
    {
        /// <summary>
        /// 语言实例
        /// </summary>
        public static DefaultLanguage Language;

        /// <summary>
        /// 静态构造器
        /// </summary>
        static StringResources()
        {
            Language = new DefaultLanguage();
            // Any culture name starting with "zh", such as "zh-CN" or "zh-TW", picks Chinese;
            // "en-US" or any other falls to English.
            if (System.Globalization.CultureInfo.CurrentCulture.ToString().StartsWith("zh"))
            {
                StringResources.SetLanguageChinese();
            }
            else
            {
                StringResources.SetLanguageEnglish();
            }
        }

        /// <summary>
        /// 设置语言1：中文
        /// </summary>
        public static void SetLanguageChinese()
        {
            Language = new DefaultLanguage();
        }

        /// <summary>
        /// 设置语言2：英文
        /// </summary>
        public static void SetLanguageEnglish()
        {
            Language = new English();
        }
    }
}
