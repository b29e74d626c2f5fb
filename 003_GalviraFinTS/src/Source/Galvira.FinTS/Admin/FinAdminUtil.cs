using System;
using System.IO;
using System.Windows.Forms;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.FinTS.Banks;

namespace Galvira.FinTS.Admin
{
public sealed class FinAdminUtil
{
    /// <summary>
    /// File open dialog filter for safe key files.
    /// </summary>
    public const string KEYFILE_OPENDIALOGFILTER = "Schlüsseldateien (*.rdh2;*.rdh;*.key;*.siz;*.fst)|*.rdh2;*.rdh;*.key;*.siz;*.fst";

    /// <summary>
    /// File save dialog filter for safe key files.
    /// </summary>
    public const string KEYFILE_SAFEDIALOGFILTER = "Schlüsseldatei (*.rdh2)|*.rdh2";

    /// <summary>
    /// Default extension for safe key files.
    /// </summary>
    public const string KEYFILE_DEFAULTEXT = "rdh2";


    /// <summary>
    /// Returns an RDH version from 1 to 16. A null contact or media skips the key checks, and a
    /// null server skips the bank check. A non-null contact must be RDH. FinTS versions below 300
    /// always yield 1.
    /// </summary>
    public static int ChooseRdhVersion(FinContact aContact, int nFinTSVersion, IFinSecurityMedia aSecMedia, FinBanksServer aServerInfo)
    {
        if (aContact != null && !aContact.IsRDH) {
            throw new ArgumentException();
        }

        FinBanksRdhVersionSet nRdhVerSet = FinBanksRdhVersionSet.None;

        // Determine from FinTS protocol level first
        if (nFinTSVersion < 300) {
            return 1;
        }
        nRdhVerSet = FinBanksRdhVersionSet.All;

        // Next determine allowable signature procedures based on key types
        if (aContact != null && aSecMedia != null) {
            // Keep only the versions the security media reports for this contact.
            nRdhVerSet = (FinBanksRdhVersionSet) ((int) nRdhVerSet & aSecMedia.GetSecurityProcVersionSet(aContact));

            // Restrict the versions by the length of the user's signature key
            FinSecureKey aKey = aSecMedia.ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
            if (aKey != null) {
                // KeyLength counts bytes, so 96 is 768 bit and 256 is 2048 bit. Lengths from 97 to
                // 127, or above 512, leave the set unchanged.
                int nKeyLen = aKey.KeyLength;
                if (nKeyLen <= 96) {
                    // For RDH1 up to 768 bit
                    nRdhVerSet &= FinBanksRdhVersionSet.RDH1;
                }
                else if (nKeyLen >= 128 && nKeyLen < 192) {
                    // For RDH2-5 1024 bit to below 1536 bit
                    nRdhVerSet &= (FinBanksRdhVersionSet.RDH2 | FinBanksRdhVersionSet.RDH3 | FinBanksRdhVersionSet.RDH4 | FinBanksRdhVersionSet.RDH5);
                }
                else if (nKeyLen >= 192 && nKeyLen <= 256) {
                    // For RDH2-10 1536 bit to 2048 bit
                    nRdhVerSet &= (FinBanksRdhVersionSet.RDH2 | FinBanksRdhVersionSet.RDH3 | FinBanksRdhVersionSet.RDH4 | FinBanksRdhVersionSet.RDH5 | FinBanksRdhVersionSet.RDH6 | FinBanksRdhVersionSet.RDH7 | FinBanksRdhVersionSet.RDH8 | FinBanksRdhVersionSet.RDH9 | FinBanksRdhVersionSet.RDH10);
                }
                else if (nKeyLen > 256 && nKeyLen <= 512) {
                    // For RDH6-10 above 2048 bit up to 4096 bit
                    nRdhVerSet &= (FinBanksRdhVersionSet.RDH6 | FinBanksRdhVersionSet.RDH7 | FinBanksRdhVersionSet.RDH8 | FinBanksRdhVersionSet.RDH9 | FinBanksRdhVersionSet.RDH10);
                }

                // RDH3, RDH4, RDH6 and RDH7 are only used with certificate type 3
                if (aKey.CertificateType != 3) {
                    // A certificate type other than 3 removes RDH3, RDH4, RDH6 and RDH7.
                    nRdhVerSet &= FinBanksRdhVersionSet.RDH1 | FinBanksRdhVersionSet.RDH2 | FinBanksRdhVersionSet.RDH5 | FinBanksRdhVersionSet.RDH8 | FinBanksRdhVersionSet.RDH9 | FinBanksRdhVersionSet.RDH10;
                }
            }

            // Consider the maximum key length of the security media
            int nMaxKeyLength = aSecMedia.MaxKeyLength;
            // A media maximum below 128 allows only RDH1, below 192 allows RDH1 to RDH5, and from
            // 192 up adds no limit.
            if (nMaxKeyLength < 128) {
                nRdhVerSet &= FinBanksRdhVersionSet.RDH1;
            }
            else if (nMaxKeyLength < 192) {
                nRdhVerSet &= FinBanksRdhVersionSet.RDH1 | FinBanksRdhVersionSet.RDH2 | FinBanksRdhVersionSet.RDH3 | FinBanksRdhVersionSet.RDH4 | FinBanksRdhVersionSet.RDH5;
            }
        }

        // Lastly check the bank can support it
        if (aServerInfo != null) {
            nRdhVerSet &= aServerInfo.RdhVersionSet;
        }

        // Choose the highest remaining version, fall back to 1 if none is left
        for (int i = 16; i > 0; i--) {
            int nVer = 1 << (i - 1);
            if (((int) nRdhVerSet & nVer) != 0) {
                return i;
            }
        }
        // An empty intersection still yields 1, even when RDH1 was filtered out above.
        return 1;
    }
}

}
