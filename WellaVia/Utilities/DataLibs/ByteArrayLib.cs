/*
 * Converts between numbers and byte arrays in one of the EndianType byte orders, using ABCD
 * (big-endian) as the middle form. BigEndian turns the host-order bytes from BitConverter into
 * ABCD and then applies the wanted order with Reorder. GetShortArrayFromByteArray walks the same
 * path backwards. The bit helpers pack bools into bytes lowest bit first, and a JSON helper reads
 * a property with a fallback.
 */
using Newtonsoft.Json.Linq;
using WellaVia.Utilities.ComTypes;

namespace WellaVia.Utilities.DataLibs;

/// <summary>
/// 字节数组与数据之间的转换
/// </summary>
public static class ByteArrayLib
{
    /// <summary>
    /// 按字节序重新排列大端（ABCD）字节，每种排列都是它自己的逆
    /// </summary>
    public static byte[] Reorder(this byte[] data, EndianType endianType)
    {
        // The swaps below read from data and write into the copy, so no pair reads a byte that an
        // earlier step has overwritten; ABCD has no case and returns the copy unchanged.
        var bytes = (byte[])data.Clone();
        switch (endianType)
        {
            case EndianType.DCBA:
                Array.Reverse(bytes);
                break;
            case EndianType.BADC:
                // With an odd length, the last byte has no partner and keeps its place.
                for (int i = 0; i + 1 < bytes.Length; i += 2) (bytes[i], bytes[i + 1]) = (data[i + 1], data[i]);
                break;
            case EndianType.CDAB:
            case EndianType.BigEndianWordShuffle:
                // Reverses the order of the two-byte words but keeps each word's bytes in order: A
                // B C D gives C D A B, and A to H gives G H E F C D A B.
                for (int i = 0; i + 1 < bytes.Length; i += 2) (bytes[i], bytes[i + 1]) = (data[bytes.Length - 2 - i], data[bytes.Length - 1 - i]);
                break;
        }
        return bytes;
    }

    private static byte[] BigEndian(byte[] bytes, EndianType endianType)
    {
        // Reverses in place, so it changes the array it is given; every caller passes a fresh
        // BitConverter array or a copy from Reorder. Example: int 1 on x86 gives 01 00 00 00,
        // which becomes 00 00 00 01 here and 00 01 00 00 after CDAB.
        if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
        return bytes.Reorder(endianType);
    }

    public static byte[] GetByteArray(this byte[] source, int start, int length) => source.Skip(start).Take(length).ToArray();

    public static bool ByteArrayEquals(this byte[] first, byte[] second) => first.SequenceEqual(second);

    /// <summary>
    /// 把两个字节组成的字的第bit位置为value，返回新的字
    /// </summary>
    public static short SetbitValueFrom2ByteArray(this byte[] source, int bit, bool value, EndianType endianType)
    {
        // Bit 0 is the lowest bit of the first word as read in endianType, so bytes 00 01 in ABCD
        // with bit 3 set give 9. A bit from 16 to 31 lies outside the 16 bits, so the word comes
        // back unchanged.
        short word = source.GetShortArrayFromByteArray(endianType)[0];
        return (short)(value ? word | (1 << bit) : word & ~(1 << bit));
    }

    /// <summary>
    /// 布尔数组转换为字节，每个字节的低位在前
    /// </summary>
    public static byte[] GetByteArrayFromBoolArray(this bool[] values)
    {
        // Rounds up to whole bytes: nine bools need two bytes, and [true, false, true] packs to
        // 0x05.
        var bytes = new byte[(values.Length + 7) / 8];
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i]) bytes[i / 8] |= (byte)(1 << (i % 8));
        }
        return bytes;
    }

    /// <summary>
    /// Gives eight bools per byte, so a round trip through GetByteArrayFromBoolArray pads to a
    /// multiple of eight.
    /// </summary>
    public static bool[] GetBitArrayFromByteArray(this byte[] bytes) => bytes.SelectMany(b => Enumerable.Range(0, 8).Select(i => (b & (1 << i)) != 0)).ToArray();

    /// <summary>
    /// Each two-byte chunk is first put back into ABCD, since Reorder is its own inverse, and then
    /// into host order for BitConverter. On two bytes, DCBA swaps them as BADC does, and CDAB
    /// leaves them as they are. An odd final byte forms a one-byte chunk, and ToInt16 throws on it.
    /// </summary>
    public static short[] GetShortArrayFromByteArray(this byte[] bytes, EndianType endianType) =>
        bytes.Chunk(2).Select(m => BitConverter.ToInt16(BigEndian(m.Reorder(endianType), EndianType.ABCD), 0)).ToArray();

    public static byte[] GetByteArrayFromShort(this short value, EndianType endianType) => BigEndian(BitConverter.GetBytes(value), endianType);
    public static byte[] GetByteArrayFromUShort(this ushort value, EndianType endianType) => BigEndian(BitConverter.GetBytes(value), endianType);
    public static byte[] GetByteArrayFromInt(this int value, EndianType endianType) => BigEndian(BitConverter.GetBytes(value), endianType);
    public static byte[] GetByteArrayFromUInt(this uint value, EndianType endianType) => BigEndian(BitConverter.GetBytes(value), endianType);
    public static byte[] GetByteArrayFromLong(this long value, EndianType endianType) => BigEndian(BitConverter.GetBytes(value), endianType);
    public static byte[] GetByteArrayFromULong(this ulong value, EndianType endianType) => BigEndian(BitConverter.GetBytes(value), endianType);
    public static byte[] GetByteArrayFromFloat(this float value, EndianType endianType) => BigEndian(BitConverter.GetBytes(value), endianType);
    public static byte[] GetByteArrayFromDouble(this double value, EndianType endianType) => BigEndian(BitConverter.GetBytes(value), endianType);
    /// <summary>
    /// Each element's bytes are ordered separately and then joined, so the order of the elements is
    /// kept.
    /// </summary>
    public static byte[] GetByteArrayFromShortArray(this short[] values, EndianType endianType) => values.SelectMany(m => m.GetByteArrayFromShort(endianType)).ToArray();
    public static byte[] GetByteArrayFromUShortArray(this ushort[] values, EndianType endianType) => values.SelectMany(m => m.GetByteArrayFromUShort(endianType)).ToArray();
    public static byte[] GetByteArrayFromIntArray(this int[] values, EndianType endianType) => values.SelectMany(m => m.GetByteArrayFromInt(endianType)).ToArray();
    public static byte[] GetByteArrayFromUIntArray(this uint[] values, EndianType endianType) => values.SelectMany(m => m.GetByteArrayFromUInt(endianType)).ToArray();
    public static byte[] GetByteArrayFromLongArray(this long[] values, EndianType endianType) => values.SelectMany(m => m.GetByteArrayFromLong(endianType)).ToArray();
    public static byte[] GetByteArrayFromULongArray(this ulong[] values, EndianType endianType) => values.SelectMany(m => m.GetByteArrayFromULong(endianType)).ToArray();
    public static byte[] GetByteArrayFromFloatArray(this float[] values, EndianType endianType) => values.SelectMany(m => m.GetByteArrayFromFloat(endianType)).ToArray();
    public static byte[] GetByteArrayFromDoubleArray(this double[] values, EndianType endianType) => values.SelectMany(m => m.GetByteArrayFromDouble(endianType)).ToArray();

    /// <summary>
    /// 取Json对象中的属性值，没有时返回默认值
    /// </summary>
    public static object GetValueFromJsonObject(this JObject jObject, string name, object defaultValue) =>
        jObject.TryGetValue(name, out var token) ? token.ToObject<object>() : defaultValue;
}
