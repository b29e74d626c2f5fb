#if !COMPACT_FRAMEWORK
using System;
using System.Xml;

using Galvira.Swift;

namespace Galvira.FinTS
{
	#region FinAcct

	/// <summary>
	/// Kontodatenstruktur (KTV).
	/// </summary>
	public class FinAcct: FinPersist, ICloneable
	{
		bool m_fFromUPD;
		bool m_fSepaAcct;
		string m_sAcctNo;
		string m_sSubAcctCharacteristic;
		string m_sCountryCode;
		string m_sBankCode;
		string m_sCurrency;
		string m_sIBAN;
		string m_sBIC;
		string m_sHolderName;

		/// <summary>
		/// Konstruktor: Erzeugt ein neues FinAcct.
		/// </summary>
		/// <remarks>
		/// CountryCode wird als 280 (Deutschland) und Currency als EUR initialisiert.
		/// </remarks>
		public FinAcct(): base("Acct")
		{
			m_sCountryCode = "280";
			m_sCurrency = "EUR";
		}

		/// <summary>
		/// Konstruktor: Erzeugt ein neues FinAcct und initialisiert die angegebenen Eigenschaften.
		/// </summary>
		/// <param name="sAcctNo">Die Kontonummer; nicht null.</param>
		/// <param name="sBankCode">Die Bankleitzahl; nicht null.</param>
		/// <remarks>
		/// CountryCode wird als 280 (Deutschland) und Currency als EUR initialisiert.
		/// </remarks>
		public FinAcct(string sAcctNo, string sBankCode): this(sAcctNo, "280", sBankCode)
		{
		}

		/// <summary>
		/// Konstruktor: Erzeugt ein neues FinAcct und initialisiert die angegebenen Eigenschaften.
		/// </summary>
		/// <param name="sAcctNo">Die Kontonummer; nicht null.</param>
		/// <param name="sCountryCode">Der Ländercode; nicht null.</param>
		/// <param name="sBankCode">Die Bankleitzahl; nicht null.</param>
		/// <remarks>
		/// Currency wird als EUR initialisiert.
		/// </remarks>
		public FinAcct(string sAcctNo, string sCountryCode, string sBankCode): base("Acct")
		{
			AcctNo = sAcctNo;
			CountryCode = sCountryCode;
			BankCode = sBankCode;
			m_sCurrency = "EUR";
		}

		/// <summary>
		/// Setzt die Eigenschaften zurück.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Diese Methode versucht, die Eigenschaften
		/// eines unveränderlichen Kontodatensatzes zu ändern.</exception>
		/// <remarks>
		/// Die Übergabe eines FinAcct an FinContact.BankingUpdate() friert het Objekt ein, so daß
		/// einige Methoden nicht mehr erlaubt sind (z.B. Clear or ReadXml).
		/// </remarks>
		public void Clear()
		{
			if (m_fFromUPD)
			{
				throw new InvalidOperationException();
			}
			m_fSepaAcct = false;
			m_sAcctNo = null;
			m_sSubAcctCharacteristic = null;
			m_sCountryCode = null;
			m_sBankCode = null;
			m_sCurrency = null;
			m_sIBAN = null;
			m_sBIC = null;
			m_sHolderName = null;
		}

		/// <summary>
		/// Erzeugt eine neue Kopie dieses Kontodatensatzes.
		/// </summary>
		/// <returns>Kopie dieses Kontodatensatzes.</returns>
		/// <remarks>
		/// Der Kontodatensatz von aus BankingUpdate zurückgegebenen Konten sind unveränderlich.
		/// Wenn die Daten verändert werden sollen, muß zuerst eine Kopie gemacht werden.
		/// </remarks>
		public object Clone()
		{
			FinAcct aClone = (FinAcct)MemberwiseClone();
			aClone.SetFromUPD(false);
			return aClone;
		}

		/// <summary>
		/// Gibt an, ob die Daten aus einem UPD kommen.
		/// </summary>
		/// <value>true, wenn die Daten aus einem UPD; sonst false.</value>
		public bool FromUPD
		{
			get
			{
				return m_fFromUPD;
			}
		}

		/// <summary>
		/// Ein Kennzeichen, welches bestimmt, ob das Konto eine europäische Bankverbindung im Sinne des SEPA-Zahlungsverkehrs ist.
		/// </summary>
		/// <value>True, wenn das Konto ein SEPA-Konto ist, sonst false.</value>
		/// <exception cref="System.InvalidOperationException">Diese Methode versucht, die Eigenschaften
		/// eines unveränderlichen Kontodatensatzes zu ändern.</exception>
		/// <remarks>
		/// Zur Identifikation der Bankverbindung kann entweder eine Kombination der Länder-Kennzeichen, der Bankleitzahl
		/// und der Kontonummer verwendet werden oder die IBAN. Beide Angaben dürfen auch gemeinsam
		/// verwendet werden, d.h. es sind die Angaben der nationalen Bankverbindung übertragbar.
		/// </remarks>
		public bool SepaAcct
		{
			get
			{
				return m_fSepaAcct;
			}
			set
			{
				if (m_fFromUPD)
				{
					throw new InvalidOperationException();
				}
				m_fSepaAcct = value;
			}
		}

		/// <summary>
		/// Identifikationsnummer des Kontos: 
		/// Nationale Kontonummer (SEPA = BBAN).
		/// </summary>
		/// <value>Die Kontonummer; kann null sein.</value>
		/// <exception cref="System.InvalidOperationException">Diese Methode versucht, die Eigenschaften
		/// eines unveränderlichen Kontodatensatzes zu ändern.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">Die übergebene Kontonummer ist zu lang.</exception>
		public string AcctNo
		{
			get
			{
				return m_sAcctNo;
			}
			set
			{
				if (m_fFromUPD)
				{
					throw new InvalidOperationException();
				}
				if (value != null && value.Length > 30)
				{
					throw new ArgumentOutOfRangeException();
				}
				m_sAcctNo = value;
			}
		}

		/// <summary>
		/// Teilkontomerkmal; kann null sein.
		/// </summary>
		/// <value>Das Teilkontomerkmal; kann null sein.</value>
		/// <exception cref="System.InvalidOperationException">Diese Methode versucht, die Eigenschaften
		/// eines unveränderlichen Kontodatensatzes zu ändern.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">Das Teilkontomerkmal ist zu lang.</exception>
		public string SubAcctCharacteristic
		{
			get
			{
				return m_sSubAcctCharacteristic;
			}
			set
			{
				if (m_fFromUPD)
				{
					throw new InvalidOperationException();
				}
				if (value != null && value.Length > 30)
				{
					throw new ArgumentOutOfRangeException();
				}
				m_sSubAcctCharacteristic = value;
			}
		}

		/// <summary>
		/// Das Länderkennzeichen (nur für SEPA-Konten).
		/// </summary>
		/// <value>Der Ländercode; nicht null.</value>
		/// <exception cref="System.InvalidOperationException">Diese Methode versucht, die Eigenschaften
		/// eines unveränderlichen Kontodatensatzes zu ändern.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">Der Ländercode ist ungültig.</exception>
		public string CountryCode
		{
			get
			{
				return m_sCountryCode;
			}
			set
			{
				if (m_fFromUPD)
				{
					throw new InvalidOperationException();
				}
				if (value != null)
				{
					if (value.Length != 3 || !SwiftCharset.IsNumeric(value))
					{
						throw new ArgumentOutOfRangeException();
					}
				}
				m_sCountryCode = value;
			}
		}


		/// <summary>
		/// Bankleitzahl (nur für SEPA-Konten).
		/// </summary>
		/// <value>Die Bankleitzahl; kann null sein.</value>
		/// <exception cref="System.InvalidOperationException">Diese Methode versucht, die Eigenschaften
		/// eines unveränderlichen Kontodatensatzes zu ändern.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">Die Bankleitzahl ist zu lang.</exception>
		public string BankCode
		{
			get
			{
				return m_sBankCode;
			}
			set
			{
				if (m_fFromUPD)
				{
					throw new InvalidOperationException();
				}
				if (value != null && value.Length > 30)
				{
					throw new ArgumentOutOfRangeException();
				}
				m_sBankCode = value;
			}
		}

		/// <summary>
		/// Zahlungsverkehrswährung gemäß ISO-norm 4217 (3 Buchstaben).
		/// </summary>
		/// <value>Die Zahlungsverkehrswährung; nicht null.</value>
		/// <exception cref="System.InvalidOperationException">Diese Methode versucht, die Eigenschaften
		/// eines unveränderlichen Kontodatensatzes zu ändern.</exception>
		/// <exception cref="System.ArgumentException">Die Eigenschaft hat einen ungültigen Wert.</exception>
		public string Currency
		{
			get
			{
				return m_sCurrency;
			}
			set
			{
				if (m_fFromUPD)
				{
					throw new InvalidOperationException();
				}
				if (value != null)
				{
					if (value.Length != 3 || !SwiftCharset.IsAlphaNumeric(value))
					{
						throw new ArgumentException();
					}
				}
				m_sCurrency = value;
			}
		}

		/// <summary>
		/// Die IBAN des Kunden (nur für SEPA-Konten).
		/// </summary>
		/// <value>Die IBAN; kann null sein.</value>
		/// <exception cref="System.InvalidOperationException">Diese Methode versucht, die Eigenschaften
		/// eines unveränderlichen Kontodatensatzes zu ändern.</exception>
		public string IBAN
		{
			get
			{
				return m_sIBAN;
			}
			set
			{
				if (m_fFromUPD)
				{
					throw new InvalidOperationException();
				}
				m_sIBAN = value;
			}
		}

		/// <summary>
		/// Die BIC des Kunden (nur für SEPA- Konten).
		/// </summary>
		/// <value>Die BIC; kann null sein.</value>
		/// <exception cref="System.InvalidOperationException">Diese Methode versucht, die Eigenschaften
		/// eines unveränderlichen Kontodatensatzes zu ändern.</exception>
		public string BIC
		{
			get
			{
				return m_sBIC;
			}
			set
			{
				if (m_fFromUPD)
				{
					throw new InvalidOperationException();
				}
				m_sBIC = value;
			}
		}

		/// <summary>
		/// Name des Kontoinhabers.
		/// </summary>
		/// <value>Der Name des Kontoinhabers; kann null sein.</value>
		/// <exception cref="System.InvalidOperationException">Diese Methode versucht, die Eigenschaften
		/// eines unveränderlichen Kontodatensatzes zu ändern.</exception>
		/// <remarks>
		/// Die Verwendung dieses Felds ist nicht Teil des HBCI-Protokolls, sondern sollte als informativ betrachtet werden.
		/// Der Kontoinhaber wird nicht in AUFTR-Segmente des Protokolls aufgenommen.
		/// </remarks>
		public string HolderName
		{
			get
			{
				return m_sHolderName;
			}
			set
			{
				if (m_fFromUPD)
				{
					throw new InvalidOperationException();
				}
				m_sHolderName = value;
			}
		}

		/// <summary>
		/// Überprüft, ob dieses FinAcct mit dem gegebenen Objekt übereinstimmt. Zwei
		/// FinAcct stimmen überein, wenn Kontonummer, Länderkennzeichen, Bankleitzahl und Teilkontomerkmal übereinstimmen.
		/// </summary>
		/// <param name="obj">Objekt, das mit dem aktuellen Objekt verglichen werden soll.</param>
		/// <returns>True, wenn die angegeben Objekt gleich ist, sonst false.</returns>
		public override bool Equals(object obj)
		{
			FinAcct aAcct = obj as FinAcct;
			if (aAcct == null)
			{
				return false;
			}
			return FinUtil.CompareAcctNo(m_sAcctNo, aAcct.m_sAcctNo) == 0
					&& m_sCountryCode == aAcct.m_sCountryCode
					&& m_sBankCode == aAcct.m_sBankCode
					&& m_sSubAcctCharacteristic == aAcct.m_sSubAcctCharacteristic;
		}

		/// <summary>
		/// Bestimmt die Hashnummer des aktuellen Objekts.
		/// </summary>
		/// <returns>Ein int-Wert, der die Hashnummer des aktuellen Objekts enthält.</returns>
		public override int GetHashCode()
		{
			int nHashcode = 0;
			if (m_sAcctNo != null)
			{

				nHashcode = nHashcode ^ m_sAcctNo.TrimStart('0').GetHashCode();
			}
			if (m_sCountryCode != null)
			{
				nHashcode = nHashcode ^ m_sCountryCode.GetHashCode();
			}
			if (m_sBankCode != null)
			{
				nHashcode = nHashcode ^ m_sBankCode.GetHashCode();
			}
			if (m_sSubAcctCharacteristic != null)
			{
				nHashcode = nHashcode ^ m_sSubAcctCharacteristic.GetHashCode();
			}
			return nHashcode;
		}

		/// <summary>
		/// Schreiben des Values in den angegebenen XML-Writer.
		/// </summary>
		/// <param name="aXmlWriter">Der XML-Writer.</param>
		/// <exception cref="System.ArgumentNullException">Der angegebene XML-Writer ist null (Nothing).</exception>
		/// <remarks>
		/// Der erzeugbare XML-Code hat folgende Struktur:
		/// name ist einer der von <see cref="FinPersist.PersistName"/> übergebenen Werte.
		/// name kann null sein, in diesem Falls ist der Element-Name "Acct".
		/// AcctNo, SubAcctCharacteristic sind Strings.
		/// Country-Code und BankCode sind integers.
		/// <code>
		/// <![CDATA[
		/// <name>
		///		<AcctNo>string</AcctNo>
		///		<SubAcctCharacteristic>string</SubAcctCharacteristic>
		///		<BankID>
		///			<CountryCode>integer</CountryCode>
		///			<BankCode>integer</BankCode>
		///		</BankID>
		/// </name>
		/// ]]>
		/// </code>
		/// </remarks>
		public override void WriteXml(XmlWriter aXmlWriter)
		{
			if (aXmlWriter == null)
			{
				throw new ArgumentNullException();
			}

			if (m_sAcctNo != null)
			{
				aXmlWriter.WriteElementString("AcctNo", m_sAcctNo);
			}
			if (m_sSubAcctCharacteristic != null)
			{
				aXmlWriter.WriteElementString("SubAcctCharacteristic", m_sSubAcctCharacteristic);
			}
			if (m_sCountryCode != null || m_sBankCode != null)
			{
				aXmlWriter.WriteStartElement("BankID");
				if (m_sCountryCode != null)
				{
					aXmlWriter.WriteElementString("CountryCode", m_sCountryCode);
				}
				if (m_sBankCode != null)
				{
					aXmlWriter.WriteElementString("BankCode", m_sBankCode);
				}
				aXmlWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// Einlesen des Values aus dem angegebenen XML-Reader.
		/// </summary>
		/// <param name="aXmlReader">Der XML-Reader.</param>
		/// <exception cref="System.ArgumentNullException">Der angegebene Reader ist null (Nothing).</exception>
		/// <exception cref="System.InvalidOperationException">Diese Methode versucht, die Eigenschaften
		/// eines unveränderlichen Kontodatensatzes zu ändern.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">Kontonummer oder ein anderer Wert ist zu lang.</exception>
		/// <exception cref="System.ArgumentException">Ein oder mehrere übergebene Werte sind ungültig.</exception>
		public override void ReadXml(XmlReader aXmlReader)
		{
			if (aXmlReader == null)
			{
				throw new ArgumentNullException();
			}

			Clear();
			m_sCurrency = "EUR";

			if (aXmlReader.IsStartElement("AcctNo"))
			{
				AcctNo = aXmlReader.ReadElementString();
			}
			if (aXmlReader.IsStartElement("SubAcctCharacteristic"))
			{
				SubAcctCharacteristic = aXmlReader.ReadElementString();
			}
			if (aXmlReader.IsStartElement("BankID"))
			{
				aXmlReader.ReadStartElement();
				if (aXmlReader.IsStartElement("CountryCode"))
				{
					string sValue = aXmlReader.ReadElementString();
					if (sValue.Length == 2)
					{
						// Backward compatibility: 2-char country codes are deprecated
						sValue = FinIntRemitt.GetNumericCountryCode(sValue);
					}
					CountryCode = sValue;
				}
				if (aXmlReader.IsStartElement("BankCode"))
				{
					BankCode = aXmlReader.ReadElementString();
				}
				aXmlReader.ReadEndElement();
			}
		}

		internal bool SetFromUPD(bool fFromUPD)
		{
			bool fOldFromUPD = m_fFromUPD;
			m_fFromUPD = fFromUPD;
			return fOldFromUPD;
		}
	}

	#endregion
}
#endif
