/// <summary>
/// Key of the string table (StringResolver): the table is built for this key
/// </summary>
internal static class AssemblyKeyDeriver
{
    internal static long DeriveKey()
    {
        return -1555468019;
    }
}

/// <summary>
/// XOR of the string table's records with their key (no key: the bytes as stored)
/// </summary>
internal static class XorCipher
{
    internal static byte[] Decrypt(byte[] key, byte[] data)
    {
        if (key == null || key.Length == 0)
            return data;
        for (int i = 0; i < data.Length; i++)
            data[i] ^= key[i % key.Length];
        return data;
    }
}
