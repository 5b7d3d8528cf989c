/*
 * Gives a type's byte size, counting bool as one byte where Marshal.SizeOf gives four, and the
 * type's short name.
 */
using System.Runtime.InteropServices;

namespace WellaVia.Utilities.Extensions;

public static class TypeExtensions
{
    /// <summary>
    /// 数据类型占用的字节数
    /// </summary>
    public static int DataTypeLength(this Type type) => type == typeof(bool) ? 1 : Marshal.SizeOf(type);

    /// <summary>
    /// 类型的名称
    /// </summary>
    public static string ToTypeName(this Type type) => type.Name;
}
