// Stands in for a FinTS bank server: PIN/TAN administration on the customer's data: the TAN media list
// (HKTAB, from the customer's media and TAN list) and the PIN change (HKPAE).
using System.Collections.Generic;
using System.Xml;

namespace FinTSBank
{
	internal sealed partial class BankHost
	{
		private void _AnswerHKTAB(BankRequest aReq, BankSegment aHKTAB, int nRef)
		{
			// media of the data file (<medium class="M" name="..." phone="..." status="1"/>), then the TAN list
			// as a medium of class L counting its unused TANs; type 1 asks for active media only
			int nType = aHKTAB.GetInt(2, 1);
			BankSegment aHITAB = new BankSegment("HITAB", aHKTAB.Version, nRef).Add("0");
			foreach (XmlElement aMedium in aReq.Customer.SelectNodes("medium"))
			{
				string sStatus = BankData.Get(aMedium, "status", "1");
				if (nType == 1 && sStatus != "1")
					continue;
				List<object> vDEG = new List<object> { BankData.Get(aMedium, "class", "M"), sStatus, BankData.Get(aMedium, "card", null), null };
				if (aHKTAB.Version >= 2)
					vDEG.AddRange(new object[] { null, null, null, null, null, null, null });
				vDEG.Add(null);
				if (aHKTAB.Version >= 2)
					vDEG.Add(BankData.Get(aMedium, "name", null));
				if (aHKTAB.Version >= 3)
					vDEG.Add(BankData.Get(aMedium, "phone", null));
				aHITAB.Add(vDEG.ToArray());
			}
			string sList = BankData.Get(aReq.Customer, "tanList", "1");
			int nUnused = 0, nAll = 0;
			foreach (XmlElement aTan in aReq.Customer.SelectNodes("tan[not(@ref)]"))
			{
				if (BankData.Get(aTan, "list", "1") != sList)
					continue;
				nAll++;
				if (aTan.GetAttribute("used") != "J")
					nUnused++;
			}
			if (nAll > 0)
			{
				List<object> vDEG = new List<object> { "L", nUnused > 0 ? "1" : "3", null, null };
				if (aHKTAB.Version >= 2)
					vDEG.AddRange(new object[] { null, null, null, null, null, null, null });
				vDEG.Add(sList);
				if (aHKTAB.Version >= 2)
					vDEG.Add("TAN-Liste");
				if (aHKTAB.Version >= 3)
					vDEG.Add(null);
				if (aHKTAB.Version >= 2)
					vDEG.AddRange(new object[] { null, null, null, null, null, null });
				vDEG.Add(nUnused.ToString());
				aHITAB.Add(vDEG.ToArray());
			}
			aReq.Data.Add(aHITAB);
			aReq.Status(nRef, 20, "Auftrag ausgeführt.");
		}

		private void _AnswerHKPAE(BankRequest aReq, BankSegment aHKPAE, int nRef)
		{
			string sNewPin = aHKPAE.Get(2, 1);
			if (sNewPin == null || sNewPin.Length < 5 || sNewPin.Length > 20 || sNewPin == aReq.Customer.GetAttribute("pin"))
			{
				aReq.Status(nRef, 9210, "Neue PIN nicht zulässig.", "2");
				return;
			}
			aReq.Customer.SetAttribute("pin", sNewPin);
			aReq.Customer.RemoveAttribute("mustChangePin");
			m_aData.Save();
			aReq.Status(nRef, 20, "PIN geändert.");
		}
	}
}
