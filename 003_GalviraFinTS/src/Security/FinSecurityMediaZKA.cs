using System;
using Galvira.Crypto;
using Galvira.SmartCard;
using Galvira.SmartCard.Zka;

namespace Galvira.FinTS
{
	/// <summary>
	/// Security media for a ZKA signature card: the signature PIN authenticates, the cardholder's
	/// digital signature key signs, the key encipherment key decrypts (ZKA signature API). Bank contacts
	/// are kept in the records of the card's notepad, in the layout of the DDV bank record.
	/// </summary>
	public class FinSecurityMediaZKA : FinSecurityMediaSmartCard
	{
		private const int CONTACT_RECORD_LENGTH = 88;

		private ZkaSigApi m_aZka;

		/// <summary>
		/// Creates a ZKA signature card instance.
		/// </summary>
		public FinSecurityMediaZKA()
		{
		}

		protected override int OnGetContactCapacity()
		{
			return 5;
		}

		protected override FinSecurityMediaCaps OnGetCapabilities()
		{
			return FinSecurityMediaCaps.CanStoreContact | FinSecurityMediaCaps.CanUpdateUserKeys;
		}

		/// <summary>
		/// RDH-8: the card signs with PKCS #1 v1.5 padding.
		/// </summary>
		protected override int OnGetSecurityProcVersionSet(FinContact aContact)
		{
			return RDH8;
		}

		protected override int OnGetPassphraseMinLength()
		{
			return 6;
		}

		protected override int OnGetPassphraseMaxLength()
		{
			return 12;
		}

		protected override FinSecurityMediaPassphraseFlags OnGetPassphraseFlags()
		{
			return FinSecurityMediaPassphraseFlags.Numeric;
		}

		protected override int OnGetMaxKeyLength()
		{
			return 256;
		}

		protected override byte[] OnSelectCard(CardExpress aCard)
		{
			// the card may still be in an application since the last connection (no reset on eject)
			aCard.SelectRoot();
			ZkaSigApi aZka = new ZkaSigApi();
			if (!aZka.ZkaInitSignatureApplication(aCard))
			{
				return null;
			}
			m_aZka = aZka;
			return aZka.EFID;
		}

		protected override void OnReleaseCard()
		{
			if (m_aZka != null)
			{
				m_aZka.ZkaFiniSignatureApplication();
				m_aZka = null;
			}
		}

		protected override FinAuthenticateResult OnVerifyPin(string sPin)
		{
			return _PinResult(m_aZka.ZkaVerifySignaturePin(sPin));
		}

		protected override FinAuthenticateResult OnChangePin(string sOldPin, string sNewPin)
		{
			return _PinResult(m_aZka.ZkaChangeSignaturePin(sOldPin, sNewPin));
		}

		protected override void OnReadContact(FinContact aContact, int nContactIndex)
		{
			byte[] vbBnk = m_aZka.ZkaReadNotepad(nContactIndex + 1);
			if (vbBnk == null || vbBnk.Length < CONTACT_RECORD_LENGTH || IsBlank(vbBnk))
			{
				return;
			}

			aContact.CountryCode = ExtractField(vbBnk, 55, 3);
			aContact.BankCode = CardHex.FromByteArray(vbBnk, 20, 4);
			aContact.UserID = ExtractField(vbBnk, 58, 30);
			aContact["BankName"] = ExtractField(vbBnk, 0, 20);
			string sCommAddress = ExtractField(vbBnk, 25, 28);
			if (sCommAddress != null)
			{
				aContact.SetCommService((FinCommService)(vbBnk[24] & 0x0F), sCommAddress, ExtractField(vbBnk, 53, 2));
			}
		}

		protected override void OnWriteContact(FinContact aContact, int nContactIndex)
		{
			byte[] vbBnk = new byte[CONTACT_RECORD_LENGTH];
			InsertField(vbBnk, 0, 20, aContact["BankName"]);
			CardHex.ToByteArray(aContact.BankCode != null && aContact.BankCode.Length == 8 && CardHex.IsHex(aContact.BankCode)
				? aContact.BankCode : "00000000", vbBnk, 20);
			vbBnk[24] = (byte)aContact.CommService;
			InsertField(vbBnk, 25, 28, aContact.CommAddress);
			InsertField(vbBnk, 53, 2, aContact.CommAddressSuffix);
			InsertField(vbBnk, 55, 3, aContact.CountryCode);
			InsertField(vbBnk, 58, 30, aContact.UserID);
			m_aZka.ZkaWriteNotepad(nContactIndex + 1, vbBnk);
		}

		protected override void OnEraseContact(int nContactIndex)
		{
			m_aZka.ZkaWriteNotepad(nContactIndex + 1, new byte[CONTACT_RECORD_LENGTH]);
		}

		/// <summary>
		/// Reads a public key of the cardholder; the bank's keys are not kept on the card.
		/// </summary>
		protected override FinSecureKey OnReadKey(FinContact aContact, FinSecureKeyType nKeyType, int nKeyNumber, int nKeyVersion)
		{
			ZkaKeyID nKeyID;
			switch (nKeyType)
			{
				case FinSecureKeyType.UserSignatureKey:
					nKeyID = ZkaKeyID.PK_CH_DS;
					break;
				case FinSecureKeyType.UserAuthenticationKey:
					nKeyID = ZkaKeyID.PK_CH_AUT;
					break;
				case FinSecureKeyType.UserCipheringKey:
					nKeyID = ZkaKeyID.PK_CH_KE;
					break;
				default:
					return null;
			}
			byte[] vbKey = m_aZka.ZkaReadPublicKey(nKeyID);
			if (vbKey == null)
			{
				return null;
			}

			// two data objects: 81 modulus, 82 exponent
			CardDataObjectList aDOs = new CardDataObjectList();
			aDOs.Parse(vbKey);
			FinSecureKey aKey = new FinSecureKey(aDOs.Find(0x81).Value, aDOs.Find(0x82).Value);
			aKey.KeyType = nKeyType;
			aKey.KeyID = (int)nKeyType;
			aKey.KeyNumber = 1;
			aKey.KeyVersion = 1;
			aKey.CountryCode = aContact.CountryCode;
			aKey.BankCode = aContact.BankCode;
			aKey.UserID = aContact.UserID;
			aKey.KeyState = FinSecureKeyState.New;
			aKey.SignatureID = m_aZka.ZkaReadKeyUsageCounter(nKeyID);
			aKey.CID = m_aZka.EFID;
			return aKey;
		}

		/// <summary>
		/// The card keeps no key state: the state of a key holds while the card stays selected.
		/// </summary>
		protected override void OnUpdateKeyState(FinContact aContact, FinSecureKey aKey)
		{
		}

		/// <summary>
		/// Signs the hash with the digital signature key (PKCS #1 v1.5 over SHA-1 or RIPEMD-160), or with
		/// the authentication key (INTERNAL AUTHENTICATE over the DigestInfo of a SHA-256 hash).
		/// </summary>
		protected override byte[] OnSignHash(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, FinHash nHash, byte[] vbHash)
		{
			if (nOpMode != FinOperationMode.PKCS1)
			{
				throw new NotSupportedException();
			}
			if (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey && nHash == FinHash.Sha256)
			{
				byte[] vbPrefix = CrySignaturePKCS.DigestInfoPrefix(CryDigestAlgorithm.SHA256);
				byte[] vbDigestInfo = new byte[vbPrefix.Length + vbHash.Length];
				Buffer.BlockCopy(vbPrefix, 0, vbDigestInfo, 0, vbPrefix.Length);
				Buffer.BlockCopy(vbHash, 0, vbDigestInfo, vbPrefix.Length, vbHash.Length);
				aKey.SignatureID += 1;
				return m_aZka.ZkaCsAuthentication(ZkaAlgRef.PKCS1, vbDigestInfo);
			}
			ZkaAlgRef nAlgRef;
			switch (nHash)
			{
				case FinHash.Sha1:
					nAlgRef = ZkaAlgRef.SHA1_PKCS1;
					break;
				case FinHash.RipeMD160:
					nAlgRef = ZkaAlgRef.RIPEMD160_PKCS1;
					break;
				default:
					throw new NotSupportedException();
			}
			byte[] vbSignature = m_aZka.ZkaDigitalSignature(nAlgRef, vbHash);
			aKey.SignatureID += 1;
			return vbSignature;
		}

		protected override byte[] OnDecrypt(FinContact aContact, FinSecureKey aKey, FinOperationMode nOpMode, byte[] vbCrypt)
		{
			return m_aZka.ZkaDecrypt(vbCrypt);
		}

		// the card's answer to VERIFY / CHANGE REFERENCE DATA
		private static FinAuthenticateResult _PinResult(int nSW)
		{
			switch (nSW)
			{
				case 0x9000:
					return FinAuthenticateResult.Success;
				case 0x63C0:
					return FinAuthenticateResult.WrongPassphraseNoTriesLeft;
				case 0x63C1:
					return FinAuthenticateResult.WrongPassphraseOneTryLeft;
				case 0x63C2:
					return FinAuthenticateResult.WrongPassphraseTwoTriesLeft;
				case 0x63C3:
					return FinAuthenticateResult.WrongPassphraseThreeTriesLeft;
				case 0x6983:
					return FinAuthenticateResult.MediaBlocked;
				case 0x6985:
					return FinAuthenticateResult.NoPassphrase;
			}
			if ((nSW >> 8) == 0x63)
			{
				return FinAuthenticateResult.WrongPassphrase;
			}
			throw new FinSecurityException(FinSecurityExceptionCode.SmartCardFailure, nSW.ToString("X4"));
		}
	}
}
