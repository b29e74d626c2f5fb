// Stand-in smart cards: the persistent memory of a card, kept as "name=value" lines in a file
// named on the card program's command line (hex for byte values), read again at each power-up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Stubs.Cards
{
	/// <summary>
	/// Named values of a card, written back to the file on every change.
	/// </summary>
	public class CardState
	{
		private string m_sPath;
		private SortedDictionary<string, string> m_vValues = new SortedDictionary<string, string>();

		public CardState(string sPath)
		{
			m_sPath = sPath;
			Load();
		}

		/// <summary>
		/// Reads the file (again): the card reads its memory at power-up.
		/// </summary>
		public void Load()
		{
			m_vValues.Clear();
			if (File.Exists(m_sPath))
			{
				foreach (string sLine in File.ReadAllLines(m_sPath))
				{
					int n = sLine.IndexOf('=');
					if (n > 0)
						m_vValues[sLine.Substring(0, n)] = sLine.Substring(n + 1);
				}
			}
		}

		public bool Has(string sName)
		{
			return m_vValues.ContainsKey(sName);
		}

		public string Get(string sName)
		{
			string s;
			return m_vValues.TryGetValue(sName, out s) ? s : null;
		}

		public int GetInt(string sName)
		{
			return Int32.Parse(Get(sName));
		}

		public byte[] GetBytes(string sName)
		{
			string s = Get(sName);
			if (s == null)
				return null;
			byte[] vb = new byte[s.Length / 2];
			for (int n = 0; n < vb.Length; n++)
				vb[n] = Convert.ToByte(s.Substring(2 * n, 2), 16);
			return vb;
		}

		public void Set(string sName, string sValue)
		{
			m_vValues[sName] = sValue;
			StringBuilder aText = new StringBuilder();
			foreach (KeyValuePair<string, string> aPair in m_vValues)
				aText.Append(aPair.Key).Append('=').Append(aPair.Value).Append('\n');
			File.WriteAllText(m_sPath, aText.ToString());
		}

		public void Set(string sName, int nValue)
		{
			Set(sName, nValue.ToString());
		}

		public void Set(string sName, byte[] vbValue)
		{
			Set(sName, BitConverter.ToString(vbValue).Replace("-", ""));
		}
	}
}
