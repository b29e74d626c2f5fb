using System;
using System.Xml;
using Galvira.Swift;

namespace Galvira.FinTS
{
	/// <summary>
	/// Standing order data type. FinSto.
	/// </summary>
	public class FinSto : FinRemitt
	{
		private FinStoDetails		m_aDetails;
		private FinStoInterruption	m_aInterruption;

		/// <summary>
		/// Details of the standing order.
		/// </summary>
		public FinStoDetails Details 
		{
			get {return m_aDetails;}
			set {m_aDetails = value;}
		}

		/// <summary>
		/// Standing order interruption.
		/// </summary>
		public FinStoInterruption Interruption 
		{
			get {return m_aInterruption;}
			set {m_aInterruption = value;}
		}

		/// <summary>
		/// Check the validity of the FinSto.
		/// </summary>
		/// <returns>True if valid. False if mandatory fields are empty or invalid.</returns>
		public bool Validate()
		{
			// Mandatory to have Details
			if(m_aDetails == null || !m_aDetails.Validate())
				return false;

			// If Interruption exists, it must be valid
			if(m_aInterruption != null && !m_aInterruption.Validate())
				return false;

			return true;
		}

		/// <summary>
		/// Write contents in XML.
		/// </summary>
		/// <param name="aXmlWriter">XmlWriter stream to write data in.</param>
		/// <exception cref="ArgumentNullException">aXmlWriter is null.</exception>
		public override void WriteXml(System.Xml.XmlWriter aXmlWriter)
		{
			// Validate parameters
			if(aXmlWriter == null)
				throw new ArgumentNullException();

			// Base fields come first, and ReadXml expects the same order: base, then
			// StandingOrder_Details, then Interruption.
			base.WriteXml(aXmlWriter);

			// A null Details is skipped without error, so an instance that fails Validate can
			// still be written.
			if(m_aDetails != null)
			{
				aXmlWriter.WriteStartElement("StandingOrder_Details");
				m_aDetails.WriteXml(aXmlWriter);
				aXmlWriter.WriteEndElement();
			}

			if(m_aInterruption != null)
			{
				aXmlWriter.WriteStartElement("Interruption");
				m_aInterruption.WriteXml(aXmlWriter);
				aXmlWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// Read contents in XML.
		/// </summary>
		/// <param name="aXmlReader">XmlReader stream to read data from.</param>
		/// <exception cref="ArgumentNullException">aXmlReader is null.</exception>
		public override void ReadXml(XmlReader aXmlReader)
		{
			// Validate parameters
			if(aXmlReader == null)
				throw new ArgumentNullException();

			base.ReadXml (aXmlReader);

			// Both elements are optional. When one is absent, the matching field keeps its current
			// value and is not reset to null.
			if(aXmlReader.IsStartElement("StandingOrder_Details"))
			{
				// The child reader must stop at the wrapper's end tag, or ReadEndElement throws.
				aXmlReader.ReadStartElement();
				m_aDetails = new FinStoDetails();
				m_aDetails.ReadXml(aXmlReader);
				aXmlReader.ReadEndElement();
			}

			if(aXmlReader.IsStartElement("Interruption"))
			{
				aXmlReader.ReadStartElement();
				m_aInterruption = new FinStoInterruption();
				m_aInterruption.ReadXml(aXmlReader);
				aXmlReader.ReadEndElement();
			}
		}

	}

}
