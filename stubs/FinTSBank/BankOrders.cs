// Stands in for a FinTS bank server: the bank parameters (BPD), user parameters (UPD), customer system IDs,
// and the orders it carries out on its data: balance (HKSAL) and statements (HKKAZ, MT940 with scrolling).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace FinTSBank
{
	internal sealed partial class BankHost
	{
		/// <summary>
		/// The order types the bank carries out: order type, parameter segment, version, TAN required,
		/// parameters (DEG 5 of the parameter segment, FinTS 3.0).
		/// </summary>
		private static readonly object[][] s_vOrderTypes =
		{
			new object[] { "HKSAL", "HISALS", 6, "N", null },
			new object[] { "HKKAZ", "HIKAZS", 6, "N", new[] { "90", "J", "N" } },
			new object[] { "HKTAN", "HITANS", 4, "N", null },
			new object[] { "HKSPA", "HISPAS", 1, "N", new[] { "J", "J", "N", "urn:sepade:xsd:pain.001.001.02" } },
			new object[] { "HKUEB", "HIUEBS", 5, "J", new[] { "14", "51", "53", "54", "67", "69" } },
			new object[] { "HKCCS", "HICCSS", 1, "J", null },
			new object[] { "HKESU", "HIESUS", 1, "J", null },
			new object[] { "HKAOM", "HIAOMS", 2, "J", new[] { "J", "040;AT", "250;FR", "528;NL" } },
			new object[] { "HKSTP", "HISTPS", 3, "J", new[] { "2006", "100", "0", "0", "DE", "AT", "FR", "NL" } },
			new object[] { "HKAUB", "HIAUBS", 8, "J", new[] { "2006", "100" } },
			new object[] { "HKLAS", "HILASS", 4, "J", new[] { "14", "04", "05" } },
			new object[] { "HKLSW", "HILSWS", 2, "J", null },
			new object[] { "HKSUB", "HISUBS", 6, "J", new[] { "1000", "14", "51", "53", "54" } },
			new object[] { "HKSLA", "HISLAS", 6, "J", new[] { "1000", "14", "04", "05" } },
			new object[] { "HKDAE", "HIDAES", 5, "J", new[] { "14", "1", "360", "01020306", "0115", "01", "1234567", "52" } },
			new object[] { "HKDAN", "HIDANS", 5, "J", new[] { "J", "1", "360", "J", "J", "J", "J", "J", "J", "J", "J", "J", "J",
				"14", "01020306", "0115", "01", "1234567", "52" } },
			new object[] { "HKDAL", "HIDALS", 4, "J", new[] { "1", "360", "J" } },
			new object[] { "HKDAB", "HIDABS", 4, "N", new[] { "N" } },
			new object[] { "HKTUE", "HITUES", 4, "J", new[] { "14", "1", "360", "51", "53" } },
			new object[] { "HKTUB", "HITUBS", 3, "N", new[] { "N" } },
			new object[] { "HKTUL", "HITULS", 3, "J", new[] { "1", "360" } },
			new object[] { "HKWPD", "HIWPDS", 6, "N", new[] { "J", "J", "N" } },
			new object[] { "DKFDA", "DIFDAS", 1, "N", new[] { "N" } },
			new object[] { "HKFGB", "HIFGBS", 4, "N", null },
			new object[] { "HKUMB", "HIUMBS", 2, "N", new[] { "14", "51", "53" } },
			new object[] { "HKPPD", "HIPPDS", 1, "J", null },
			new object[] { "HKKDM", "HIKDMS", 5, "N", new[] { "2048" } },
			new object[] { "HKPSA", "HIPSAS", 1, "J", null },
			new object[] { "HKTLF", "HITLFS", 1, "J", new[] { "3" } },
			new object[] { "HKTSY", "HITSYS", 1, "N", new[] { "N", "N" } },
			new object[] { "HKTAB", "HITABS", 3, "N", null },
			new object[] { "HKPAE", "HIPAES", 1, "N", null },
		};

		/// <summary>
		/// A version number that changes with the content it stands for: the data file's own number (bpd or upd
		/// attribute) if it sets one, else one computed from the content (1 to 999).
		/// </summary>
		private static int _Version(XmlElement aElem, string sAttr, string sContent)
		{
			int nVersion = BankData.GetInt(aElem, sAttr, 0);
			if (nVersion > 0)
				return nVersion;
			int nHash = 17;
			foreach (char c in sContent)
				nHash = (nHash * 31 + c) % 999983;
			return nHash % 999 + 1;
		}

		private int _BpdVersion()
		{
			StringBuilder sb = new StringBuilder(m_aData.BankCode + m_aData.Bank.GetAttribute("name"));
			foreach (object[] vType in _OrderTypes())
				sb.Append((string)vType[0]);
			foreach (XmlElement a in m_aData.Bank.SelectNodes("provider"))
				sb.Append(a.OuterXml);
			return _Version(m_aData.Bank, "bpd", sb.ToString());
		}

		private int _UpdVersion(XmlElement aCust)
		{
			StringBuilder sb = new StringBuilder(aCust.GetAttribute("name") + _BpdVersion());
			foreach (XmlElement aAcct in m_aData.Accounts(aCust))
				sb.Append(aAcct.GetAttribute("number") + aAcct.GetAttribute("iban") + aAcct.GetAttribute("type") +
					aAcct.GetAttribute("name") + aAcct.GetAttribute("currency") + aAcct.GetAttribute("holder"));
			return _Version(aCust, "upd", sb.ToString());
		}

		private void _Dispatch(BankRequest aReq, BankSegment aOrder)
		{
			int nRef = aOrder.SegNo;
			switch (aOrder.Type)
			{
			case "HKIDN":
				aReq.Status(nRef, 20, "Information fehlerfrei entgegengenommen.");
				return;
			case "HKVVB":
				_AnswerHKVVB(aReq, aOrder);
				return;
			case "HKISA":
				_AnswerHKISA(aReq, aOrder);
				return;
			case "HKSAK":
				if (aReq.Customer != null)
				{
					_AnswerHKSAK(aReq, aOrder);
					return;
				}
				break;
			case "HKSYN":
				_AnswerHKSYN(aReq, aOrder);
				return;
			case "HKTAN":
				if (aReq.Customer != null)
				{
					_AnswerHKTAN(aReq, aOrder);
					return;
				}
				break;
			case "HKEND":
				m_vDialogs.Remove(aReq.Dialog.ID);
				aReq.Status(nRef, 100, "Dialog beendet.");
				return;
			}

			object[] vType = _OrderTypes().Find(v => (string)v[0] == aOrder.Type);
			if (aReq.Customer == null || vType == null)
			{
				aReq.Status(nRef, 9010, "Geschäftsvorfall nicht zugelassen.");
				return;
			}
			if (aReq.Customer.GetAttribute("abortOn") == aOrder.Type)
			{
				aReq.Status(nRef, 9800, "Dialog abgebrochen: Wartungsarbeiten.");
				aReq.Status(0, 9800, "Dialog abgebrochen.");
				return;
			}
			if (aReq.Customer.GetAttribute("blocked") == "J" && aOrder.Type != "HKPSA")
			{
				aReq.Status(nRef, 9931, "Zugang gesperrt: erst die PIN-Sperre aufheben.");
				return;
			}
			if ((string)vType[3] == "J" && aReq.SecurityFunction >= 900 && !_CheckTan(aReq, aOrder))  // RDH: the signature authorises
				return;
			_Execute(aReq, aOrder, nRef);
		}

		/// <summary>
		/// Carries out one order; its answers refer to nRef (the order, or the HKTAN that released it).
		/// </summary>
		private void _Execute(BankRequest aReq, BankSegment aOrder, int nRef)
		{
			switch (aOrder.Type)
			{
			case "HKSAL":
				_AnswerHKSAL(aReq, aOrder, nRef);
				break;
			case "HKKAZ":
				_AnswerHKKAZ(aReq, aOrder, nRef);
				break;
			case "HKSPA":
				_AnswerHKSPA(aReq, aOrder, nRef);
				break;
			case "HKUEB":
				_AnswerHKUEB(aReq, aOrder, nRef);
				break;
			case "HKCCS":
				_AnswerHKCCS(aReq, aOrder, nRef);
				break;
			case "HKDAE":
			case "HKDAN":
			case "HKDAL":
			case "HKDAB":
				_AnswerStandingOrder(aReq, aOrder, nRef);
				break;
			case "HKLAS":
				_AnswerHKLAS(aReq, aOrder, nRef);
				break;
			case "HKESU":
				_AnswerHKESU(aReq, aOrder, nRef);
				break;
			case "HKAOM":
				_AnswerHKAOM(aReq, aOrder, nRef);
				break;
			case "HKSTP":
			case "HKAUB":
				_AnswerDtazv(aReq, aOrder, nRef);
				break;
			case "HKLSW":
				_AnswerHKLSW(aReq, aOrder, nRef);
				break;
			case "HKSUB":
			case "HKSLA":
				_AnswerBatch(aReq, aOrder, nRef);
				break;
			case "HKTUE":
			case "HKTUB":
			case "HKTUL":
				_AnswerPostdated(aReq, aOrder, nRef);
				break;
			case "HKWPD":
			case "DKFDA":
				_AnswerHKWPD(aReq, aOrder, nRef);
				break;
			case "HKFGB":
				_AnswerHKFGB(aReq, aOrder, nRef);
				break;
			case "HKUMB":
				_AnswerHKUMB(aReq, aOrder, nRef);
				break;
			case "HKPPD":
				_AnswerHKPPD(aReq, aOrder, nRef);
				break;
			case "HKKDM":
				_AnswerHKKDM(aReq, aOrder, nRef);
				break;
			case "HKPSA":
				_AnswerHKPSA(aReq, aOrder, nRef);
				break;
			case "HKTLF":
				_AnswerHKTLF(aReq, aOrder, nRef);
				break;
			case "HKTSY":
				_AnswerHKTSY(aReq, aOrder, nRef);
				break;
			case "HKTAB":
				_AnswerHKTAB(aReq, aOrder, nRef);
				break;
			case "HKPAE":
				_AnswerHKPAE(aReq, aOrder, nRef);
				break;
			default:
				aReq.Status(nRef, 9010, "Geschäftsvorfall nicht zugelassen.");
				break;
			}
		}

		private void _AnswerHKVVB(BankRequest aReq, BankSegment aHKVVB)
		{
			int nRef = aHKVVB.SegNo;
			if (aHKVVB.Version != 2 && aHKVVB.Version != 3)
			{
				aReq.Status(nRef, 9120, "Segmentversion nicht unterstützt.", "1,3");
				return;
			}
			aReq.Status(nRef, 20, "Dialoginitialisierung erfolgreich.");
			XmlElement aCust = aReq.Customer ?? aReq.Dialog.Customer;
			string sMustChange = aCust != null ? aCust.GetAttribute("mustChangePin") : "";
			if (sMustChange.Length > 0)
				aReq.Status(nRef, sMustChange == "J" ? 3916 : Int32.Parse(sMustChange), "Die PIN muss geändert werden.");
			if (aCust != null)
				aReq.Status(nRef, 3920, "Zugelassene Zwei-Schritt-Verfahren für den Benutzer.", null,
					aCust.GetAttribute("tanProc").Length > 0 ? new[] { aCust.GetAttribute("tanProc"), "999" } : new[] { "999" });

			int nBpdVersion = _BpdVersion();
			if (aHKVVB.GetInt(2, 1) != nBpdVersion)
			{
				string sBankCode = m_aData.BankCode;
				aReq.Data.Add(new BankSegment("HIBPA", 3, nRef).Add(nBpdVersion.ToString()).Add("280", sBankCode)
					.Add(BankData.Get(m_aData.Bank, "name", "FinTS Stand-in Bank")).Add("0").Add("1").Add("300").Add("0"));
				aReq.Data.Add(new BankSegment("HISHV", 3, nRef).Add("N").Add("PIN", "1").Add("RDH", s_vsRdhVersions[0], s_vsRdhVersions[1], s_vsRdhVersions[2], s_vsRdhVersions[3]).Add("DDV", "1"));

				List<object> vPins = new List<object> { "5", "20", "6", "Benutzerkennung", "Kunden-ID" };
				foreach (object[] vType in _OrderTypes())
				{
					vPins.Add(vType[0]);
					vPins.Add(vType[3]);
				}
				aReq.Data.Add(new BankSegment("HIPINS", 1, nRef).Add("1").Add("1").Add("0").Add(vPins.ToArray()));

				foreach (object[] vType in _OrderTypes())
				{
					// FinTS 3.0 parameter segments carry a security class (DEG 4, parameters in 5); the DK/DI
					// segments of the banking group keep the 2.2 layout (parameters in 4)
					BankSegment aParam = new BankSegment((string)vType[1], (int)vType[2], nRef).Add("1").Add("1");
					if (!((string)vType[1]).StartsWith("DI"))
						aParam.Add("0");
					object[] vParams = (string)vType[0] == "HKTAN" ? _TanParameters()
						: (string)vType[0] == "HKPPD" ? _ProviderParameters() : (object[])vType[4];
					if (vParams != null)
						aParam.Add(vParams);
					aReq.Data.Add(aParam);
				}
			}

			if (aCust != null && aHKVVB.GetInt(3, 1) != _UpdVersion(aCust))
			{
				string sUser = aCust.GetAttribute("id");
				aReq.Data.Add(new BankSegment("HIUPA", 4, nRef).Add(sUser).Add(_UpdVersion(aCust).ToString())
					.Add("0").Add(BankData.Get(aCust, "name", sUser)));
				foreach (XmlElement aAcct in m_aData.Accounts(aCust))
				{
					BankSegment aHIUPD = new BankSegment("HIUPD", 6, nRef)
						.Add(aAcct.GetAttribute("number"), null, "280", m_aData.BankCode)
						.Add(aAcct.GetAttribute("iban")).Add(sUser).Add(BankData.Get(aAcct, "type", "1"))
						.Add(BankData.Get(aAcct, "currency", "EUR")).Add(BankData.Get(aAcct, "holder", BankData.Get(aCust, "name", sUser)))
						.Add().Add(BankData.Get(aAcct, "name", "Girokonto")).Add();
					// a portfolio (account type 30 to 39) takes the portfolio orders only
					foreach (object[] vType in _OrderTypes())
						if ((string)vType[0] != "HKTAN" && ((string)vType[0] == "HKWPD" || (string)vType[0] == "DKFDA") == _IsPortfolio(aAcct))
							aHIUPD.Add(vType[0], "1");
					aReq.Data.Add(aHIUPD);
				}
			}
		}

		/// <summary>
		/// The order types offered: the table less those the data file hides (bank attribute hide="HKSTP HKAOM").
		/// </summary>
		private List<object[]> _OrderTypes()
		{
			string sHide = " " + m_aData.Bank.GetAttribute("hide") + " ";
			return new List<object[]>(s_vOrderTypes).FindAll(v => !sHide.Contains(" " + (string)v[0] + " "));
		}

		private object[] _TanParameters()
		{
			// one-step allowed, one TAN order at a time, no order hash; then the two-step procedures 942 (process 2) and 941 (process 1);
			// bank attribute mediumReqd="J": 942 wants the name of a TAN medium, active media as many as a customer has
			int nMedia = 0;
			if (m_aData.Bank.GetAttribute("mediumReqd") == "J")
				foreach (XmlElement aCust in m_aData.Bank.SelectNodes("customer"))
					nMedia = Math.Max(nMedia, aCust.SelectNodes("medium").Count);
			return new object[]
			{
				"J", "N", "0",
				"942", "2", "smsTAN", null, null, "SMS-TAN (Stand-in)", "6", "1", "TAN-Nummer", "99", "1", "N",
				"1", "0", "N", "N", "N", "N", "N", "0", nMedia > 0 ? "2" : "0", nMedia.ToString(),
				"941", "1", "iTAN", null, null, "iTAN (Stand-in)", "6", "1", "TAN-Nummer", "99", "1", "N",
				"1", "0", "N", "N", "N", "N", "N", "0", "0", "0",
			};
		}

		private void _AnswerHKSYN(BankRequest aReq, BankSegment aHKSYN)
		{
			int nRef = aHKSYN.SegNo;
			XmlElement aCust = aReq.Dialog.Customer;
			if (aCust == null)
			{
				aReq.Status(nRef, 9010, "Synchronisierung nur mit Signatur.");
				return;
			}
			BankSegment aHISYN = new BankSegment("HISYN", aHKSYN.Version, nRef);
			switch (aHKSYN.GetInt(2, 1))
			{
			case 0:  // new customer system ID
				string sSysID = "SYS" + m_aData.NextNumber("nextSystem", 1).ToString("000000") + m_aRandom.Next(100000, 999999);
				m_aData.Add(aCust, "system", "id", sSysID, "issued", DateTime.Now.ToString("yyyy-MM-dd"));
				m_aData.Save();
				aHISYN.Add(sSysID);
				break;
			case 1:  // last message number
				aHISYN.Add().Add((aReq.Dialog.NextMsgNo - 1).ToString());
				break;
			default:  // signature ID
				aHISYN.Add().Add().Add(BankData.Get(aCust, "signatureId", "1"));
				break;
			}
			aReq.Data.Add(aHISYN);
			aReq.Status(nRef, 20, "Auftrag ausgeführt.");
		}

		private static bool _IsPortfolio(XmlElement aAcct)
		{
			int nType = BankData.GetInt(aAcct, "type", 1);
			return nType >= 30 && nType <= 39;
		}

		private XmlElement _OrderAccount(BankRequest aReq, BankSegment aOrder, int nRef)
		{
			XmlElement aAcct = m_aData.FindAccount(aReq.Customer, aOrder.Get(2, 1));
			if (aAcct == null)
				aReq.Status(nRef, 9210, "Konto unbekannt oder nicht freigegeben.", "2");
			return aAcct;
		}

		private void _AnswerHKSAL(BankRequest aReq, BankSegment aHKSAL, int nRef)
		{
			List<XmlElement> vAccts;
			if (aHKSAL.Get(3, 1) == "J")
				vAccts = m_aData.Accounts(aReq.Customer).FindAll(a => !_IsPortfolio(a));
			else
			{
				XmlElement aAcct = _OrderAccount(aReq, aHKSAL, nRef);
				if (aAcct == null)
					return;
				vAccts = new List<XmlElement> { aAcct };
			}

			DateTime tNow = DateTime.Now;
			foreach (XmlElement aAcct in vAccts)
			{
				string sCcy = BankData.Get(aAcct, "currency", "EUR");
				decimal nBalance = m_aData.Balance(aAcct, tNow);
				decimal nLimit = BankData.GetAmount(aAcct, "limit");
				BankSegment aHISAL = new BankSegment("HISAL", Math.Max(5, aHKSAL.Version), nRef)
					.Add(aAcct.GetAttribute("number"), null, "280", m_aData.BankCode)
					.Add(BankData.Get(aAcct, "name", "Girokonto")).Add(sCcy)
					.Add(nBalance < 0 ? "D" : "C", BankSegment.FormatAmount(nBalance), sCcy, tNow.ToString("yyyyMMdd"));
				decimal nPending = nBalance;
				foreach (XmlElement aBooking in m_aData.Bookings(aAcct, true))
					nPending += BankData.GetAmount(aBooking, "amount");
				if (nPending != nBalance)
					aHISAL.Add(nPending < 0 ? "D" : "C", BankSegment.FormatAmount(nPending), sCcy, tNow.ToString("yyyyMMdd"));
				else
					aHISAL.Add();
				aHISAL.Add(nLimit > 0 ? new object[] { BankSegment.FormatAmount(nLimit), sCcy } : new object[0]);
				aHISAL.Add(BankSegment.FormatAmount(Math.Max(0, nBalance + nLimit)), sCcy).Add().Add();
				if (aHISAL.Version >= 6)
					aHISAL.Add().Add(tNow.ToString("yyyyMMdd"), tNow.ToString("HHmmss"));
				else
					aHISAL.Add(tNow.ToString("yyyyMMdd")).Add(tNow.ToString("HHmmss"));
				aReq.Data.Add(aHISAL);
			}
			aReq.Status(nRef, 20, "Auftrag ausgeführt.");
		}

		private void _AnswerHKKAZ(BankRequest aReq, BankSegment aHKKAZ, int nRef)
		{
			XmlElement aAcct = _OrderAccount(aReq, aHKKAZ, nRef);
			if (aAcct == null)
				return;

			DateTime tTo = aHKKAZ.GetDate(5, 1) ?? DateTime.Today;
			DateTime tFrom = aHKKAZ.GetDate(4, 1) ?? DateTime.MinValue;
			List<string> vRecords = _BuildMT940(aAcct, tFrom, tTo);
			string sPending = _BuildMT942(aAcct);
			if (vRecords.Count == 0 && sPending == null)
			{
				aReq.Status(nRef, 3010, "Keine Umsätze im Zeitraum vorhanden.");
				return;
			}

			// continue where the scroll reference points; stop at the bank's size limit or the asked number of entries
			int nStart = aHKKAZ.GetInt(7, 1);
			if (nStart < 0 || (nStart > 0 && nStart >= vRecords.Count))
			{
				aReq.Status(nRef, 9210, "Aufsetzpunkt ungültig.", "7");
				return;
			}
			int nMaxBytes = BankData.GetInt(m_aData.Bank, "scroll", 100000);
			int nMaxEntries = aHKKAZ.GetInt(6, 1);
			StringBuilder sbChunk = new StringBuilder();
			int nEntries = 0, nNext = nStart;
			while (nNext < vRecords.Count)
			{
				int nRecordEntries = vRecords[nNext].Split(new[] { ":61:" }, StringSplitOptions.None).Length - 1;
				if (nNext > nStart && (sbChunk.Length + vRecords[nNext].Length > nMaxBytes ||
					(nMaxEntries > 0 && nEntries + nRecordEntries > nMaxEntries)))
					break;
				sbChunk.Append(vRecords[nNext++]);
				nEntries += nRecordEntries;
			}

			// the pending transactions (MT942) come with the last part of the booked ones
			BankSegment aHIKAZ = new BankSegment("HIKAZ", aHKKAZ.Version, nRef)
				.Add(sbChunk.Length > 0 ? BankSegment.Latin1.GetBytes(sbChunk.ToString()) : null);
			if (nNext >= vRecords.Count && sPending != null)
				aHIKAZ.Add(BankSegment.Latin1.GetBytes(sPending));
			aReq.Data.Add(aHIKAZ);
			if (nNext < vRecords.Count)
				aReq.Status(nRef, 3040, "Es liegen weitere Informationen vor.", null, nNext.ToString());
			else
				aReq.Status(nRef, 20, "Auftrag ausgeführt.");
		}

		/// <summary>
		/// Builds the MT940 statements of an account, one record per booking day in the period.
		/// </summary>
		private List<string> _BuildMT940(XmlElement aAcct, DateTime tFrom, DateTime tTo)
		{
			List<string> vRecords = new List<string>();
			string sCcy = BankData.Get(aAcct, "currency", "EUR");
			List<XmlElement> vBookings = m_aData.Bookings(aAcct).FindAll(b =>
				BankData.GetDate(b, "date") >= tFrom.Date && BankData.GetDate(b, "date") <= tTo.Date);
			int i = 0;
			while (i < vBookings.Count)
			{
				DateTime tDay = BankData.GetDate(vBookings[i], "date");
				decimal nBalance = m_aData.Balance(aAcct, tDay.AddDays(-1));
				StringBuilder sb = new StringBuilder();
				sb.Append(":20:STARTUMS\r\n");
				sb.Append(":25:" + m_aData.BankCode + "/" + aAcct.GetAttribute("number") + "\r\n");
				sb.Append(":28C:" + tDay.DayOfYear.ToString("00000") + "/001\r\n");
				sb.Append(":60F:" + _Mt940Balance(nBalance, tDay.AddDays(-1), sCcy) + "\r\n");
				for (; i < vBookings.Count && BankData.GetDate(vBookings[i], "date") == tDay; i++)
				{
					nBalance += BankData.GetAmount(vBookings[i], "amount");
					sb.Append(_Mt940Line(vBookings[i]));
				}
				sb.Append(":62F:" + _Mt940Balance(nBalance, tDay, sCcy) + "\r\n");
				sb.Append("-\r\n");
				vRecords.Add(sb.ToString());
			}
			return vRecords;
		}

		/// <summary>
		/// Builds the MT942 of the account's pending bookings (pending="J"), or null if it has none.
		/// </summary>
		private string _BuildMT942(XmlElement aAcct)
		{
			List<XmlElement> vPending = m_aData.Bookings(aAcct, true);
			if (vPending.Count == 0)
				return null;
			string sCcy = BankData.Get(aAcct, "currency", "EUR");
			// The :13D: timestamp is local DateTime.Now but always carries the offset +0100,
			// whatever the actual zone or daylight saving time, and the :34F: floor limit is
			// always zero; an MT942 states the offset that matches the time it gives.
			StringBuilder sb = new StringBuilder(":20:STARTDISPE\r\n:25:" + m_aData.BankCode + "/" + aAcct.GetAttribute("number") +
				"\r\n:28C:00001/001\r\n:34F:" + sCcy + "0,\r\n:13D:" + DateTime.Now.ToString("yyMMddHHmm") + "+0100\r\n");
			int nDebits = 0, nCredits = 0;
			decimal nDebitSum = 0m, nCreditSum = 0m;
			foreach (XmlElement aBooking in vPending)
			{
				decimal nAmount = BankData.GetAmount(aBooking, "amount");
				if (nAmount < 0)
				{
					nDebits++;
					nDebitSum -= nAmount;
				}
				else
				{
					nCredits++;
					nCreditSum += nAmount;
				}
				sb.Append(_Mt940Line(aBooking));
			}
			sb.Append(":90D:" + nDebits + sCcy + _Mt940Amount(nDebitSum) + "\r\n:90C:" + nCredits + sCcy + _Mt940Amount(nCreditSum) + "\r\n-\r\n");
			return sb.ToString();
		}

		/// <summary>
		/// One transaction: field 61 (value date, entry date, debit/credit mark, amount, type) and field 86.
		/// </summary>
		private static string _Mt940Line(XmlElement aBooking)
		{
			DateTime tDay = BankData.GetDate(aBooking, "date");
			DateTime tValuta = BankData.GetDate(aBooking, "valuta");
			if (tValuta == DateTime.MinValue)
				tValuta = tDay;
			decimal nAmount = BankData.GetAmount(aBooking, "amount");
			return ":61:" + tValuta.ToString("yyMMdd") + tDay.ToString("MMdd") + (nAmount < 0 ? "D" : "C") +
				_Mt940Amount(nAmount) + "NTRFNONREF\r\n" + _Mt940Details(aBooking, nAmount);
		}

		private static string _Mt940Amount(decimal nAmount)
		{
			return Math.Abs(nAmount).ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',');
		}

		private static string _Mt940Balance(decimal nBalance, DateTime tDay, string sCcy)
		{
			return (nBalance < 0 ? "D" : "C") + tDay.ToString("yyMMdd") + sCcy + _Mt940Amount(nBalance);
		}

		private static string _Mt940Details(XmlElement aBooking, decimal nAmount)
		{
			// field 86 in the German structured form: ?00 text, ?10 prima nota, ?20.. purpose, ?30 bank, ?31 account, ?32/?33 name
			StringBuilder sb = new StringBuilder(":86:");
			sb.Append(BankData.Get(aBooking, "code", nAmount < 0 ? "020" : "051"));
			sb.Append("?00" + _Mt940Text(BankData.Get(aBooking, "text", nAmount < 0 ? "UEBERWEISUNG" : "GUTSCHRIFT")));
			sb.Append("?10" + _Mt940Text(BankData.Get(aBooking, "primaNota", "0")));
			string sPurpose = _Mt940Text(aBooking.GetAttribute("purpose"));
			for (int i = 0; i < 10 && i * 27 < sPurpose.Length; i++)
				sb.Append("?2" + i + sPurpose.Substring(i * 27, Math.Min(27, sPurpose.Length - i * 27)));
			if (aBooking.GetAttribute("bank").Length > 0)
				sb.Append("?30" + _Mt940Text(aBooking.GetAttribute("bank")));
			if (aBooking.GetAttribute("account").Length > 0)
				sb.Append("?31" + _Mt940Text(aBooking.GetAttribute("account")));
			string sName = _Mt940Text(aBooking.GetAttribute("name"));
			if (sName.Length > 0)
				sb.Append("?32" + sName.Substring(0, Math.Min(27, sName.Length)));
			if (sName.Length > 27)
				sb.Append("?33" + sName.Substring(27, Math.Min(27, sName.Length - 27)));

			// lines of at most 65 characters
			StringBuilder sbLines = new StringBuilder();
			for (int i = 0; i < sb.Length; i += 65)
				sbLines.Append(sb.ToString(i, Math.Min(65, sb.Length - i)) + "\r\n");
			return sbLines.ToString();
		}

		private static string _Mt940Text(string s)
		{
			// the SWIFT character set has no '?' (field separator here), no '-' at a line start issue is avoided by prefixes
			return s.Replace('?', '.').Replace("\r", "").Replace("\n", " ");
		}
	}
}
