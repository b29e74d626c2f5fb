using System;

namespace Galvira.FinTS
{
    /// <summary>
    /// Data element positions of a single remittance segment (HKUEB, HKLAS, HKTUE, HKDAE ...).
    /// </summary>
    public enum FinRemittSegEl
    {
        /// <summary>Account of the payee (payer).</summary>
        PayeePayerAcct = 3,
        /// <summary>Name of the payee (payer).</summary>
        PayeePayerName = 4,
        /// <summary>Amount.</summary>
        RemittAmount = 6,
        /// <summary>Text key.</summary>
        TextKey = 7,
        /// <summary>Text key extension.</summary>
        TextKeyExt = 8,
        /// <summary>Payment purpose lines.</summary>
        PaymtPurpose = 9,
        /// <summary>Order ID of the original order.</summary>
        OrderID = 11,
    } // enum FinRemittSegEl



    /// <summary>
    /// Data element positions of a post-dated single remittance segment (HKTUE).
    /// </summary>
    public enum FinSingXferPostdatedSegEl
    {
        /// <summary>Execution date.</summary>
        ScheduledDate = 10,
    } // enum FinSingXferPostdatedSegEl



    /// <summary>
    /// Positions of the bank parameters of post-dated remittances (HITUES).
    /// </summary>
    public enum FinSubmitPostdatedRemittBankParamEl
    {
        /// <summary>Maximum number of payment purpose lines.</summary>
        MaxNoPaymtPurposeLines = 1,
        /// <summary>Minimum lead time in days.</summary>
        MinLeadTime = 2,
        /// <summary>Maximum lead time in days.</summary>
        MaxLeadTime = 3,
        /// <summary>First supported text key.</summary>
        SupportedTextKeys = 4,
    } // enum FinSubmitPostdatedRemittBankParamEl



    /// <summary>
    /// Challenge classes of the two-step TAN procedure (HHD).
    /// </summary>
    public enum FinChallengeClass
    {
        /// <summary>Domestic remittance or direct debit: account of the payee (payer) and amount.</summary>
        RemittCvas = 4,
    } // enum FinChallengeClass



    /// <summary>
    /// How a contact synchronises (compare <see cref="FinContact.CustSysStat"/>).
    /// </summary>
    public enum FinSynchronisationMode
    {
        /// <summary>A new customer system ID is obtained.</summary>
        New = 1,
    } // enum FinSynchronisationMode



    /// <summary>
    /// Values of <see cref="FinContact.CustSysStat"/>.
    /// </summary>
    public sealed class FinCustSysStat
    {
        /// <summary>
        /// The class only holds constants, so the private constructor keeps it from being
        /// instantiated.
        /// </summary>
        private FinCustSysStat()
        {
        }

        /// <summary>The bank uses a customer system ID.</summary>
        public const int Exists = 1;
    } // class FinCustSysStat
}
