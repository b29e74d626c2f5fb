// Stands in for a FinTS bank server: euro and international transfers (HKESU, HKAOM, and the DTAZV files of
// HKSTP and HKAUB) booked like transfers, and the return of a direct debit (HKLSW) booked back.
using System;
using System.Globalization;
using System.Text;
using System.Xml;

namespace FinTSBank
{
	internal sealed partial class BankHost
	{
		private void _AnswerHKESU(BankRequest aReq, BankSegment aHKESU, int nRef)
		{
			XmlElement aAcct = m_aData.FindAccount(aReq.Customer, aHKESU.Get(2, 1));
			if (aAcct == null)
			{
				aReq.Status(nRef, 9210, "Konto unbekannt oder nicht freigegeben.", "2");
				return;
			}
			_Transfer(aReq, nRef, aAcct, aHKESU.GetAmount(7, 1), aHKESU.Get(6, 1), aHKESU.Get(4, 1), aHKESU.Get(5, 1),
				((aHKESU.Get(8, 1) ?? "") + " " + (aHKESU.Get(9, 1) ?? "")).Trim());
		}

		private void _AnswerHKAOM(BankRequest aReq, BankSegment aHKAOM, int nRef)
		{
			XmlElement aAcct = _OrderAccount(aReq, aHKAOM, nRef);
			if (aAcct != null)
				_Transfer(aReq, nRef, aAcct, aHKAOM.GetAmount(8, 1), aHKAOM.Get(7, 1) ?? aHKAOM.Get(6, 1),
					aHKAOM.Get(5, 1), aHKAOM.Get(4, 4), aHKAOM.Get(10, 1));
		}

		/// <summary>
		/// HKSTP and HKAUB carry a DTAZV file: Q record (256 bytes), T records (768 bytes), Z record (256 bytes)
		/// with count and sum of the whole amounts. Each T record is booked as a transfer.
		/// </summary>
		private void _AnswerDtazv(BankRequest aReq, BankSegment aOrder, int nRef)
		{
			XmlElement aAcct = _OrderAccount(aReq, aOrder, nRef);
			if (aAcct == null)
				return;
			byte[] vb = aOrder.GetBinary(4, 1) ?? aOrder.GetBinary(3, 1);
			string s = vb != null ? Encoding.GetEncoding(28591).GetString(vb) : "";
			int nCount = (s.Length - 512) / 768;
			if (s.Length < 512 + 768 || (s.Length - 512) % 768 != 0 || !s.StartsWith("0256Q") ||
				s.Substring(s.Length - 256, 5) != "0256Z")
			{
				aReq.Status(nRef, 9210, "DTAZV-Datei fehlerhaft.", "4");
				return;
			}
			decimal nTotal = 0m, nWhole = 0m;
			for (int i = 0; i < nCount; i++)
			{
				string sT = s.Substring(256 + 768 * i, 768);
				decimal nAmount;
				if (sT.Substring(0, 5) != "0768T" ||
					!Decimal.TryParse(sT.Substring(458, 17), NumberStyles.None, CultureInfo.InvariantCulture, out nAmount))
				{
					aReq.Status(nRef, 9210, "DTAZV-Datei fehlerhaft.", "4");
					return;
				}
				nTotal += nAmount / 1000m;
				nWhole += Decimal.Floor(nAmount / 1000m);
			}
			string sZ = s.Substring(s.Length - 256);
			if (Decimal.Parse(sZ.Substring(5, 15), CultureInfo.InvariantCulture) != nWhole ||
				Int32.Parse(sZ.Substring(20, 15), CultureInfo.InvariantCulture) != nCount)
			{
				aReq.Status(nRef, 9210, "DTAZV-Summen stimmen nicht.", "4");
				return;
			}
			if (nTotal > m_aData.Balance(aAcct, DateTime.Today) + BankData.GetAmount(aAcct, "limit"))
			{
				aReq.Status(nRef, 9210, "Kontodeckung nicht ausreichend.");
				return;
			}
			for (int i = 0; i < nCount; i++)
			{
				string sT = s.Substring(256 + 768 * i, 768);
				string sName = (sT.Substring(210, 35).Trim() + " " + sT.Substring(245, 35).Trim()).Trim();
				string sPurpose = (sT.Substring(475, 35).Trim() + " " + sT.Substring(510, 35).Trim()).Trim();
				_BookTransfer(aAcct, DateTime.Today, Decimal.Parse(sT.Substring(458, 17), CultureInfo.InvariantCulture) / 1000m,
					sName, sT.Substring(420, 35).Trim().TrimStart('/'), sT.Substring(53, 11).Trim(), sPurpose);
			}
			m_aData.Save();
			aReq.Status(nRef, 20, "Auftrag ausgeführt.");
		}

		/// <summary>
		/// Return of a direct debit booked on the customer's account (found by prima nota, or by day and amount):
		/// the amount is booked back, and taken again from the creditor's account when it is kept here.
		/// </summary>
		private void _AnswerHKLSW(BankRequest aReq, BankSegment aHKLSW, int nRef)
		{
			XmlElement aAcct = _OrderAccount(aReq, aHKLSW, nRef);
			if (aAcct == null)
				return;
			DateTime? tDate = aHKLSW.GetDate(3, 1);
			decimal nAmount = aHKLSW.GetAmount(4, 1);
			string sPrimaNota = aHKLSW.Get(8, 1);
			XmlElement aDebit = null;
			foreach (XmlElement aBooking in aAcct.SelectNodes("booking[not(@returned)]"))
			{
				if (BankData.GetAmount(aBooking, "amount") == -Math.Abs(nAmount) && BankData.GetAmount(aBooking, "amount") < 0 &&
					(sPrimaNota != null ? aBooking.GetAttribute("primaNota") == sPrimaNota
						: tDate.HasValue && BankData.GetDate(aBooking, "date") == tDate.Value))
					aDebit = aBooking;
			}
			if (aDebit == null || aDebit.GetAttribute("code") != "005")
			{
				aReq.Status(nRef, 9210, "Lastschrift nicht gefunden.", "4");
				return;
			}
			aDebit.SetAttribute("returned", "J");
			string sPurpose = "Rückgabe Lastschrift " + aDebit.GetAttribute("purpose");
			m_aData.Book(aAcct, DateTime.Today, Math.Abs(nAmount), aDebit.GetAttribute("name"), aDebit.GetAttribute("account"),
				aDebit.GetAttribute("bank"), sPurpose, "109");
			XmlElement aCreditor = aDebit.GetAttribute("bank") == m_aData.BankCode ? m_aData.FindAnyAccount(aDebit.GetAttribute("account")) : null;
			if (aCreditor != null)
				m_aData.Book(aCreditor, DateTime.Today, -Math.Abs(nAmount), BankData.Get(aAcct, "holder", ""),
					aAcct.GetAttribute("number"), m_aData.BankCode, sPurpose, "109");
			m_aData.Save();
			aReq.Status(nRef, 20, "Lastschriftrückgabe ausgeführt.");
		}
	}
}
