/*
 * Encrypts a short byte string with an RSA public key using plain big-integer arithmetic. The
 * message is laid into a block as long as the modulus, raised to the exponent modulo n, and
 * returned left-padded to that same length.
 */
using System;
using System.Numerics;

namespace SinaBase
{
    public static class BaseTool
    {
        /// <summary>
        /// RSA with the public key given as hexadecimal modulus and exponent. PKCS#1 v1.5 padding,
        /// or none when noPadding is true. The result has the modulus' length.
        /// </summary>
        public static byte[] RSAEncrypt(byte[] data, string modulusHex, string exponentHex, bool noPadding)
        {
            // The leading "0" keeps the hex parse positive; without it, a modulus whose first hex
            // digit is 8 or above would parse as a negative number.
            BigInteger n = BigInteger.Parse("0" + modulusHex, System.Globalization.NumberStyles.HexNumber);
            BigInteger e = BigInteger.Parse("0" + exponentHex, System.Globalization.NumberStyles.HexNumber);
            int k = n.GetByteCount(true);
            byte[] block = new byte[k];
            if (noPadding)
            {
                Array.Copy(data, 0, block, k - data.Length, data.Length);
            }
            else
            {
                // The 11-byte limit leaves at least 8 padding bytes. For a 128-byte modulus and 20
                // bytes of data, the block is 00 02, then 105 random nonzero bytes, then a single
                // 00 at index 107, then the data at indexes 108 to 127.
                if (data.Length > k - 11)
                {
                    throw new ArgumentException("data too long for the key");
                }
                block[1] = 2;
                byte[] pad = new byte[k - 3 - data.Length];
                Random random = new Random();
                for (int i = 0; i < pad.Length; i++)
                {
                    pad[i] = (byte)random.Next(1, 256);
                }
                Array.Copy(pad, 0, block, 2, pad.Length);
                Array.Copy(data, 0, block, k - data.Length, data.Length);
            }
            BigInteger c = BigInteger.ModPow(new BigInteger(block, true, true), e, n);
            byte[] cipher = c.ToByteArray(true, true);
            byte[] result = new byte[k];
            // ToByteArray drops leading zero bytes, so a shorter result is right-aligned into a
            // k-byte array.
            Array.Copy(cipher, 0, result, k - cipher.Length, cipher.Length);
            return result;
        }
    }
}
