// Stand-in for the Halide library's Secrets.Encrypt, written from the callers: AES-256-CBC with key
// and IV derived from the given key and salt strings (PBKDF2-SHA256), returned as base64.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Halide
{
    public static class Secrets
    {
        public static string Encrypt(this string value, string key = "", string salt = "")
        {
            if (value == null) return null;
            byte[] saltBytes = SHA256.HashData(Encoding.UTF8.GetBytes(salt ?? ""));
            byte[] derived = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(key ?? ""), saltBytes, 10000, HashAlgorithmName.SHA256, 48);
            using var aes = Aes.Create();
            aes.Key = derived[..32];
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(value), derived[32..], PaddingMode.PKCS7));
        }
    }
}
