using System;
using System.Numerics;

namespace Galvira.Crypto
{
	/// <summary>
	///     An RSA key: always the public part (modulus and public exponent), optionally the
	///     private part as private exponent and/or as CRT values. The CRT recombination values
	///     AP and AQ are modulus-sized: AP = q * (q^-1 mod p), AQ = p * (p^-1 mod q), so that
	///     m = (m_p * AP + m_q * AQ) mod n.
	/// </summary>
	public sealed class CryRSA
	{
		/// <summary>
		///     Create an RSA key from modulus, public exponent and (optional) private exponent.
		/// </summary>
		/// <param name="aModulus">The modulus n.</param>
		/// <param name="aPublicExponent">The public exponent e.</param>
		/// <param name="aPrivateExponent">The private exponent d, or null for a public key.</param>
		/// <exception cref="ArgumentNullException">
		///     The modulus or the public exponent was null.
		/// </exception>
		public CryRSA(CryNN aModulus, CryNN aPublicExponent, CryNN aPrivateExponent)
		{
			if (aModulus == null || aPublicExponent == null)
				throw new ArgumentNullException();
			m_aModulus = aModulus;
			m_aPublicExponent = aPublicExponent;
			m_aPrivateExponent = aPrivateExponent;
		}


		/// <summary>
		///     Create an RSA key pair from its CRT values. The private exponent may be null:
		///     the private operation then works from the CRT values alone.
		/// </summary>
		/// <param name="aP">The prime p.</param>
		/// <param name="aQ">The prime q.</param>
		/// <param name="aModulus">The modulus n = p * q.</param>
		/// <param name="aPublicExponent">The public exponent e.</param>
		/// <param name="aPrivateExponent">The private exponent d, or null.</param>
		/// <param name="aDP">d mod (p - 1).</param>
		/// <param name="aDQ">d mod (q - 1).</param>
		/// <param name="aAP">q * (q^-1 mod p).</param>
		/// <param name="aAQ">p * (p^-1 mod q).</param>
		/// <exception cref="ArgumentNullException">
		///     The modulus or the public exponent was null.
		/// </exception>
		public CryRSA(CryNN aP, CryNN aQ, CryNN aModulus, CryNN aPublicExponent, CryNN aPrivateExponent,
			CryNN aDP, CryNN aDQ, CryNN aAP, CryNN aAQ)
			: this(aModulus, aPublicExponent, aPrivateExponent)
		{
			m_aP = aP;
			m_aQ = aQ;
			m_aDP = aDP;
			m_aDQ = aDQ;
			m_aAP = aAP;
			m_aAQ = aAQ;
		}


		/// <summary>
		///     Create an RSA key pair from a private key (exponent and modulus) and the matching
		///     public key (exponent and modulus).
		/// </summary>
		/// <param name="aPrivateExponent">The private exponent d.</param>
		/// <param name="aPrivateModulus">The modulus stored with the private key.</param>
		/// <param name="aPublicExponent">The public exponent e.</param>
		/// <param name="aModulus">The modulus stored with the public key.</param>
		/// <param name="aP">
		///     One prime factor of the modulus, or null when it is not known. When given, the
		///     key gets its CRT values.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///     One of the first four arguments was null.
		/// </exception>
		/// <exception cref="ArgumentException">
		///     The two moduli differ, or <paramref name="aP"/> does not divide the modulus.
		/// </exception>
		public CryRSA(CryNN aPrivateExponent, CryNN aPrivateModulus, CryNN aPublicExponent, CryNN aModulus, CryNN aP)
			: this(aModulus, aPublicExponent, aPrivateExponent)
		{
			if (aPrivateExponent == null || aPrivateModulus == null)
				throw new ArgumentNullException();
			if (aPrivateModulus.Value != aModulus.Value)
				throw new ArgumentException("The private key does not belong to the public key.");
			if (aP != null)
			{
				BigInteger aRest;
				BigInteger aQ = BigInteger.DivRem(aModulus.Value, aP.Value, out aRest);
				if (!aRest.IsZero || aP.Value <= BigInteger.One || aQ <= BigInteger.One)
					throw new ArgumentException("P is no factor of the modulus.");
				_SetCRT(aP.Value, aQ, aPrivateExponent.Value);
			}
		}


		/// <summary>
		///     Generate a new RSA key pair.
		/// </summary>
		/// <param name="nBits">The modulus length in bits (at least 64).</param>
		/// <param name="aPublicExponent">The public exponent, an odd number greater than 1.</param>
		/// <returns>The new key pair with private exponent and CRT values.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="aPublicExponent"/> argument was null.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		///     The bit length or the exponent was unusable.
		/// </exception>
		public static CryRSA Generate(int nBits, CryNN aPublicExponent)
		{
			if (aPublicExponent == null)
				throw new ArgumentNullException();
			BigInteger aE = aPublicExponent.Value;
			if (nBits < 64 || aE <= BigInteger.One || aE.IsEven)
				throw new ArgumentOutOfRangeException();

			int nPBits = (nBits + 1) / 2;
			int nQBits = nBits - nPBits;
			while (true)
			{
				BigInteger aP = _GeneratePrime(nPBits, aE);
				BigInteger aQ = _GeneratePrime(nQBits, aE);
				BigInteger aN = aP * aQ;
				if (aP == aQ || BitLength(aN) != nBits)
					continue;
				BigInteger aD = _ModInverse(aE, (aP - 1) * (aQ - 1));
				CryRSA aRSA = new CryRSA(new CryNN(aN), aPublicExponent, new CryNN(aD));
				aRSA._SetCRT(aP, aQ, aD);
				return aRSA;
			}
		}


		/// <summary>
		///     Create a copy of this key.
		/// </summary>
		/// <returns>The copy.</returns>
		public CryRSA Clone()
		{
			// CryNN values are immutable, so a shallow copy is a full copy.
			return (CryRSA) this.MemberwiseClone();
		}


		/// <summary>
		///     Whether this key can perform the private operation.
		/// </summary>
		public bool HavePrivateKey
		{
			get { return m_aPrivateExponent != null || _HaveCRT(); }
		}


		/// <summary>
		///     The length of the modulus in bytes.
		/// </summary>
		public int ModulusBytes
		{
			get { return (BitLength(m_aModulus.Value) + 7) / 8; }
		}


		/// <summary>The modulus n.</summary>
		public CryNN Modulus { get { return m_aModulus; } }

		/// <summary>The public exponent e.</summary>
		public CryNN PublicExponent { get { return m_aPublicExponent; } }

		/// <summary>The private exponent d, or null.</summary>
		public CryNN PrivateExponent { get { return m_aPrivateExponent; } }

		/// <summary>The prime p, or null.</summary>
		public CryNN P { get { return m_aP; } }

		/// <summary>The prime q, or null.</summary>
		public CryNN Q { get { return m_aQ; } }

		/// <summary>d mod (p - 1), or null.</summary>
		public CryNN DP { get { return m_aDP; } }

		/// <summary>d mod (q - 1), or null.</summary>
		public CryNN DQ { get { return m_aDQ; } }

		/// <summary>q * (q^-1 mod p), or null.</summary>
		public CryNN AP { get { return m_aAP; } }

		/// <summary>p * (p^-1 mod q), or null.</summary>
		public CryNN AQ { get { return m_aAQ; } }


		/// <summary>
		///     The raw public operation x^e mod n.
		/// </summary>
		/// <exception cref="System.Security.Cryptography.CryptographicException">
		///     The input is not smaller than the modulus.
		/// </exception>
		internal BigInteger PublicOp(BigInteger aInput)
		{
			_CheckInput(aInput);
			return BigInteger.ModPow(aInput, m_aPublicExponent.Value, m_aModulus.Value);
		}


		/// <summary>
		///     The raw private operation x^d mod n, by the CRT values where present.
		/// </summary>
		/// <exception cref="InvalidOperationException">The key has no private part.</exception>
		/// <exception cref="System.Security.Cryptography.CryptographicException">
		///     The input is not smaller than the modulus.
		/// </exception>
		internal BigInteger PrivateOp(BigInteger aInput)
		{
			_CheckInput(aInput);
			BigInteger aN = m_aModulus.Value;
			if (_HaveCRT())
			{
				BigInteger aMP = BigInteger.ModPow(aInput, m_aDP.Value, m_aP.Value);
				BigInteger aMQ = BigInteger.ModPow(aInput, m_aDQ.Value, m_aQ.Value);
				return (aMP * m_aAP.Value + aMQ * m_aAQ.Value) % aN;
			}
			if (m_aPrivateExponent == null)
				throw new InvalidOperationException("The RSA key has no private part.");
			return BigInteger.ModPow(aInput, m_aPrivateExponent.Value, aN);
		}


		private void _CheckInput(BigInteger aInput)
		{
			if (aInput.Sign < 0 || aInput >= m_aModulus.Value)
				throw new System.Security.Cryptography.CryptographicException("RSA input out of range.");
		}


		private bool _HaveCRT()
		{
			return m_aP != null && m_aQ != null && m_aDP != null && m_aDQ != null && m_aAP != null && m_aAQ != null;
		}


		private void _SetCRT(BigInteger aP, BigInteger aQ, BigInteger aD)
		{
			m_aP = new CryNN(aP);
			m_aQ = new CryNN(aQ);
			m_aDP = new CryNN(aD % (aP - 1));
			m_aDQ = new CryNN(aD % (aQ - 1));
			m_aAP = new CryNN(aQ * _ModInverse(aQ, aP));
			m_aAQ = new CryNN(aP * _ModInverse(aP, aQ));
		}


		internal static int BitLength(BigInteger aValue)
		{
			byte[] vbLittle = aValue.ToByteArray();
			int nTop = vbLittle.Length - 1;
			while (nTop > 0 && vbLittle[nTop] == 0)
				nTop--;
			int nBits = nTop * 8;
			for (int b = vbLittle[nTop]; b != 0; b >>= 1)
				nBits++;
			return nBits;
		}


		private static BigInteger _ModInverse(BigInteger aValue, BigInteger aModulus)
		{
			// extended Euclid, keeping only the coefficient of aValue
			BigInteger aR0 = aModulus, aR1 = aValue % aModulus;
			BigInteger aT0 = BigInteger.Zero, aT1 = BigInteger.One;
			while (!aR1.IsZero)
			{
				BigInteger aQuot = BigInteger.DivRem(aR0, aR1, out BigInteger aRem);
				aR0 = aR1; aR1 = aRem;
				BigInteger aT = aT0 - aQuot * aT1;
				aT0 = aT1; aT1 = aT;
			}
			if (!aR0.IsOne)
				throw new ArgumentException("Value is not invertible.");
			return aT0.Sign < 0 ? aT0 + aModulus : aT0;
		}


		private static BigInteger _GeneratePrime(int nBits, BigInteger aE)
		{
			int nBytes = (nBits + 7) / 8;
			while (true)
			{
				byte[] vbRandom = CryRandom.GetRandomBytes(nBytes);
				vbRandom[nBytes - 1] |= 1;
				int nTopBits = nBits - 8 * (nBytes - 1);
				vbRandom[0] &= (byte) (0xFF >> (8 - nTopBits));
				// the two top bits set, so that p * q has the full length
				vbRandom[0] |= (byte) (0xC0 >> (8 - nTopBits));
				if (nTopBits == 1)
					vbRandom[1] |= 0x80;
				BigInteger aCandidate = CryNN.Decode(vbRandom).Value;
				if (BigInteger.GreatestCommonDivisor(aCandidate - 1, aE).IsOne && _IsProbablePrime(aCandidate))
					return aCandidate;
			}
		}


		private static bool _IsProbablePrime(BigInteger aN)
		{
			foreach (int nSmall in g_vnSmallPrimes)
			{
				if (aN == nSmall)
					return true;
				if ((aN % nSmall).IsZero)
					return false;
			}

			// Miller-Rabin with random bases
			BigInteger aM = aN - 1;
			int nS = 0;
			while (aM.IsEven)
			{
				aM >>= 1;
				nS++;
			}
			int nBytes = aN.ToByteArray().Length;
			for (int nRound = 0; nRound < 20; nRound++)
			{
				BigInteger aBase = CryNN.Decode(CryRandom.GetRandomBytes(nBytes)).Value % (aN - 3) + 2;
				BigInteger aX = BigInteger.ModPow(aBase, aM, aN);
				if (aX.IsOne || aX == aN - 1)
					continue;
				int i;
				for (i = 1; i < nS; i++)
				{
					aX = BigInteger.ModPow(aX, 2, aN);
					if (aX == aN - 1)
						break;
				}
				if (i == nS)
					return false;
			}
			return true;
		}


		private static readonly int[] g_vnSmallPrimes = {
			3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41, 43, 47, 53, 59, 61, 67, 71, 73, 79, 83, 89, 97,
			101, 103, 107, 109, 113, 127, 131, 137, 139, 149, 151, 157, 163, 167, 173, 179, 181, 191, 193,
			197, 199, 211, 223, 227, 229, 233, 239, 241, 251 };

		private CryNN m_aModulus;
		private CryNN m_aPublicExponent;
		private CryNN m_aPrivateExponent;
		private CryNN m_aP;
		private CryNN m_aQ;
		private CryNN m_aDP;
		private CryNN m_aDQ;
		private CryNN m_aAP;
		private CryNN m_aAQ;
	}
}
