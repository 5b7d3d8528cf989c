/*
 * Contract for converting between device bytes and typed values under a settable byte order, plus
 * address parsing and the value-to-bytes encoding used for writes.
 */
using System.Text;
using WellaVia.Utilities.ComTypes;

namespace WellaVia.Cores
{
    /// <summary>
    /// 字节与数据之间的转换
    /// </summary>
    public interface IByteTransform
    {
        EndianType EndianType { get; set; }
        /// <summary>
        /// Write-only; each implementation decides how this setting changes the byte order of
        /// strings.
        /// </summary>
        bool IsStringReverseByteWord { set; }
        /// <summary>
        /// Parses the address, may rewrite it through ref, reports the addressed element type via
        /// addressType, and returns whether parsing succeeded.
        /// </summary>
        bool AnalysyseAddresType(ref string address, out Type addressType);
        bool[] TransBool(byte[] buffer, int index, int length);
        short[] TransInt16(byte[] buffer, int index, int length);
        ushort[] TransUInt16(byte[] buffer, int index, int length);
        int TransInt32(byte[] buffer, int index);
        int[] TransInt32(byte[] buffer, int index, int length);
        uint TransUInt32(byte[] buffer, int index);
        uint[] TransUInt32(byte[] buffer, int index, int length);
        float[] TransSingle(byte[] buffer, int index, int length);
        double[] TransDouble(byte[] buffer, int index, int length);
        string TransString(byte[] buffer, Encoding encoding);
        byte[] TransByte(short value);
        byte[] AnalysyseAddresAdndGetBytes<T>(string address, T value);
        byte[] AnalysyseAddresAdndGetBytes<T>(string address, T[] values);
    }
}
