/*
 * Encrypts and decrypts strings with any symmetric algorithm chosen by the type argument. The key
 * and IV come from the password and salt through Rfc2898DeriveBytes. Plaintext is UTF-16
 * (Encoding.Unicode), and ciphertext travels as Base64. Decrypt only reverses Encrypt when it is
 * given the same algorithm type, password and salt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Calranex.UnityConnection.ClientWebRedirector 
{
    class CipherUtility
    {
        public static string Encrypt<T>(string value, string password, string salt)
            where T : SymmetricAlgorithm, new()
        {
            var result = "";
            try
            {
                var deriveBytes = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));
                var algorithm = new T();
                // KeySize and BlockSize are in bits, and shifting right by 3 turns them into
                // bytes, so AES gives a 32-byte key and a 16-byte IV. The key must be drawn before
                // the IV, matching Decrypt, because both come from one derived byte stream.
                var key = deriveBytes.GetBytes(algorithm.KeySize >> 3);
                var iv = deriveBytes.GetBytes(algorithm.BlockSize >> 3);
                var encryptor = algorithm.CreateEncryptor(key, iv);
                using (var memoryStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    using (var streamWriter = new StreamWriter(cryptoStream, Encoding.Unicode))
                    {
                        streamWriter.Write(value);
                    }
                    // This read happens after the CryptoStream is disposed, because disposing it
                    // writes the final padded block; reading earlier would give truncated
                    // ciphertext.
                    result = Convert.ToBase64String(memoryStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                Log.Warn("(warning) encrypting string in CipherUtility.cs:" + ex);
            }


            return result;
        }

        public static string Decrypt<T>(string text, string password, string salt)
            where T : SymmetricAlgorithm, new()
        {
            var result = "";
            try
            {
                var deriveBytes = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));
                var algorithm = new T();
                var key = deriveBytes.GetBytes(algorithm.KeySize >> 3);
                var iv = deriveBytes.GetBytes(algorithm.BlockSize >> 3);
                var decryptor = algorithm.CreateDecryptor(key, iv);
                // Malformed Base64, a wrong password or salt, or bad padding throws here and ends
                // in the catch.
                using (var memoryStream = new MemoryStream(Convert.FromBase64String(text)))
                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                using (var streamReader = new StreamReader(cryptoStream, Encoding.Unicode))
                    result = streamReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                // Any failure returns an empty string, so callers cannot tell a failed decrypt
                // from an empty plaintext.
                Log.Info("(information) decrypting string with TripleDES failed - falling back on AES:" + ex);
            }

            return result;
        }
    }
}
