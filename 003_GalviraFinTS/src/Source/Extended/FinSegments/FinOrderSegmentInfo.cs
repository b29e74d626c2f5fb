namespace Galvira.FinTS
{
	/// <summary>
	/// FinOrderSegmentInfo provides information on order
	/// and parameter segments.
	/// </summary>
	public class FinOrderSegmentInfo
	{
		/// <summary>
		/// Order segment type.
		/// </summary>
		public string OrderSegmentType;

		/// <summary>
		/// Response-parameter segment type.
		/// </summary>
		public string ParamSegmentType;

		/// <summary>
		/// Minimum version of order and response-parameter segment.
		/// </summary>
		public int SegmentVersion;

		/// <summary>
		/// Minimum FinTS version.
		/// </summary>
		public int FinTSVersion;

		/// <summary>
		/// Parameter DEG number, depending on the FinTS version.
		/// </summary>
		public int ParameterDEG;
		
		/// <summary>
		/// Creates a new info.
		/// </summary>
		/// <param name="sOrderSegmentType">Order segment type</param>
		/// <param name="sParamSegmentType">Response-parameter segment type</param>
		/// <param name="nSegmentVersion">Minimum version of order and response-parameter segment</param>
		/// <param name="nFinTSVersion">Minimum FinTS version</param>
		public FinOrderSegmentInfo(
			string sOrderSegmentType, 
			string sParamSegmentType, 
			int nSegmentVersion, 
			int nFinTSVersion)
		{
			OrderSegmentType = sOrderSegmentType;
			ParamSegmentType = sParamSegmentType;
			SegmentVersion = nSegmentVersion;
			FinTSVersion = nFinTSVersion;
			// From FinTS 300 on the parameter DEG is 5, otherwise 4. For example, 220 gives 4 and
			// 300 gives 5.
			ParameterDEG = (nFinTSVersion >= 300 ? 5 : 4);
		}

		/// <summary>
		/// Gets whether the order carries a sub-account characteristic.
		/// </summary>
		public bool WithSubAcctCharacteristic
		{
			// True from 220 upward, so 220 and 300 carry it and 210 does not.
			get { return FinTSVersion >= 220; }
		}

		/// <summary>
		/// Gets whether the order carries a security level.
		/// </summary>
		public bool WithSecurityLevel
		{
			// True only from 300 upward, so a 220 order carries a sub-account characteristic but
			// no security level.
			get { return FinTSVersion >= 300; }
		}
	}
}
