using System;
using System.Security.Cryptography;
using System.Text;

namespace Galvira.Crypto
{
	/// <summary>
	///     Reversible encryption of short texts (such as a PIN kept in a settings file) under a
	///     password. The result is Base64 text, safe in XML: a random 8-byte vector followed by
	///     the UTF-8 text, padded (PKCS #7) and encrypted with 3-key Triple DES (CBC); the key
	///     is derived from the password by PBKDF2 (HMAC-SHA-256, 100000 iterations) with the
	///     random vector as salt.
	/// </summary>
	public class CrySimpleCrypt
	{
		/// <summary>
		///     Set the password for the following calls.
		/// </summary>
		/// <param name="sPassword">The password.</param>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="sPassword"/> argument was null.
		/// </exception>
		public void SetPassword(string sPassword)
		{
			if (sPassword == null)
				throw new ArgumentNullException();
			m_sPassword = sPassword;
		}


		/// <summary>
		///     Encrypt a text.
		/// </summary>
		/// <param name="sText">The text.</param>
		/// <returns>The Base64 text of the encrypted form.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="sText"/> argument was null.
		/// </exception>
		/// <exception cref="InvalidOperationException">No password was set.</exception>
		public string Encrypt(string sText)
		{
			if (sText == null)
				throw new ArgumentNullException();
			byte[] vbText = Encoding.UTF8.GetBytes(sText);
			int nPad = 8 - vbText.Length % 8;
			byte[] vbData = new byte[8 + vbText.Length + nPad];
			CryRandom.FillRandomBytes(vbData, 0, 8);
			Buffer.BlockCopy(vbText, 0, vbData, 8, vbText.Length);
			for (int i = vbData.Length - nPad; i < vbData.Length; i++)
				vbData[i] = (byte) nPad;

			byte[] vbIV = new byte[8];
			Buffer.BlockCopy(vbData, 0, vbIV, 0, 8);
			_Crypt(vbIV, vbData, true);
			return Convert.ToBase64String(vbData);
		}


		/// <summary>
		///     Decrypt a text made by <see cref="Encrypt"/> under the same password.
		/// </summary>
		/// <param name="sCrypt">The Base64 text.</param>
		/// <returns>The original text.</returns>
		/// <exception cref="ArgumentNullException">
		///     The <paramref name="sCrypt"/> argument was null.
		/// </exception>
		/// <exception cref="InvalidOperationException">No password was set.</exception>
		/// <exception cref="CryptographicException">
		///     The text is no encrypted text, or the password is wrong.
		/// </exception>
		public string Decrypt(string sCrypt)
		{
			if (sCrypt == null)
				throw new ArgumentNullException();
			byte[] vbData;
			try
			{
				vbData = Convert.FromBase64String(sCrypt);
			}
			catch (FormatException)
			{
				throw new CryptographicException("Not an encrypted text.");
			}
			if (vbData.Length < 16 || vbData.Length % 8 != 0)
				throw new CryptographicException("Not an encrypted text.");

			byte[] vbIV = new byte[8];
			Buffer.BlockCopy(vbData, 0, vbIV, 0, 8);
			_Crypt(vbIV, vbData, false);
			int nPad = vbData[vbData.Length - 1];
			if (nPad < 1 || nPad > 8)
				throw new CryptographicException("Wrong password or damaged text.");
			for (int i = vbData.Length - nPad; i < vbData.Length; i++)
			{
				if (vbData[i] != nPad)
					throw new CryptographicException("Wrong password or damaged text.");
			}
			try
			{
				return new UTF8Encoding(false, true).GetString(vbData, 8, vbData.Length - 8 - nPad);
			}
			catch (ArgumentException)
			{
				throw new CryptographicException("Wrong password or damaged text.");
			}
		}


		/// <summary>
		///     Encrypt or decrypt everything after the leading vector, in place.
		/// </summary>
		private void _Crypt(byte[] vbIV, byte[] vbData, bool fEncrypt)
		{
			if (m_sPassword == null)
				throw new InvalidOperationException("No password set.");
			CryTrippleDES aCipher = new CryTrippleDES(24, vbIV);
			aCipher.Initialize(new CryPasswordPKCS().DeriveKey(m_sPassword, vbIV, ITERATION_COUNT, CryDigestAlgorithm.SHA256, 24), fEncrypt);
			for (int i = 8; i < vbData.Length; i += 8)
				aCipher.CryptBlock(vbData, i, vbData, i);
		}


		private const int ITERATION_COUNT = 100000;

		private string m_sPassword;
	}
}
