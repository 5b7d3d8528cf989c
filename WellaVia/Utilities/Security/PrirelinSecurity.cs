/*
 * Masks bytes by XORing each one with a single fixed constant, so applying the step twice restores
 * the input, which is why decryption reuses the encrypt routine.
 */
namespace WellaVia.Utilities.Security
{
    using WellaVia;
    using System.Security.Cryptography;

    internal class PrirelinSecurity
    {
        internal static byte[] ByteEncrypt(byte[] enBytes)
        {
            // Null passes through as null, and an empty array yields a new empty array.
            if (enBytes == null)
            {
                return null;
            }
            byte[] buffer = new byte[enBytes.Length];
            for (int i = 0; i < enBytes.Length; i++)
            {
                buffer[i] = (byte)(enBytes[i] ^ 0xb5);
            }
            return buffer;
        }

        internal static byte[] ByteDecrypt(byte[] deBytes)
        {
            return ByteEncrypt(deBytes);
        }
    }
}
