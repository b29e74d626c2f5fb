using System;
using System.IO;
using System.Collections;
using System.Xml;

#pragma warning disable 0618

namespace Galvira.FinTS
{
	/// <summary>
	/// High-Level FinTS-to-XML conversion expert.
	/// </summary>
	public class FinTransmogrifierRepository 
	{
		/// <summary>
		/// Maps segment tags onto transmogrifiers.
		/// </summary>
		private Hashtable m_aSegmentTagMap = new Hashtable();

		/// <summary>
		/// Maps segment IDs (segment type and version) onto transmogrifiers.
		/// </summary>
		private Hashtable m_aSegmentIDMap = new Hashtable();
		
		/// <summary>
		/// Constructs the transmogrifier object.
		/// </summary>
		public FinTransmogrifierRepository()
		{
		}

		/// <summary>
		/// Loads syntax .xml file from within the local filesystem.
		/// </summary>
		/// <param name="sFilename">The syntax .xml file name.</param>
		public void Load(string sFilename)
		{
			if(sFilename == null)
				throw new ArgumentNullException();
			XmlDocument document = new XmlDocument();
			document.Load(sFilename);
			_AddSyntaxFile(document);
		}

		/// <summary>
		/// Loads syntax .xml file from a system I/O stream.
		/// </summary>
		/// <param name="aStream">The syntax .xml file system stream.</param>
		public void Load(Stream aStream)
		{
			if(aStream == null)
				throw new ArgumentNullException();
			XmlDocument document = new XmlDocument();
			document.Load(aStream);
			_AddSyntaxFile(document);
		}

		/// <summary>
		/// Adds a syntax element to this transmogrifier and makes it ready for use.
		/// </summary>
		/// <param name="xmlSyntax">A syntax element containing segment syntax descriptions.</param>
		public void Add(XmlElement xmlSyntax)
		{
			// Hashtable.Add throws ArgumentException on a duplicate key. A second syntax element
			// with the same tag, or with the same type and version, is therefore rejected instead
			// of replacing the first.
			FinTransmogrifier tx = new FinTransmogrifier(xmlSyntax);
			string segmentID = _BuildSegmentID(tx.SegmentType, tx.SegmentVersion);
			m_aSegmentTagMap.Add(tx.SegmentTag, tx);
			m_aSegmentIDMap.Add(segmentID, tx);
		}

		/// <summary>
		/// List of installed transmogrifiers.
		/// </summary>
		public ICollection Transmogrifiers
		{
			// This returns the live value collection of the tag map, not a copy.
			get { return m_aSegmentTagMap.Values; }
		}

		/// <summary>
		/// Returns the matching <c>FinTransmogrifier</c> for a given segment type and version.
		/// </summary>
		/// <param name="sSegmentType">The <c>FinSegment</c> type identifier.</param>
		/// <param name="nSegmentVersion">The <c>FinSegment</c> version.</param>
		/// <returns></returns>
		public FinTransmogrifier FindTransmogrifier(string sSegmentType, int nSegmentVersion)
		{
			string segmentID = _BuildSegmentID(sSegmentType, nSegmentVersion);
			return (FinTransmogrifier) m_aSegmentIDMap[segmentID];
		}

		/// <summary>
		/// Returns the matching <c>FinTansmogrifier</c> for a given segment tag.
		/// </summary>
		/// <param name="sSegmentTag">The segment tag.</param>
		/// <returns></returns>
		public FinTransmogrifier FindTransmogrifier(string sSegmentTag)
		{
			return (FinTransmogrifier) m_aSegmentTagMap[sSegmentTag];
		}

		/// <summary>
		/// Searches the installed transmogrifiers for a matching request.
		/// </summary>
		/// <param name="sOrderTag">the xml-name of the order</param>
		/// <returns>a matching FinTS segment type</returns>
		public string FindSegmentType(string sOrderTag)
		{
			if(sOrderTag == null)
				throw new ArgumentNullException();

			// Appending the underscore means "Foo" matches a tag like "Foo_1_Req" but not
			// "FooBar_Req". Hashtable enumeration order is unspecified, so when several request
			// tags match, which type is returned is not fixed.
			sOrderTag += "_";

			foreach(FinTransmogrifier tx in m_aSegmentTagMap.Values)
			{
				string segmentTag = tx.SegmentTag;
				if(segmentTag.StartsWith(sOrderTag) && segmentTag.EndsWith("_Req"))
					return tx.SegmentType;
			}
			return null;
		}

		/// <summary>
		/// Transmogrifies an <c>XmlElement</c> object to the appropriate <c>FinSegment</c> object.
		/// </summary>
		/// <param name="xmlOrder">An <c>XmlElement</c> object containing a valid order.</param>
		/// <returns>The <c>FinSegment</c> representing the transmogrified order.</returns>
		public FinSegment Transmogrify(XmlElement xmlOrder)
		{
			if(xmlOrder == null)
				throw new ArgumentNullException();
			// The element name must equal a loaded segment tag exactly. An unknown name throws
			// InvalidOperationException rather than returning null.
			string tag = xmlOrder.Name;
			FinTransmogrifier tx = FindTransmogrifier(tag);
			if(tx == null)
				throw new InvalidOperationException();
			return tx.Transmogrify(xmlOrder);
		}

		/// <summary>
		/// Transmogrifies a <c>FinSegment</c> object to an .xml structure representing the respective
		/// result information of the segment.
		/// </summary>
		/// <param name="aSegment"><c>FinSegment</c> object (result segment).</param>
		/// <returns>DOM-conform <c>XmlDocument</c> representing the transmogrified segment.</returns>
		public XmlDocument Transmogrify(FinSegment aSegment)
		{
			if(aSegment == null)
				throw new ArgumentNullException();
			FinTransmogrifier tx = FindTransmogrifier(aSegment.Type, aSegment.Version);
			if(tx == null)
				throw new InvalidOperationException();
			return tx.Transmogrify(aSegment);
		}

		/// <summary>
		/// Transmogrifies a <c>FinSegment</c> object to an .xml structure representing the respective
		/// result information of the segment.
		/// </summary>
		/// <param name="aSegment"><c>FinSegment</c> object (result segment).</param>
		/// <param name="xmlParentNode">Parent node to which to add child nodes.</param>
		public void Transmogrify(FinSegment aSegment, XmlNode xmlParentNode)
		{
			if(aSegment == null || xmlParentNode == null)
				throw new ArgumentNullException();
			FinTransmogrifier tx = FindTransmogrifier(aSegment.Type, aSegment.Version);
			if(tx == null)
				throw new InvalidOperationException();
			tx.Transmogrify(aSegment, xmlParentNode);
		}

		private void _AddSyntaxFile(XmlDocument syntaxFile)
		{
			// Only element children of the root are loaded. Comments, whitespace and other node
			// types are skipped.
			foreach(XmlNode node in syntaxFile.DocumentElement.ChildNodes)
			{
				if(node is XmlElement)
					Add((XmlElement) node);
			}
		}

		private string _BuildSegmentID(string segmentType, int segmentVersion)
		{
			// The version is zero-padded to three digits, so "HKSTP" with version 3 becomes
			// "HKSTP003". Both the Add and FindTransmogrifier lookups build the key this way.
			return string.Format("{0}{1:D3}", segmentType, segmentVersion);
		}
	}
}
