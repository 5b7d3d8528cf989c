/*
 * Compares objects by case-insensitive text and turns primitive values into bytes by finding,
 * through reflection, the BitConverter.GetBytes overload whose single parameter type exactly
 * matches the value's runtime type. A type with no such overload, such as string or decimal,
 * yields an empty result rather than an error. Byte order follows the machine, so on little-endian
 * hardware an int 1 becomes 01 00 00 00.
 */
using System.Reflection;

namespace WellaVia.Utilities.Extensions;

/// <summary>
///     对象扩展方法
/// </summary>
public static class ObjectExtensions
{
    /// <summary>
    ///     对象比较
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="obj2"></param>
    /// <returns></returns>
    public static bool ObjEquals(this object? obj, object? obj2)
    {
        if (obj != null)
        {
            // Text comparison means 1 and "1" are equal; a null obj2 gives false unless obj's
            // ToString returns null.
            return obj.ToString()?.ToLower() == obj2?.ToString()?.ToLower();
        }

        // Two nulls are equal; a null against anything non-null is not.
        return obj2 == null;
    }

    /// <param name="obj"></param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentNullException"></exception>
    public static byte[] GetBytesArrExt(this object obj)
    {
        if (obj == null)
        {
            throw new ArgumentNullException("object is null");
        }

        List<byte> list       = new List<byte>();
        Type       type       = obj.GetType();
        var        methodinfo = typeof(BitConverter).GetMethods(BindingFlags.Static | BindingFlags.Public);

        foreach (var item in methodinfo)
        {
            // The match must be exact, so a boxed byte finds no overload here and gives an empty
            // array.
            if (item.Name == "GetBytes" && item.GetParameters().Length == 1 &&
                item.GetParameters()[0].ParameterType == type)
            {
                list = new List<byte>((byte[]) item.Invoke(null, new object[] {obj}));
                break;
            }
        }

        return list.ToArray();
    }

    /// <param name="obj"></param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentNullException"></exception>
    public static List<byte> GetBytesListExt(this object obj)
    {
        if (obj == null)
        {
            throw new ArgumentNullException("object is null");
        }

        List<byte> list = new List<byte>();
        Type       type = obj.GetType();

        if (type == typeof(byte))
        {
            // A byte is looked up as GetBytes(short); Invoke widens the boxed byte, so 0x05 comes
            // back as two bytes, 05 00 on little-endian.
            type = typeof(short);
        }

        var methodinfo = typeof(BitConverter).GetMethods(BindingFlags.Static | BindingFlags.Public);

        foreach (var item in methodinfo)
        {
            if (item.Name == "GetBytes" && item.GetParameters().Length == 1 &&
                item.GetParameters()[0].ParameterType == type)
            {
                list = new List<byte>((byte[]) item.Invoke(null, new object[] {obj}));
                break;
            }
        }

        return list;
    }
}
