namespace Galvira.SmartCard.PcSc
{
	/// <summary>
	/// Scope of a resource manager context (SCARD_SCOPE_*).
	/// </summary>
	public enum SCardContextScope
	{
		/// <summary>SCARD_SCOPE_USER: the context of the current user.</summary>
		User = 0
	}

	/// <summary>
	/// How a card is shared with other applications (SCARD_SHARE_*).
	/// </summary>
	public enum SCardAccessMode
	{
		/// <summary>SCARD_SHARE_EXCLUSIVE: no other application may connect.</summary>
		Exclusive = 1
	}

	/// <summary>
	/// Transmission protocols accepted when connecting (SCARD_PROTOCOL_*).
	/// </summary>
	public enum SCardProtocolIdentifiers
	{
		/// <summary>T=0 or T=1, whichever the card offers.</summary>
		T0orT1 = 3
	}

	/// <summary>
	/// What to do with the card on disconnect or reconnect (SCARD_*_CARD).
	/// </summary>
	public enum SCardDisposition
	{
		/// <summary>SCARD_RESET_CARD: warm reset.</summary>
		Reset = 1,
		/// <summary>SCARD_UNPOWER_CARD: power the card off.</summary>
		Unpower = 2,
		/// <summary>SCARD_EJECT_CARD: eject the card if the reader can.</summary>
		Eject = 3
	}
}
