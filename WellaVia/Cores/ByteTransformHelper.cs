/*
 * Lifts a raw read result into a typed one: failures keep their message, while successes run
 * through a translator or take the first array element.
 */
using WellaVia.Utilities.Results;

namespace WellaVia.Cores
{
    /// <summary>
    /// 把读取到的字节结果转换为数据结果
    /// </summary>
    public static class ByteTransformHelper
    {
        public static PrirelinResult<T> GetResultFromBytes<T>(PrirelinResult<byte[]> result, Func<byte[], T> translator)
        {
            if (!result.IsSuccess) return new PrirelinResult<T>(false, result.Message);
            try
            {
                return new PrirelinResult<T> { Content = translator(result.Content), Message = result.Message };
            }
            catch (Exception ex)
            {
                // A translator that throws, for example on a buffer that is too short, becomes a
                // failed result carrying the exception's message.
                return new PrirelinResult<T>(false, $"数据转换失败：{ex.Message}");
            }
        }

        public static PrirelinResult<T> GetResultFromArray<T>(PrirelinResult<T[]> result)
        {
            if (!result.IsSuccess) return new PrirelinResult<T>(false, result.Message);
            // An empty Content array throws IndexOutOfRangeException here rather than returning a
            // failure.
            return new PrirelinResult<T> { Content = result.Content[0], Message = result.Message };
        }
    }
}
