namespace Galvira.FinTS
{
/// <summary>
/// Creates the cipher algorithm implementation for a given cipher.
/// </summary>

public sealed class FinCipherAlgorithmFactory
{
    /// <summary>
    /// Returns a new cipher algorithm object, or null if the cipher is not supported.
    /// </summary>

    public static IFinCipherAlgorithm CreateCipherAlgorithm(FinCipher nCipher)
    {
        // TwoKeyTripleDES is the only supported cipher; every other value returns null, so callers
        // must check.
        if (nCipher == FinCipher.TwoKeyTripleDES) {
            return new FinCipherTrippleDES();
        }
        return null;
    }
}

} // namespace
