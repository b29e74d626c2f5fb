using System;

using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// A TAN medium (TAN list, TAN generator, mobile phone) as listed by the bank in HITAB.
	/// </summary>
	/// <seealso cref="FinTanMediaList"/>
	public class FinTanMedia
	{
		/// <summary>TAN medium class: "L" list, "G" TAN generator, "M" mobile phone, "S" secoder.</summary>
		public string TanMediaClass
		{
			get { return m_sTanMediaClass; }
			set { m_sTanMediaClass = value; }
		}

		/// <summary>Status of the TAN medium.</summary>
		public FinTanMediaStatus TanMediaStatus
		{
			get { return m_nTanMediaStatus; }
			set { m_nTanMediaStatus = value; }
		}

		/// <summary>Card number of a TAN generator card.</summary>
		public string CardNumber
		{
			get { return m_sCardNumber; }
			set { m_sCardNumber = value; }
		}

		/// <summary>Card sequence number of a TAN generator card.</summary>
		public string CardSequenceNumber
		{
			get { return m_sCardSequenceNumber; }
			set { m_sCardSequenceNumber = value; }
		}

		/// <summary>Card type of a TAN generator card.</summary>
		public int CardType
		{
			get { return m_nCardType; }
			set { m_nCardType = value; }
		}

		/// <summary>Account the TAN medium belongs to, or null.</summary>
		public FinAcct OrderingCustAcct
		{
			get { return m_aOrderingCustAcct; }
			set { m_aOrderingCustAcct = value; }
		}

		/// <summary>Start of validity.</summary>
		public SwiftDate ValidFrom
		{
			get { return m_tValidFrom; }
			set { m_tValidFrom = value; }
		}

		/// <summary>End of validity.</summary>
		public SwiftDate ValidTo
		{
			get { return m_tValidTo; }
			set { m_tValidTo = value; }
		}

		/// <summary>Number of the TAN list.</summary>
		public string TanListNumber
		{
			get { return m_sTanListNumber; }
			set { m_sTanListNumber = value; }
		}

		/// <summary>Name of the TAN medium, as given in HKTAN.</summary>
		public string TanMediaName
		{
			get { return m_sTanMediaName; }
			set { m_sTanMediaName = value; }
		}

		/// <summary>Masked mobile phone number.</summary>
		public string MobilePhoneNumberMasked
		{
			get { return m_sMobilePhoneNumberMasked; }
			set { m_sMobilePhoneNumberMasked = value; }
		}

		/// <summary>Account charged for SMS, or null.</summary>
		public FinAcct SmsChargingAcct
		{
			get { return m_aSmsChargingAcct; }
			set { m_aSmsChargingAcct = value; }
		}

		/// <summary>Number of TANs still available on the list.</summary>
		public int AvailableTANCount
		{
			get { return m_nAvailableTANCount; }
			set { m_nAvailableTANCount = value; }
		}

		/// <summary>Date the medium was last used.</summary>
		public SwiftDate LastUseDate
		{
			get { return m_tLastUseDate; }
			set { m_tLastUseDate = value; }
		}

		/// <summary>Date the medium was activated.</summary>
		public SwiftDate ActivationDate
		{
			get { return m_tActivationDate; }
			set { m_tActivationDate = value; }
		}

		/// <summary>
		/// The medium as the selection list shows it: its name (or card or list number) and the masked phone number.
		/// </summary>
		public override string ToString()
		{
			string sName = m_sTanMediaName ?? m_sCardNumber ?? m_sTanListNumber ?? m_sTanMediaClass;
			return m_sMobilePhoneNumberMasked != null ? sName + " (" + m_sMobilePhoneNumberMasked + ")" : sName;
		}

		private string m_sTanMediaClass;
		private FinTanMediaStatus m_nTanMediaStatus;
		private string m_sCardNumber;
		private string m_sCardSequenceNumber;
		private int m_nCardType;
		private FinAcct m_aOrderingCustAcct;
		private SwiftDate m_tValidFrom;
		private SwiftDate m_tValidTo;
		private string m_sTanListNumber;
		private string m_sTanMediaName;
		private string m_sMobilePhoneNumberMasked;
		private FinAcct m_aSmsChargingAcct;
		private int m_nAvailableTANCount;
		private SwiftDate m_tLastUseDate;
		private SwiftDate m_tActivationDate;
	}
}
