using System;
using System.Collections;
using FinSegKto = Galvira.FinTS.FinSepaAcctInfoResp;

namespace Galvira.FinTS
{
	/// <summary>
	/// <c>FinSepaAcctInfo</c> represents the order
	/// "Anfrage verfügbare SEPA-Kontoinformationen".
	/// </summary>
	public class FinSepaAcctInfo : FinOrder
	{
		private FinContact m_aContact;
		private bool m_fAllAccts;
		private FinSegKto[]	m_vSepaInfos;

		/// <summary>
		/// This constructor is internal.
		/// </summary>
		internal FinSepaAcctInfo(FinContact aContact, FinSegment aOrderSegment, bool fAllAccts)
			: base(aOrderSegment)
		{
			m_aContact = aContact;
			m_fAllAccts = fAllAccts;
		}

		/// <summary>
		/// Provides access to the result data.
		/// Each SEPA Info segment contains information about one account.
		/// </summary>
		/// <returns>account information</returns>
		public FinSepaAcctInfoResp[] SepaAcctInfos { get {return m_vSepaInfos; }}

		/// <summary>
		/// Inserts a scroll reference into the order segment
		/// for a continuation order.
		/// </summary>
		protected override bool InsertScrollRef(string sScrollRef)
		{
			// Where to put scroll reference depends on segment version
			if (OrderSegment.Version > 1)
			{
				// Returning true tells the caller that the continuation segment now carries the
				// reference.
				OrderSegment.SetStringElement(4, 1, sScrollRef);
				return true;
			}
			else
				// Version 1: no scroll ref per definition
				return false;
		}

		/// <summary>
		/// Performs segment response processing after a response message has been parsed.
		/// </summary>
		protected override void OnExecuteComplete()
		{
			ArrayList	vSepaInfos = new ArrayList();
			int			nCount = this.ResponseSegments.Count;

			for (int i = 0; i < nCount; i++)
			{
				// Every response segment is parsed as one account; segments are not filtered by
				// type.
				FinSegment	aAcctSegment = this.ResponseSegments[i];

				FinSepaAcctInfoResp	aSepaInfo = new FinSepaAcctInfoResp(aAcctSegment);
				vSepaInfos.Add(aSepaInfo);
			}

			// With no response segments this is an empty array; before execution the property is
			// null.
			m_vSepaInfos = (FinSepaAcctInfoResp[])
				vSepaInfos.ToArray(typeof(FinSepaAcctInfoResp));

			// update UPD if synchronisation was requested
			if (m_fAllAccts && m_aContact != null && m_aContact.UPD != null)
			{
				m_aContact.UPD.SetSepaAcctInfos(m_vSepaInfos);
				m_aContact.Update();
			}
		}	// OnExecuteComplete()

	}	// FinSepaAcctInfo
}	// namespace Galvira.FinTS
