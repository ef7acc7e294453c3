using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace LanvaVo.Services
{
    /// <summary>
    /// The ChaCha20 (RFC 7539) envelope of .zee4 weld files, firmware update files and stored
    /// activity records. The code holds no key, so each envelope carries its own: a 32-byte key
    /// and a 12-byte nonce, then the cipher text.
    /// </summary>
    public class ChaCha20
    {
        private const int KeySize = 32;
        private const int NonceSize = 12;

        public byte[] Encrypt(byte[] data)
        {
            var random = new SecureRandom();
            byte[] key = new byte[KeySize];
            byte[] nonce = new byte[NonceSize];
            random.NextBytes(key);
            random.NextBytes(nonce);

            byte[] result = new byte[KeySize + NonceSize + data.Length];
            Buffer.BlockCopy(key, 0, result, 0, KeySize);
            Buffer.BlockCopy(nonce, 0, result, KeySize, NonceSize);
            Process(key, nonce, data, 0, data.Length, result, KeySize + NonceSize);
            return result;
        }

        public byte[] Decrypt(byte[] data)
        {
            byte[] key = new byte[KeySize];
            byte[] nonce = new byte[NonceSize];
            Buffer.BlockCopy(data, 0, key, 0, KeySize);
            Buffer.BlockCopy(data, KeySize, nonce, 0, NonceSize);

            byte[] result = new byte[data.Length - KeySize - NonceSize];
            Process(key, nonce, data, KeySize + NonceSize, result.Length, result, 0);
            return result;
        }

        private static void Process(byte[] key, byte[] nonce, byte[] input, int inOff, int length, byte[] output, int outOff)
        {
            var engine = new ChaCha7539Engine();
            engine.Init(true, new ParametersWithIV(new KeyParameter(key), nonce));
            engine.ProcessBytes(input, inOff, length, output, outOff);
        }
    }
}
