using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// A security profile (security procedure code and version, e.g. "RDH", 2)
	/// with the algorithms and operation modes it prescribes.
	/// </summary>
	/// <remarks>
	/// PIN/TAN ("PIN", "OTP") signs with the dummy values of the standard
	/// (hash 999, operation mode 16) and encrypts with a dummy 2-key triple DES envelope.
	/// DDV uses DES-based signatures of the card (operation mode 999).
	/// RDH-1 to RDH-5 sign with RIPEMD-160 and ISO 9796 and transport the
	/// message key with zero padding; RDH-6 to RDH-10 use SHA-256 with PSS
	/// (RDH-8: PKCS#1) and transport the message key with PKCS#1.
	/// </remarks>
	public class FinSecurityProfile
	{
		/// <summary>
		/// Constructs the profile of a security procedure.
		/// </summary>
		/// <param name="sSecurityProcCode">Security procedure code: "PIN", "DDV" or "RDH".</param>
		/// <param name="nSecurityProcVersion">Version of the security procedure.</param>
		public FinSecurityProfile(string sSecurityProcCode, int nSecurityProcVersion)
		{
			if (sSecurityProcCode == null)
				throw new ArgumentNullException();

			m_sSecurityProcCode = sSecurityProcCode;
			m_nSecurityProcVersion = nSecurityProcVersion;

			switch (sSecurityProcCode)
			{
				case "PIN":
				case "OTP":
					m_nSignatureHash = FinHash.RipeMD160;
					m_nSignatureOpMode = FinOperationMode.ISO9796_1;
					m_nCipher = FinCipher.TwoKeyTripleDES;
					m_nCipherOpMode = FinOperationMode.ZeroPad;
					m_nFingerprintHash = FinHash.RipeMD160;
					m_nMaxKeyLength = 256;
					break;

				case "DDV":
					m_nSignatureHash = FinHash.RipeMD160;
					m_nSignatureOpMode = FinOperationMode.DDV;
					m_nCipher = FinCipher.TwoKeyTripleDES;
					m_nCipherOpMode = FinOperationMode.ZeroPad;
					m_nFingerprintHash = FinHash.RipeMD160;
					m_nMaxKeyLength = 0;
					break;

				case "RDH":
					m_nCipher = FinCipher.TwoKeyTripleDES;
					if (nSecurityProcVersion <= 5)
					{
						m_nSignatureHash = FinHash.RipeMD160;
						m_nSignatureOpMode = (nSecurityProcVersion <= 2) ? FinOperationMode.ISO9796_1 : FinOperationMode.ISO9796_2;
						m_nCipherOpMode = FinOperationMode.ZeroPad;
						m_nFingerprintHash = FinHash.RipeMD160;
						m_nMaxKeyLength = (nSecurityProcVersion <= 1) ? 96 : 256;
					}
					else
					{
						m_nSignatureHash = (nSecurityProcVersion == 6 || nSecurityProcVersion == 8) ? FinHash.Sha256 : FinHash.Sha256Sha256;
						m_nSignatureOpMode = (nSecurityProcVersion == 8) ? FinOperationMode.PKCS1 : FinOperationMode.PSS;
						m_nCipherOpMode = FinOperationMode.PKCS1;
						m_nFingerprintHash = FinHash.Sha256;
						m_nMaxKeyLength = 512;
					}
					break;
			}
		}

		/// <summary>
		/// The security procedure code, e.g. "RDH".
		/// </summary>
		public string SecurityProcCode
		{
			get { return m_sSecurityProcCode; }
		}

		/// <summary>
		/// The version of the security procedure.
		/// </summary>
		public int SecurityProcVersion
		{
			get { return m_nSecurityProcVersion; }
		}

		/// <summary>
		/// The algorithm that encrypts the message (HNVSK).
		/// </summary>
		public FinCipher CipherAlgorithm
		{
			get { return m_nCipher; }
		}

		/// <summary>
		/// The operation mode that transports the message key (HNVSK, key usage "V").
		/// </summary>
		public FinOperationMode CipherOperationMode
		{
			get { return m_nCipherOpMode; }
		}

		/// <summary>
		/// The hash algorithm of the authentication signature (key usage "S").
		/// </summary>
		public FinHash SignatureHashAlgorithm
		{
			get { return m_nSignatureHash; }
		}

		/// <summary>
		/// The operation mode of the authentication signature (key usage "S").
		/// </summary>
		public FinOperationMode SignatureOperationMode
		{
			get { return m_nSignatureOpMode; }
		}

		/// <summary>
		/// The hash algorithm of the digital signature (key usage "D").
		/// </summary>
		public FinHash DigitalSignatureHashAlgorithm
		{
			get { return m_nSignatureHash; }
		}

		/// <summary>
		/// The operation mode of the digital signature (key usage "D").
		/// </summary>
		public FinOperationMode DigitalSignatureOperationMode
		{
			get { return m_nSignatureOpMode; }
		}

		/// <summary>
		/// The hash algorithm of the key fingerprint (INI letter).
		/// </summary>
		public FinHash FingerprintHashAlgorithm
		{
			get { return m_nFingerprintHash; }
		}

		/// <summary>
		/// The maximum RSA key length of the profile in bytes (0 without RSA keys).
		/// </summary>
		public int MaxKeyLength
		{
			get { return m_nMaxKeyLength; }
		}

		private string m_sSecurityProcCode;
		private int m_nSecurityProcVersion;
		private FinCipher m_nCipher;
		private FinOperationMode m_nCipherOpMode;
		private FinHash m_nSignatureHash;
		private FinOperationMode m_nSignatureOpMode;
		private FinHash m_nFingerprintHash;
		private int m_nMaxKeyLength;
	}
}
