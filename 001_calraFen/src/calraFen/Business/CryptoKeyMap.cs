using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;

internal sealed class CryptoKeyMap : Dictionary<Guid, string>
{
    internal CryptoKeyMap() { }

    /// <summary>
    /// Add a new key and a new value to this dictionary. Any older value is overwritten
    /// </summary>
    public void SetValue(Guid it, string value)
    {
        // Remove comes first so that Add never throws for a key that is already stored.
        Remove(it);
        Add(it, value);
    }

    /// <summary>
    /// Returns wether this dictionary stores a value for the given <paramref name="key"/>
    /// </summary>
    internal bool ContainsId(Guid key)
    {
        return ContainsKey(key);
    }

    /// <summary>
    /// Returns a manager for 3DES decryptions, for the given <paramref name="keyPHCompound"/>
    /// </summary>
    internal ICryptoTransform CreateDecryptor2(string keyPHCompound)
    {
        return CreateAlgorithm(keyPHCompound).CreateDecryptor();
    }

    /// <summary>
    /// returns a 3DES algorithm for the given compound key/password phrase
    /// </summary>
    private SymmetricAlgorithm CreateAlgorithm(string keyPHCompound)
    {
        var res = new TripleDESCryptoServiceProvider();
        var salt = Encoding.ASCII.GetBytes("lg,ui-2384");
        var passwordIV = new Rfc2898DeriveBytes(keyPHCompound, salt);
        // Key and IV are read one after the other from the same derived stream. Swapping the two
        // calls changes both values.
        res.Key = passwordIV.GetBytes(res.KeySize / 8);
        res.IV = passwordIV.GetBytes(res.BlockSize / 8);
        return res;
    }

    /// <summary>
    /// Returns a manager for 3DES crypting for the password associated with the given <paramref name="idKeyPH"/>
    /// </summary>
    internal ICryptoTransform CreateEncryptor2(Guid idKeyPH)
    {
        // An unknown id gives null rather than an exception, so callers must check the result.
        if (ContainsId(idKeyPH))
            return CreateAlgorithm(this[idKeyPH]).CreateEncryptor();

        return null;
    }

    /// <summary>
    /// Return wether this dictionary provides any password objects
    /// </summary>
    internal bool HasEntries()
    {
        return Count > 0;
    }

    /// <summary>
    /// Derives key and IV from the given key/phrase compound
    /// </summary>
    internal Cipher DeriveKeyMaterial(string keyPHCompound)
    {
        var res = new TripleDESCryptoServiceProvider();
        var salt = Encoding.ASCII.GetBytes("lg,ui-2384");
        var passwordIV = new Rfc2898DeriveBytes(keyPHCompound, salt);
        res.Key = passwordIV.GetBytes(res.KeySize / 8);
        // Each GetBytes call continues the derived stream, so the values passed to Cipher depend
        // on how many bytes were read before them.
        return new Cipher(passwordIV.GetBytes(res.KeySize / 8), passwordIV.GetBytes(res.BlockSize / 8));
    }
}
