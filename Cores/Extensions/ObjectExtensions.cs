/*
 * Copies an object by mapping it with Mapster onto a new instance.
 */
using Mapster;

namespace Cores.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    /// 深拷贝：新的对象，集合和其中的对象也是新的
    /// </summary>
    public static T DeepCopy<T>(this T source) => source.Adapt<T>();
}
