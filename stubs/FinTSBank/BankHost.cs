// Stands in for a FinTS bank server: message framing (HNHBK/HNHBS, the HNVSK/HNVSD envelope, the
// HNSHK/HNSHA signature), dialogs (init, sync, end), the PIN check and the reply with HIRMG/HIRMS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace FinTSBank
{
	/// <summary>
	/// State of one dialog between a customer system and the bank.
	/// </summary>
	internal sealed class BankDialog
	{
		/// <summary>Dialog ID handed out in the first reply.</summary>
		public string ID;
		/// <summary>The customer, or null in an anonymous dialog.</summary>
		public XmlElement Customer;
		/// <summary>Next expected message number.</summary>
		public int NextMsgNo = 1;
		/// <summary>Order waiting for its TAN (two-step process 4), or null.</summary>
		public BankSegment PendingOrder;
		/// <summary>Order reference of the pending order.</summary>
		public string PendingRef;
	}

	/// <summary>
	/// One request being answered: its parts, and the reply being collected.
	/// </summary>
	internal sealed class BankRequest
	{
		/// <summary>The dialog of the request.</summary>
		public BankDialog Dialog;
		/// <summary>The customer (null if anonymous).</summary>
		public XmlElement Customer;
		/// <summary>Security function from HNSHK (999 one-step, 9xx two-step), 0 if unsigned.</summary>
		public int SecurityFunction;
		/// <summary>TAN from HNSHA, or null.</summary>
		public string Tan;
		/// <summary>FinTS version of the request (HNHBK).</summary>
		public int FinTSVersion;
		/// <summary>The bytes the segments were read from (the deciphered body, or the message).</summary>
		public byte[] Body;
		/// <summary>RDH version of a key-secured request, 0 for PIN/TAN.</summary>
		public int RdhVersion;
		/// <summary>True when the RDH signature was checked with the customer's key.</summary>
		public bool RdhSigned;
		/// <summary>The customer's encryption key (userKey V) in force when the request came, null before the first.</summary>
		public XmlElement RdhCipherKey;
		/// <summary>The cipher key of the customer's DDV card, for a DDV request.</summary>
		public byte[] DdvKey;
		/// <summary>The order segments of the request.</summary>
		public List<BankSegment> Orders = new List<BankSegment>();

		/// <summary>Message status entries (HIRMG).</summary>
		public List<object[]> MsgStatus = new List<object[]>();
		/// <summary>Order status entries by referred segment number (HIRMS).</summary>
		public SortedDictionary<int, List<object[]>> OrderStatus = new SortedDictionary<int, List<object[]>>();
		/// <summary>Reply data segments.</summary>
		public List<BankSegment> Data = new List<BankSegment>();
		/// <summary>Highest status code given.</summary>
		public int MaxCode;
		/// <summary>True when the bank ends the dialog (9800).</summary>
		public bool Abort;

		/// <summary>
		/// Adds a status for an order (nRefSegNo &gt; 0) or the message (0).
		/// vsExtra: optional reference element ("6,3") first, then parameters.
		/// </summary>
		public void Status(int nRefSegNo, int nCode, string sText, string sRefElem = null, params string[] vsParams)
		{
			object[] vEntry = new object[3 + vsParams.Length];
			vEntry[0] = nCode.ToString("0000");
			vEntry[1] = sRefElem;
			vEntry[2] = sText;
			Array.Copy(vsParams, 0, vEntry, 3, vsParams.Length);
			if (nRefSegNo == 0)
				MsgStatus.Add(vEntry);
			else
			{
				if (!OrderStatus.ContainsKey(nRefSegNo))
					OrderStatus[nRefSegNo] = new List<object[]>();
				OrderStatus[nRefSegNo].Add(vEntry);
			}
			MaxCode = Math.Max(MaxCode, nCode);
			Abort |= nCode == 9800;
		}
	}

	/// <summary>
	/// The bank's message processing: one request message in, one reply message out.
	/// </summary>
	internal sealed partial class BankHost
	{
		private readonly BankData m_aData;
		private readonly Dictionary<string, BankDialog> m_vDialogs = new Dictionary<string, BankDialog>();
		private readonly object m_aLock = new object();
		private readonly Random m_aRandom = new Random();

		/// <summary>
		/// Creates the host over the loaded data file.
		/// </summary>
		public BankHost(BankData aData)
		{
			m_aData = aData;
		}

		/// <summary>The bank's data.</summary>
		public BankData Data { get { return m_aData; } }

		/// <summary>
		/// Answers one FinTS request message with one reply message.
		/// </summary>
		public byte[] Process(byte[] vbRequest)
		{
			lock (m_aLock)
			{
				List<BankSegment> vSegs;
				try
				{
					vSegs = BankSegment.ParseAll(vbRequest);
					if (vSegs.Count < 3 || vSegs[0].Type != "HNHBK" || vSegs[vSegs.Count - 1].Type != "HNHBS")
						throw new FormatException("No message between HNHBK and HNHBS.");
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("unreadable message: " + e.Message);
					BankRequest aBad = new BankRequest();
					aBad.Status(0, 9010, "Nachricht nicht lesbar.");
					aBad.Status(0, 9800, "Dialog abgebrochen.");
					return _BuildReply(aBad, "0", 0, 300, false);
				}
				BankSegment aHNHBK = vSegs[0];
				string sDialogID = aHNHBK.Get(4, 1) ?? "0";
				int nMsgNo = aHNHBK.GetInt(5, 1);
				bool fEncrypted = vSegs.Count > 2 && vSegs[1].Type == "HNVSK";
				BankRequest aReq = new BankRequest();
				aReq.FinTSVersion = aHNHBK.GetInt(3, 1, 300);
				try
				{
					// PIN/TAN: the envelope only wraps the plain message; RDH: deciphered with the bank's key
					if (fEncrypted && vSegs[1].Version >= 3 && vSegs[1].Get(2, 1) != "PIN" && vSegs[1].Get(2, 1) != "RDH" && vSegs[1].Get(2, 1) != "DDV")
					{
						aReq.Status(0, 9210, "Sicherheitsverfahren nicht unterstützt.", "2");
						aReq.Status(0, 9800, "Dialog abgebrochen.");
						return _BuildReply(aReq, sDialogID, nMsgNo, aReq.FinTSVersion, false);
					}
					aReq.Body = vbRequest;
					List<BankSegment> vBody = fEncrypted
						? BankSegment.ParseAll(aReq.Body = _Decipher(aReq, vSegs[1], vSegs[2].GetBinary(2, 1)))
						: vSegs.GetRange(1, vSegs.Count - 2);
					_Log("<<", vBody);
					_RunDue();
					sDialogID = _Handle(aReq, sDialogID, nMsgNo, vBody);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("request failed: " + e);
					aReq.Status(0, 9010, "Verarbeitung nicht möglich.");
					aReq.Status(0, 9800, "Dialog abgebrochen.");
				}
				if (aReq.Abort && m_vDialogs.ContainsKey(sDialogID))
					m_vDialogs.Remove(sDialogID);
				return _BuildReply(aReq, sDialogID, nMsgNo, aReq.FinTSVersion, fEncrypted);
			}
		}

		private string _Handle(BankRequest aReq, string sDialogID, int nMsgNo, List<BankSegment> vBody)
		{
			// split off the signature head and trailer
			BankSegment aHNSHK = null, aHNSHA = null;
			foreach (BankSegment aSeg in vBody)
			{
				if (aSeg.Type == "HNSHK")
					aHNSHK = aSeg;
				else if (aSeg.Type == "HNSHA")
					aHNSHA = aSeg;
				else
					aReq.Orders.Add(aSeg);
			}

			BankDialog aDialog;
			if (sDialogID == "0" && nMsgNo != 1)
			{
				aReq.Status(0, 9010, "Nachrichtennummer ungültig.", "5");
				aReq.Status(0, 9800, "Dialog abgebrochen.");
				return sDialogID;
			}
			if (sDialogID == "0")
			{
				aDialog = new BankDialog();
				aDialog.ID = "BANK" + m_aData.NextNumber("nextDialog", 1).ToString("000000") + m_aRandom.Next(1000, 9999);
				if (!_InitDialog(aReq, aDialog, aHNSHK, aHNSHA))
				{
					aReq.Status(0, 9800, "Dialog abgebrochen.");
					return aDialog.ID;
				}
				m_vDialogs[aDialog.ID] = aDialog;
			}
			else if (!m_vDialogs.TryGetValue(sDialogID, out aDialog))
			{
				aReq.Status(0, 9800, "Dialog unbekannt oder beendet.");
				return sDialogID;
			}
			else if (nMsgNo != aDialog.NextMsgNo)
			{
				aReq.Status(0, 9010, "Nachrichtennummer ungültig.", "5");
				aReq.Status(0, 9800, "Dialog abgebrochen.");
				return sDialogID;
			}
			else if ((aReq.Customer = aDialog.Customer) != null &&
				!(aReq.Orders.Count == 1 && aReq.Orders[0].Type == "HKEND" && aHNSHK == null) &&
				!_CheckSignature(aReq, aDialog.Customer, aHNSHK, aHNSHA))
			{
				aReq.Status(0, 9800, "Dialog abgebrochen.");
				return sDialogID;
			}
			aReq.Dialog = aDialog;
			aReq.Customer = aDialog.Customer;
			aDialog.NextMsgNo++;

			// the orders, one after the other
			foreach (BankSegment aOrder in aReq.Orders)
				_Dispatch(aReq, aOrder);

			if (aReq.MaxCode >= 9000)
				aReq.MsgStatus.Insert(0, new object[] { "9050", null, "Die Nachricht enthält Fehler." });
			else if (aReq.MaxCode >= 3000)
				aReq.MsgStatus.Insert(0, new object[] { "3060", null, "Bitte beachten Sie die enthaltenen Warnungen/Hinweise." });
			else
				aReq.MsgStatus.Insert(0, new object[] { "0010", null, "Nachricht entgegengenommen." });
			return aDialog.ID;
		}

		private bool _InitDialog(BankRequest aReq, BankDialog aDialog, BankSegment aHNSHK, BankSegment aHNSHA)
		{
			BankSegment aHKIDN = aReq.Orders.Find(s => s.Type == "HKIDN");
			if (aHKIDN == null)
			{
				aReq.Status(0, 9120, "Dialoginitialisierung ohne HKIDN.");
				return false;
			}
			if (aHKIDN.Get(2, 2) != m_aData.BankCode)
			{
				aReq.Status(aHKIDN.SegNo, 9210, "Kreditinstitut unbekannt.", "2");
				return false;
			}
			string sCustID = aHKIDN.Get(3, 1);
			if (sCustID == "9999999999")
				return true;  // anonymous dialog: bank parameters only

			XmlElement aCust = m_aData.FindCustomer(sCustID);
			if (aCust == null)
			{
				aReq.Status(0, 9931, "Benutzerkennung oder PIN ungültig.");
				return false;
			}
			aReq.Customer = aCust;
			if (!_CheckSignature(aReq, aCust, aHNSHK, aHNSHA))
				return false;

			// a known customer system must name one of the IDs the bank has handed out
			string sSysID = aHKIDN.Get(4, 1);
			if (aHKIDN.GetInt(5, 1) == 1 && sSysID != null && sSysID != "0" &&
				BankData.Child(aCust, "system", "id", sSysID) == null)
			{
				aReq.Status(aHKIDN.SegNo, 9210, "Kundensystem-ID unbekannt.", "4");
				return false;
			}
			aDialog.Customer = aCust;
			return true;
		}

		private bool _CheckSignature(BankRequest aReq, XmlElement aCust, BankSegment aHNSHK, BankSegment aHNSHA)
		{
			if (aHNSHK == null || aHNSHA == null)
			{
				aReq.Status(0, 9110, "Signatur fehlt.");
				return false;
			}
			int nDEG = aHNSHK.Version >= 4 ? 3 : 2;
			aReq.SecurityFunction = aHNSHK.GetInt(nDEG, 1);
			if (aHNSHK.Version >= 4 && aHNSHK.Get(2, 1) == "RDH")
				return _CheckRdhSignature(aReq, aCust, aHNSHK, aHNSHA);
			if (aHNSHK.Version >= 4 && aHNSHK.Get(2, 1) == "DDV")
				return _CheckDdvSignature(aReq, aCust, aHNSHA);
			aReq.Tan = aHNSHA.Get(4, 2);
			if (aHNSHA.Get(4, 1) != aCust.GetAttribute("pin") && aCust.GetAttribute("blocked") == "J")
			{
				aReq.Status(0, 9931, "Zugang gesperrt.");
				return false;
			}
			if (aHNSHA.Get(4, 1) != aCust.GetAttribute("pin"))
			{
				int nFailed = BankData.GetInt(aCust, "failed", 0) + 1;
				aCust.SetAttribute("failed", nFailed.ToString());
				if (nFailed >= 3)
					aCust.SetAttribute("blocked", "J");
				m_aData.Save();
				aReq.Status(0, 9942, "PIN falsch.");
				return false;
			}
			if (aCust.GetAttribute("failed").Length > 0 && aCust.GetAttribute("failed") != "0")
			{
				aCust.SetAttribute("failed", "0");
				m_aData.Save();
			}
			return true;
		}

		private byte[] _BuildReply(BankRequest aReq, string sDialogID, int nMsgNo, int nFinTSVersion, bool fEncrypt)
		{
			List<BankSegment> vBody = new List<BankSegment>();
			BankSegment aHIRMG = new BankSegment("HIRMG", 2, 0);
			foreach (object[] vEntry in aReq.MsgStatus)
				aHIRMG.Add(vEntry);
			vBody.Add(aHIRMG);
			foreach (KeyValuePair<int, List<object[]>> aPair in aReq.OrderStatus)
			{
				BankSegment aHIRMS = new BankSegment("HIRMS", 2, aPair.Key);
				foreach (object[] vEntry in aPair.Value)
					aHIRMS.Add(vEntry);
				vBody.Add(aHIRMS);
			}
			vBody.AddRange(aReq.Data);
			int nSegNo = 2;
			foreach (BankSegment aSeg in vBody)
				aSeg.SegNo = nSegNo++;
			_Log(">>", vBody);

			MemoryStream aBody = new MemoryStream();
			foreach (BankSegment aSeg in vBody)
				aSeg.Write(aBody);
			if (fEncrypt && aReq.RdhVersion != 0)
				aBody = _EncipherRdh(aReq, aBody);
			else if (fEncrypt && aReq.DdvKey != null)
				aBody = _EncipherDdv(aReq, aBody);
			else if (fEncrypt)
			{
				XmlElement aCust = aReq.Customer;
				string sUser = aCust != null ? aCust.GetAttribute("id") : "9999999999";
				DateTime tNow = DateTime.Now;
				BankSegment aHNVSK = new BankSegment("HNVSK", 3, 0).Add("PIN", "1").Add("998").Add("1")
					.Add("1", null, "0").Add("1", tNow.ToString("yyyyMMdd"), tNow.ToString("HHmmss"))
					.Add("2", "2", "13", new byte[8], "5", "1").Add("280", m_aData.BankCode, sUser, "V", "0", "0").Add("0");
				aHNVSK.SegNo = 998;
				BankSegment aHNVSD = new BankSegment("HNVSD", 1, 0).Add(aBody.ToArray());
				aHNVSD.SegNo = 999;
				aBody = new MemoryStream();
				aHNVSK.Write(aBody);
				aHNVSD.Write(aBody);
			}

			BankSegment aHNHBS = new BankSegment("HNHBS", 1, 0).Add(nMsgNo.ToString());
			aHNHBS.SegNo = nSegNo;
			byte[] vbTrailer = aHNHBS.ToBytes();
			int nSize = 0;
			byte[] vbHead = null;
			for (int i = 0; i < 2; i++)  // the size field has a fixed width: twice is enough
			{
				BankSegment aHNHBK = new BankSegment("HNHBK", 3, 0).Add(nSize.ToString("000000000000"))
					.Add(nFinTSVersion.ToString()).Add(sDialogID).Add(nMsgNo.ToString()).Add(sDialogID, nMsgNo.ToString());
				aHNHBK.SegNo = 1;
				vbHead = aHNHBK.ToBytes();
				nSize = vbHead.Length + (int)aBody.Length + vbTrailer.Length;
			}
			MemoryStream aMsg = new MemoryStream();
			aMsg.Write(vbHead, 0, vbHead.Length);
			aBody.WriteTo(aMsg);
			aMsg.Write(vbTrailer, 0, vbTrailer.Length);
			return aMsg.ToArray();
		}

		/// <summary>True when the environment variable FINTSBANK_TRACE is set: every segment is written to stdout.</summary>
		private static readonly bool s_fTrace = Environment.GetEnvironmentVariable("FINTSBANK_TRACE") != null;

		private static void _Log(string sDirection, List<BankSegment> vSegs)
		{
			if (!s_fTrace)
				return;
			foreach (BankSegment aSeg in vSegs)
			{
				string s = aSeg.Type == "HNSHA" ? "HNSHA:" + aSeg.SegNo + ":" + aSeg.Version + "+(PIN/TAN)'" : aSeg.ToString();
				if (s.Length > 200)
					s = s.Substring(0, 200) + "...";
				Console.WriteLine(sDirection + " " + s.Replace('\r', ' ').Replace('\n', ' '));
			}
		}
	}
}
