using System;

namespace Galvira.FinTS.Banks
{
    /// <summary>
    /// A tag packs the record type into the top four bits and the length into the low twelve bits.
    /// For example, 0x8010 is a Bank record of length 16.
    /// </summary>
    internal enum FinBanksRecordTag : ushort
    {
        String = 0,
        Bank   = 32768,
        Server = 36864,
        /// <summary>
        /// TypeMask is 0xF000 and LengthMask is 0x0FFF. A record length is therefore at most 4095,
        /// and String records have all type bits 0.
        /// </summary>
        TypeMask = 61440,
        LengthMask = 4095,
    } // enum



    /// <summary>
    /// Security methodes
    /// </summary>
    [Flags]
    public enum FinBanksRdhVersionSet
    {
        None = 0,
        RDH1 = 1,
        RDH2 = 2,
        RDH3 = 4,
        RDH4 = 8,
        RDH5 = 16,
        RDH6 = 32,
        RDH7 = 64,
        RDH8 = 128,
        RDH9 = 256,
        RDH10 = 512,
        /// <summary>
        /// Bit n-1 stands for RDHn, so All is 0x3FF (1023), the ten low bits.
        /// </summary>
        All = RDH1 | RDH2 | RDH3 | RDH4 | RDH5 | RDH6 | RDH7 | RDH8 | RDH9 | RDH10
    } // enum FinBanksRdhVersionSet



    /// <summary>
    /// Server properties
    /// </summary>
    [Flags]
    public enum FinBanksServerFlags
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0x0000,
        /// <summary>
        /// PIN required.
        /// </summary>
        PIN1 = 0x0001,
        /// <summary>
        /// PIN or password required.
        /// </summary>
        PIN2 = 0x0002,
        /// <summary>
        /// TAN based bank signature.
        /// </summary>
        TanBankSignature = 0x4000,
        /// <summary>
        /// DDV supported.
        /// </summary>
        DDV1 = 0x0100,
        DDV2 = 0x0200,
    } // enum FinBanksServerFlags
} // namespace Galvira.FinTS.Banks
