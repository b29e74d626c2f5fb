using System;
using Galvira.Crypto;

namespace Galvira.FinTS
{
    /// <summary>
    /// Manages cryptographic hash calculation for FinXml signature.
    /// </summary>
    public class FinHashSha256 : IFinHashAlgorithm
    {
        /// <summary>
        /// Initializes a new instance of the FinHashSha256 class.
        /// </summary>
        public FinHashSha256()
        {
            m_aSha256 = new CrySHA256();
            // Initialised at construction, so a new instance can hash at once; Initialise is only
            // needed to start over.
            m_aSha256.Initialize();
        }

        /// <summary>
        /// Resets internal state, preparing algorithm for new hash calculation.
        /// </summary>
        public void Initialise()
        {
            m_aSha256.Initialize();
        }

        /// <summary>
        /// Incrementally calculate hash over given buffer - wrapper for SHA256's HashCore method.
        /// </summary>
        /// <param name="aDataBuffer">Data for which to incrementally calculate hash.</param>
        public void Hash(FinByteBuffer aDataBuffer)
        {
            if (aDataBuffer == null)
            {
                // A null buffer throws instead of being hashed as empty input.
                throw new ArgumentNullException();
            }

            // Only the Length bytes starting at Offset are fed in, so a partial view of a larger
            // array hashes just that slice.
            m_aSha256.HashCore(aDataBuffer.Bytes, aDataBuffer.Offset, aDataBuffer.Length);
        }

        /// <summary>
        /// Get final hash value for incremental calculation - wrapper for SHA256's HashFinal method.
        /// </summary>
        /// <returns>Hash value for all previously hashed data blocks.</returns>
        public byte[] Finalise()
        {
            // The digest covers every Hash call since the last Initialise or since construction.
            return m_aSha256.HashFinal();
        }

        private CrySHA256 m_aSha256;
    }
}
