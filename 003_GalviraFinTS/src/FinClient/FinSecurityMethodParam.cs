using System;
using System.Collections;

namespace Galvira.FinTS
{
	/// <summary>
	/// This class parses the HISHV segment and determines
	/// if a desired security profile is supported.
	/// </summary>
	public class FinSecurityMethodParam
	{
		private FinSegment m_aHISHV;
		private FinSecurityProfile[] m_vProfiles;

		/// <summary>
		/// Constructs a security method parameter object for the
		/// specified HISHV segment.
		/// </summary>
		/// <param name="aHISHV">the bank parameter segment</param>
		public FinSecurityMethodParam(FinSegment aHISHV)
		{
			if (aHISHV == null)
				throw new ArgumentNullException();
			if (aHISHV.Type != "HISHV")
				throw new ArgumentException();

			m_aHISHV = aHISHV;

			// parse supported security procedures

			ArrayList	vProfiles = new ArrayList(10);
			// Elements 3 to 11 allow at most nine procedures; item 1 of each element is the code,
			// and items 2 to 10 hold up to nine versions for it.
			for (int i = 3; i <= 11; i++)	// data group 1
			{
				// stop at the first missing security procedure
				string	sCode = m_aHISHV.GetStringElement(i, 1);
				if (sCode == null)
					break;

				for (int j = 2; j <= 10; j++)	// data group 2
				{
					int nVersion = m_aHISHV.GetIntegerElement(i, j);
					// A version of 0 ends the list for this code, so version 0 is never stored and
					// IsSupported(code, 0) always returns false.
					if (nVersion == 0)
						break;

					vProfiles.Add(new FinSecurityProfile(sCode, nVersion));
				}
			}

			// One profile per code and version pair; a code without any version adds nothing.
			m_vProfiles = (FinSecurityProfile[]) vProfiles.ToArray(typeof (FinSecurityProfile));
		}

		/// <summary>
		/// The base segment object of this interface.
		/// </summary>
		public FinSegment HISHV { get { return m_aHISHV; } }

		/// <summary>
		/// Controls if mixing of security procedures is allowed.
		/// </summary>
		public bool SecurityProfilesMixingAllowed
		{
			get	{ return m_aHISHV.GetBoolElement(2, 1); }
		}

		/// <summary>
		/// Enumerates the supported security procedures.
		/// </summary>
		public FinSecurityProfile[] SecurityProfiles
		{
			// The array is copied, so callers cannot replace the stored profiles, but the profile
			// objects themselves are shared.
			get	{ return (FinSecurityProfile[]) m_vProfiles.Clone();  }
		}

		/// <summary>
		/// Determines if the specified security procedure type and version are supported.
		/// </summary>
		/// <param name="sSecurityProcCode">security procedure code: "DIG", "RDH"</param>
		/// <param name="nSecurityProcVersion">for example 11 or 30</param>
		/// <returns>true if the security procedure is supported</returns>
		public bool IsSupported(string sSecurityProcCode, int nSecurityProcVersion)
		{
			if (sSecurityProcCode == null)
				throw new System.ArgumentNullException();
			if (sSecurityProcCode.Length != 3)
				throw new System.ArgumentException();
			if (nSecurityProcVersion < 0 || nSecurityProcVersion > 999)
				throw new System.ArgumentOutOfRangeException();

			for (int i = 0; i < m_vProfiles.Length; ++i)
			{
				FinSecurityProfile aProfile = m_vProfiles[i];
				// String == is ordinal and case-sensitive, so "dig" does not match "DIG".
				if (aProfile.SecurityProcCode == sSecurityProcCode
				&& aProfile.SecurityProcVersion == nSecurityProcVersion)
				{
					return true;
				}
			}

			return false;
		}
	}
}
