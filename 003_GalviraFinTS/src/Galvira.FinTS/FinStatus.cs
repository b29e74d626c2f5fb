using System;
using System.Text;

namespace Galvira.FinTS
{
	/// <summary>
	/// Status information (warning or error) of a FinTS JobMsg or RetMsg message.
	/// </summary>
	public class FinStatus
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the FinStatus class.
		/// </summary>
		public FinStatus()
		{
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Gets or sets the strus code.
		/// The value must be in the range [0..9999].
		/// </summary>
		public int Code
		{
			get
			{
				return m_nCode;
			}
			set
			{
				// Up to four digits. ToString pads with D4, so 20 is shown as "0020".
				if (value < 0 || value > 9999)
					throw new ArgumentOutOfRangeException();
				m_nCode = value;
			}
		}

		/// <summary>
		/// Read-only. Indicates that the informational element uses a segment reference to point to a segment (if 0, no reference).
		/// </summary>
		public int DEG
		{
			get
			{
				return m_nDEG;
			}
		}

		/// <summary>
		/// Read-only. Indicates that the informational element uses a data element reference to point to a specific data element (if 0, no reference).
		/// </summary>
		public int GD
		{
			get
			{
				return m_nGD;
			}
		}

		/// <summary>
		/// Specifies a reference to a DEG in the informational element's host segment.
		/// </summary>
		/// <param name="nDE">
		/// The DEG number that must be in the range [1..999].
		/// </param>
		public void SetRef(int nDE)
		{
			// A DEG-only reference clears any GD set before.
			if (nDE <= 0 || nDE > 999)
				throw new ArgumentOutOfRangeException();
			m_nDEG = nDE;
			m_nGD = 0;
		}

		/// <summary>
		/// Specifies a reference to a DEG and GD in the informational element's host segment.
		/// </summary>
		/// <param name="nDEG">
		/// The DEG number that must be in the range [1..999].
		/// </param>
		/// <param name="nGD">
		/// The GD number that must be in the range [1..999].
		/// </param>
		public void SetRef(int nDEG, int nGD)
		{
			if (nDEG <= 0 || nDEG > 999 || nGD <= 0 || nGD > 999)
				throw new ArgumentOutOfRangeException();
			m_nDEG = nDEG;
			m_nGD = nGD;
		}

		/// <summary>
		/// Gets or sets the reference to an element in the informational element's host segment.
		/// </summary>
		public string Ref
		{
			get
			{
				// DEG 0 means no reference and gives null. Otherwise the result is "3" for a DEG
				// alone, or "3,2" with a GD.
				if (m_nDEG == 0)
					return null;
				if (m_nGD == 0)
					return m_nDEG.ToString();
				return m_nDEG.ToString() + "," + m_nGD.ToString();
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				// Seven characters is the longest valid form, "999,999".
				if (value.Length == 0 || value.Length > 7)
					throw new ArgumentOutOfRangeException();

				int nDEG = 0;
				int nGD = 0;
				bool fGDNow = false;
				// Digits before the comma build the DEG and digits after it build the GD. A
				// leading or second comma is rejected. "3," is accepted and gives GD 0, and "003"
				// gives DEG 3.
				foreach (char c in value)
				{
					if (c == ',')
					{
						if (nDEG == 0 || fGDNow)
							throw new ArgumentOutOfRangeException();
						fGDNow = true;
					}
					else if (c < '0' || c > '9')
					{
						throw new ArgumentOutOfRangeException();
					}
					else
					{
						if (fGDNow)
						{
							nGD *= 10;
							nGD += c -'0';
						}
						else
						{
							nDEG *= 10;
							nDEG += c -'0';
						}
					}
				}
				// A DEG is required. GD 0 means the reference names only a DEG.
				if (nDEG == 0 || nDEG > 999 || nGD > 999)
					throw new ArgumentOutOfRangeException();
				m_nDEG = nDEG;
				m_nGD = nGD;
			}
		}

		/// <summary>
		/// Gets or sets the status explanation text.
		/// </summary>
		public string Text
		{
			get
			{
				return m_sText;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				// Text must be 1 to 80 characters, so null or empty text cannot be stored.
				if (value.Length == 0 || value.Length > 80)
					throw new ArgumentOutOfRangeException();
				m_sText = value;
			}
		}

		/// <summary>
		/// Gets or sets an additional array of parameters that may give more descriptive values to the
		/// information code.
		/// If there are no parameters, returns null.
		/// </summary>
		public string[] Parameters
		{
			get
			{
				return m_vsParameters;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException();
				// 1 to 10 parameters of 1 to 35 characters each. An empty array is rejected, so
				// null is the only way to mean no parameters.
				if (value.Length == 0 || value.Length > 10)
					throw new ArgumentOutOfRangeException();
				foreach (string s in value)
				{
					if (s == null)
						throw new ArgumentNullException();
					if (s.Length == 0 || s.Length > 35)
						throw new ArgumentOutOfRangeException();
				}
				m_vsParameters = value;
			}
		}

		
		#endregion

		/// <summary>
		/// Get status code from Statusparameter segment.
		/// </summary>
		/// <param name="aSegment">
		/// Must be a FinSegment object that has a Statusparameter element structure.
		/// </param>
		/// <param name="nDEG">
		/// Specifies the DEG position of the requested information element structure in the message (first DEG is 1).
		/// </param>
		private void _GetStatusDEG(FinSegment aSegment, int nDEG)
		{
			// note: FinSegment indexes are one-based
			Code = aSegment.GetIntegerElement(nDEG, 1);
			// Code, Text and Ref all go through their validating setters, so segment values
			// outside their ranges throw instead of being stored.
			Text = aSegment.GetStringElement(nDEG, 3);
			string sRef = aSegment.GetStringElement(nDEG, 2);
			if (sRef != null)
				Ref = sRef;
			
			// read additional parameters
			int nParms = aSegment.MaxGD(nDEG) - 3;
			if (nParms > 0)
			{
				string[] vParms = new string[nParms];
				for (int j = 0; j < nParms; j++)
					vParms[j] = aSegment.GetStringElement(nDEG, 4 + j);

				Parameters = vParms;
			}
		}

		/// <summary>
		/// Construct a FinStatus object with code attributes from Statusparameter segment.
		/// </summary>
		/// <param name="aSegment">
		/// Must be a FinSegment object that has a Statusparameter element structure.
		/// </param>
		/// <param name="nDEG">
		/// Specifies the DEG position of the requested information element structure in the message (first DEG is 1).
		/// </param>
		/// <returns>A FinStatus instance.</returns>
		public static FinStatus GetStatusDEG(FinSegment aSegment, int nDEG)
		{
			FinStatus aStatus = new FinStatus();
			aStatus._GetStatusDEG(aSegment, nDEG);
			return aStatus;
		}

		public override string ToString()
		{
			StringBuilder aBuf = new StringBuilder(120);
			aBuf.Append(string.Format("{0:D4} {1}", m_nCode, m_sText));
			// Parentheses appear only if there is a reference or parameters. Code 3010, text "X",
			// Ref "3,2" and parameters "a", "b" give "3010 X (3,2; a; b)".
			if (m_nDEG != 0 || m_vsParameters != null)
			{
				bool fSepParms = true;
				aBuf.Append(" (");
				if (m_nDEG != 0)
				{
					aBuf.Append(Ref);
					fSepParms = false;
				}
				if (m_vsParameters != null)
				{
					foreach (string s in m_vsParameters)
					{
						if (!fSepParms)
							aBuf.Append("; ");
						aBuf.Append(s);
						fSepParms = false;
					}
				}
				aBuf.Append(")");
			}
			return aBuf.ToString();
		}

		#region private

		private int m_nCode;
		private int m_nDEG;
		private int m_nGD;
		private string m_sText;
		private string[] m_vsParameters;

		#endregion
	}
}
