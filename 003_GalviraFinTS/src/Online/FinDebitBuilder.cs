using System;

using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Class that constructs a debit order in compliance with the FinTS standard.
	/// </summary>
	public class FinDebitBuilder : FinOrderBuilder
	{
	#region Private enumerations

		private enum FinDebitSegmentType
		{
			None = 0,
			HKLAS = 1,
			HKSLA = 2,
		} 
	#endregion

	#region Private fields

		private FinSingDirDebBuilder m_aHKLASBuilder = null;
		private FinMultDirDebBuilder m_aHKSLABuilder = null;

		/// <summary>
		/// Stays None when the server supports neither segment. Build then throws
		/// InvalidOperationException.
		/// </summary>
		private FinDebitSegmentType m_nSegmentType = FinDebitSegmentType.None;
	#endregion

	#region Public methods
		
		/// <summary>
		/// Use this method to construct a debit order segment (of HKLAS or HKSLA segment type) from the specified remittance instruction.
		/// </summary>
		/// <param name="aRemitt">A remittance object with the instruction for the debit order. Cannot be null.</param>
		/// <returns>An object representing the debit order.</returns>
		public FinOrder Build(FinRemitt aRemitt)
		{
			if (aRemitt == null)
			{
				throw new ArgumentNullException();
			}

			FinOrder aOrder = null;

			switch (m_nSegmentType)
			{
				case FinDebitSegmentType.None:
				{
                    throw new InvalidOperationException();
				}

				case FinDebitSegmentType.HKLAS:
				{
					// Only the builder chosen in the constructor is used.
					aOrder = m_aHKLASBuilder.Build(aRemitt);
					break;
				}

				case FinDebitSegmentType.HKSLA:
				{
					aOrder = m_aHKSLABuilder.Build(aRemitt);
					break;
				}
			}

			return aOrder;
		}

	#endregion

	#region Public constructors

		/// <summary>
		/// Constructs a debit order builder for the given contact.
		/// </summary>
		/// <param name="aContact">The FinContact to which this order builder applies.</param>
		public FinDebitBuilder(FinContact aContact) 
			: base(aContact, FinAcctTypeClass.Giro)
		{
			m_aHKLASBuilder = new FinSingDirDebBuilder(aContact);
			m_aHKSLABuilder = new FinMultDirDebBuilder(aContact);

			//
			// Pick the first one that the server supports..
			//
			if (m_aHKLASBuilder.IsSupported)
			{
				m_nSegmentType = FinDebitSegmentType.HKLAS;
				Init(m_aHKLASBuilder.OrderSegmentInfo, 
					 m_aHKLASBuilder.BankParamSegment);
			}
			else if (m_aHKSLABuilder.IsSupported)
			{
				m_nSegmentType = FinDebitSegmentType.HKSLA;
				Init(m_aHKSLABuilder.OrderSegmentInfo, 
					 m_aHKSLABuilder.BankParamSegment);
			}
		}
	#endregion

	#region Public properties
	
		/// <summary>
		/// This property evaluates to the server-specified maximum number of text lines in the Verwendungszweck field
		/// of the debit order segment.
		/// </summary>
		public int MaxNoPaymtPurposeLines
		{
			get
			{
				switch (m_nSegmentType)
				{
					case FinDebitSegmentType.None:
					{
						return 0;
					}

					case FinDebitSegmentType.HKLAS:
					{
						return m_aHKLASBuilder.MaxNoPaymtPurposeLines;
					}

					case FinDebitSegmentType.HKSLA:
					{
						// HKSLA reports a fixed 14 lines rather than a value from the server.
						return 14;
					}

					default:
						return 0;
				}
			}
		}
	#endregion
	}
}
