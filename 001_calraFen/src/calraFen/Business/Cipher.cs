using System.IO;
using System.Security.Cryptography;

/// <summary>
/// 3DES (CBC, PKCS7) with the key and IV that CryptoKeyMap.DeriveKeyMaterial derives from a password
/// </summary>
internal sealed class Cipher
{
    private readonly byte[] key;
    private readonly byte[] iv;

    /// <summary>
    /// The arrays are stored as given and used for every Encrypt and Decrypt call.
    /// </summary>
    internal Cipher(byte[] key, byte[] iv)
    {
        this.key = key;
        this.iv = iv;
    }

    /// <summary>
    /// Encrypt
    /// </summary>
    internal byte[] Encrypt(byte[] data)
    {
        using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
            return Run(des.CreateEncryptor(key, iv), data);
    }

    /// <summary>
    /// Decrypt; throws CryptographicException for a wrong key
    /// </summary>
    internal byte[] Decrypt(byte[] data)
    {
        using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
            return Run(des.CreateDecryptor(key, iv), data);
    }

    private static byte[] Run(ICryptoTransform transform, byte[] data)
    {
        using (MemoryStream output = new MemoryStream())
        {
            using (CryptoStream crypto = new CryptoStream(output, transform, CryptoStreamMode.Write))
            {
                crypto.Write(data, 0, data.Length);
                // FlushFinalBlock adds the PKCS7 padding when encrypting and checks it when
                // decrypting.
                crypto.FlushFinalBlock();
            }
            // The buffer is read only after the CryptoStream is disposed, which also closes the
            // MemoryStream; ToArray still works on a closed MemoryStream.
            return output.ToArray();
        }
    }
}
