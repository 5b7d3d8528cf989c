// Stand-in for Apewer's BytesUtility: ToX2 writes each byte as two hexadecimal digits.
namespace Apewer;

public static class BytesUtility
{
    public static string ToX2(byte[] bytes, bool upper)
    {
        var hex = Convert.ToHexString(bytes);
        return upper ? hex : hex.ToLowerInvariant();
    }
}
