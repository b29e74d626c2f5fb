/*
 * Holds one server entry of a banks file and turns it to and from a binary record of 16-bit words.
 * All text values are not kept in the object itself but as IDs from the string table of the owning
 * FinBanksFile, filled by AddString on set and looked up by FindString on get. Encode and Decode
 * handle the fields in the same fixed order, followed by a variable-length list of TAN procedure
 * IDs that runs to the end of the record. IsSameServerAs compares these stored IDs, not the texts.
 */
namespace Galvira.FinTS.Banks
{
	using System;

	public class FinBanksServer
	{
		private FinBanksFile m_aBanksFile;
		private ushort m_nServerID;
		private FinBanksServerFlags m_nFlags;
		private ushort m_nVersion;
		private FinBanksRdhVersionSet m_nRdhVersionSet;
		private ushort m_nTcpCommID;
		private ushort m_nHttpCommID;
		private ushort m_nUserLabelID;
		private ushort m_nCustLabelID;
		private ushort m_nAdviceID;
		private ushort m_nUseBankCodeID;
		/// <summary>
		/// Holds boxed ushort string IDs, one per TAN procedure, in the order they were set or
		/// decoded.
		/// </summary>
		private System.Collections.ArrayList m_vTanProcIDs;

		public FinBanksServer(FinBanksFile aBanksFile)
		{
			m_aBanksFile = aBanksFile;
			m_vTanProcIDs = new System.Collections.ArrayList();
		}

		public FinBanksFile BanksFile { get { return m_aBanksFile; } }
		
		internal ushort ServerID { get { return m_nServerID; } set { m_nServerID = value; } }

		public FinBanksServerFlags Flags { get { return m_nFlags; } set { m_nFlags = value; } }

		public int Version { 
			get { return m_nVersion; } 
			set {
				// Stored as a ushort but checked against 0 to 999, so 1000 throws
				// ArgumentOutOfRangeException even though it would fit the field.
				if (value < 0 || value > 999) {
					throw new ArgumentOutOfRangeException();
				}
				m_nVersion = (ushort)value; 
			} 
		}

		public FinBanksRdhVersionSet RdhVersionSet {
			get { return m_nRdhVersionSet; } 
			set { 
				// Only the low ten bits may be set, so 0x3FF passes and 0x400 throws.
				if ((int)value < 0 || (int)value > 0x3FF) {
					throw new ArgumentOutOfRangeException();
				}
				m_nRdhVersionSet = value; 
			} 
		} 
	
		public string TcpCommAddress {
			get { return m_aBanksFile.FindString(m_nTcpCommID); }
			set { m_nTcpCommID = m_aBanksFile.AddString(value); } 
		}

		public string HttpCommAddress {
			get { return m_aBanksFile.FindString(m_nHttpCommID); }
			set { m_nHttpCommID = m_aBanksFile.AddString(value); } 
		}

		public string UserLabel { 
			get { return m_aBanksFile.FindString(m_nUserLabelID); }
			set { m_nUserLabelID = m_aBanksFile.AddString(value); }
		}

		public string CustLabel { 
			get { return m_aBanksFile.FindString(m_nCustLabelID); } 
			set { m_nCustLabelID = m_aBanksFile.AddString(value); }
		}

		public string Advice { 
			get { return m_aBanksFile.FindString(m_nAdviceID); }
			set { m_nAdviceID = m_aBanksFile.AddString(value); }
		}

		public string UseBankCode { 
			get { return m_aBanksFile.FindString(m_nUseBankCodeID); }
			set { m_nUseBankCodeID = m_aBanksFile.AddString(value); }
		}

		public int TanProcCount {
			get { return m_vTanProcIDs.Count; }
		}

		/// <summary>
		/// A trailing '~' in a stored string marks a recommended procedure; this getter strips it,
		/// so "942~" comes back as "942". The setter stores strings as given, so callers mark a
		/// procedure by appending '~'.
		/// </summary>
		public string[] TanProcs {
			get { 
				string[] vsTanProcs = new string[m_vTanProcIDs.Count];
				for (int i = 0; i < m_vTanProcIDs.Count; i++) {
					string sTanProc = m_aBanksFile.FindString((ushort)m_vTanProcIDs[i]);
					vsTanProcs[i] = sTanProc.TrimEnd('~');
				}
				return vsTanProcs;
			}
			set {
				m_vTanProcIDs.Clear();
				foreach (string sTanProc in value) {
					m_vTanProcIDs.Add(m_aBanksFile.AddString(sTanProc)); 
				}
			}
		}

		public FinTanProcInfo[] TanProcInfos {
			get { 
				FinTanProcInfo[] vtTanProcInfos = new FinTanProcInfo[m_vTanProcIDs.Count];
				for (int i = 0; i < m_vTanProcIDs.Count; i++) {
					string sTanProc = m_aBanksFile.FindString((ushort)m_vTanProcIDs[i]);
					bool bRecommended = false;
					// EndsWith finds the marker, and TrimEnd removes all trailing tildes, so both
					// "942~" and "942~~" give "942" with bRecommended true.
					if (sTanProc.EndsWith("~")) {
						sTanProc = sTanProc.TrimEnd('~');
						bRecommended = true;
					}
					vtTanProcInfos[i] = new FinTanProcInfo(0, sTanProc, null, bRecommended);
				}
				return vtTanProcInfos;
			}
		}
		
		/// <summary>
		/// ServerID is left out of the comparison, so two records with different IDs but equal
		/// contents count as the same server.
		/// </summary>
		internal bool IsSameServerAs(FinBanksServer aServer) {
			return m_nFlags == aServer.m_nFlags
				&& m_nVersion == aServer.m_nVersion
				&& m_nRdhVersionSet == aServer.m_nRdhVersionSet
				&& m_nTcpCommID == aServer.m_nTcpCommID 
				&& m_nHttpCommID == aServer.m_nHttpCommID 
				&& m_nUserLabelID == aServer.m_nUserLabelID
				&& m_nCustLabelID == aServer.m_nCustLabelID
				&& m_nAdviceID == aServer.m_nAdviceID 
				&& m_nUseBankCodeID == aServer.m_nUseBankCodeID
				&& HasSameTanProcsAs(aServer);
		}

		private bool HasSameTanProcsAs(FinBanksServer aServer) {
			if (m_vTanProcIDs.Count != aServer.m_vTanProcIDs.Count) {
				return false;
			}
			for (int i = 0; i < m_vTanProcIDs.Count; i++) {
				// Order matters: the same IDs in a different order make the servers differ.
				if ((ushort)m_vTanProcIDs[i] != (ushort)aServer.m_vTanProcIDs[i]) {
					return false;
				}
			}
			return true;
		}

		internal int Encode(byte[] vbBuffer, int nOffset)
		{
			int nStartOffset = nOffset;
			// The record starts with the fixed word 0x9000; its second byte is overwritten with
			// the record size below.
			FinBanksFile.EncodeWord(0x9000, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord(m_nServerID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord((ushort)m_nFlags, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord(m_nVersion, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord((ushort)m_nRdhVersionSet, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord(m_nTcpCommID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord(m_nHttpCommID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord(m_nUserLabelID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord(m_nCustLabelID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord(m_nAdviceID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord(m_nUseBankCodeID, vbBuffer, nOffset);
			nOffset += 2;

			// With three TAN procedures the record is 11 fixed words plus 3, that is 28 bytes.
			foreach (ushort nTanProcID in m_vTanProcIDs) {
				FinBanksFile.EncodeWord(nTanProcID, vbBuffer, nOffset);
				nOffset += 2;
			}
			
			int nTotalSize = nOffset - nStartOffset;
			// The cast keeps only the low eight bits, so the size is exact only while the record
			// stays under 256 bytes, which holds for at most 116 TAN procedure IDs.
			vbBuffer[nStartOffset + 1] = (byte)nTotalSize;
			
			return nTotalSize;
		}

		internal void Decode(byte[] vbBuffer, int nStartOffset, int nEndOffset)
		{
			// Skips the two-byte header, then reads the fields in the same order Encode writes
			// them.
			nStartOffset += 2;
			m_nServerID = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nFlags = (FinBanksServerFlags)FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nVersion = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nRdhVersionSet = (FinBanksRdhVersionSet)FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nTcpCommID = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nHttpCommID = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nUserLabelID = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nCustLabelID = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nAdviceID = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nUseBankCodeID = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
			nStartOffset += 2;

			// Words are read until nEndOffset, and each one is appended without clearing the list
			// first, so decoding into a server that already has TAN procedure IDs keeps the old
			// ones ahead of the new.
			while (nStartOffset < nEndOffset) {
				ushort nTanProcID = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
				nStartOffset += 2;
				m_vTanProcIDs.Add(nTanProcID);
			}
		}
	}
}
