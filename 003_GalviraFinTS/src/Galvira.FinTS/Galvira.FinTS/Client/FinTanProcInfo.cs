/*
 * Describes one TAN procedure by security function code, technical identification, display name
 * and whether a TAN media name is required. GetTanProcName maps known technical identifications to
 * German display names. Name uses it when no name was given. GetAllowedTanProcs builds the list
 * for a PIN/TAN contact by crossing its allowed security functions with the process parameters its
 * TAN builder knows. If either is absent, the list falls back to the simple TAN list alone.
 */
using System;
using System.Collections;

namespace Galvira.FinTS
{
    public class FinTanProcInfo
    {
        public static string GetTanProcName(string sTechnicalIdentification)
        {
            // Matching is case-sensitive, which is why "mTAN", "MTAN" and "mtan1" each appear. Any
            // other non-null ID gives "Unbekanntes TAN-Verfahren"; null gives "Einfache
            // TAN-Liste".
            switch (sTechnicalIdentification) {
            case "iTAN":
            case "iTAN1":
            case "iTAN2":
            case "TechnicalId":
            case "IndexTAN2":
            case "ITAN":
            case "CR#0":
            case "CR#1":
                return "Indizierte TAN-Liste";

            case "mtan1":
            case "mtan2":
            case "mtan3":
            case "mtan4":
            case "mtan5":
            case "smsTAN":
            case "mobileTAN":
            case "MTAN":
            case "MTAN2":
            case "mTAN":
                return "Mobile TAN";

            case "SMARTTAN2":
                return "Smart-TAN";

            case "SMARTTANPLUS2":
                return "Smart-TAN plus";

            case "DiBaSafe":
                return "DiBa-Safe";

            case "CR#2":
            case "CR#3":
            case "chipTAN":
            case "HHD1.3.0":
            case "HHD1.3.1":
                return "TAN-Generator";

            case "HHD1.3.2UC":
                return "TAN-Generator (UC)";

            case "HHD1.3.0OPT":
            case "HHD1.3.2OPT":
                return "TAN-Generator (optisch)";
                    
            default:
                return (sTechnicalIdentification != null) ? "Unbekanntes TAN-Verfahren" : "Einfache TAN-Liste";
            }
        }


        /// <summary>
        /// Set only in the constructor, so an instance never changes.
        /// </summary>
        private int       m_nSecurityFunction;
        private string    m_sTechnicalIdentification;
        private string    m_sName;
        private bool      m_fTanMediaNameReqd;


        /// <summary>
        /// Convenience form with TanMediaNameReqd false, as used for the simple TAN list entries.
        /// </summary>
        public FinTanProcInfo(int nSecurityFunction, string sTechnicalIdentification, string sName)
         : this(nSecurityFunction, sTechnicalIdentification, sName, false)
        { }


        public FinTanProcInfo
               (int nSecurityFunction, string sTechnicalIdentification, string sName, bool fTanMediaNameReqd)
        {
            m_nSecurityFunction = nSecurityFunction;
            m_sTechnicalIdentification = sTechnicalIdentification;
            m_sName = sName;
            m_fTanMediaNameReqd = fTanMediaNameReqd;
        }



        public int SecurityFunction
        {
            get { return m_nSecurityFunction; }
        }



        public string TechnicalIdentification
        {
            get { return m_sTechnicalIdentification; }
        }



        public string Name
        {
            // Falls back from the given name, to "Einfache TAN-Liste" for 999, to GetTanProcName
            // of the ID.
            get { return (m_sName != null) ? m_sName
                                           : ((m_nSecurityFunction == 999) ? "Einfache TAN-Liste"
                                                                           : GetTanProcName(m_sTechnicalIdentification)); }
        }


        public bool TanMediaNameReqd
        {
            get { return m_fTanMediaNameReqd; }
        }


        /// <summary>
        /// Appends the ID when there is one, for example function 942 with ID "HHD1.3.0" and no
        /// name gives "TAN-Generator (HHD1.3.0)". Otherwise it appends the function number, except
        /// for 0 and 999.
        /// </summary>
        public override string ToString()
        {
            if (TechnicalIdentification != null)
                return Name + " (" + TechnicalIdentification + ")";
            else if (SecurityFunction != 0 && SecurityFunction != 999)
                return Name + " (" + SecurityFunction.ToString() + ")";
            else
                return Name;
        }


        /// <summary>
        /// Liefert die für diesen FinContact zugelassenen TAN-Verfahren. Jeder FinContact im
        /// PIN/TAN-Modus unterstützt die einfache TAN-Liste (Security Function 999). Manche
        /// Banken unterstützen manche FinContacts zusätzlich noch andere TAN-Verfahren.
        /// </summary>
        public static FinTanProcInfo[] GetAllowedTanProcs(FinContact aContact)
        {
            if (aContact == null)
                throw new ArgumentNullException();

            // FinContact muss 'nur' PIN/TAN-fähig sein

            if (!aContact.IsPinTan)
                throw new ArgumentException();

            // Für den FinContact zugelassene SecurityFunctions aus der HIRMS des Dialog-Init
            // ermitteln. Gibt es keinen TAN-Builder, oder ist der TAN-Builder nicht unterstützt,
            // ist als einziges TAN-Verfahren die einfache TAN-Liste erlaubt.

            FinTanBuilder aTanBuilder = aContact.TanBuilder;
            ArrayList aList = new ArrayList(10);

            // Any missing piece leaves 999 as the only choice.
            if (aTanBuilder == null || !aTanBuilder.IsSupported || aContact.AllowedSecurityFunctions == null)
            {
                aList.Add(new FinTanProcInfo(999, null, null));
            }
            else
            {
                // Ermittele für die einzelnen aus dem FinContact erlaubten Security-Functions
                // deren 'technische Identifikation'

                foreach (string sFunc in aContact.AllowedSecurityFunctions) {
                    // Text that does not parse becomes 0, which the range check below skips.
                    int nSecFunc = FinUtil.TryParseInt32(sFunc, 0);

                    // 999 is added where it occurs in the allowed list, so the output follows that
                    // list's order, duplicates included.
                    if (nSecFunc == 999) {
                        aList.Add(new FinTanProcInfo(999, null, null));
                        continue;
                    }

                    // Only codes 900 to 997 are looked up, for example 920 is kept and 998 is
                    // skipped.
                    if (nSecFunc < 900 || nSecFunc > 997)
                        // nicht aus der Kategorie "(900 - 997) TAN-Verfahren" 
                        continue;

                    // Functions the TAN builder has no parameters for are left out rather than
                    // reported.
                    FinTanProcessParameters aProcParams = aTanBuilder.FindTanProcessParameters(nSecFunc);

                    // wenn die Security-Function in der BPD nicht vollständig beschrieben ist,
                    // doch einfach weitermachen...

                    if (aProcParams == null)       // manche Banken bieten SecFunc an, obwohl sie in BPD nicht beschrieben ist!
                        continue;

                    aList.Add(new FinTanProcInfo(nSecFunc, aProcParams.TechnicalIdentification, aProcParams.Name,
                                                 aProcParams.TanMediaNameReqd));
                }
            }

            // Never empty when the fallback branch runs. In the other branch it may be empty if no
            // allowed function qualifies.
            return (FinTanProcInfo[])aList.ToArray(typeof(FinTanProcInfo));
        }

    }       // class FinTanProcInfo
}       // namespace Galvira.FinTS
