// Stands in for a FinTS bank server: orders for later days. Postdated transfers (HKTUE submit, HKTUB list,
// HKTUL cancel) and standing orders are kept in the data file and booked when their day has come.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace FinTSBank
{
	internal sealed partial class BankHost
	{
		/// <summary>
		/// Keeps the payment of an order in FinRemitt layout (payee account DEG 3, names 4/5, amount 6,
		/// text key 7, purpose 9) in an element, with further attribute pairs (null removes).
		/// </summary>
		private static void _StoreRemitt(XmlElement aElem, BankSegment aOrder, params string[] vsMore)
		{
			List<string> vsValues = new List<string>
			{
				"account", aOrder.Get(3, 1), "bank", aOrder.GDCount(3) >= 4 ? aOrder.Get(3, 4) : aOrder.Get(3, 3),
				"name", aOrder.Get(4, 1), "name2", aOrder.Get(5, 1),
				"amount", aOrder.GetAmount(6, 1).ToString("0.00", CultureInfo.InvariantCulture), "currency", aOrder.Get(6, 2),
				"textKey", aOrder.Get(7, 1), "purpose", _Purpose(aOrder, 9),
			};
			vsValues.AddRange(vsMore);
			for (int i = 0; i < vsValues.Count; i += 2)
			{
				if (vsValues[i + 1] != null && vsValues[i + 1].Length > 0)
					aElem.SetAttribute(vsValues[i], vsValues[i + 1]);
				else
					aElem.RemoveAttribute(vsValues[i]);
			}
		}

		/// <summary>
		/// Writes a kept payment back in FinRemitt layout (DEG 2 to 11: accounts, names, amount, text key,
		/// purpose lines, scheduled date, order ID).
		/// </summary>
		private BankSegment _RemittSegment(string sType, int nVersion, int nRef, XmlElement aAcct, XmlElement aElem)
		{
			return new BankSegment(sType, nVersion, nRef)
				.Add(aAcct.GetAttribute("number"), null, "280", m_aData.BankCode)
				.Add(aElem.GetAttribute("account"), null, "280", aElem.GetAttribute("bank"))
				.Add(aElem.GetAttribute("name")).Add(BankData.Get(aElem, "name2", null))
				.Add(BankSegment.FormatAmount(BankData.GetAmount(aElem, "amount")), BankData.Get(aElem, "currency", "EUR"))
				.Add(BankData.Get(aElem, "textKey", "51")).Add().Add(_Lines(aElem.GetAttribute("purpose")))
				.Add(_FinDate(aElem, "date")).Add(aElem.GetAttribute("id"));
		}

		private void _AnswerPostdated(BankRequest aReq, BankSegment aOrder, int nRef)
		{
			XmlElement aAcct = _OrderAccount(aReq, aOrder, nRef);
			if (aAcct == null)
				return;
			switch (aOrder.Type)
			{
			case "HKTUE":
				DateTime? tDate = aOrder.GetDate(10, 1);
				if (!tDate.HasValue || tDate.Value <= DateTime.Today || tDate.Value > DateTime.Today.AddDays(360))
				{
					aReq.Status(nRef, 9210, "Ausführungsdatum nicht zulässig.", "10");
					return;
				}
				if (aOrder.GetAmount(6, 1) <= 0 || aOrder.Get(3, 1) == null || aOrder.Get(4, 1) == null)
				{
					aReq.Status(nRef, 9210, "Auftrag unvollständig.");
					return;
				}
				XmlElement aNew = m_aData.Add(aAcct, "postdated", "id", "TU" + m_aData.NextNumber("nextPostdated", 1).ToString("00000"));
				_StoreRemitt(aNew, aOrder, "date", _IsoDate(tDate));
				m_aData.Save();
				aReq.Data.Add(new BankSegment("HITUE", aOrder.Version, nRef).Add(aNew.GetAttribute("id")));
				aReq.Status(nRef, 20, "Terminüberweisung eingereicht.");
				break;

			case "HKTUB":
				DateTime tFrom = aOrder.GetDate(3, 1) ?? DateTime.MinValue, tTo = aOrder.GetDate(4, 1) ?? DateTime.MaxValue;
				int nCount = 0;
				foreach (XmlElement a in aAcct.SelectNodes("postdated"))
				{
					DateTime t = BankData.GetDate(a, "date");
					if (t >= tFrom && t <= tTo)
					{
						aReq.Data.Add(_RemittSegment("HITUB", aOrder.Version, nRef, aAcct, a));
						nCount++;
					}
				}
				aReq.Status(nRef, nCount > 0 ? 20 : 3010, nCount > 0 ? "Auftrag ausgeführt." : "Keine Terminüberweisungen vorhanden.");
				break;

			case "HKTUL":
				XmlElement aOld = BankData.Child(aAcct, "postdated", "id", aOrder.Get(11, 1));
				if (aOld == null)
				{
					aReq.Status(nRef, 9210, "Terminüberweisung unbekannt.", "11");
					return;
				}
				aAcct.RemoveChild(aOld);
				m_aData.Save();
				aReq.Status(nRef, 20, "Terminüberweisung gelöscht.");
				break;
			}
		}

		/// <summary>
		/// Books the postdated transfers and standing order executions whose day has come
		/// (a payment the account cannot cover is marked rejected and not booked).
		/// </summary>
		private void _RunDue()
		{
			bool fChanged = false;
			DateTime tToday = DateTime.Today;
			foreach (XmlElement aAcct in m_aData.Bank.SelectNodes("account"))
			{
				foreach (XmlElement aDue in aAcct.SelectNodes("postdated[not(@rejected)]"))
				{
					if (BankData.GetDate(aDue, "date") > tToday)
						continue;
					if (_BookDue(aAcct, aDue, BankData.GetDate(aDue, "date"), BankData.GetAmount(aDue, "amount")))
						aAcct.RemoveChild(aDue);
					fChanged = true;
				}
				foreach (XmlElement aSto in aAcct.SelectNodes("standingOrder[@next]"))
				{
					DateTime tNext = BankData.GetDate(aSto, "next"), tLast = BankData.GetDate(aSto, "last");
					while (tNext != DateTime.MinValue && tNext <= tToday && (tLast == DateTime.MinValue || tNext <= tLast))
					{
						if (!_Interrupted(aSto, tNext))
							_BookDue(aAcct, aSto, tNext, BankData.GetAmount(aSto, "amount"));
						else if (BankData.GetAmount(aSto, "interruptAmount") > 0)
							_BookDue(aAcct, aSto, tNext, BankData.GetAmount(aSto, "interruptAmount"));
						int nPeriod = Math.Max(1, BankData.GetInt(aSto, "period", 1));
						if (aSto.GetAttribute("unit") == "W")
							tNext = tNext.AddDays(7 * nPeriod);
						else
						{
							tNext = tNext.AddMonths(nPeriod);
							int nDay = BankData.GetInt(aSto, "day", tNext.Day);
							tNext = new DateTime(tNext.Year, tNext.Month, Math.Min(nDay, DateTime.DaysInMonth(tNext.Year, tNext.Month)));
						}
						aSto.SetAttribute("next", tNext.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
						fChanged = true;
					}
				}
			}
			if (fChanged)
				m_aData.Save();
		}

		/// <summary>
		/// Whether a standing order's execution on a day falls into its interruption (a counted interruption
		/// uses up one execution).
		/// </summary>
		private static bool _Interrupted(XmlElement aSto, DateTime tDay)
		{
			int nCount = BankData.GetInt(aSto, "interruptCount", 0);
			if (nCount > 0)
			{
				aSto.SetAttribute("interruptCount", (nCount - 1).ToString(CultureInfo.InvariantCulture));
				return true;
			}
			DateTime tFrom = BankData.GetDate(aSto, "interruptFrom"), tTo = BankData.GetDate(aSto, "interruptTo");
			if (tFrom == DateTime.MinValue || tTo == DateTime.MinValue)
				return false;
			if (aSto.GetAttribute("interruptAnnual") != "J")
				return tDay >= tFrom && tDay <= tTo;
			int nDay = tDay.Month * 100 + tDay.Day, nFrom = tFrom.Month * 100 + tFrom.Day, nTo = tTo.Month * 100 + tTo.Day;
			return nFrom <= nTo ? nDay >= nFrom && nDay <= nTo : nDay >= nFrom || nDay <= nTo;
		}

		private bool _BookDue(XmlElement aAcct, XmlElement aDue, DateTime tDay, decimal nAmount)
		{
			if (nAmount > m_aData.Balance(aAcct, tDay) + BankData.GetAmount(aAcct, "limit"))
			{
				aDue.SetAttribute("rejected", tDay.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
				return false;
			}
			_BookTransfer(aAcct, tDay, nAmount, (aDue.GetAttribute("name") + " " + aDue.GetAttribute("name2")).Trim(),
				aDue.GetAttribute("account"), aDue.GetAttribute("bank"), aDue.GetAttribute("purpose"));
			return true;
		}
	}
}
