// Stand-in for the Encryption.Keys library that the phones and this service share, which can't be
// had: AES (CBC, random IV written before the cipher text) as Base64 text, the int choosing the key.
// Text that is not its own output decrypts to an empty string.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Encryption.Keys
{
    public class Key
    {
        public string Encryption(int keyNo, string text)
        {
            using (Aes aes = CreateAes(keyNo))
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text ?? "");
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                byte[] output = new byte[aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, output, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, output, aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(output);
            }
        }

        public string Decryption(int keyNo, string text)
        {
            try
            {
                byte[] input = Convert.FromBase64String(text);
                using (Aes aes = CreateAes(keyNo))
                {
                    byte[] iv = new byte[16];
                    Buffer.BlockCopy(input, 0, iv, 0, iv.Length);
                    aes.IV = iv;
                    byte[] plain = aes.CreateDecryptor().TransformFinalBlock(input, iv.Length, input.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static Aes CreateAes(int keyNo)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes("Encryption.Keys.Key/" + keyNo));
            }
            return aes;
        }
    }
}
