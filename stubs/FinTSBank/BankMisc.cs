// Stands in for a FinTS bank server: the remaining orders on the bank's data. Securities portfolio (HKWPD,
// and the fund list DKFDA: MT535 from the holdings), fixed-term deposits (HKFGB), reclassification between own accounts (HKUMB),
// prepaid top-up (HKPPD), customer message (HKKDM), lifting a PIN block (HKPSA), enabling a TAN list (HKTLF)
// and TAN generator synchronisation (HKTSY).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace FinTSBank
{
	internal sealed partial class BankHost
	{
		private void _AnswerHKWPD(BankRequest aReq, BankSegment aHKWPD, int nRef)
		{
			XmlElement aAcct = _OrderAccount(aReq, aHKWPD, nRef);
			if (aAcct == null)
				return;
			// MT535 in the sequences GENL, FIN (one a holding: <holding isin wkn name quantity price currency/>), ADDINFO
			string sCcy = BankData.Get(aAcct, "currency", "EUR");
			string sToday = DateTime.Today.ToString("yyyyMMdd");
			StringBuilder sb = new StringBuilder();
			sb.Append(":16R:GENL\r\n:28E:1/ONLY\r\n:20C::SEME//NONREF\r\n:23G:NEWM\r\n");
			sb.Append(":98A::STAT//" + sToday + "\r\n:22F::STTY//CUST\r\n");
			sb.Append(":97A::SAFE//" + m_aData.BankCode + "/" + aAcct.GetAttribute("number") + "\r\n:17B::ACTI//Y\r\n:16S:GENL\r\n");
			decimal nTotal = 0m;
			foreach (XmlElement aHolding in aAcct.SelectNodes("holding"))
			{
				decimal nQty = BankData.GetAmount(aHolding, "quantity"), nPrice = BankData.GetAmount(aHolding, "price");
				string sPriceCcy = BankData.Get(aHolding, "currency", sCcy);
				decimal nValue = Math.Round(nQty * nPrice, 2);
				nTotal += nValue;
				sb.Append(":16R:FIN\r\n:35B:ISIN " + aHolding.GetAttribute("isin") + "\r\n/DE/" + aHolding.GetAttribute("wkn") + "\r\n" +
					_Mt940Text(aHolding.GetAttribute("name")) + "\r\n");
				sb.Append(":90B::MRKT//ACTU/" + sPriceCcy + _Mt940Amount(nPrice) + "\r\n:98A::PRIC//" + sToday + "\r\n");
				sb.Append(":93B::AGGR//UNIT/" + (nQty < 0 ? "N" : "") + _Mt940Amount(nQty) + "\r\n");
				sb.Append(":19A::HOLD//" + (nValue < 0 ? "N" : "") + sPriceCcy + _Mt940Amount(nValue) + "\r\n:16S:FIN\r\n");
			}
			sb.Append(":16R:ADDINFO\r\n:19A::HOLP//" + (nTotal < 0 ? "N" : "") + sCcy + _Mt940Amount(nTotal) + "\r\n:16S:ADDINFO\r\n-\r\n");
			// the fund list of the banking group (DKFDA) answers with the same MT535 in DIFDA version 1
			aReq.Data.Add(aHKWPD.Type == "DKFDA"
				? new BankSegment("DIFDA", 1, nRef).Add(BankSegment.Latin1.GetBytes(sb.ToString()))
				: new BankSegment("HIWPD", aHKWPD.Version, nRef).Add(BankSegment.Latin1.GetBytes(sb.ToString())));
			aReq.Status(nRef, 20, "Auftrag ausgeführt.");
		}

		private void _AnswerHKFGB(BankRequest aReq, BankSegment aHKFGB, int nRef)
		{
			// deposits: <deposit ref="..." amount="..." from="..." to="..." rate="2.5" terms="..." termsName="..."/> in an account
			List<XmlElement> vAccts = aHKFGB.Get(4, 1) == "J" ? m_aData.Accounts(aReq.Customer) : new List<XmlElement>();
			if (vAccts.Count == 0)
			{
				XmlElement aAcct = _OrderAccount(aReq, aHKFGB, nRef);
				if (aAcct == null)
					return;
				vAccts.Add(aAcct);
			}
			int nCount = 0;
			foreach (XmlElement aAcct in vAccts)
			{
				foreach (XmlElement aDeposit in aAcct.SelectNodes("deposit"))
				{
					if (aHKFGB.Get(3, 1) != null && aDeposit.GetAttribute("ref") != aHKFGB.Get(3, 1))
						continue;
					string sCcy = BankData.Get(aAcct, "currency", "EUR");
					XmlElement aDebit = m_aData.FindAnyAccount(BankData.Get(aDeposit, "debitAccount", aAcct.GetAttribute("number"))) ?? aAcct;
					aReq.Data.Add(new BankSegment("HIFGB", aHKFGB.Version, nRef)
						.Add(aAcct.GetAttribute("number"), null, "280", m_aData.BankCode)
						.Add(aDeposit.GetAttribute("ref"))
						.Add(BankSegment.FormatAmount(BankData.GetAmount(aDeposit, "amount")), sCcy)
						.Add(_FinDate(aDeposit, "from"), _FinDate(aDeposit, "to"),
							BankSegment.FormatAmount(BankData.GetAmount(aDeposit, "rate")), BankData.Get(aDeposit, "method", "1"),
							BankSegment.FormatAmount(BankData.GetAmount(aDeposit, "min")), sCcy,
							BankSegment.FormatAmount(BankData.GetAmount(aDeposit, "max")), sCcy,
							BankData.Get(aDeposit, "terms", null), BankData.Get(aDeposit, "termsName", null))
						.Add(aDebit.GetAttribute("number"), null, "280", m_aData.BankCode)
						.Add(aDebit.GetAttribute("customer") == aReq.Customer.GetAttribute("id") ? "J" : "N"));
					nCount++;
				}
			}
			aReq.Status(nRef, nCount > 0 ? 20 : 3010, nCount > 0 ? "Auftrag ausgeführt." : "Keine Festgelder vorhanden.");
		}

		private void _AnswerHKUMB(BankRequest aReq, BankSegment aHKUMB, int nRef)
		{
			// a transfer between two accounts of the same customer
			XmlElement aAcct = _OrderAccount(aReq, aHKUMB, nRef);
			if (aAcct == null)
				return;
			XmlElement aTarget = m_aData.FindAccount(aReq.Customer, aHKUMB.Get(3, 1));
			if (aTarget == null || aTarget == aAcct)
			{
				aReq.Status(nRef, 9210, "Umbuchung nur zwischen eigenen Konten.", "3");
				return;
			}
			_Transfer(aReq, nRef, aAcct, aHKUMB.GetAmount(6, 1), aHKUMB.Get(4, 1), aTarget.GetAttribute("number"),
				m_aData.BankCode, _Purpose(aHKUMB, 9));
		}

		private object[] _ProviderParameters()
		{
			// seven parameters a provider of the data file: <provider num name product arbitrary min max amounts="15;30"/>
			List<object> vParams = new List<object>();
			foreach (XmlElement a in m_aData.Bank.SelectNodes("provider"))
				vParams.AddRange(new object[] { a.GetAttribute("num"), a.GetAttribute("name"), BankData.Get(a, "product", null),
					BankData.Get(a, "arbitrary", "N"), BankData.Get(a, "min", "5"), BankData.Get(a, "max", "100"), BankData.Get(a, "amounts", null) });
			return vParams.Count > 0 ? vParams.ToArray() : null;
		}

		private void _AnswerHKPPD(BankRequest aReq, BankSegment aHKPPD, int nRef)
		{
			XmlElement aAcct = _OrderAccount(aReq, aHKPPD, nRef);
			if (aAcct == null)
				return;
			XmlElement aProvider = null;
			foreach (XmlElement a in m_aData.Bank.SelectNodes("provider"))
				if (a.GetAttribute("num") == aHKPPD.Get(3, 1))
					aProvider = a;
			decimal nAmount = aHKPPD.GetAmount(5, 1);
			string sAmount = ((int)nAmount).ToString(CultureInfo.InvariantCulture);
			bool fAllowed = aProvider != null && nAmount == Decimal.Floor(nAmount) && (aProvider.GetAttribute("arbitrary") == "J"
				? nAmount >= BankData.GetInt(aProvider, "min", 5) && nAmount <= BankData.GetInt(aProvider, "max", 100)
				: Array.IndexOf(BankData.Get(aProvider, "amounts", "").Split(';'), sAmount) >= 0);
			if (!fAllowed || aHKPPD.Get(4, 1) == null)
			{
				aReq.Status(nRef, 9210, "Anbieter oder Ladebetrag nicht zulässig.", fAllowed ? "4" : "5");
				return;
			}
			_Transfer(aReq, nRef, aAcct, nAmount, aProvider.GetAttribute("name"), BankData.Get(aProvider, "account", aProvider.GetAttribute("num")),
				BankData.Get(aProvider, "bank", null), "Prepaid-Aufladung " + aHKPPD.Get(4, 1));
		}

		private void _AnswerHKKDM(BankRequest aReq, BankSegment aHKKDM, int nRef)
		{
			int nText = aHKKDM.Version < 4 ? 4 : 3;
			string sText = aHKKDM.Get(nText, 1);
			if (sText == null || sText.Length > 2048)
			{
				aReq.Status(nRef, 9210, "Nachricht leer oder zu lang.", nText.ToString());
				return;
			}
			XmlElement aMsg = m_aData.Add(aReq.Customer, "message", "date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
				"account", aHKKDM.Get(2, 1), "subject", aHKKDM.Get(nText + 1, 1), "recipient", aHKKDM.Get(nText + 2, 1));
			aMsg.InnerText = sText;
			m_aData.Save();
			aReq.Status(nRef, 20, "Nachricht entgegengenommen.");
		}

		private void _AnswerHKPSA(BankRequest aReq, BankSegment aHKPSA, int nRef)
		{
			if (aReq.Customer.GetAttribute("blocked") != "J")
			{
				aReq.Status(nRef, 3010, "Keine PIN-Sperre vorhanden.");
				return;
			}
			aReq.Customer.RemoveAttribute("blocked");
			aReq.Customer.SetAttribute("failed", "0");
			m_aData.Save();
			aReq.Status(nRef, 20, "PIN-Sperre aufgehoben.");
		}

		private void _AnswerHKTLF(BankRequest aReq, BankSegment aHKTLF, int nRef)
		{
			// TANs of another list (<tan value list="2"/>) count only once that list is enabled with one of its TANs
			string sList = aHKTLF.Get(3, 1);
			XmlElement aTan = BankData.Child(aReq.Customer, "tan[not(@used)]", "value", aHKTLF.Get(2, 1));
			if (aTan == null && !aReq.Orders.Contains(aHKTLF))
			{
				// two-step, the order of an earlier message released by the HKTAN process 2 at nRef: the TAN of the new
				// list that this HKTAN brought, else the bank names an unused TAN of the new list by its number there
				// and keeps the order for a further HKTAN process 2 with that TAN
				aTan = BankData.Child(aReq.Customer, "tan[@list]", "value", aReq.Tan);
				List<XmlElement> vTans = new List<XmlElement>();
				foreach (XmlElement a in aReq.Customer.SelectNodes("tan"))
					if (a.GetAttribute("list") == sList)
						vTans.Add(a);
				int i = vTans.FindIndex(a => a.GetAttribute("used") != "J");
				if (aTan == null && i >= 0 && sList != BankData.Get(aReq.Customer, "tanList", "1"))
				{
					BankSegment aHITAN = aReq.Data.Find(s => s.Type == "HITAN" && s.GetInt(1, 4) == nRef);
					aReq.Dialog.PendingOrder = aHKTLF;
					aReq.Dialog.PendingRef = aHITAN.Get(4, 1);
					vTans[i].SetAttribute("ref", aReq.Dialog.PendingRef);
					m_aData.Save();
					aHITAN.Add((i + 1).ToString());
					aReq.Status(nRef, 30, "TAN " + (i + 1) + " der neuen TAN-Liste erforderlich.");
					return;
				}
			}
			if (aTan == null || sList == null || aTan.GetAttribute("list") != sList || sList == BankData.Get(aReq.Customer, "tanList", "1"))
			{
				aReq.Status(nRef, 9941, "TAN-Liste oder TAN ungültig.");
				return;
			}
			aTan.SetAttribute("used", "J");
			aReq.Customer.SetAttribute("tanList", sList);
			m_aData.Save();
			aReq.Status(nRef, 20, "TAN-Liste " + sList + " aktiviert.");
		}

		private void _AnswerHKTSY(BankRequest aReq, BankSegment aHKTSY, int nRef)
		{
			// the generator (<medium class="G" card="..." atc="..."/>) takes a higher transaction counter with a TAN
			XmlElement aGenerator = null;
			foreach (XmlElement a in aReq.Customer.SelectNodes("medium[@class='G']"))
				if (aHKTSY.Get(4, 1) == null || a.GetAttribute("card") == aHKTSY.Get(4, 1))
					aGenerator = a;
			int nAtc = aHKTSY.GetInt(2, 1, -1);
			string sTan = aHKTSY.Get(3, 1) ?? "";
			if (aGenerator == null || nAtc <= BankData.GetInt(aGenerator, "atc", 0) || sTan.Length != 6)
			{
				aReq.Status(nRef, 9210, "Synchronisierung abgelehnt.", aGenerator == null ? "4" : "2");
				return;
			}
			aGenerator.SetAttribute("atc", nAtc.ToString(CultureInfo.InvariantCulture));
			m_aData.Save();
			aReq.Status(nRef, 20, "TAN-Generator synchronisiert.");
		}
	}
}
