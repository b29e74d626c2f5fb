using System;
using System.Windows.Forms;
using Galvira.FinTS;

namespace Galvira.FinTS.Online
{
    /// <summary>
    /// Docket protocol icons.
    /// </summary>
    public enum FinDocketIcon
    {
        /// <summary>Progress.</summary>
        SendRecv = -1,
        /// <summary>Success.</summary>
        Success = 0,
        /// <summary>Info.</summary>
        Info = 1,
        /// <summary>Warning/Error.</summary>
        Error = 2,
        /// <summary>Critical error.</summary>
        Fatal = 3
    } // enum FinDocketIcon


    /// <summary>
    /// Docket state flags.
    /// </summary>
    [FlagsAttribute]
    public enum FinDocketState
    {
        /// <summary>No state.</summary>
        Null =      0x0000,

        /// <summary>OnlineBanking docket active</summary>
        Ready =     0x0001,
        /// <summary>OnlineBanking running</summary>
        Running =   0x0002,
        /// <summary>OnlineBanking cancelled</summary>
        Cancelled = 0x0004,
        /// <summary>OnlineBanking finished</summary>
        Finished =  0x0008, 
        
        /// <summary>
        /// Closed (0x1000) lies outside Visible (0x000E), and so does Ready (0x0001). A state
        /// holding only Ready and Closed therefore gives (state &amp; Visible) == 0.
        /// </summary>
        Closed =    0x1000,

        /// <summary>Combination of Running|Cancelled|Finished</summary>
        Visible =   0x000E,
    } // enum FinDocketState



    /// <summary>
    /// OnlineBanking result.
    /// </summary>
    public enum FinOnlineBankingResult
    {
        /// <summary>Success.</summary>
        Success = 0,
        /// <summary>Cancelled.</summary>
        Cancelled = 1,
        /// <summary>Failure.</summary>
        Failed = 2,
    } // enum FinOnlineBankingResult
} // namespace Galvira.FinTS.Online
