// Stands in for a FinTS bank server: direct debits and batches. A single direct debit (HKLAS) and DTAUS
// files of transfers (HKSUB) or direct debits (HKSLA) are booked record by record; bad records are left
// out and named by their number in 3210.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace FinTSBank
{
	internal sealed partial class BankHost
	{
		private void _AnswerHKLAS(BankRequest aReq, BankSegment aHKLAS, int nRef)
		{
			XmlElement aAcct = _OrderAccount(aReq, aHKLAS, nRef);
			if (aAcct == null)
				return;
			decimal nAmount = aHKLAS.GetAmount(6, 1);
			string sName = (aHKLAS.Get(4, 1) + " " + aHKLAS.Get(5, 1)).Trim();
			if (nAmount <= 0 || aHKLAS.Get(3, 1) == null || sName.Length == 0)
			{
				aReq.Status(nRef, 9210, "Auftrag unvollständig.");
				return;
			}
			_BookDebit(aAcct, DateTime.Today, nAmount, sName, aHKLAS.Get(3, 1),
				aHKLAS.GDCount(3) >= 4 ? aHKLAS.Get(3, 4) : aHKLAS.Get(3, 3), _Purpose(aHKLAS, 9));
			m_aData.Save();
			aReq.Status(nRef, 20, "Lastschrift eingereicht.");
		}

		/// <summary>
		/// Books a direct debit: the credit on the ordering account, the debit on the payer's account
		/// when it is kept here.
		/// </summary>
		private void _BookDebit(XmlElement aAcct, DateTime tDay, decimal nAmount, string sName,
			string sPayerAcct, string sPayerBank, string sPurpose)
		{
			m_aData.Book(aAcct, tDay, nAmount, sName, sPayerAcct, sPayerBank, sPurpose, "005");
			XmlElement aPayer = sPayerBank == m_aData.BankCode ? m_aData.FindAnyAccount(sPayerAcct) : null;
			if (aPayer != null && aPayer != aAcct)
			{
				XmlElement aCust = m_aData.FindCustomer(aAcct.GetAttribute("customer"));
				m_aData.Book(aPayer, tDay, -nAmount, BankData.Get(aAcct, "holder", aCust != null ? aCust.GetAttribute("name") : ""),
					aAcct.GetAttribute("number"), m_aData.BankCode, sPurpose, "005");
			}
		}

		/// <summary>
		/// Books a DTAUS file (HKSUB: transfers, A record GK; HKSLA: direct debits, A record LK).
		/// The file must be consistent (A record, C records, E record with matching count and sums);
		/// single bad C records are left out and reported with 3210.
		/// </summary>
		private void _AnswerBatch(BankRequest aReq, BankSegment aOrder, int nRef)
		{
			XmlElement aAcct = _OrderAccount(aReq, aOrder, nRef);
			if (aAcct == null)
				return;
			bool fDebits = aOrder.Type == "HKSLA";
			List<string[]> vRecords;
			try
			{
				vRecords = _ReadDtaus(aOrder.GetBinary(3, 1), fDebits ? "LK" : "GK");
			}
			catch (FormatException)
			{
				vRecords = null;
			}
			if (vRecords == null)
			{
				aReq.Status(nRef, 9210, "DTAUS-Datei fehlerhaft.", "3");
				return;
			}

			List<string> vsBad = new List<string>();
			int nDone = 0;
			for (int i = 0; i < vRecords.Count; i++)
			{
				// fields: payee bank, payee account, text key, cents, payee name, purpose
				string[] v = vRecords[i];
				decimal nAmount = Decimal.Parse(v[3], CultureInfo.InvariantCulture) / 100m;
				bool fKeyOk = fDebits ? (v[2] == "04" || v[2] == "05") : (v[2] == "51" || v[2] == "53" || v[2] == "54");
				bool fOk = fKeyOk && nAmount > 0 && v[0].Trim('0').Length > 0 && v[1].Trim('0').Length > 0 && v[4].Length > 0;
				if (fOk && !fDebits && nAmount > m_aData.Balance(aAcct, DateTime.Today) + BankData.GetAmount(aAcct, "limit"))
					fOk = false;
				if (!fOk)
				{
					vsBad.Add(i.ToString());  // 0-based, as FinMultOrder.BadRecordIndices reads them
					continue;
				}
				if (fDebits)
					_BookDebit(aAcct, DateTime.Today, nAmount, v[4], v[1].TrimStart('0'), v[0], v[5]);
				else
					_BookTransfer(aAcct, DateTime.Today, nAmount, v[4], v[1].TrimStart('0'), v[0], v[5]);
				nDone++;
			}
			m_aData.Save();
			for (int i = 0; i < vsBad.Count; i += 10)
				aReq.Status(nRef, 3210, "Einzelaufträge fehlerhaft, nicht ausgeführt.", null,
					vsBad.GetRange(i, Math.Min(10, vsBad.Count - i)).ToArray());
			aReq.Status(nRef, nDone > 0 ? 20 : 9210, nDone + " von " + vRecords.Count + " Aufträgen ausgeführt.");
		}

		/// <summary>
		/// Reads the C records of a DTAUS file in 128-byte blocks, or null when the file is inconsistent.
		/// </summary>
		private static List<string[]> _ReadDtaus(byte[] vb, string sMode)
		{
			if (vb == null || vb.Length < 256 || vb.Length % 128 != 0)
				return null;
			string s = Encoding.GetEncoding(28591).GetString(vb);
			if (s.Substring(0, 5) != "0128A" || s.Substring(5, 2) != sMode)
				return null;

			List<string[]> vRecords = new List<string[]>();
			long nAcctSum = 0, nBankSum = 0, nCentSum = 0;
			int nPos = 128;
			while (nPos + 128 <= s.Length && s[nPos + 4] == 'C')
			{
				int nLen, nExt;
				if (!Int32.TryParse(s.Substring(nPos, 4), out nLen) || !Int32.TryParse(s.Substring(nPos + 185, 2), out nExt) ||
					nLen != 187 + 29 * nExt)
					return null;
				string sPurpose = s.Substring(nPos + 155, 27).Trim();
				string sName = s.Substring(nPos + 93, 27).Trim();
				int nOff = nPos + 187;
				for (int i = 0; i < nExt; i++)
				{
					if (128 - (nOff % 128) < 29)
						nOff += 128 - (nOff % 128);  // extensions do not cross a block
					string sType = s.Substring(nOff, 2), sText = s.Substring(nOff + 2, 27).Trim();
					if (sType == "01")
						sName = (sName + " " + sText).Trim();
					else if (sType == "02")
						sPurpose = (sPurpose + " " + sText).Trim();
					nOff += 29;
				}
				string[] v = { s.Substring(nPos + 13, 8), s.Substring(nPos + 21, 10), s.Substring(nPos + 44, 2),
					s.Substring(nPos + 79, 11), sName, sPurpose };
				long nCents;
				if (!Int64.TryParse(v[3], out nCents))
					return null;
				nAcctSum += Int64.Parse(v[1]);
				nBankSum += Int64.Parse(v[0]);
				nCentSum += nCents;
				vRecords.Add(v);
				nPos = (nOff + 127) / 128 * 128;
			}
			if (nPos + 128 != s.Length || s.Substring(nPos, 5) != "0128E")
				return null;
			string sE = s.Substring(nPos);
			if (Int32.Parse(sE.Substring(10, 7)) != vRecords.Count || Int64.Parse(sE.Substring(30, 17)) != nAcctSum ||
				Int64.Parse(sE.Substring(47, 17)) != nBankSum || Int64.Parse(sE.Substring(64, 13)) != nCentSum)
				return null;
			return vRecords;
		}
	}
}
