/*
 * Keeps running totals for a DTA file: the amount, the record count, and the sums of account
 * numbers and bank codes, alongside a non-negative handbook version. Builders call ResetCount when
 * they write a header record and AddCount for each payment record. They then read the totals back
 * through the read-only properties to fill the closing record.
 */
namespace Galvira.FinTS
{
	using System;

	public class FinDtaBase
	{
		public enum DtausType
			{
			Null = 0,
			CustomerCredit = 1,
			CustomerDebit = 2,
			BankCredit = 3,
			BankDebit = 4
			}


		public enum DateFormat
			{
			YYMMDD = 0,
			DDMMYY = 1,
			DDMMYYYY = 2
			}

		private int	 			m_nHandbookVersion = 0;

		private decimal 		m_dTotalValue = 0;
		private long 			m_nAcctNoSum = 0;
		private long 			m_nBankCodeSum = 0;
		private int 			m_nTotalCount = 0;

		protected FinDtaBase(int nHandbookVersion)
		{
			if (nHandbookVersion < 0)
				throw new ArgumentOutOfRangeException();
			
			m_nHandbookVersion = nHandbookVersion;
		}
		
		public int HandbookVersion
		{
			get { return (m_nHandbookVersion); }
		}

		public decimal TotalValue
		{
			get { return (m_dTotalValue); }
		}

		public int TotalCount
		{
			get { return (m_nTotalCount); }
		}

		public long AcctNoSum
		{
			get { return (m_nAcctNoSum); }
		}

		public long BankCodeSum
		{
			get { return (m_nBankCodeSum); }
		}

		protected void ResetCount()
		{
			m_dTotalValue = 0;
			m_nAcctNoSum = 0;
			m_nBankCodeSum = 0;
			m_nTotalCount = 0;
			
		}

		protected void AddCount(decimal dValue, long nAcctNo, long nBankCode)
		{
			m_dTotalValue += dValue;
			m_nAcctNoSum += nAcctNo;
			m_nBankCodeSum += nBankCode;
			m_nTotalCount++;	
		}


	}
}
