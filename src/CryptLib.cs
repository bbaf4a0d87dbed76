using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES encryption of the payment-check messages. The key is the SHA-256 of the settings'
/// paymentsKey; each message starts with its random IV.
/// </summary>
public static class CryptLib
{
    private static byte[] Key
    {
        get { return SHA256.HashData(Encoding.UTF8.GetBytes(InstancesManager.Settings.paymentsKey ?? string.Empty)); }
    }

    public static byte[] EncryptStringToBytes(string text)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = Key;
            aes.GenerateIV();
            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return stream.ToArray();
            }
        }
    }

    public static string DecryptStringFromBytes(byte[] data)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = Key;
            byte[] iv = new byte[aes.BlockSize / 8];
            Array.Copy(data, iv, iv.Length);
            aes.IV = iv;
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }

    /// <summary>
    /// Base64 that fits in a URL: '-' and '_' for '+' and '/', no padding.
    /// </summary>
    public static string Base64Encode_Url(byte[] data)
    {
        return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
