using System;
using System.Collections;
using System.Xml;

namespace Galvira.FinTS
{
	/// <summary>
	/// Erzeugt Aufträge aus XML-Auftragsbeschreibungen.
	/// </summary>
	public class FinXmlOrderBuilder
	{
		/// <summary>
		/// Konstruktor: Erzeugt einen neuen FinXmlOrderBuilder.
		/// </summary>
		/// <param name="aContact">Der Kontakt, für den die Aufträge erzeugt werden.</param>
		/// <param name="aTransmogrifierRepository">Die zu verwendende Transmogrifier-Repository.</param>
		public FinXmlOrderBuilder(FinContact aContact, FinTransmogrifierRepository aTransmogrifierRepository)
		{
			if (aContact == null || aTransmogrifierRepository == null)
			{
				throw new ArgumentNullException();
			}
			m_aContact = aContact;
			m_aTransmogrifierRepository = aTransmogrifierRepository;
		}

		/// <summary>
		/// Erzeugt einen neuen Auftrag, dessen Beschreibung als XML-Transmogrification in xmlOrder angegeben wird.
		/// </summary>
		/// <param name="xmlOrder">Das Auftragsdatum als XML-Transmogrification.</param>
		/// <returns>Der erzeugte Auftrag.</returns>
		public FinXmlOrder Build(XmlElement xmlOrder)
		{
			if (xmlOrder == null)
			{
				throw new ArgumentNullException();
			}
			string sOrderName = xmlOrder.Name;

			FinTransmogrifier aOrderTransmogrifier = null;
			FinTransmogrifier aResponseTransmogrifier = null;
			// Names ending in "_Req" must match a transmogrifier exactly. Any other name is taken
			// as an order tag and resolved to the highest version the BPD supports.
			if (sOrderName.EndsWith("_Req"))
			{
				// Suche den Transmogrifier für den Auftrag
				aOrderTransmogrifier = m_aTransmogrifierRepository.FindTransmogrifier(sOrderName);
				if (aOrderTransmogrifier == null)
				{
					throw new InvalidOperationException();
				}
			}
			else
			{
				// Verwende den Transmogrifier mit der höchsten Versionsnummer
				aOrderTransmogrifier = _GetTransmogrifier(sOrderName);
				if (aOrderTransmogrifier == null)
				{
					throw new InvalidOperationException();
				}
			}

			// Suche den Tranmogrifier für den Antwortsatz
			string sOrderTag = aOrderTransmogrifier.SegmentTag;
			// Replaces the last four characters ("_Req") with "_Resp": "HKKAZ_v5_Req" becomes
			// "HKKAZ_v5_Resp". This holds on both paths because _GetTransmogrifier returns only
			// tags ending in "_Req".
			string sResponseTag = sOrderTag.Substring(0, sOrderTag.Length-4) + "_Resp";
			// A missing response transmogrifier is not an error here; null is passed on to
			// FinXmlOrder.
			aResponseTransmogrifier = m_aTransmogrifierRepository.FindTransmogrifier(sResponseTag);

			FinXmlOrder aXmlOrder = new FinXmlOrder(xmlOrder, aOrderTransmogrifier, aResponseTransmogrifier);
			return aXmlOrder;
		}

		/// <summary>
		/// Erzeugt einen neuen Auftrag, dessen Beschreibung als XML-Transmogrification in xmlOrder angegeben wird.
		/// </summary>
		/// <param name="xmlOrder">Das Auftragsdatum als XML-Transmogrification.</param>
		/// <param name="sResponseTag">Das Segment-Tag für die Antwort.</param>
		/// <returns>Der erzeugte Auftrag.</returns>
		public FinXmlOrder Build(XmlElement xmlOrder, string sResponseTag)
		{
			if (xmlOrder == null)
			{
				throw new ArgumentNullException();
			}
			string sOrderName = xmlOrder.Name;

			FinTransmogrifier aOrderTransmogrifier = null;
			FinTransmogrifier aResponseTransmogrifier = null;

			aOrderTransmogrifier = m_aTransmogrifierRepository.FindTransmogrifier(sOrderName);
			if (aOrderTransmogrifier == null)
			{
				throw new InvalidOperationException();
			}
			// A null sResponseTag means no response transmogrifier; a tag that is given must be
			// found.
			if (sResponseTag != null)
			{
				aResponseTransmogrifier = m_aTransmogrifierRepository.FindTransmogrifier(sResponseTag);
				if (aResponseTransmogrifier == null)
				{
					throw new InvalidOperationException();
				}
			}
			return new FinXmlOrder(xmlOrder, aOrderTransmogrifier, aResponseTransmogrifier);
		}

		/// <summary>
		/// Die vom Server heruntergeladenen Informationen über die Bank als XMLDocument.
		/// </summary>
		/// <value>Ein neues XmlDocument mit den in die XML-Transmogrification übersetzten Instituts-Parametern.</value>
		public XmlDocument BankParamDataXml
		{
			get
			{
				// Built once from the BPD and cached; later calls return the same document.
				if (m_xmlBankParamData == null)
				{
					m_xmlBankParamData = _TransmogrifyBPD(m_aContact.BPD, m_aTransmogrifierRepository);
				}
				return m_xmlBankParamData;
			}
		}

		/// <summary>
		/// Prüft, ob der angegebene Auftrag vom Instituts-Server unterstützt wird.
		/// </summary>
		/// <param name="sOrderTag">Auftrags-Tag, z.B. HKxxx; darf nicht null sein.</param>
		public bool OrderSupported(string sOrderTag)
		{
			if (sOrderTag == null)
			{
				throw new ArgumentNullException();
			}

			FinTransmogrifier aTransmogrifier = _GetTransmogrifier(sOrderTag);
			return aTransmogrifier != null;
		}

		/// <summary>
		/// Gibt an, ob eine TAN-Sicherung für den angegebenen Auftrag unterstützt wird.
		/// Die Implementierung geht davon aus, daß die Bankparameter bereits geladen sind.
		/// </summary>
		/// <param name="sOrderTag">Auftrags-Tag, z.B. HKxxx; darf nicht null sein.</param>
		public bool TanSecuritySupported(string sOrderTag)
		{
			if (sOrderTag == null)
			{
				throw new ArgumentNullException();
			}

			FinTransmogrifier aTransmogrifier = _GetTransmogrifier(sOrderTag);
			if (aTransmogrifier == null)
			{
				throw new InvalidOperationException();
			}
			int nParamCode = m_aContact.BPD.TanRequired(aTransmogrifier.SegmentType);
			// A code of zero or more means TAN is supported; TanRequired checks for more than
			// zero, so zero means supported but not required.
			return nParamCode >= 0;
		}

		/// <summary>
		/// Gibt an, ob eine TAN-Sicherung für den angegebenen Auftrag erforderlich ist.
		/// Die Implementierung geht davon aus, daß die Bankparameter bereits geladen sind.
		/// </summary>
		/// <param name="sOrderTag">Auftrags-Tag, z.B. HKxxx; darf nicht null sein.</param>
		public bool TanRequired(string sOrderTag)
		{
			if (sOrderTag == null)
			{
				throw new ArgumentNullException();
			}

			FinTransmogrifier aTransmogrifier = _GetTransmogrifier(sOrderTag);
			if (aTransmogrifier == null)
			{
				throw new InvalidOperationException();
			}
			int nParamCode = m_aContact.BPD.TanRequired(aTransmogrifier.SegmentType);
			return nParamCode > 0;
		}

		/// <summary>
		/// Liest einen Parameter aus den BPD.
		/// </summary>
		/// <param name="sOrderTag">Auftrags-Tag, z.B. HKxxx; darf nicht null sein.</param>
		/// <param name="sParameterTag">Parameter-Tag, z.B. 'MaxTextLength'.</param>
		public string GetOrderParameter(string sOrderTag, string sParameterTag)
		{
			if (sOrderTag == null || sParameterTag == null)
			{
				throw new ArgumentNullException();
			}
			if (m_xmlBankParamData == null)
			{
				m_xmlBankParamData = _TransmogrifyBPD(m_aContact.BPD, m_aTransmogrifierRepository);
			}
			string sOrderPrefix = sOrderTag + "_";
			// The first child whose name starts with "<sOrderTag>_" and whose last child is a
			// "_Param" element holding sParameterTag wins; null if none matches.
			foreach (XmlNode aNode in m_xmlBankParamData.DocumentElement.ChildNodes)
			{
				if (aNode.LocalName.StartsWith(sOrderPrefix))
				{
					XmlElement xmlSegmentParams = aNode.LastChild as XmlElement;
					if (xmlSegmentParams != null && xmlSegmentParams.Name.EndsWith("_Param"))
					{
						XmlElement xmlParameter = xmlSegmentParams[sParameterTag];
						if (xmlParameter != null)
						{
							return xmlParameter.InnerText;
						}
					}
				}
			}
			return null;
		}


		static XmlDocument _TransmogrifyBPD(FinBankParamData aBankData, FinTransmogrifierRepository aTransmogrifierRepository)
		{
			XmlDocument xmlDocument = new XmlDocument();
			XmlElement xmlTransmogrification = xmlDocument.CreateElement("BankParamData");
			xmlDocument.AppendChild(xmlTransmogrification);

			// Übersetze HIBPA-Segment
			FinSegment aSegment = aBankData.HIBPA;
			int nHibpaVersion = aSegment.Version;
			// HIBPA is translated by the two built-in transmogrifiers, so only versions 2 and 3
			// work; any other version stops the whole translation.
			switch (nHibpaVersion)
			{
			case 2:
				g_aHibpa2Transmogrifier.Transmogrify(aSegment, xmlTransmogrification);
				break;
			case 3:
				g_aHibpa3Transmogrifier.Transmogrify(aSegment, xmlTransmogrification);
				break;
			default:
				throw new NotSupportedException("HIBPA version not supported!");
			}
			FinTransmogrifier aTransmogrifier;
			foreach (FinSegment aSeg in aBankData)
			{
				// HIBPA is skipped here because it was already translated above. Segments with no
				// matching transmogrifier are left out of the document.
				if (aSeg.Type != "HIBPA")
				{
					aTransmogrifier = aTransmogrifierRepository.FindTransmogrifier(aSeg.Type, aSeg.Version);
					if (aTransmogrifier != null)
					{
						aTransmogrifier.Transmogrify(aSeg, xmlTransmogrification);
						aTransmogrifier = null;
					}
				}
			}
			return xmlDocument;
		}

		FinTransmogrifier _GetTransmogrifier(string sOrderTag)
		{
			FinTransmogrifier aTransmogrifier = null;
			// The lock guards both reading and filling the cache.
			lock (m_aOrderTagMap)
			{
				aTransmogrifier = (FinTransmogrifier)m_aOrderTagMap[sOrderTag];
				// Only successful lookups are cached, so an unsupported tag is searched again on
				// every call.
				if (aTransmogrifier == null)
				{
					// Suche nach Transmogrifier der mit "<sOrderTag>_" beginnt und mit "_Req" endet.
					// Nur Transmogrifier berücksichtigen, deren Parametersegment in den BPD enthalten ist.
					string sOrderPrefix = sOrderTag + "_";
					foreach (FinTransmogrifier aTrans in m_aTransmogrifierRepository.Transmogrifiers)
					{
						if (aTrans.SegmentTag.StartsWith(sOrderPrefix) && aTrans.SegmentTag.EndsWith("_Req"))
						{
							// Z.B. überstzungsmuster HKKAZ_v5, segment tag HIKAZS
							string sSegmentType = aTrans.SegmentType;
							// Derives the parameter-segment tag from the order type: "HKKAZ" gives
							// "HIKAZS". The type must have at least five characters.
							string sSegmentTag = sSegmentType.Substring(0,1) + "I" + sSegmentType.Substring(2,3) + "S";
							FinSegment aSegment = m_aContact.BPD.FindParameterSegment(sSegmentTag, aTrans.SegmentVersion);
							if (aSegment != null && aSegment.Version == aTrans.SegmentVersion)
							{
								// Among candidates whose exact version is in the BPD, the highest
								// segment version wins.
								if (aTransmogrifier == null || aTrans.SegmentVersion > aTransmogrifier.SegmentVersion)
								{
									// Verwende Transmogrifier mit höherer Satzversion als den bisher gefundenen
									aTransmogrifier = aTrans;
								}
							}
						}
					}
					if (aTransmogrifier != null)
					{
						// Eintrag in Cache
						m_aOrderTagMap[sOrderTag] = aTransmogrifier;
					}
				}
			}
			return aTransmogrifier;
		}

		private static FinTransmogrifier g_aHibpa2Transmogrifier = new FinTransmogrifier("<seg t=\"GenericBankParam\" s=\"HIBPA\" v=\"2\"><de t=\"BpdVersion\" f=\"num\" b=\"3\" /><deg t=\"BankID\"><de t=\"CountryCode\" f=\"code\" a=\"3\" b=\"3\" /><de t=\"BankCode\" m=\"0\" f=\"an\" b=\"30\" /></deg><de t=\"BankName\" f=\"an\" b=\"60\" /><de t=\"MaxNoOrderTypes\" f=\"num\" b=\"3\" /><deg t=\"SupportedLanguages\"><de t=\"SupportedLang\" f=\"num\" b=\"3\" n=\"9\" /></deg><deg t=\"SupportedVersions\"><de t=\"Version\" f=\"num\" b=\"3\" n=\"9\" /></deg><de t=\"MaxMsgSize\" m=\"0\" f=\"num\" b=\"4\" /></seg>");

		/// <summary>
		/// Same layout as version 2 plus MinTimeout and MaxTimeout at the end.
		/// </summary>
		private static FinTransmogrifier g_aHibpa3Transmogrifier = new FinTransmogrifier("<seg t=\"GenericBankParam\" s=\"HIBPA\" v=\"3\"><de t=\"BpdVersion\" f=\"num\" b=\"3\" /><deg t=\"BankID\"><de t=\"CountryCode\" f=\"code\" a=\"3\" b=\"3\" /><de t=\"BankCode\" m=\"0\" f=\"an\" b=\"30\" /></deg><de t=\"BankName\" f=\"an\" b=\"60\" /><de t=\"MaxNoOrderTypes\" f=\"num\" b=\"3\" /><deg t=\"SupportedLanguages\"><de t=\"SupportedLang\" f=\"num\" b=\"3\" n=\"9\" /></deg><deg t=\"SupportedVersions\"><de t=\"Version\" f=\"num\" b=\"3\" n=\"9\" /></deg><de t=\"MaxMsgSize\" m=\"0\" f=\"num\" b=\"4\" /><de t=\"MinTimeout\" m=\"0\" f=\"num\" b=\"4\" /><de t=\"MaxTimeout\" m=\"0\" f=\"num\" b=\"4\" /></seg>");

		/// <summary>
		/// Maps order tags to resolved transmogrifiers; it is accessed only under the lock in
		/// _GetTransmogrifier.
		/// </summary>
		Hashtable m_aOrderTagMap = new Hashtable();
		FinTransmogrifierRepository m_aTransmogrifierRepository;

		XmlDocument m_xmlBankParamData;
		FinContact m_aContact;
	}
}
