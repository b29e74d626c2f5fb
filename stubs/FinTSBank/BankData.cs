// Stands in for a FinTS bank server: the bank's state (customers, accounts, bookings, standing orders,
// issued TANs), kept in the XML data file named on the command line and written back after each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace FinTSBank
{
	/// <summary>
	/// The data file of the stand-in bank (XML; amounts with a decimal point, dates yyyy-MM-dd). The bank writes
	/// it back after each change: bookings, issued TANs, system IDs, standing orders, counters (next...).
	/// <code>
	/// &lt;bank code="12345678" name="..." bic="..." scroll="4000" hide="HKSTP HKAOM"&gt;
	///   scroll: most bytes of MT940 per HIKAZ before 3040; hide: order types left out of the BPD;
	///   mediumReqd="J": the SMS-TAN procedure asks for the name of a TAN medium (HITANS);
	///   bpd (and upd of a customer): fixed parameter versions, else computed from the content
	///   &lt;bankKey profile="1|2|10" type="S|V" number version modulus exponent d/&gt;  (RDH, made at first use; base64)
	///   &lt;provider num="1" name="..." product="..." arbitrary="N" min="5" max="100" amounts="15;30"/&gt;  (HKPPD)
	///   &lt;customer id="user1" pin="12345" name="..." tanProc="942" abortOn="HKKAZ" mustChangePin="J" blocked="J"
	///             tanList="1"&gt;
	///     tanProc: 942 for the two-step SMS-TAN (else 999); hhduc="J": its challenges carry HHD-UC data; abortOn: an order type answered with 9800;
	///     mustChangePin: J (answered with 3916) or the code to answer with (3932, 9932);
	///     failed/blocked: wrong PINs (3 block the login until HKPSA)
	///     &lt;tan value="123456" list="1"/&gt;  (TAN list; issued two-step TANs carry ref/order/issued/medium, a TAN of a new list that HKTLF asks for its ref; used="J")
	///     &lt;medium class="M" name="..." phone="..."/&gt; &lt;medium class="G" card="..." atc="10"/&gt;  (HKTAB, HKTSY)
	///     &lt;system id="..."/&gt; &lt;message ...&gt;  (issued customer system IDs, HKKDM messages)
	///     &lt;userKey type="S|V" number version profile modulus exponent/&gt;  (RDH keys from HKSAK; base64)
	///     ddvSig, ddvEnc (attributes): the two-key triple DES keys of the customer's DDV card (base64)
	///   &lt;/customer&gt;
	///   &lt;account number="1234567" customer="user1" iban="DE.." bic="..." currency="EUR" name="Girokonto" type="1"
	///            holder="..." opening="100.00" limit="500"&gt;
	///     &lt;booking date="2026-12-01" valuta="..." amount="-12.50" name="..." account="..." bank="..." purpose="..."
	///              primaNota="..." code="020" text="..." pending="J"/&gt;  (pending: not yet booked, MT942)
	///     &lt;standingOrder id="DA00001" .../&gt; &lt;postdated id="TU00001" date="..." .../&gt;  (payment in FinRemitt layout)
	///     &lt;holding isin="..." wkn="..." name="..." quantity="100" price="15.23"/&gt;  (portfolio, type 30)
	///     &lt;deposit ref="FG1" amount="2000" from="..." to="..." rate="2.5" terms="..." termsName="..."/&gt;
	///   &lt;/account&gt;
	/// &lt;/bank&gt;
	/// </code>
	/// </summary>
	internal sealed class BankData
	{
		private string m_sPath;
		private XmlDocument m_aDoc = new XmlDocument();

		/// <summary>
		/// Loads the data file.
		/// </summary>
		public BankData(string sPath)
		{
			m_sPath = sPath;
			m_aDoc.Load(sPath);
		}

		/// <summary>The bank element.</summary>
		public XmlElement Bank { get { return m_aDoc.DocumentElement; } }

		/// <summary>The bank code (BLZ).</summary>
		public string BankCode { get { return Bank.GetAttribute("code"); } }

		/// <summary>
		/// Writes the data file back.
		/// </summary>
		public void Save()
		{
			XmlWriterSettings aSettings = new XmlWriterSettings();
			aSettings.Indent = true;
			using (XmlWriter aWriter = XmlWriter.Create(m_sPath, aSettings))
				m_aDoc.Save(aWriter);
		}

		/// <summary>
		/// Finds the customer with the given user or customer ID, or null.
		/// </summary>
		public XmlElement FindCustomer(string sID)
		{
			foreach (XmlElement aCust in Bank.SelectNodes("customer"))
				if (aCust.GetAttribute("id") == sID)
					return aCust;
			return null;
		}

		/// <summary>
		/// The accounts the customer may use.
		/// </summary>
		public List<XmlElement> Accounts(XmlElement aCust)
		{
			List<XmlElement> vAccts = new List<XmlElement>();
			foreach (XmlElement aAcct in Bank.SelectNodes("account"))
				if (aAcct.GetAttribute("customer") == aCust.GetAttribute("id"))
					vAccts.Add(aAcct);
			return vAccts;
		}

		/// <summary>
		/// Finds one of the customer's accounts by number (leading zeros ignored) or IBAN, or null.
		/// </summary>
		public XmlElement FindAccount(XmlElement aCust, string sAcctNo)
		{
			if (sAcctNo == null)
				return null;
			foreach (XmlElement aAcct in Accounts(aCust))
				if (aAcct.GetAttribute("number").TrimStart('0') == sAcctNo.TrimStart('0') ||
					aAcct.GetAttribute("iban") == sAcctNo)
					return aAcct;
			return null;
		}

		/// <summary>
		/// Finds an account of this bank by number or IBAN, whoever owns it, or null.
		/// </summary>
		public XmlElement FindAnyAccount(string sAcctNo)
		{
			if (sAcctNo == null)
				return null;
			foreach (XmlElement aAcct in Bank.SelectNodes("account"))
				if (aAcct.GetAttribute("number").TrimStart('0') == sAcctNo.TrimStart('0') ||
					aAcct.GetAttribute("iban") == sAcctNo)
					return aAcct;
			return null;
		}

		/// <summary>
		/// The account's booked (or, with fPending, its pending) bookings ordered by booking date (stable).
		/// </summary>
		public List<XmlElement> Bookings(XmlElement aAcct, bool fPending = false)
		{
			List<XmlElement> vBookings = new List<XmlElement>();
			foreach (XmlElement aBooking in aAcct.SelectNodes("booking"))
				if ((aBooking.GetAttribute("pending") == "J") == fPending)
					vBookings.Add(aBooking);
			List<XmlElement> vSorted = new List<XmlElement>(vBookings);
			vSorted.Sort((a, b) =>
			{
				int n = GetDate(a, "date").CompareTo(GetDate(b, "date"));
				return n != 0 ? n : vBookings.IndexOf(a).CompareTo(vBookings.IndexOf(b));
			});
			return vSorted;
		}

		/// <summary>
		/// The account balance at the end of the given day: opening balance plus all bookings up to that day.
		/// </summary>
		public decimal Balance(XmlElement aAcct, DateTime tDay)
		{
			decimal nBalance = GetAmount(aAcct, "opening");
			foreach (XmlElement aBooking in aAcct.SelectNodes("booking"))
				if (GetDate(aBooking, "date") <= tDay.Date && aBooking.GetAttribute("pending") != "J")
					nBalance += GetAmount(aBooking, "amount");
			return nBalance;
		}

		/// <summary>
		/// Books an amount (signed) on an account of this bank and returns the booking.
		/// </summary>
		public XmlElement Book(XmlElement aAcct, DateTime tDate, decimal nAmount, string sName,
			string sAcctNo, string sBankCode, string sPurpose, string sCode)
		{
			XmlElement aBooking = m_aDoc.CreateElement("booking");
			aBooking.SetAttribute("date", tDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			aBooking.SetAttribute("amount", nAmount.ToString("0.00", CultureInfo.InvariantCulture));
			_SetIf(aBooking, "name", sName);
			_SetIf(aBooking, "account", sAcctNo);
			_SetIf(aBooking, "bank", sBankCode);
			_SetIf(aBooking, "purpose", sPurpose);
			_SetIf(aBooking, "code", sCode);
			aBooking.SetAttribute("primaNota", NextNumber("nextPrimaNota", 1000).ToString());
			aAcct.AppendChild(aBooking);
			return aBooking;
		}

		/// <summary>
		/// Finds the child element of a name whose attribute has the given value, or null.
		/// </summary>
		public static XmlElement Child(XmlElement aParent, string sName, string sAttr, string sValue)
		{
			foreach (XmlElement aChild in aParent.SelectNodes(sName))
				if (sValue != null && aChild.GetAttribute(sAttr) == sValue)
					return aChild;
			return null;
		}

		/// <summary>
		/// Creates a child element with the given attributes (pairs of name and value; null values left out).
		/// </summary>
		public XmlElement Add(XmlElement aParent, string sName, params string[] vsAttrs)
		{
			XmlElement aElem = m_aDoc.CreateElement(sName);
			for (int i = 0; i + 1 < vsAttrs.Length; i += 2)
				_SetIf(aElem, vsAttrs[i], vsAttrs[i + 1]);
			aParent.AppendChild(aElem);
			return aElem;
		}

		/// <summary>
		/// Returns the next number of a counter kept as attribute of the bank element.
		/// </summary>
		public int NextNumber(string sCounter, int nStart)
		{
			int n = GetInt(Bank, sCounter, nStart);
			Bank.SetAttribute(sCounter, (n + 1).ToString(CultureInfo.InvariantCulture));
			return n;
		}

		/// <summary>
		/// Reads an integer attribute, or nDefault.
		/// </summary>
		public static int GetInt(XmlElement aElem, string sAttr, int nDefault)
		{
			int n;
			return Int32.TryParse(aElem.GetAttribute(sAttr), NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : nDefault;
		}

		/// <summary>
		/// Reads an amount attribute (decimal point), or 0.
		/// </summary>
		public static decimal GetAmount(XmlElement aElem, string sAttr)
		{
			decimal n;
			return Decimal.TryParse(aElem.GetAttribute(sAttr), NumberStyles.Number, CultureInfo.InvariantCulture, out n) ? n : 0m;
		}

		/// <summary>
		/// Reads a date attribute (yyyy-MM-dd), or DateTime.MinValue.
		/// </summary>
		public static DateTime GetDate(XmlElement aElem, string sAttr)
		{
			DateTime t;
			return DateTime.TryParseExact(aElem.GetAttribute(sAttr), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out t)
				? t : DateTime.MinValue;
		}

		/// <summary>
		/// Reads an attribute, or sDefault when it is absent or empty.
		/// </summary>
		public static string Get(XmlElement aElem, string sAttr, string sDefault)
		{
			string s = aElem.GetAttribute(sAttr);
			return s.Length > 0 ? s : sDefault;
		}

		private static void _SetIf(XmlElement aElem, string sAttr, string sValue)
		{
			if (sValue != null && sValue.Length > 0)
				aElem.SetAttribute(sAttr, sValue);
		}
	}
}
