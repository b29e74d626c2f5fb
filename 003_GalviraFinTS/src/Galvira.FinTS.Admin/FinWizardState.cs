using Galvira.FinTS;

namespace Galvira.FinTS.Admin
{
    /// <summary>
    /// State of the wizard.
    /// </summary>
    internal enum FinWizardState
    {
        /// <summary>
        /// No state / unknown.
        /// </summary>
        Null                    = 0,
        /// <summary>
        /// All purpose security media selection.
        /// </summary>
        SelectSecurityMedia,
        /// <summary>
        /// Card reader selection.
        /// </summary>
        SelectSmartCard,
        /// <summary>
        /// Certgate reader selection.
        /// </summary>
        SelectCertgate,
        /// <summary>
        /// Key file selection.
        /// </summary>
        SelectKeyFile,
        /// <summary>
        /// Authenticate security media.
        /// </summary>
        Passphrase,
        /// <summary>
        /// Select contact on key file.
        /// </summary>
        SelectContactIndex,
        /// <summary>
        /// Select Bank ID (BLZ).
        /// </summary>
        SelectBankCode,
        /// <summary>
        /// Select user ID.
        /// </summary>
        SelectUser,
        /// <summary>
        /// Select communications host URL.
        /// </summary>
        SelectCommAddress,
        /// <summary>
        /// Members after Null take implicit values, so SelectVersion is 10. Inserting a member
        /// anywhere above shifts every later value.
        /// </summary>
        SelectVersion,
        /// <summary>
        /// Select TAN process for dialog or order.
        /// </summary>
        SelectTanProc,
        /// <summary>
        /// InitBankKeys, InitUserKeys and Finish are 12, 13 and 14. Any code that stores or
        /// compares these numbers must change if the members are reordered.
        /// </summary>
        InitBankKeys,
        InitUserKeys,
        Finish,
    } // enum FinWizardState
}
