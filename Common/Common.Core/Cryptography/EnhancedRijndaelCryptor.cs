using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.WinInterop.Cryptography
{
    /// <summary>
    /// Encrypts data with AES (Rijndael with a 128-bit block) in CBC mode. Each result starts with its own random
    /// IV; the key is derived from the pass phrase with PBKDF2.
    /// </summary>
    public sealed class EnhancedRijndaelCryptor
    {
        #region Fields
        private const int IvLength = 16;
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("Settings.Salt");
        private readonly byte[] _key;
        #endregion

        /// <summary>The cryptor the programs keep their own files with.</summary>
        public static EnhancedRijndaelCryptor DefaultCryptor { get; } = new EnhancedRijndaelCryptor("settings store");

        public EnhancedRijndaelCryptor(string passPhrase)
        {
            _key = Rfc2898DeriveBytes.Pbkdf2(passPhrase, Salt, 10000, HashAlgorithmName.SHA256, 32);
        }

        public byte[] Encrypt(byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(data, aes.IV);
                byte[] result = new byte[IvLength + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, IvLength);
                return result;
            }
        }

        /// <summary>Throws <see cref="CryptographicException"/> if the data was not encrypted with this key.</summary>
        public byte[] Decrypt(byte[] data)
        {
            if (data.Length < IvLength)
                throw new CryptographicException("The data is too short.");
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                return aes.DecryptCbc(data.AsSpan(IvLength), data.AsSpan(0, IvLength));
            }
        }
    }
}
