namespace Galvira.FinTS
{
  /// <summary>
  /// Erzeugt Objekte von Implementationen von IFinHasAlgorithm.
  /// Zum unabhängigen Calculat von Hashwerten ist dies nicht notwendig (sondern ist FinContact.Calculatehash zu verwenden):
  /// Die Fabrik und die IFinhashalgorithm-Klassen sind für alternative Protokolle.
  /// </summary>
  public sealed class FinHashAlgorithmFactory
  {
    /// <summary>
    /// Returns a new instance on every call. Any FinHash value not listed here yields null instead
    /// of an exception, so callers must check the result.
    /// </summary>
    public static IFinHashAlgorithm CreateHashAlgorithm(FinHash nHash)
    {
      switch (nHash)
      {
        case FinHash.Sha1:
          return (IFinHashAlgorithm) new FinHashSha1();
        case FinHash.Sha256:
          return (IFinHashAlgorithm) new FinHashSha256();
        case FinHash.Sha256Sha256:
          return (IFinHashAlgorithm) new FinHashSha256Sha256();
        case FinHash.RipeMD160:
          return (IFinHashAlgorithm) new FinHashRipeMD160();
        default:
          return (IFinHashAlgorithm) null;
      }
    }
  }
}
