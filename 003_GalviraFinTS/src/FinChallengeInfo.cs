using System;

using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Helper class for <a href="http://www.hbci-zka.de/register/archiv/hbci_31_fv_20051213.pdf">FinTS TANMediumInfo</a>
	/// supporting <c>X_CHLGUC</c>.
	/// </summary>
	public class FinChallengeInfo
	{
		/// <summary>
		/// Plain field holder with no checks; any field may stay null or default until filled.
		/// </summary>
		public String			Challenge;
		public SwiftDate		ChallengeExpiryDate;
		public SwiftTime		ChallengeExpiryTime;
		public String			ChallengeHHDUC;
	}
}
