using System;
using Galvira.Crypto;

namespace Galvira.FinTS
{
    /// <summary>
    /// Manages cryptographic hash calculation for FinXml signature.
    /// </summary>
    public class FinHashRipeMD160 : IFinHashAlgorithm
    {
        /// <summary>
        /// Initializes a new instance of a FinHashRipeMD160.
        /// </summary>
        public FinHashRipeMD160()
        {
            // The constructor does not call Initialize here, unlike the SHA-256 wrapper, so the
            // first hash relies on the state CryRipeMD160 starts with.
            m_aRipeMD160 = new CryRipeMD160();
        }

        /// <summary>
        /// Resets internal state, preparing algorithm for new hash calculation.
        /// </summary>
        public void Initialise()
        {
            m_aRipeMD160.Initialize();
        }

        /// <summary>
        /// Incrementally calculate hash over given buffer - wrapper for RIPEMD-160's HashCore method.
        /// </summary>
        /// <param name="aDataBuffer">Data for which to incrementally calculate hash.</param>
        public void Hash(FinByteBuffer aDataBuffer)
        {
            if (aDataBuffer == null)
            {
                // A null buffer throws instead of being hashed as empty input.
                throw new ArgumentNullException();
            }

            // Only the Length bytes starting at Offset are fed in, so a buffer that views part of
            // a larger array hashes just that slice.
            m_aRipeMD160.HashCore(aDataBuffer.Bytes, aDataBuffer.Offset, aDataBuffer.Length);
        }

        /// <summary>
        /// Get final hash value for incremental calculation - wrapper for RIPEMD160's HashFinal method.
        /// </summary>
        /// <returns>Hash value for all previously hashed data blocks.</returns>
        public byte[] Finalise()
        {
            return m_aRipeMD160.HashFinal();
        }

        private CryRipeMD160 m_aRipeMD160;
    }
}
