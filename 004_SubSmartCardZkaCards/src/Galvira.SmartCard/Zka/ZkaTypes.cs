using System;

namespace Galvira.SmartCard.Zka
{
	/// <summary>
	/// The asymmetric keys of a ZKA signature card.
	/// </summary>
	public enum ZkaKeyID
	{
		/// <summary>The cardholder's digital signature key.</summary>
		PK_CH_DS,
		/// <summary>The cardholder's authentication key.</summary>
		PK_CH_AUT,
		/// <summary>The cardholder's key encipherment (decryption) key.</summary>
		PK_CH_KE
	}

	/// <summary>
	/// Algorithm references of the digital signature templates in EF_SSD: the high nibble names the
	/// hash algorithm (MSE SET for PSO HASH), the low nibble the signature scheme.
	/// </summary>
	public enum ZkaAlgRef : byte
	{
		/// <summary>SHA-1, RSA with PKCS #1 v1.5 padding.</summary>
		SHA1_PKCS1 = 0x12,
		/// <summary>RIPEMD-160, RSA with PKCS #1 v1.5 padding.</summary>
		RIPEMD160_PKCS1 = 0x22,
		/// <summary>RSA with PKCS #1 v1.5 padding of the caller's DigestInfo (INTERNAL AUTHENTICATE).</summary>
		PKCS1 = 0x02
	}

	/// <summary>
	/// A card command of the ZKA signature API failed.
	/// </summary>
	public class ZkaSigException : Exception
	{
		/// <summary>
		/// Creates the exception for the command that answered with the status word.
		/// </summary>
		public ZkaSigException(int nSW, string sCommand)
			: base(sCommand + " failed: SW " + nSW.ToString("X4"))
		{
		}
	}
}
