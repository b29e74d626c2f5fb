/*
 * Tests run FinDialog and FinService against LoopbackBank, an in-memory IFinCommService that turns
 * each request into bytes and reads it back. It decrypts the request if needed, records its
 * segments and builds a reply: HIRMG first, then canned segments for each order segment. The tests
 * inspect the recorded requests and the contact, dialog or order state afterwards. Both statement
 * tests run a sync dialog and end it, then open a standard dialog on the same contact and bank. So
 * the standard dialog starts with the system ID and the BPD, including HIKAZS, from the sync
 * reply.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

using Galvira.FinTS;
using Galvira.Swift;
using Xunit;

namespace FinTS.Tests.Core
{
	/// <summary>
	/// Runs PIN/TAN dialogs through FinDialog and FinService against an in-process
	/// bank that answers each request message; every message travels as bytes.
	/// </summary>
	public class FinDialogOrderTests
	{
		/// <summary>
		/// Shared by the contact, the HIBPA reply and the check of HKKAZ element 2,4.
		/// </summary>
		const string BankCode = "12345678";
		const string AcctNo = "1234567890";
		const string Pin = "12345";

		/// <summary>
		/// Answers requests like a FinTS server: one reply segment per order
		/// segment, referring to it by its segment number.
		/// </summary>
		class LoopbackBank : IFinCommService
		{
			/// <summary>
			/// One entry per SendReceive call, in call order, so tests find a message by its
			/// position.
			/// </summary>
			public ArrayList Requests = new ArrayList();	// FinSegment[] per message, without envelope
			/// <summary>
			/// Set only for encrypted requests; it is parsed before Decrypt replaces the buffers.
			/// </summary>
			public FinSegment LastHNVSK;
			public bool ScrollOnce = true;

			FinCommServiceState m_nState = FinCommServiceState.Disconnected;
			/// <summary>
			/// Counts scroll replies given; because it is never reset, at most one HKKAZ per bank
			/// instance is answered with 3040.
			/// </summary>
			int m_nScrollRounds;

			public FinCommServiceState State { get { return m_nState; } }
			public string CommAddress { get { return "loopback"; } }
			public string CommAddressSuffix { get { return null; } }

			/// <summary>
			/// Address, suffix and filter are ignored; only the state changes.
			/// </summary>
			public void Connect(string sCommAddress, string sCommAddressSuffix, IFinFilter aFilter)
			{
				m_nState = FinCommServiceState.Connected;
			}

			public void Disconnect()
			{
				m_nState = FinCommServiceState.Disconnected;
			}

			public FinMessageBuffer SendReceive(FinMessageBuffer aReqBuf, int nTimeout)
			{
				// Writing the request out and reading it back makes each test exercise the byte
				// form rather than the in-memory buffer.
				MemoryStream aReqStm = new MemoryStream();
				aReqBuf.Write(aReqStm);
				aReqStm.Position = 0;
				FinMessageBuffer aReq = FinMessageBuffer.Read(aReqStm);
				if (aReq.Encrypted)
				{
					LastHNVSK = new FinSegment();
					LastHNVSK.ParseBytes(aReq.FirstBuffer);
					// After this, Buffers yields the signed segments, HNSHK to HNSHA, which the
					// tests expect.
					aReq.Decrypt(null, null);
				}

				ArrayList vReqSegs = new ArrayList();
				foreach (FinSegmentBuffer aBuf in aReq.Buffers)
				{
					FinSegment aSeg = new FinSegment();
					aSeg.ParseBytes(aBuf);
					vReqSegs.Add(aSeg);
				}
				Requests.Add((FinSegment[])vReqSegs.ToArray(typeof(FinSegment)));

				ArrayList vResp = new ArrayList();
				// HIRMG leads, so it is numbered 2 and the segment answers follow it.
				vResp.Add(_Seg("HIRMG:2:2+0010::Nachricht entgegengenommen'"));
				foreach (FinSegment aSeg in vReqSegs)
					_Answer(aSeg, vResp);

				// A dialog ID of "0" marks a new dialog; the bank hands out DLG-4711, which the
				// sync test expects FinDialog to keep.
				string sDialogID = (aReq.DialogID == "0") ? "DLG-4711" : aReq.DialogID;
				// The last argument counts the reply segments plus header and trailer; for
				// example, sync gives HIRMG plus 6 answers, so 9.
				FinMessageBuffer aResp = new FinMessageBuffer(300, sDialogID, aReq.MsgNo, 0, vResp.Count + 2);
				int nSegNo = 2;
				foreach (FinSegment aSeg in vResp)
				{
					// Reply segments are built with number 0; only their reference element carries
					// the request's number.
					aSeg.SegNo = nSegNo++;
					aResp.Add(aSeg.GenerateBytes());
				}

				MemoryStream aRespStm = new MemoryStream();
				aResp.Write(aRespStm);
				aRespStm.Position = 0;
				// After HKEND the bank reports Disconnected, as a server closing the dialog would.
				if (_Type(vReqSegs, "HKEND"))
					m_nState = FinCommServiceState.Disconnected;
				return FinMessageBuffer.Read(aRespStm);
			}

			void _Answer(FinSegment aSeg, ArrayList vResp)
			{
				// Written as the fourth header element of each reply segment, so the client can
				// tie the answer to its order.
				int nRef = aSeg.SegNo;
				switch (aSeg.Type)
				{
					case "HKIDN":
						vResp.Add(_Seg("HIRMS:0:2:" + nRef + "+0020::Kunde identifiziert'"));
						break;
					case "HKVVB":
						vResp.Add(_Seg("HIRMS:0:2:" + nRef + "+0020::Informationen aktuell'"));
						vResp.Add(_Seg("HIBPA:0:3:" + nRef + "+7+280:" + BankCode + "+Loopback Bank+1+1+300+0'"));
						vResp.Add(_Seg("HIKAZS:0:6:" + nRef + "+1+1+0+90:J:N'"));
						break;
					case "HKSYN":
						vResp.Add(_Seg("HISYN:0:4:" + nRef + "+SYS-0815'"));
						vResp.Add(_Seg("HIRMS:0:2:" + nRef + "+0020::Synchronisiert'"));
						break;
					case "HKKAZ":
						// First HKKAZ with ScrollOnce: part A1 plus 3040 with parameter SCROLL?:1,
						// where ? escapes the colon to give "SCROLL:1". Every later HKKAZ gets
						// part B2 with 0020 and 3076.
						bool fScroll = ScrollOnce && m_nScrollRounds == 0;
						if (fScroll)
						{
							m_nScrollRounds++;
							// The binary length 6 matches the six bytes of ":20:A1".
							vResp.Add(_Seg("HIKAZ:0:6:" + nRef + "+@6@:20:A1'"));
							vResp.Add(_Seg("HIRMS:0:2:" + nRef + "+3040::Es liegen weitere Daten vor:SCROLL?:1'"));
						}
						else
						{
							vResp.Add(_Seg("HIKAZ:0:6:" + nRef + "+@6@:20:B2'"));
							vResp.Add(_Seg("HIRMS:0:2:" + nRef + "+0020::Auftrag ausgeführt+3076::Keine starke Authentifizierung'"));
						}
						break;
					case "HKEND":
						vResp.Add(_Seg("HIRMS:0:2:" + nRef + "+0100::Dialog beendet'"));
						break;
				}
			}

			static bool _Type(ArrayList vSegs, string sType)
			{
				foreach (FinSegment aSeg in vSegs)
					if (aSeg.Type == sType)
						return true;
				return false;
			}
		}

		/// <summary>
		/// Code page 1252 carries the umlauts of the status texts as single bytes.
		/// </summary>
		static FinSegment _Seg(string s)
		{
			byte[] vb = Encoding.GetEncoding(1252).GetBytes(s);
			FinSegment aSeg = new FinSegment();
			aSeg.ParseBytes(vb, 0, vb.Length);
			return aSeg;
		}

		static FinSegment _Find(FinSegment[] vSegs, string sType)
		{
			foreach (FinSegment aSeg in vSegs)
				if (aSeg.Type == sType)
					return aSeg;
			return null;
		}

		static FinContact _NewContact()
		{
			// The address is never contacted; every test hands LoopbackBank to FinDialog, and its
			// Connect ignores the address.
			return new FinContact("http://127.0.0.1:1/fints", 300, null, BankCode, "user1");
		}

		/// <summary>
		/// The synchronisation dialog sends HKIDN, HKVVB and HKSYN in one signed
		/// message and stores the system ID, the BPD and the dialog ID from the reply.
		/// </summary>
		[Fact]
		public void SyncDialogStoresSystemIDAndBankParameters()
		{
			LoopbackBank aBank = new LoopbackBank();
			FinContact aContact = _NewContact();
			FinDialog aDialog = new FinDialog(aContact, aBank, null);

			FinMessage aMsg = aDialog.InitDialog(FinDialogType.SyncCustSysID, null, Pin, null);

			Assert.Equal(FinMessageResult.Success, aMsg.EvaluateMessageResult());
			Assert.Equal("SYS-0815", aContact.CustSysID);
			Assert.NotNull(aContact.BPD);
			Assert.Equal("Loopback Bank", aContact.BPD.BankName);
			Assert.Equal("DLG-4711", aDialog.DialogID);

			FinSegment[] vReq = (FinSegment[])aBank.Requests[0];
			string[] vsTypes = Array.ConvertAll(vReq, s => s.Type);
			Assert.Equal(new string[] { "HNSHK", "HKIDN", "HKVVB", "HKSYN", "HNSHA" }, vsTypes);
			// Numbering starts at 2 because the recorded array leaves out the envelope.
			Assert.Equal(new int[] { 2, 3, 4, 5, 6 }, Array.ConvertAll(vReq, s => s.SegNo));
			Assert.Equal(Pin, _Find(vReq, "HNSHA").GetStringElement(4, 1));
		}

		/// <summary>
		/// PIN/TAN signs and encrypts with the dummy algorithms of the security
		/// profile: hash 999 and signature 6:10:16 in HNSHK, cipher 2:2:13 in HNVSK.
		/// </summary>
		[Fact]
		public void PinTanSignatureHeaderCarriesProfileAlgorithms()
		{
			LoopbackBank aBank = new LoopbackBank();
			FinDialog aDialog = new FinDialog(_NewContact(), aBank, null);

			aDialog.InitDialog(FinDialogType.SyncCustSysID, null, Pin, null);

			FinSegment aHNSHK = _Find((FinSegment[])aBank.Requests[0], "HNSHK");
			Assert.Equal("PIN", aHNSHK.GetStringElement(2, 1));
			// 999 is the dummy hash; 10 and 16 are the signature algorithm and mode from element
			// 11.
			Assert.Equal("999", aHNSHK.GetStringElement(10, 2));
			Assert.Equal("10", aHNSHK.GetStringElement(11, 2));
			Assert.Equal("16", aHNSHK.GetStringElement(11, 3));
			// These fields come from the kept HNVSK, since the recorded array has no encryption
			// header.
			Assert.Equal("998", aBank.LastHNVSK.GetStringElement(3, 1));
			Assert.Equal("2", aBank.LastHNVSK.GetStringElement(7, 2));
			Assert.Equal("13", aBank.LastHNVSK.GetStringElement(7, 3));
		}

		/// <summary>
		/// A statement download answered with 3040 is sent again with the scroll
		/// reference; the booked data of both replies are joined, and the status
		/// codes of the last reply are found in the message.
		/// </summary>
		[Fact]
		public void StatementScrollsWithReferenceOfStatus3040()
		{
			LoopbackBank aBank = new LoopbackBank();
			FinContact aContact = _NewContact();
			FinDialog aSync = new FinDialog(aContact, aBank, null);
			aSync.InitDialog(FinDialogType.SyncCustSysID, null, Pin, null);
			// The sync dialog is ended before the standard one opens; both use the same contact,
			// which now holds the system ID.
			aSync.TermDialog();

			FinDialog aDialog = new FinDialog(aContact, aBank, null);
			aDialog.InitDialog(FinDialogType.Standard, null, Pin, null);
			// Counts the dialog messages so far, so the statement messages are found by offset.
			int nFirst = aBank.Requests.Count;

			FinService aService = new FinService(aDialog, null, AcctNo, "EUR");
			FinAcctMvmtsSpecifiedPeriod aOrder = aService.DownloadStatement(SwiftDate.NullDate);

			Assert.NotNull(aOrder);
			Assert.True(aOrder.Executed);
			Assert.Equal(":20:A1:20:B2", Encoding.ASCII.GetString(aOrder.BookedTransBuffer.ToArray()));

			// Exactly two: the first order and its repeat with the scroll reference.
			Assert.Equal(nFirst + 2, aBank.Requests.Count);
			FinSegment aFirst = _Find((FinSegment[])aBank.Requests[nFirst], "HKKAZ");
			FinSegment aSecond = _Find((FinSegment[])aBank.Requests[nFirst + 1], "HKKAZ");
			Assert.Null(aFirst.GetStringElement(7, 1));
			Assert.Equal("SCROLL:1", aSecond.GetStringElement(7, 1));
			Assert.Equal(BankCode, aSecond.GetStringElement(2, 4));

			Assert.NotNull(aService.LastMessage.FindStatusCode(3076, false, true));
			// The 3040 came only in the earlier reply, so searching the last message must not find
			// it; 10 comes from its HIRMG.
			Assert.Null(aService.LastMessage.FindStatusCode(3040, false, true));
			Assert.Equal(10, aService.LastMessage.FindStatusCode(10, false, false).Code);
			Assert.Contains("Keine starke Authentifizierung", aService.Docket);
		}

		/// <summary>
		/// Without 3040 the order is sent once.
		/// </summary>
		[Fact]
		public void StatementWithoutScrollIsSentOnce()
		{
			LoopbackBank aBank = new LoopbackBank();
			// Without the scroll reply, the first HKKAZ gets B2 and the final codes at once.
			aBank.ScrollOnce = false;
			FinContact aContact = _NewContact();
			FinDialog aSync = new FinDialog(aContact, aBank, null);
			aSync.InitDialog(FinDialogType.SyncCustSysID, null, Pin, null);
			aSync.TermDialog();
			FinDialog aDialog = new FinDialog(aContact, aBank, null);
			aDialog.InitDialog(FinDialogType.Standard, null, Pin, null);
			int nFirst = aBank.Requests.Count;

			FinAcctMvmtsSpecifiedPeriod aOrder = new FinService(aDialog, null, AcctNo, "EUR").DownloadStatement(SwiftDate.NullDate);

			Assert.Equal(nFirst + 1, aBank.Requests.Count);
			Assert.Equal(":20:B2", Encoding.ASCII.GetString(aOrder.BookedTransBuffer.ToArray()));
		}
	}
}
