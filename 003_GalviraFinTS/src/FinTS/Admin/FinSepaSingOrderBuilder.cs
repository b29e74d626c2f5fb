/*
 * Builds FinTS order segments for a single SEPA payment. The constructor fixes the pain message
 * type and asks the SEPA account-info builder for a matching format descriptor, and IsSupported
 * requires that descriptor. One Build overload takes ready XML bytes and fills in the segment's
 * account, descriptor and document elements. The other unpacks a SepaDocument, checks it against
 * the account, fills in missing serialization settings, writes it to bytes and then calls the
 * first overload, which also does the final checks.
 */
using System;
using System.Text;
using System.IO;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinTS
{
/// <summary>
/// Builder class for SEPA sing orders.
/// </summary>

public abstract class FinSepaSingOrderBuilder : FinOrderBuilder
{
    /// <summary>
    /// A null tag throws ArgumentNullException and an empty tag throws ArgumentException. The
    /// descriptor stays null when SEPA account info is unsupported or when no supported format
    /// matches the tag.
    /// </summary>
    protected FinSepaSingOrderBuilder(FinContact aContact, string sPainTag)
        : base(aContact, FinAcctTypeClass.Giro)
    {
        if (sPainTag == null) {
            throw new ArgumentNullException();
        }
        if (sPainTag.Length == 0) {
            throw new ArgumentException();
        }
        m_aSepaAcctInfoBuilder = new FinSepaAcctInfoBuilder(aContact);
        m_sPainTag = sPainTag;
        if (m_aSepaAcctInfoBuilder.IsSupported) {
            m_sPainDesc = m_aSepaAcctInfoBuilder.FindSupportedSepaFormat(sPainTag);
        }
    }

    /// <summary>
    /// SEPA message type.
    /// </summary>

    public string SepaPainTag {
        get {
            return m_sPainTag;
        }
    }

    public string SepaFormat {
        get {
            return m_sPainDesc;
        }
    }

    /// <summary>
    /// This hides the base property with new, so a caller holding a FinOrderBuilder reference gets
    /// only the base check, without the descriptor requirement.
    /// </summary>
    public new bool IsSupported {
        get {
            return (base.IsSupported && m_sPainDesc != null);
        }
    }

    /// <summary>
    /// sIBAN is the counterparty IBAN and is used only as the challenge parameter. A zero or
    /// negative amount, or a null or empty IBAN or BIC on the account, throws ArgumentException.
    /// </summary>
    public FinOrder Build(FinAcct aAcct, decimal dAmt, string sIBAN, byte[] vbSepaBuffer) {
        if (aAcct == null || sIBAN == null || vbSepaBuffer == null) {
            throw new ArgumentNullException();
        }
        if (aAcct.IBAN == null || aAcct.IBAN == "" || aAcct.BIC == null || aAcct.BIC == "" || dAmt <= 0M) {
            throw new ArgumentException();
        }

        FinSegment aOrderSeg = BuildOrderSegment();
        aOrderSeg.SetStringElement(2, 1, aAcct.IBAN);  // Auftraggeberkonto IBAN
        aOrderSeg.SetStringElement(2, 2, aAcct.BIC);   // Auftraggeberkonto BIC
        aOrderSeg.SetStringElement(3, 1, m_sPainDesc); // SEPA format descriptor
        aOrderSeg.SetBinaryElement(4, 1, vbSepaBuffer);  // SEPADocument
        FinOrder aOrder = new FinOrder(aOrderSeg);
        // The order amount is always in EUR, whatever currency the document states.
        aOrder.OrderAmount = new SwiftAmt(dAmt, "EUR");
        // The challenge class depends on how many digits sIBAN contains. Any value with two or
        // more digits, as a normal IBAN has, gives 22, and a value with fewer than two digits
        // gives 23.
        aOrder.OrderChallengeClass = FinUtil.DigitCount(sIBAN) < 2 ? 23 : 22;
        aOrder.OrderChallengeParameter = sIBAN;
        return aOrder;
    }

    public FinOrder Build(FinAcct aAcct, SepaDocument aSepaDoc) 
    {
        if (aAcct == null || aSepaDoc == null) {
            throw new ArgumentNullException();
        }
        if (aAcct.IBAN == null || aAcct.IBAN == "" || aAcct.BIC == null || aAcct.BIC == "") {
            throw new ArgumentException();
        }

        // Extract info from SEPA document
        SepaPaymentInitiation aPaymentInit = aSepaDoc.PaymentInitiation;
        // The document's message type must equal the tag given to the constructor, for example
        // pain.001.001.02 for the remittance subclass.
        if (aPaymentInit.TagName != m_sPainTag) {
            throw new ArgumentException();
        }
        // Exactly one payment information block is allowed, and below it exactly one transaction.
        // If that block is not a credit transfer block, the cast throws InvalidCastException.
        if (aPaymentInit.PaymentInformations.Count != 1) {
            throw new ArgumentException();
        }
        // The total comes from the group header control sum, not from the transaction. A zero sum
        // is rejected by the inner Build with ArgumentException.
        decimal dAmt = aPaymentInit.GroupHeader.ControlSum;
        SepaCreditTransferPaymentInformation aPaymentInfo = (SepaCreditTransferPaymentInformation) aPaymentInit.PaymentInformations[0];
        if (aPaymentInfo.TransactionInformations.Count != 1) {
            throw new ArgumentException();
        }

        // Validate payment info for required fields and consistency with user account
        SepaIBAN aAcctIBAN = aPaymentInfo.DebtorAccountIBAN;
        // The debtor IBAN and BIC in the document must equal the account's values by exact string
        // comparison.
        if (aAcctIBAN.IBAN != aAcct.IBAN || aPaymentInfo.DebtorAgentBIC.BIC != aAcct.BIC) {
            throw new ArgumentException();
        }
        // This overwrites the execution date on the caller's own document object, so the
        // serialized XML carries this fixed value and the caller sees the change.
        aPaymentInfo.RequestedExecutionDate = new DateTime(1999, 1, 1);
        SepaCreditTransferTransactionInformation aXferInfo = (SepaCreditTransferTransactionInformation) aPaymentInfo.TransactionInformations[0];
        string sIBAN = aXferInfo.CreditorAccountIBAN.IBAN;

        // Serialize XML to byte array for order instance
        if (aSepaDoc.XmlEncoding == null) {
            // Defaults are set only when the value is unset, and like the date they stay on the
            // caller's document.
            aSepaDoc.XmlEncoding = Encoding.UTF8;
        }
        if (aSepaDoc.XmlNamespace == null) {
            // For the tag pain.001.001.02 this gives the namespace urn:sepade:xsd:pain.001.001.02,
            // and the line below gives the schema location pain.001.001.02.xsd.
            aSepaDoc.XmlNamespace = "urn:sepade:xsd:" + m_sPainTag;
        }
        if (aSepaDoc.XmlSchemaLocation == null) {
            aSepaDoc.XmlSchemaLocation = m_sPainTag + ".xsd";
        }

        byte[] vbSepaDoc = null;
        // 4000 is only the initial capacity. The stream grows as needed, and ToArray returns
        // exactly the bytes written.
        using (MemoryStream aStream = new MemoryStream(4000)) {
            aSepaDoc.WriteDocument(aStream);
            vbSepaDoc = aStream.ToArray();
        }

        // Assemble the order instance (verifies member consistency)
        return Build(aAcct, dAmt, sIBAN, vbSepaDoc);
    }

    // Member variables

    private FinSepaAcctInfoBuilder m_aSepaAcctInfoBuilder;
    private string m_sPainTag;
    /// <summary>
    /// This is null when SEPA info is unsupported or no format matched, and IsSupported then
    /// reports false.
    /// </summary>
    private string m_sPainDesc;
}

} // namespace
