using System;
using System.Collections;

namespace Galvira.SmartCard
{
	/// <summary>
	/// A BER-TLV data object (ISO 7816-4 and ISO 8825-1). A constructed object (bit 6 of the first
	/// tag byte set) holds the data objects coded in its value.
	/// </summary>
	public class CardDataObject
	{
		private int m_nTag;
		private byte[] m_vbValue;
		private CardDataObjectList m_aChildren;

		internal CardDataObject(int nTag, byte[] vbValue, CardDataObjectList aChildren)
		{
			m_nTag = nTag;
			m_vbValue = vbValue;
			m_aChildren = aChildren;
		}

		/// <summary>The tag, its bytes combined big-endian (e.g. 0x5F20).</summary>
		public int Tag
		{
			get { return m_nTag; }
		}

		/// <summary>The length of the value.</summary>
		public int Length
		{
			get { return m_vbValue.Length; }
		}

		/// <summary>The value bytes.</summary>
		public byte[] Value
		{
			get { return m_vbValue; }
		}

		/// <summary>
		/// Finds the first object with the tag inside this constructed object (depth first),
		/// <c>null</c> if there is none or the object is primitive.
		/// </summary>
		public CardDataObject Find(int nTag)
		{
			return m_aChildren == null ? null : m_aChildren.Find(nTag);
		}
	}

	/// <summary>
	/// A sequence of BER-TLV data objects.
	/// </summary>
	public class CardDataObjectList : IEnumerable
	{
		private ArrayList m_vObjects = new ArrayList();

		/// <summary>
		/// Parses the BER-TLV coded bytes and appends the objects found. Bytes 00 and FF between
		/// objects are padding and skipped.
		/// </summary>
		/// <exception cref="FormatException">The coding is broken or runs past the end.</exception>
		public void Parse(byte[] vbData)
		{
			_Parse(vbData, 0, vbData.Length);
		}

		/// <summary>
		/// Finds the first object with the tag, searching each object and then its children (depth first).
		/// </summary>
		public CardDataObject Find(int nTag)
		{
			foreach (CardDataObject aObject in m_vObjects)
			{
				if (aObject.Tag == nTag)
					return aObject;
				CardDataObject aFound = aObject.Find(nTag);
				if (aFound != null)
					return aFound;
			}
			return null;
		}

		/// <summary>
		/// Enumerates the objects on this level.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_vObjects.GetEnumerator();
		}

		private void _Parse(byte[] vbData, int nPos, int nEnd)
		{
			while (nPos < nEnd)
			{
				if (vbData[nPos] == 0x00 || vbData[nPos] == 0xFF)
				{
					nPos++;
					continue;
				}

				// tag: low 5 bits all set = more tag bytes follow while bit 8 is set
				bool fConstructed = (vbData[nPos] & 0x20) != 0;
				int nTag = vbData[nPos++];
				if ((nTag & 0x1F) == 0x1F)
				{
					do
					{
						_Check(nPos < nEnd);
						nTag = (nTag << 8) | vbData[nPos];
					}
					while ((vbData[nPos++] & 0x80) != 0);
				}

				// length: short form, or 81-84 followed by 1-4 length bytes
				_Check(nPos < nEnd);
				int nLength = vbData[nPos++];
				if (nLength > 0x80)
				{
					int nBytes = nLength & 0x7F;
					_Check(nBytes <= 3 && nPos + nBytes <= nEnd);
					nLength = 0;
					for (; nBytes > 0; nBytes--)
						nLength = (nLength << 8) | vbData[nPos++];
				}
				else
				{
					_Check(nLength != 0x80);			// indefinite length is not used on cards
				}
				_Check(nLength <= nEnd - nPos);

				byte[] vbValue = new byte[nLength];
				Buffer.BlockCopy(vbData, nPos, vbValue, 0, nLength);
				CardDataObjectList aChildren = null;
				if (fConstructed)
				{
					aChildren = new CardDataObjectList();
					aChildren._Parse(vbData, nPos, nPos + nLength);
				}
				m_vObjects.Add(new CardDataObject(nTag, vbValue, aChildren));
				nPos += nLength;
			}
		}

		private static void _Check(bool fCondition)
		{
			if (!fCondition)
				throw new FormatException("broken BER-TLV coding");
		}
	}
}
