using System;
using System.Drawing;
using System.Windows.Forms;

using Galvira.FinTS;
using Galvira.FinTS.Banks;

namespace Galvira.FinTS.Online
{
    /// <summary>
    /// Specifies the available credential input form options.
    /// </summary>
    [Flags]
    public enum FinCredentialFlags
    {
        /// <summary>
        /// The bits fall into three nibbles. 0x000F holds form options, 0x00F0 says how the user ID
        /// box is painted, and 0x0F00 says how the passphrase box is painted. For example, a
        /// numeric passphrase box painted with asterisks is Secret | SecretNumeric = 0x0900.
        /// </summary>
        None = 0x0000,

        // show user input selection (Number, Letter, Alphanumeric)
        RepeatInput =   0x0001,
        // show save Passphrase option checkbox
        SaveOption =    0x0002,
        // Passphrase save option is checked
        SaveOptionChecked = 0x0004,

        ///
        /// User ID
        ///
        /// paint nothing in passphrase text box
        Input =         0x0010,
        /// paint nothing in passphrase text box
        InputMask =     0x0040,
        /// paint numeric character set panel 0..9 in passphrase text box
        InputNumeric =  0x0080,

        ///
        /// Passphrase
        ///
        /// paint asterisks "*" in passphrase text box
        Secret =        0x0100,
        /// paint question marks "?" in passphrase text box
        SecretMask =    0x0400,
        /// paint numeric character set panel 0..9 in passphrase text box
        SecretNumeric = 0x0800,

    } // enum FinCredentialFlags



    /// <summary>
    /// Specifies the Online Banking environment's virtual infobox
    /// message handler interface.
    /// </summary>
    public interface IFinDocket
    {
        /// <summary>
        /// Append a docket protocol item.
        /// </summary>
        /// <param name="nIcon"></param>
        /// <param name="sText"></param>
        void Append(
            FinDocketIcon   nIcon,
            string          sText);

        /// <summary>
        /// Append to docket protocol, appending to current item.
        /// </summary>
        /// <param name="sText"></param>
        void TraceAppend(
            string          sText);
        /// <summary>
        /// Append to docket protocol, appending to current item with a CRLF.
        /// </summary>
        /// <param name="sText"></param>
        void TraceAppendLine(
            string          sText);
    } // interface IFinDocket



    /// <summary>
    /// Specifies the FinTS Api's virtual TAN media selection form handler interface.
    /// </summary>
    public interface IFinTanMediaForm
    {
        /// <summary>
        /// Get user confirmation for a TAN media.
        /// </summary>
        FinTanMedia GetTanMedia(
            Form            aOwnerWindow,
            FinContact      aContact,
            FinTanMedia[]   vTanMedias);
    } // interface IFinTanMediaForm



    /// <summary>
    /// Specifies the FinTS Api's virtual TAN process selection form handler interface.
    /// </summary>
    public interface IFinTanProcForm
    {
        /// <summary>
        /// Lets the user choose one of vTanProcs for aContact, with the form shown over
        /// aOwnerWindow. It mirrors IFinTanMediaForm.GetTanMedia.
        /// </summary>
        FinTanProcInfo GetTanProc(
            Form            aOwnerWindow,
            FinContact      aContact,
            FinTanProcInfo[] vTanProcs);
    } // interface IFinTanProcForm



    /// <summary>
    /// Specifies the FinTS Api's virtual credential input form handler.
    /// </summary>
    public interface IFinCredentialForm
    {
        /// <summary>
        /// Get verified user credentials from user dialog.
        /// </summary>
        /// <param name="aOwnerWindow">
        /// (Active) Parent window.
        /// </param>
        /// <param name="aCredential">
        /// Credential.
        /// </param>
        DialogResult GetCredential(
            Form            aOwnerWindow,
            FinContact      aContact,
            FinCredential   aCredential);

        /// <summary>
        /// Authenticate credential using card reader input device.
        /// </summary>
        /// <param name="aOwnerWindow">
        /// (Active) Parent window.
        /// </param>
        /// <param name="aContact">
        /// Contact to authenticate.
        /// </param>
        /// <param name="sHeading">
        /// Form heading.
        /// </param>
        /// <param name="sPrompt">
        /// Prompt text to display on card reader input device.
        /// </param>
        /// <returns>
        /// Authentication response.
        /// </returns>
        FinAuthenticateResult AuthenticateSecure(
            Form            aOwnerWindow,
            FinContact      aContact,
            string          sHeading,
            string          sPrompt);

        /// <summary>
        /// Pop-up message box.
        /// </summary>
        /// <param name="aOwnerWindow">
        /// (Active) Parent window.
        ///</param>
        /// <param name="nIcon">
        /// Icon to display with the message.
        /// </param>
        /// <param name="sMessage">
        /// Message to display.
        /// </param>
        DialogResult ShowMessageBox(
            Form            aOwnerWindow,
            MessageBoxIcon  nIcon,
            string          sMessage);
    } // interface IFinCredentialForm




    /// <summary>
    /// Specifies the TAN beam imprinting style.
    /// </summary>
    public enum FinTanBeamerStyle
    {
        /// <summary>
        /// The numbers are explicit, 0 to 3, so a style stored as an integer keeps its meaning if
        /// the members are reordered.
        /// </summary>
        Horizontal = 0,
        VerticalLeftHanded = 1,
        VerticalRightHanded = 2,
        Tangram = 3,
    } // enum FinTanBeamerStyle
}
