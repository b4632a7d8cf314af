/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding. Each call builds a fresh
 * provider from the stored IV string and the caller's key. Text becomes UTF-16 bytes before
 * encryption, and the ciphertext is returned as Base64. Decrypt therefore expects Base64 produced
 * by Encrypt with the same key and IV.
 */
using System.Security.Cryptography;
using System.Text;

namespace Belvatia
{
    public class AESEncription
    {
        public string aesIV = "AES_IV_PLACEHOLD";

        public AESEncription(string aesIV)
        {
            this.aesIV = aesIV;
        }

        /// <summary>
        /// The IV string's UTF-8 bytes must be exactly 16 bytes to match the 128-bit block, and the
        /// key's UTF-8 bytes must be a valid AES key length; otherwise setting these properties
        /// throws.
        /// </summary>
        private AesCryptoServiceProvider MakeServiceProvider(string key)
        {
            var encAes = new AesCryptoServiceProvider
            {
                BlockSize = 128,
                KeySize = 128,
                IV = Encoding.UTF8.GetBytes(aesIV),
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };

            return encAes;
        }

        public string Encrypt(string text, string key)
        {
            using var encAes = MakeServiceProvider(key);
            // Encoding.Unicode is UTF-16, so Decrypt must decode with the same encoding to get the
            // original text back.
            var targetBinary = Encoding.Unicode.GetBytes(text);
            
            using (var encryptor = encAes.CreateEncryptor())
            {
                // TransformFinalBlock processes the whole input in one pass and adds PKCS7
                // padding, so the ciphertext length is rounded up to the next multiple of 16
                // bytes.
                return System.Convert.ToBase64String(encryptor.TransformFinalBlock(targetBinary, 0, targetBinary.Length));
            }
        }

        public string Decrypt(string data, string key)
        {
            using var encAes = MakeServiceProvider(key);
            var dataBytes = System.Convert.FromBase64String(data);

            using (var decryptor = encAes.CreateDecryptor())
            {
                // A wrong key or IV, or altered data, normally fails padding removal here with a
                // CryptographicException.
                var bReslt = decryptor.TransformFinalBlock(dataBytes, 0, dataBytes.Length);
                return Encoding.Unicode.GetString(bReslt);
            }
        }

    }


}
