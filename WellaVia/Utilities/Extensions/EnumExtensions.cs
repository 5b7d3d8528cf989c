/*
 * Lists an enum type's member names by reflection, optionally filtered by a predicate, and reads
 * the DescriptionAttribute texts or any chosen attribute from its members. Every name list comes
 * from GetFields with Static and Public, which for an enum yields its members and skips the
 * instance value__ field. Descriptions drops members with no description or an empty one, so its
 * list can be shorter than Names and the two need not line up by index.
 */
using System.ComponentModel;
using System.Reflection;
using WellaVia.Utilities.ComTypes;

namespace WellaVia.Utilities.Extensions;

/// <summary>
///     枚举扩展方法
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    ///     枚举->字符串(根据筛选条件)
    /// </summary>
    /// <param name="type"></param>
    /// <param name="func">筛选条件</param>
    /// <returns></returns>
    public static List<string> EnumTypeNames(Type type, Func<FieldInfo, bool>? func = null)
    {
        List<string>               names  = new List<string>();
        IEnumerable<FieldInfo>     fields = null;
        if (func != null)
        {
            // Where is lazy, so the predicate runs during the loop below, once per field, and only
            // fields it accepts are named.
            fields = type.GetFields(BindingFlags.Static | BindingFlags.Public).Where(func);
        }
        else
        {
            fields = type.GetFields(BindingFlags.Static | BindingFlags.Public);
        }

        foreach (var field in fields)
        {
            names.Add(field.Name);
        }

        return names;
    }

    /// <summary>
    ///     枚举类型到字符串
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public static List<string> EnumTypeNames(Type type)
    {
        // A call with only a type binds to this overload rather than the one with the optional
        // predicate, and the result is the same as passing no predicate.
        List<string> names = new List<string>();

        foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public))
        {
            names.Add(field.Name);
        }

        return names;
    }

    /// <summary>
    ///     枚举端类型到字符串
    /// </summary>
    /// <returns></returns>
    public static List<string> EndianTypeNames()
    {
        List<string> names = new List<string>();

        // Same result as EnumTypeNames(typeof(EndianType)).
        foreach (FieldInfo field in typeof(EndianType).GetFields(BindingFlags.Static | BindingFlags.Public))
        {
            names.Add(field.Name);
        }

        return names;
    }

    /// <summary>
    ///     从枚举获取全部名称
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static List<string> Names(this Enum value)
    {
        List<string> names = new List<string>();

        // Only the enum type of the value matters here; the value itself is ignored.
        foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Static | BindingFlags.Public))
        {
            names.Add(field.Name);
        }

        return names;
    }

    /// <summary>
    ///     从枚举获取描述
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static List<string> Descriptions(this Enum value)
    {
        List<string> names = new List<string>();

        foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Static | BindingFlags.Public))
        {
            // Members without a DescriptionAttribute contribute nothing, so the result is not one
            // entry per member.
            if (field.IsDefined(typeof(DescriptionAttribute), false))
            {
                DescriptionAttribute? attribute = field.GetCustomAttribute<DescriptionAttribute>();

                if (attribute != null && !string.IsNullOrEmpty(attribute.Description))
                {
                    names.Add(attribute.Description);
                }
            }
        }

        return names;
    }

    /// <summary>
    ///     获取枚举值的特性
    /// </summary>
    /// <param name="enumValue"></param>
    /// <param name="typeObj"></param>
    /// <returns></returns>
    public static Attribute? GetAttributeExt(this Enum enumValue, Type typeObj)
    {
        // ToString gives a member name only for a single defined value; a combined flags value
        // gives "A, B" and an undefined value gives a number, so no field matches and the method
        // returns null.
        FieldInfo? fi = enumValue.GetType().GetField(enumValue.ToString());

        return fi != null ? fi.GetCustomAttributes(typeObj, false).FirstOrDefault() as Attribute : null;
    }
}
