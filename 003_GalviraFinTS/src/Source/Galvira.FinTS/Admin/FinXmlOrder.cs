/*
 * Wraps a FinTS order that is described and answered in XML. The constructor turns the request
 * element into an order segment through the order transmogrifier, and takes the amount, challenge
 * class and challenge parameter from it. After execution, OnExecuteComplete builds a Response
 * document containing a request reference, the converted status segment and each response segment
 * converted by the response transmogrifier. ResponseXml then hands out that document. A single
 * static transmogrifier converts status segments for every instance.
 */
using System;
using System.Text;
using System.Resources;
using System.Xml;
using Galvira.SmartCard;
using Galvira.FinTS;
using Galvira.Crypto;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// The FinXmlOrder class is an FinOrder that saves and provides
    /// the response XmlElement as an XML document.
    /// </summary>

    public class FinXmlOrder : FinOrder
    {
        /// <summary>
        /// The XML document containing the response.
        /// </summary>

        public XmlDocument ResponseXml
        {
            // Reading the response before the order has executed throws InvalidOperationException.
            get
            {
                if (!Executed) {
                    throw new InvalidOperationException();
                }
                return m_xmlResponse;
            }
        }

        /// <summary>
        /// Construct a FinOrder object given an XML document representing an HBCI order segment.
        /// This is the "request" XML document, which will be converted into the HBCI-format request segment.
        /// </summary>
        /// <param name="xmlOrderSegment">An XML element representing the order.</param>

        public FinXmlOrder(XmlElement xmlOrderSegment, FinTransmogrifier aOrderTransmogrifier, FinTransmogrifier aResponseTransmogrifier)
        {
            // A null response transmogrifier is allowed and only means that no response segments
            // are added to the result.
            if (xmlOrderSegment == null || aOrderTransmogrifier == null) {
                throw new ArgumentNullException();
            }
            m_xmlOrder = xmlOrderSegment;
            
            m_aOrderTransmogrifier = aOrderTransmogrifier;
            m_aResponseTransmogrifier = aResponseTransmogrifier;

            FinSegment aOrderSegment = m_aOrderTransmogrifier.Transmogrify(xmlOrderSegment);
            SetOrderSegment(aOrderSegment);

            // Without a complete Amount element the order carries SwiftAmt.NullAmt.
            OrderAmount = _ExtractAmount(xmlOrderSegment);
            OrderChallengeClass = m_aOrderTransmogrifier.ChallengeClass;
            OrderChallengeParameter = m_aOrderTransmogrifier.ChallengeParameter;
        }

        /// <summary>
        /// Utility method to pull an amount and currency from the XML.
        /// </summary>
        /// <param name="xmlOrder">the XML document.</param>
        /// <returns>The SwiftAmt represented in the document.</returns>

        private static SwiftAmt _ExtractAmount(XmlElement xmlOrder)
        {
            // The first element named Amount anywhere below the order is used, matched by local
            // name so that a namespace prefix does not matter.
            XmlNode xmlAmount = _FindChildNode(xmlOrder, "Amount");
            if (xmlAmount == null) {
                return SwiftAmt.NullAmt;
            }
            // Value and Currency must be direct children of Amount, looked up by element name. For
            // example, Value 12.50 and Currency EUR give SwiftAmt("12.50", "EUR").
            XmlElement xmlValue = xmlAmount["Value"];
            XmlElement xmlCurrency = xmlAmount["Currency"];
            if (xmlValue == null || xmlCurrency == null) {
                return SwiftAmt.NullAmt;
            }
            return new SwiftAmt(xmlValue.InnerText, xmlCurrency.InnerText);
        }


        /// <summary>
        /// The search is depth-first in document order. Each node is tested before its descendants,
        /// and descendants before the next sibling, so an earlier nested match wins over a later
        /// shallow one.
        /// </summary>
        private static XmlNode _FindChildNode(XmlNode xmlParentNode, string sLocalName)
        {
            foreach (XmlNode xmlNode in xmlParentNode) {
                if (xmlNode.LocalName == sLocalName) {
                    return xmlNode;
                }
                if (xmlNode.HasChildNodes) {
                    XmlNode xmlResult = _FindChildNode(xmlNode, sLocalName);
                    if (xmlResult != null) {
                        return xmlResult;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Callback method to convert the response segments into the XML response.
        /// </summary>

        protected override void OnExecuteComplete()
        {
            XmlDocument xmlResponse = new XmlDocument();
            XmlElement xmlRootResult = xmlResponse.CreateElement("Response");
            xmlResponse.AppendChild(xmlRootResult);

            StringBuilder sbRef = new StringBuilder();
            // The reference has the form dialog/message/segment. For example, dialog ABC, message
            // 2 and segment 4 give "ABC/2/4".
            sbRef.Append(DialogID);
            sbRef.Append('/');
            sbRef.Append(MsgNo);
            sbRef.Append('/');
            sbRef.Append(OrderSegment.SegNo);
            XmlElement xmlReference = xmlResponse.CreateElement("RequestRef");
            xmlReference.InnerText = sbRef.ToString();
            xmlRootResult.AppendChild(xmlReference);

            if (StatusSegment != null) {
                // The status segment becomes its own document. Only the children of that
                // document's root element are carried over, not the root element itself.
                XmlDocument xmlDoc = g_aStatusTransmogrifier.Transmogrify(StatusSegment.Segment);
                XmlDocumentFragment xmlDocFrag = xmlDoc.CreateDocumentFragment();

                // AppendChild moves each node out of its document into the fragment, so FirstChild
                // advances and the loop ends once the root is empty.
                while (xmlDoc.DocumentElement.HasChildNodes) {
                    xmlDocFrag.AppendChild(xmlDoc.DocumentElement.FirstChild);
                }
                // The nodes belong to another document and must be imported as deep copies before
                // they can be appended here.
                XmlNode xmlStatusCopy = xmlResponse.ImportNode(xmlDocFrag, true);
                xmlRootResult.AppendChild(xmlStatusCopy);
            }

            if (m_aResponseTransmogrifier != null) {
                foreach (FinSegment aResultSegment in ResponseSegments) {
                    // Each response segment is appended under the same Response root, after the
                    // reference and the status.
                    m_aResponseTransmogrifier.Transmogrify(aResultSegment, xmlRootResult);
                }
            }
            // The field is assigned only after the whole document has been built.
            m_xmlResponse = xmlResponse;
        }

        // Member variables

        private FinTransmogrifier m_aOrderTransmogrifier;
        private FinTransmogrifier m_aResponseTransmogrifier;
        private XmlElement m_xmlOrder;
        private XmlDocument m_xmlResponse;
        /// <summary>
        /// This transmogrifier is built once from an inline segment description and is shared by
        /// every instance.
        /// </summary>
        private static FinTransmogrifier g_aStatusTransmogrifier = new FinTransmogrifier("" +
                                                                                         "<seg t=\"Status\" s=\"HIRMS\" v=\"2\">" +
                                                                                            "<deg t=\"RequestRespState\" n=\"99\">" +
                                                                                                "<de t=\"RespCode\" f=\"dig\" a=\"4\" b=\"4\"/>" +
                                                                                                "<de t=\"ElementRef\" m=\"0\" f=\"an\" b=\"7\"/>" +
                                                                                                "<de t=\"RespText\" f=\"an\" b=\"80\"/>" +
                                                                                                "<de t=\"RespParam\" m=\"0\" n=\"10\" f=\"an\" b=\"35\"/>" +
                                                                                            "</deg>" +
                                                                                         "</seg>");

    }
}
