namespace LanvaVo.Services
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Helper for MD5 hex digests of strings, file streams and byte arrays; strings are hashed as
    /// their UTF-8 bytes.
    /// </summary>
    public class EasyMD5
    {
        // Convert a hash to a hexadecimal string.
        private static string GetMd5Hash(byte[] data)
        {
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" gives two lowercase hex digits per byte, so a 16-byte MD5 digest becomes a
                // 32-character string, with a byte of 10 written as "0a".
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        //Verifies a hash against a string.
        private static bool VerifyMd5Hash(byte[] data, string hash)
        {
            // Hash the input.
            string hashOfInput = GetMd5Hash(data);

            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // The comparison ignores case, so an uppercase expected hash still matches the
            // lowercase output of GetMd5Hash.
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static string Hash(string data)
        {
            // Create a new instance of the MD5CryptoServiceProvider object.
            using (MD5 md5Hash = MD5.Create())
            {
                // Convert the input string to a byte array and compute the hash.
                byte[] dataBytes = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(data));

                // Return hashed string
                return GetMd5Hash(dataBytes);
            }
        }

        /// <summary>
        /// Hashing starts at the stream's current position and reads to the end, so the caller must
        /// rewind the stream first to hash the whole file.
        /// </summary>
        public static string Hash(FileStream data)
        {
            // Create a new instance of the MD5CryptoServiceProvider object.
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] dataBytes = md5Hash.ComputeHash(data);

                // Return hashed string
                return GetMd5Hash(dataBytes);
            }
        }

        public static bool Verify(string data, string hash)
        {
            // Create a new instance of the MD5CryptoServiceProvider object.
            using (MD5 md5Hash = MD5.Create())
            {
                // Verify the hash against raw data
                return VerifyMd5Hash(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(data)), hash);
            }
        }

        /// <summary>
        /// Like Hash(FileStream), this reads from the current position and leaves the stream at its
        /// end.
        /// </summary>
        public static bool Verify(FileStream data, string hash)
        {
            // Create a new instance of the MD5CryptoServiceProvider object.
            using (MD5 md5Hash = MD5.Create())
            {
                // Verify the hash against raw data
                bool ret = VerifyMd5Hash(md5Hash.ComputeHash(data), hash);

                return ret;
            }
        }

        public static bool Verify(byte[] data, string hash)
        {
            // Create a new instance of the MD5CryptoServiceProvider object.
            using (MD5 md5Hash = MD5.Create())
            {
                // Verify the hash against raw data
                return VerifyMd5Hash(md5Hash.ComputeHash(data), hash);
            }
        }
    }
}
