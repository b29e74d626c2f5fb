/*
 * Gives model classes XML persistence. A subclass writes and reads only the content inside its
 * root element, and this base class wraps that content in a document with a root tag. It routes
 * the document to files, streams, strings or an XmlDocument. The file, stream and string loaders
 * skip whitespace and resolve no external resources.
 */
using System;
using System.IO;
using System.Xml;

namespace Galvira.FinTS
{
	/// <summary>
	/// XML persistence abstraction for use in Finance Framework classes.
	/// </summary>
	public abstract class FinPersist
	{
		private string m_sXmlRootTag;

		//
		// Construction and initialization...
		//

		protected FinPersist(string sXmlRootTag)
		{
			m_sXmlRootTag = sXmlRootTag;
		}

		//
		// XML persistence abstraction...
		//

		public abstract void WriteXml(XmlWriter aXmlWriter);

		public abstract void ReadXml(XmlReader aXmlReader);
		
		//
		// Properties...
		//

		public string RootTag
		{
			get
			{
				return m_sXmlRootTag;
			}
		}

		//
		// Methods...
		//

		public void SaveAs(string sFilename)
		{
			if (sFilename == null)
				throw new ArgumentNullException();
			if (sFilename == "")
				throw new ArgumentOutOfRangeException();

			// FileMode.Create overwrites an existing file, and FileShare.None keeps others from
			// opening it while it is being written.
			using (FileStream aStream = new FileStream(sFilename, 
				FileMode.Create, FileAccess.Write, FileShare.None))
			{
				Write(aStream);
				aStream.Close();
			}
		}

		public void Load(string sFilename)
		{
			if (sFilename == null)
				throw new ArgumentNullException();
			if (sFilename == "")
				throw new ArgumentOutOfRangeException();

			// FileMode.Open requires the file to exist, and other readers may open it at the same
			// time.
			using (FileStream aStream = new FileStream(sFilename, 
				FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				Read(aStream);
				aStream.Close();
			}
		}

		public void Write(Stream aStream)
		{
			if (aStream == null)
				throw new ArgumentNullException();
			if (!aStream.CanWrite)
				throw new NotSupportedException();

			// A null encoding makes XmlTextWriter write UTF-8 without an encoding attribute; the
			// writer is only flushed, not closed, so the caller's stream stays open.
			XmlTextWriter aXmlWriter = new XmlTextWriter(aStream, null);
			WriteXmlDocument(aXmlWriter);
		}

		public void Read(Stream aStream)
		{
			if (aStream == null)
				throw new ArgumentNullException();
			if (!aStream.CanRead)
				throw new NotSupportedException();

			XmlTextReader aXmlReader = new XmlTextReader(aStream);
			aXmlReader.WhitespaceHandling = WhitespaceHandling.None;
			// Without a resolver, any DTD or external entity the document refers to is not
			// fetched.
			aXmlReader.XmlResolver = null;
			ReadXmlDocument(aXmlReader);
		}

		public string SaveXml()
		{
			return SaveXml(m_sXmlRootTag);
		}

		public string SaveXml(string sRootTag)
		{
			using (StringWriter aStringWriter = new StringWriter())
			{
				// Writing into a StringWriter makes the XML declaration name UTF-16, the encoding
				// of the string writer.
				XmlTextWriter aXmlWriter = new XmlTextWriter(aStringWriter);
				WriteXmlDocument(aXmlWriter, sRootTag);
				aXmlWriter.Flush();
				aStringWriter.Flush();

				return aStringWriter.ToString();
			}
		}

		public void LoadXml(string sXml)
		{
			if (sXml == null)
				throw new ArgumentNullException();
			
			StringReader aStringReader = new StringReader(sXml);
			XmlTextReader aXmlReader = new XmlTextReader(aStringReader);
			try
			{
				aXmlReader.WhitespaceHandling = WhitespaceHandling.None;
				aXmlReader.XmlResolver = null;
				ReadXmlDocument(aXmlReader);
			}
			finally
			{
				aXmlReader.Close();
			}
		}

		public XmlDocument ToXml(string sRootTag)
		{
			string sXml = SaveXml(sRootTag);
			XmlDocument aXmlDocument = new XmlDocument();
			// The data is serialised to a string and parsed back, so the XmlDocument is built
			// separately from this object.
			aXmlDocument.LoadXml(sXml);
			return aXmlDocument;
		}

		//
		// XML element document operations (fail without start/end element)...
		//

		public void WriteXmlDocument(XmlWriter aXmlWriter)
		{
			WriteXmlDocument(aXmlWriter, m_sXmlRootTag);
		}

		public void WriteXmlDocument(XmlWriter aXmlWriter, string sRootTag)
		{
			aXmlWriter.WriteStartDocument();
			aXmlWriter.WriteStartElement(sRootTag);

			WriteXml(aXmlWriter);

			aXmlWriter.WriteEndElement();
			aXmlWriter.WriteEndDocument();
			aXmlWriter.Flush();
		}

		public string ReadXmlDocument(XmlReader aXmlReader)
		{
			string sElement = null;

			// MoveToContent skips the declaration to reach the root element, whose local name is
			// returned without being compared to RootTag.
			aXmlReader.MoveToContent();
			sElement = aXmlReader.LocalName;
			aXmlReader.ReadStartElement();

			// ReadXml must stop at the root's end tag, because ReadEndElement expects that tag
			// next.
			ReadXml(aXmlReader);

			aXmlReader.ReadEndElement();

			return sElement;
		}	
	}
}
