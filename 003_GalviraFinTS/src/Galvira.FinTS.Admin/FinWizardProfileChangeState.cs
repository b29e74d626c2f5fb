using Galvira.FinTS;

namespace Galvira.FinTS.Admin
{
    /// <summary>
    ///	State of key change funnel
    /// </summary>
    internal enum FinWizardProfileChangeState
    {
        /// <summary>
        /// Zero means no step. The funnel steps are numbered 1 to 5, from WelcomeProfileChange to
        /// FinishProfileChange.
        /// </summary>
        Null              = 0,

        WelcomeProfileChange = 1,
        SelectNewKeyFile     = 2,
        InitBankKeys         = 3,
        ChangeUserKeys       = 4,
        FinishProfileChange  = 5,
    } // enum FinWizardProfileChangeState
} // namespace Galvira.FinTS.Admin
