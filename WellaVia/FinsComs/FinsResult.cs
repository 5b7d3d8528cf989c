/*
 * Immutable outcome of a Fins operation: a success flag and a message fixed at construction. They
 * are also exposed as Item1 and Item2, so the result can be read like a (bool, string) pair.
 */
namespace WellaVia.FinsComs;

/// <summary>
/// Fins通讯对象时的结果对象，用来表示成功或是失败等相关的数据标记
/// </summary>
public sealed class FinsResult
{
    /// <summary>
    /// 当前的操作是否成功，成功则为true，失败则为false
    /// </summary>
    public bool Success { get; }

    /// <summary>
    /// 当操作失败时，失败的原因或是错误信息描述
    /// </summary>
    public string Message { get; }

    /// <summary>
    /// 获取一个值，指示当前的操作是否成功，成功则为true，失败则为false。
    /// </summary>
    public bool Item1 => Success;

    /// <summary>
    /// 当操作失败时，失败的原因或是错误信息描述
    /// </summary>
    public string Item2 => Message;


    public FinsResult(bool success, string message)
    {
        Success = success;
        Message = message;
    }
}
