// Stands in for a FinTS bank server: two-step TAN (HKTAN process 4/2 and 1, TANs issued into the data file,
// checked before an order runs), transfers booked on the accounts (HKUEB, SEPA HKCCS), SEPA account
// information (HKSPA) and standing orders kept in the data file (HKDAE, HKDAN, HKDAL, HKDAB).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace FinTSBank
{
	internal sealed partial class BankHost
	{
		/// <summary>
		/// Checks an order that needs a TAN: in a two-step message (order with HKTAN process 4) it is kept
		/// and a challenge is issued; otherwise the TAN of the signature must be an unused TAN of the customer.
		/// Returns true when the order may run now.
		/// </summary>
		private bool _CheckTan(BankRequest aReq, BankSegment aOrder)
		{
			BankSegment aHKTAN = aReq.Orders.Find(s => s.Type == "HKTAN" && s.GetInt(2, 1) == 4);
			if (aHKTAN != null)
			{
				aReq.Dialog.PendingOrder = aOrder;
				aReq.Dialog.PendingRef = _IssueTan(aReq, aHKTAN, 4, aOrder.Type);
				return false;
			}
			if (_UseTan(aReq, null))
				return true;
			aReq.Status(aOrder.SegNo, 9941, "TAN ungültig oder fehlt.");
			return false;
		}

		private void _AnswerHKTAN(BankRequest aReq, BankSegment aHKTAN)
		{
			int nRef = aHKTAN.SegNo;
			switch (aHKTAN.GetInt(2, 1))
			{
			case 1:  // a TAN for the order (hash) that follows with the TAN in its signature
				_IssueTan(aReq, aHKTAN, 1, null);
				break;
			case 2:  // the TAN for the order kept in step 1
				string sOrderRef = aHKTAN.Get(4, 1);
				BankSegment aOrder = aReq.Dialog.PendingOrder;
				if (aOrder == null || sOrderRef != aReq.Dialog.PendingRef)
				{
					aReq.Status(nRef, 9210, "Auftragsreferenz unbekannt.", "4");
					return;
				}
				if (!_UseTan(aReq, sOrderRef))
				{
					aReq.Status(nRef, 9941, "TAN ungültig.");
					return;
				}
				aReq.Dialog.PendingOrder = null;
				aReq.Dialog.PendingRef = null;
				aReq.Data.Add(new BankSegment("HITAN", aHKTAN.Version, nRef).Add("2").Add().Add(sOrderRef));
				_Execute(aReq, aOrder, nRef);
				break;
			case 4:
				if (aReq.Dialog.PendingOrder == null || !aReq.Orders.Contains(aReq.Dialog.PendingOrder))
					aReq.Status(nRef, 3076, "Keine starke Authentifizierung erforderlich.");
				break;
			default:
				aReq.Status(nRef, 9210, "TAN-Prozess nicht unterstützt.", "2");
				break;
			}
		}

		private string _IssueTan(BankRequest aReq, BankSegment aHKTAN, int nProcess, string sOrderType)
		{
			string sRef = "TAN" + m_aData.NextNumber("nextTanRef", 1).ToString("000000");
			string sTan = m_aRandom.Next(100000, 999999).ToString();
			string sChallenge = sOrderType != null
				? "Bitte TAN für den Auftrag " + sOrderType + " eingeben (" + sRef + ")."
				: "Bitte TAN für den folgenden Auftrag eingeben (" + sRef + ").";
			m_aData.Add(aReq.Customer, "tan", "value", sTan, "ref", sRef, "order", sOrderType,
				"issued", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "medium", aHKTAN.Get(aHKTAN.Version >= 4 ? 11 : 10, 1));
			m_aData.Save();
			BankSegment aHITAN = new BankSegment("HITAN", aHKTAN.Version, aHKTAN.SegNo).Add(nProcess.ToString()).Add().Add(sRef).Add(sChallenge);
			// hhduc="J": the challenge also for an optical TAN generator (HHD-UC, version 4 on): start code "87" + the reference's number
			if (aReq.Customer.GetAttribute("hhduc") == "J" && aHKTAN.Version >= 4)
				aHITAN.Add(BankSegment.Latin1.GetBytes("1008" + "87" + sRef.Substring(3)));
			aReq.Data.Add(aHITAN);
			aReq.Status(aHKTAN.SegNo, 30, "Auftrag empfangen - Sicherheitsfreigabe erforderlich.");
			return sRef;
		}

		private bool _UseTan(BankRequest aReq, string sRef)
		{
			if (aReq.Tan == null)
				return false;
			foreach (XmlElement aTan in aReq.Customer.SelectNodes("tan"))
			{
				if (aTan.GetAttribute("value") == aReq.Tan && aTan.GetAttribute("used") != "J" &&
					(sRef == null || aTan.GetAttribute("ref") == sRef) &&
					(aTan.HasAttribute("ref") || BankData.Get(aTan, "list", "1") == BankData.Get(aReq.Customer, "tanList", "1")))
				{
					aTan.SetAttribute("used", "J");
					m_aData.Save();
					return true;
				}
			}
			return false;
		}

		private void _AnswerHKUEB(BankRequest aReq, BankSegment aHKUEB, int nRef)
		{
			XmlElement aAcct = _OrderAccount(aReq, aHKUEB, nRef);
			if (aAcct == null)
				return;
			string sBank = aHKUEB.GDCount(3) >= 4 ? aHKUEB.Get(3, 4) : aHKUEB.Get(3, 3);
			string sName = (aHKUEB.Get(4, 1) + " " + aHKUEB.Get(5, 1)).Trim();
			_Transfer(aReq, nRef, aAcct, aHKUEB.GetAmount(6, 1), sName, aHKUEB.Get(3, 1), sBank, _Purpose(aHKUEB, 9));
		}

		private void _AnswerHKCCS(BankRequest aReq, BankSegment aHKCCS, int nRef)
		{
			XmlElement aAcct = m_aData.FindAccount(aReq.Customer, aHKCCS.Get(2, 1));
			if (aAcct == null)
			{
				aReq.Status(nRef, 9210, "Konto unbekannt oder nicht freigegeben.", "2");
				return;
			}
			XmlDocument aPain = new XmlDocument();
			try
			{
				aPain.LoadXml(BankSegment.Latin1.GetString(aHKCCS.GetBinary(4, 1) ?? new byte[0]).TrimStart('\uFEFF', 'ï', '»', '¿'));
			}
			catch (XmlException)
			{
				aReq.Status(nRef, 9210, "SEPA-Auftrag nicht lesbar.", "4");
				return;
			}
			string sIBAN = _PainValue(aPain, "CdtrAcct", "IBAN");
			decimal nAmount = BankSegment.ParseAmount(_PainValue(aPain, "CdtTrfTxInf", "InstdAmt"));
			_Transfer(aReq, nRef, aAcct, nAmount, _PainValue(aPain, "Cdtr", "Nm"), sIBAN,
				_PainValue(aPain, "CdtrAgt", "BIC"), _PainValue(aPain, "RmtInf", "Ustrd"));
		}

		private static string _PainValue(XmlDocument aPain, string sParent, string sName)
		{
			XmlNode aNode = aPain.SelectSingleNode("//*[local-name()='" + sParent + "']//*[local-name()='" + sName + "']");
			return aNode != null ? aNode.InnerText.Trim() : null;
		}

		/// <summary>
		/// Books a transfer: debit on the ordering account (within balance and credit limit), credit on the
		/// payee's account when it is kept at this bank.
		/// </summary>
		private void _Transfer(BankRequest aReq, int nRef, XmlElement aAcct, decimal nAmount, string sName,
			string sPayeeAcct, string sPayeeBank, string sPurpose)
		{
			if (nAmount <= 0 || sPayeeAcct == null || sName == null)
			{
				aReq.Status(nRef, 9210, "Auftrag unvollständig.");
				return;
			}
			decimal nAvailable = m_aData.Balance(aAcct, DateTime.Today) + BankData.GetAmount(aAcct, "limit");
			if (nAmount > nAvailable)
			{
				aReq.Status(nRef, 9210, "Kontodeckung nicht ausreichend.");
				return;
			}
			_BookTransfer(aAcct, DateTime.Today, nAmount, sName, sPayeeAcct, sPayeeBank, sPurpose);
			m_aData.Save();
			aReq.Status(nRef, 20, "Auftrag ausgeführt.");
		}

		/// <summary>
		/// Books a transfer on a day: the debit, and the credit when the payee's account is kept here.
		/// </summary>
		private void _BookTransfer(XmlElement aAcct, DateTime tDay, decimal nAmount, string sName,
			string sPayeeAcct, string sPayeeBank, string sPurpose)
		{
			m_aData.Book(aAcct, tDay, -nAmount, sName, sPayeeAcct, sPayeeBank, sPurpose, "020");
			XmlElement aPayee = sPayeeBank == m_aData.BankCode || sPayeeBank == m_aData.Bank.GetAttribute("bic") ||
				sPayeeAcct.StartsWith("DE") ? m_aData.FindAnyAccount(sPayeeAcct) : null;
			if (aPayee != null && aPayee != aAcct)
			{
				XmlElement aCust = m_aData.FindCustomer(aAcct.GetAttribute("customer"));
				m_aData.Book(aPayee, tDay, nAmount, BankData.Get(aAcct, "holder", aCust != null ? aCust.GetAttribute("name") : ""),
					aAcct.GetAttribute("number"), m_aData.BankCode, sPurpose, "051");
			}
		}

		private static string _Purpose(BankSegment aSeg, int nDEG)
		{
			List<string> vLines = new List<string>();
			for (int i = 1; i <= aSeg.GDCount(nDEG); i++)
				if (aSeg.Get(nDEG, i) != null)
					vLines.Add(aSeg.Get(nDEG, i));
			return String.Join(" ", vLines);
		}

		private void _AnswerHKSPA(BankRequest aReq, BankSegment aHKSPA, int nRef)
		{
			List<XmlElement> vAccts = m_aData.Accounts(aReq.Customer);
			if (aHKSPA.Get(2, 1) != null)
			{
				XmlElement aAcct = _OrderAccount(aReq, aHKSPA, nRef);
				if (aAcct == null)
					return;
				vAccts = new List<XmlElement> { aAcct };
			}
			BankSegment aHISPA = new BankSegment("HISPA", aHKSPA.Version, nRef);
			foreach (XmlElement aAcct in vAccts)
			{
				string sIBAN = aAcct.GetAttribute("iban");
				aHISPA.Add(sIBAN.Length > 0 ? "J" : "N", sIBAN.Length > 0 ? sIBAN : null,
					BankData.Get(aAcct, "bic", BankData.Get(m_aData.Bank, "bic", null)), aAcct.GetAttribute("number"), null, "280", m_aData.BankCode);
			}
			aReq.Data.Add(aHISPA);
			aReq.Status(nRef, 20, "Auftrag ausgeführt.");
		}

		private void _AnswerStandingOrder(BankRequest aReq, BankSegment aOrder, int nRef)
		{
			XmlElement aAcct = _OrderAccount(aReq, aOrder, nRef);
			if (aAcct == null)
				return;
			string sType = aOrder.Type;
			XmlElement aSto = null;
			if (sType != "HKDAE")
			{
				string sOrderID = sType == "HKDAB" ? aOrder.Get(3, 1) : aOrder.Get(11, 1);
				aSto = BankData.Child(aAcct, "standingOrder", "id", sOrderID);
				if (aSto == null && (sType != "HKDAB" || sOrderID != null))
				{
					aReq.Status(nRef, 9210, "Dauerauftrag unbekannt.", sType == "HKDAB" ? "3" : "11");
					return;
				}
			}

			switch (sType)
			{
			case "HKDAE":
			case "HKDAN":
				if (aOrder.GetAmount(6, 1) <= 0 || aOrder.Get(3, 1) == null)
				{
					aReq.Status(nRef, 9210, "Auftrag unvollständig.");
					return;
				}
				if (aSto == null)
					aSto = m_aData.Add(aAcct, "standingOrder", "id", "DA" + m_aData.NextNumber("nextStandingOrder", 1).ToString("00000"));
				int nDetails = sType == "HKDAE" && aOrder.Version >= 5 ? 10 : 12;
				_StoreRemitt(aSto, aOrder, "first", _IsoDate(aOrder.GetDate(nDetails, 1)), "unit", aOrder.Get(nDetails, 2),
					"period", aOrder.Get(nDetails, 3), "day", aOrder.Get(nDetails, 4), "last", _IsoDate(aOrder.GetDate(nDetails, 5)));
				if (sType == "HKDAN")
				{
					// an interruption (DEG 13): every year or once from/to, or a number of executions, each
					// left out or paid with a differing amount
					decimal nDiffering = aOrder.GetAmount(13, 5);
					_StoreRemitt(aSto, aOrder, "interruptAnnual", aOrder.Get(13, 1), "interruptFrom", _IsoDate(aOrder.GetDate(13, 2)),
						"interruptTo", _IsoDate(aOrder.GetDate(13, 3)), "interruptCount", aOrder.Get(13, 4),
						"interruptAmount", nDiffering > 0 ? nDiffering.ToString("0.00", CultureInfo.InvariantCulture) : null);
				}
				if (BankData.GetDate(aSto, "next") < BankData.GetDate(aSto, "first"))
					aSto.SetAttribute("next", aSto.GetAttribute("first"));
				m_aData.Save();
				string sID = aSto.GetAttribute("id");
				aReq.Data.Add(sType == "HKDAE"
					? new BankSegment("HIDAE", aOrder.Version, nRef).Add(sID)
					: new BankSegment("HIDAN", aOrder.Version, nRef).Add(sID).Add(sID));
				aReq.Status(nRef, 20, "Auftrag ausgeführt.");
				break;

			case "HKDAL":
				aAcct.RemoveChild(aSto);
				m_aData.Save();
				aReq.Status(nRef, 20, "Dauerauftrag gelöscht.");
				break;

			case "HKDAB":
				List<XmlElement> vList = new List<XmlElement>();
				foreach (XmlElement a in aAcct.SelectNodes("standingOrder"))
					if (aSto == null || a == aSto)
						vList.Add(a);
				foreach (XmlElement a in vList)
				{
					BankSegment aHIDAB = _RemittSegment("HIDAB", aOrder.Version, nRef, aAcct, a)
						.Add(_FinDate(a, "first"), BankData.Get(a, "unit", "M"), BankData.Get(a, "period", "1"),
							BankData.Get(a, "day", "1"), _FinDate(a, "last"));
					aReq.Data.Add(aHIDAB);
				}
				aReq.Status(nRef, vList.Count > 0 ? 20 : 3010, vList.Count > 0 ? "Auftrag ausgeführt." : "Keine Daueraufträge vorhanden.");
				break;
			}
		}

		private static object[] _Lines(string sText)
		{
			// purpose lines of 27 characters, as the DTAUS-era orders carry them
			List<object> vLines = new List<object>();
			for (int i = 0; i < sText.Length; i += 27)
				vLines.Add(sText.Substring(i, Math.Min(27, sText.Length - i)));
			return vLines.ToArray();
		}

		private static string _IsoDate(DateTime? t)
		{
			return t.HasValue ? t.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;
		}

		private static string _FinDate(XmlElement aElem, string sAttr)
		{
			DateTime t = BankData.GetDate(aElem, sAttr);
			return t == DateTime.MinValue ? null : t.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
		}
	}
}
