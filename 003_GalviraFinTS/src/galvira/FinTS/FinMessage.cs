/*
 * Builds one FinTS request message from queued orders, optionally signs and encrypts it, then
 * takes the bank's response apart and judges its outcome. Its life runs forward through
 * FinMessageState. Orders are added in Init, Sign moves it to Signed, GenerateReqMsgBuf (called
 * with the dialog) wraps the buffer and moves it to Sent, and ParseRespMsgBuf decrypts, checks the
 * bank signature and moves it to Done. Segment numbers tie the halves together: orders are
 * renumbered before the buffer is built, and each response segment is routed to the order whose
 * number it references. EvaluateMessageResult and the status helpers then read the HIRMG, orphan
 * HIRMS and per-order status.
 */
using System;
using System.Collections;
using System.Text;

using Galvira.Swift;

namespace Galvira.FinTS
{
  /// <summary>
  /// Instances are single-use: no method moves the state back toward Init, so a new message is
  /// needed for each request.
  /// </summary>
  public sealed class FinMessage
  {
    public int FinTSVersion
    { get { return m_nFinTSVersion; } }

    public string DialogID
    { get { return m_sDialogID; } }

    public int MsgNo
    { get { return m_nMsgNo; } }

    /// <summary>
    /// Accepts only 1 to 3, and only while in Init, because the value fixes where orders are
    /// numbered and how many buffer slots are reserved. For example, 2 starts orders at segment 4
    /// and reserves 2 + 4 + order count entries.
    /// </summary>
    public int NumSignaturesRequired
    {
      get { return m_nNumSignaturesRequired; }
      set
      {
        if (value <= 0 || value > 3)
          throw new ArgumentOutOfRangeException();
        if (m_nState != FinMessageState.Init)
          throw new InvalidOperationException("set_NumSignaturesRequired: Message not in Init state.");
        m_nNumSignaturesRequired = value;
      }
    }

    public FinStatusSegment StatusSegment
    { get { return m_aStatusSegment; } }

    /// <summary>
    /// False until a response with an HIRMG has been parsed, so an unsent message, or one whose
    /// reply lacked HIRMG, reads as failed.
    /// </summary>
    public bool Success
    { get { return m_aStatusSegment != null && m_aStatusSegment.Success; } }

    /// <summary>
    /// Filled by ParseRespMsgBuf with response segments that reference no known order and are
    /// neither HIRMG nor HIRMS.
    /// </summary>
    public IList OrphanResponseSegments
    { get { return m_vOrphanResponseSegments; } }

    /// <summary>
    /// HIRMS segments not tied to an order; EvaluateMessageResult attributes each to a security
    /// segment by its reference number.
    /// </summary>
    public IList OrphanStatusSegments
    { get { return m_vOrphanStatusSegments; } }

    public IList Orders
    { get { return m_vOrders; } }

    public FinMessageState State
    { get { return m_nState; } }

    /// <summary>
    /// Meaningful only after ParseRespMsgBuf. It is assigned before each signature-related throw,
    /// so a caller catching the exception can still read VerifyFailed or BankKeyNotFound.
    /// </summary>
    public FinMessageBankSignature BankSignature
    { get { return m_nBankSignature; } }

    /// <summary>
    /// Rejects versions outside 201..999. The version later selects segment versions (300 or above
    /// gives HNSHK 4, HNSHA 2, HNVSK 3) and must equal the contact's version at signing, sending
    /// and parsing.
    /// </summary>
    public FinMessage (int nFinTSVersion)
    {
      if (nFinTSVersion < 201 || nFinTSVersion > 999)
        throw new ArgumentOutOfRangeException();

      m_nFinTSVersion = nFinTSVersion;
      m_sDialogID = null;   // set in GenerateReqMsgBuf()
      m_nMsgNo = 0;   // set in GenerateReqMsgBuf()
      m_nNumSignaturesRequired = 0;   // zero = unknown; specify with NumSignaturesRequired

      m_vOrphanResponseSegments = new ArrayList();
      m_vOrphanStatusSegments = new ArrayList();
      m_vOrders = new ArrayList();

      m_nState = FinMessageState.Init;
      m_aStatusSegment = null;
      m_aReqMsgBuf = null;
    }

    /// <summary>
    /// Wraps a bare segment in a FinOrder. Like AddOrder, it is refused once signing or sending has
    /// fixed the buffer and segment numbers.
    /// </summary>
    public void AddOrderSegment (FinSegment aOrderSegment)
    {
      if (m_nState != FinMessageState.Init)
        throw new InvalidOperationException("AddOrderSegment: Message not in Init state.");

      AddOrder(new FinOrder(aOrderSegment));
    }

    public void AddOrder (FinOrder aOrder)
    {
      if (m_nState != FinMessageState.Init)
        throw new InvalidOperationException("AddOrder: Message not in Init state.");

      m_vOrders.Add(aOrder);
    }

    /// <summary>
    /// Linear search returning the first order with that segment number, or null. Numbers are
    /// meaningful only after _RenumOrders ran in _BeforeSign or GenerateReqMsgBuf; ParseRespMsgBuf
    /// uses this lookup to map a response's reference number back to its order.
    /// </summary>
    public FinOrder FindOrder (int nSegNo)
    {
      foreach (FinOrder aOrder in m_vOrders)
        if (aOrder.OrderSegNo == nSegNo)
          return aOrder;
      return null;
    }

    /// <summary>
    /// PIN/TAN variant: no hash is computed, and the PIN and optional TAN go into the HNSHA. HNSHK
    /// gets segment number 2 and HNSHA 3 plus the order count; with one signature and two orders,
    /// the orders are 3 and 4 and HNSHA is 5.
    /// </summary>
    public void Sign (FinContact aContact,
                      FinSignerRole nSignerRole,
                      string sPin,
                      string sTan
                      )
    {
      _BeforeSign(aContact);

      FinSegment aHNSHK = _CreateHNSHK(aContact, null, nSignerRole, 2);
      // Inserted at the front so HNSHK precedes the orders; a second call in Signed state puts its
      // HNSHK before the earlier one and appends its HNSHA after the earlier HNSHA.
      m_aReqMsgBuf.Insert(0, aHNSHK.GenerateBytes());

      FinSegment aHNSHA = _CreateHNSHA(3 + m_vOrders.Count, null, sPin, sTan);
      m_aReqMsgBuf.Add(aHNSHA.GenerateBytes());

      _AfterSign(aContact);
    }

    /// <summary>
    /// The HNSHK is inserted before hashing, so the hash covers it and everything already in the
    /// buffer. The HNSHA carrying the signature is appended afterwards and stays outside the hash.
    /// </summary>
    public void Sign (FinContact aContact,
                      FinSignerRole nSignerRole,
                      FinSecureKey aKey
                      )
    {
      _BeforeSign(aContact);

      FinSegment aHNSHK = _CreateHNSHK(aContact, aKey, nSignerRole, 2);
      m_aReqMsgBuf.Insert(0, aHNSHK.GenerateBytes());

      byte[] vbSignature;
      {
        byte[] vbHash;

        FinSecurityProfile aProfile = aContact.SecurityProfile;

        // A user authentication key uses the profile's plain signature hash and mode; every other
        // key type uses the digital-signature settings.
        FinHash nHashAlg = 
          (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey)
          ? aProfile.SignatureHashAlgorithm
          : aProfile.DigitalSignatureHashAlgorithm;

        FinOperationMode nOpMode = 
          (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey)
          ? aProfile.SignatureOperationMode
          : aProfile.DigitalSignatureOperationMode;

        // Goes through _CreateHashAlgorithm so the RDH-specific substitution applies here just as
        // in bank-signature verification.
        IFinHashAlgorithm aHash = _CreateHashAlgorithm(aProfile, nHashAlg);
        
        vbHash = m_aReqMsgBuf.Hash(aHash);
        vbSignature = aContact.SecurityMedia.SignHash(aContact, aKey, nOpMode, nHashAlg, vbHash);
      }

      FinSegment aHNSHA = _CreateHNSHA(3 + m_vOrders.Count, vbSignature, null, null);
      m_aReqMsgBuf.Add(aHNSHA.GenerateBytes());
      
      _AfterSign(aContact);
    }

    /// <summary>
    /// Joins the HIRMG text, each orphan HIRMS and, if requested, each order's HIRMS with "; ".
    /// m_aStatusSegment is dereferenced first, so this needs a parsed response that contained an
    /// HIRMG; otherwise a NullReferenceException results.
    /// </summary>
    public string BuildStatusText (bool fIncludeOrders)
    {
      StringBuilder aText = new StringBuilder(200);

      aText.Append(m_aStatusSegment.ToString());
      foreach (FinStatusSegment aHIRMS in m_vOrphanStatusSegments)
      {
        aText.Append("; ");
        aText.Append(aHIRMS.ToString());
      }
      if (fIncludeOrders)
      {
        foreach (FinOrder aOrder in m_vOrders)
          if (aOrder.StatusSegment != null)
          {
            aText.Append("; ");
            aText.Append(aOrder.StatusSegment.ToString());
          }
      }

      return aText.ToString();
    }

    /// <summary>
    /// Searches the HIRMG, then orphan HIRMS if requested, then order HIRMS if requested, and
    /// returns the first match or null. It has the same HIRMG precondition as BuildStatusText.
    /// </summary>
    public FinStatus FindStatusCode (int nStatusCode, bool fSearchOrphan, bool fSearchOrders)
    {
      FinStatus aStatus = m_aStatusSegment.FindStatus(nStatusCode);
      if (aStatus != null)
        return aStatus;

      if (fSearchOrphan)
      {
        foreach (FinStatusSegment aHIRMS in m_vOrphanStatusSegments)
        {
          aStatus = aHIRMS.FindStatus(nStatusCode);
          if (aStatus != null)
            return aStatus;
        }
      }

      if (fSearchOrders)
      {
        foreach (FinOrder aOrder in m_vOrders)
          if (aOrder.StatusSegment != null)
          {
            aStatus = aOrder.StatusSegment.FindStatus(nStatusCode);
            if (aStatus != null)
              return aStatus;
          }
      }

      return null;
    }

    /// <summary>
    /// Returns the first non-Success outcome, checking the HIRMG, then orphan HIRMS, then order
    /// HIRMS; a missing HIRMG is Error. If no code maps to a specific result but the HIRMG itself
    /// reports failure, the answer is still Error.
    /// </summary>
    public FinMessageResult EvaluateMessageResult ()
    {
      FinMessageResult nResult = FinMessageResult.Success;

      // HIRMG

      if (m_aStatusSegment == null)
        return FinMessageResult.Error;

      // The HIRMG passes a null segment type, so only the type-independent codes in
      // _EvaluateStatusSegment can match it.
      nResult = _EvaluateStatusSegment(null, m_aStatusSegment);
      if (nResult != FinMessageResult.Success)
        return nResult;

      // Orphan HIRMS

      foreach (FinStatusSegment aHIRMS in m_vOrphanStatusSegments)
      {
        int nRefSegNo = aHIRMS.Segment.RefSegNo;
        string sRequestSegmentType;
        // Orphan statuses are attributed by referenced segment number. 2 is the number Sign gives
        // HNSHK and 998 the number _CreateHNVSK sets, 999 is read as HNVSD, and any other number
        // is treated as referring to the HNSHA.
        switch (nRefSegNo)
        {
          case 2:
            sRequestSegmentType = "HNSHK";
            break;
          case 998:
            sRequestSegmentType = "HNVSK";
            break;
          case 999:
            sRequestSegmentType = "HNVSD";
            break;
          default:
            sRequestSegmentType = "HNSHA";
            break;
        }
        nResult = _EvaluateStatusSegment(sRequestSegmentType, aHIRMS);
        if (nResult != FinMessageResult.Success)
          return nResult;
      }

      // HIRMS for each order

      foreach (FinOrder aOrder in m_vOrders)
        if (aOrder.StatusSegment != null)
        {
          // The order type serves as the segment type, so HKIDN and HKVVB orders reach their
          // dedicated checks.
          nResult = _EvaluateStatusSegment(aOrder.OrderType, aOrder.StatusSegment);
          if (nResult != FinMessageResult.Success)
            return nResult;
        }

      if (!m_aStatusSegment.Success)
        return FinMessageResult.Error;

      return nResult;
    }

    // ----------------------------------------------------------------------
    // INTERNAL METHODS

    internal FinMessageBuffer GenerateReqMsgBuf (FinDialog aDialog)
    {
      // Called by the dialog when sending. Dialog ID and message number are only known here, so a
      // buffer built earlier by Sign was created with a null ID and number 0. That buffer is
      // patched in the else branch rather than rebuilt, since rebuilding would drop its signature
      // segments.
      if (m_nState != FinMessageState.Init && m_nState != FinMessageState.Signed)
        throw new InvalidOperationException("GenerateReqMsgBuf: Message not in Init or Signed state.");
      if (aDialog.Contact.FinTSVersion != m_nFinTSVersion)
        throw new InvalidOperationException("GenerateReqMsgBuf: FinTS version of contact does not match message.");

      m_sDialogID = aDialog.DialogID;
      m_nMsgNo = aDialog.NextMsgNo;

      // An unsigned message is built here with NumSignaturesRequired as it stands. If it is still
      // 0, orders start at segment 2 and the buffer reserves no signature slots.
      if (m_nState == FinMessageState.Init)
      {
        // build m_aReqMsgBuf

        _RenumOrders(m_nNumSignaturesRequired + 2);
        m_aReqMsgBuf = _GenerateReqMsgBuf();
      }
      else
      {
        // update dialog info

        m_aReqMsgBuf.DialogID = m_sDialogID;
        m_aReqMsgBuf.MsgNo = m_nMsgNo;
      }

      // FinTS protocol encryption by HNVSK..HNVSD envelope

      if (aDialog.Encryption != FinEncryption.None)
      {
        // Traced before Encrypt alters the buffer.
        FinMonitor.Singleton.TraceMsgBuf(aDialog, "Client message before encryption", m_aReqMsgBuf);

        byte[] vbCryptogram = null;
        FinSecureKey aBankKey = null;

        // PlainText still produces an HNVSK envelope, but Encrypt gets no key or cipher and the
        // cryptogram is the fixed PinTanDefaultValue. aBankKey stays null, so HNVSK takes its key
        // name from the contact and no padding is applied.
        if (aDialog.Encryption == FinEncryption.PlainText)
        {
          m_aReqMsgBuf.Encrypt(null, null);
          vbCryptogram = PinTanDefaultValue;
        }
        else
        {
          FinContact aContact = aDialog.Contact;
          FinSecurityProfile aProfile = aContact.SecurityProfile;

          // prepare bank key

          aBankKey = aContact.GetBankKey(FinSecureKeyType.BankCipheringKey);
          // Required even when the medium encrypts the session key, because the key's name goes
          // into HNVSK and its length sets the cryptogram padding.
          if (aBankKey == null)
            throw new FinSecurityException(FinSecurityExceptionCode.IncompleteSecurityMedia, "Missing key for encryption.");

          // generate key

          FinCipher nCipher = aProfile.CipherAlgorithm;
          IFinCipherAlgorithm aCipher = FinCipherAlgorithmFactory.CreateCipherAlgorithm(nCipher);
          // A fresh session key is generated for each message and encrypts the message body; only
          // the encrypted form of that key travels in HNVSK.
          byte[] vbKey = aCipher.GenerateSessionKey();

          // encrypt complete FinTS message

          m_aReqMsgBuf.Encrypt(vbKey, aCipher);

          IFinSecurityMedia aMedium = aContact.SecurityMedia;

          // encrypt session key, either by the medium itself or else by
          // the bank key

          if (aMedium != null && (aMedium.Capabilities & FinSecurityMediaCaps.CanVerifyEncrypt) != 0)
            vbCryptogram =
              aMedium.Encrypt
              (
              aContact,
              aBankKey,
              aProfile.CipherOperationMode,
              vbKey);

          else
            vbCryptogram =
              aBankKey.Encrypt
              (
              aProfile.CipherOperationMode,
              vbKey);
        }

        // build HNVSK

        FinSegment aHNVSK = _CreateHNVSK(aDialog.Contact, aBankKey,
          vbCryptogram, aDialog.Encryption, FinCompression.None);
      
        // HNVSK is inserted in front only after encryption, so it lies outside the encrypted part
        // and precedes any HNSHK.
        m_aReqMsgBuf.Insert(0, aHNVSK.GenerateBytes());
      }

      // The state moves to Sent even for an unsigned message; Sign and order changes are refused
      // from here on.
      m_nState = FinMessageState.Sent;
      return m_aReqMsgBuf;
    }

    // ----------------------------------------------------------------------

    internal void ParseRespMsgBuf (FinDialog aDialog, FinMessageBuffer aRespMsgBuf)
    {
      // Undoes the request's layers in reverse order: decrypt the HNVSK envelope, verify and strip
      // the HNSHA/HNSHK pair, then route what remains. Per the exception text, a count of 2 or
      // less means the buffer holds no content segments.
      if (m_nState != FinMessageState.Sent)
        throw new InvalidOperationException("ParseRespMsgBuf: Message has not been sent.");
      if (aRespMsgBuf.Count <= 2)
        throw new InvalidOperationException("ParseRespMsgBuf: Buffer contains no content segments.");
      if (aDialog.Contact.FinTSVersion != m_nFinTSVersion)
        throw new InvalidOperationException("ParseRespMsgBuf: FinTS version of dialog does not match message.");

      FinContact aContact = aDialog.Contact;
      IFinSecurityMedia aMedium = aContact.SecurityMedia;

      // store dialog ID of first response
      // check dialog message numbers (should match)

      if (m_sDialogID == "0")
      {
        // A request dialog ID of "0" adopts the bank's ID from this first response. Any later
        // mismatch of ID or message number is only traced, never fatal.
        m_sDialogID = aRespMsgBuf.DialogID;
      }
      else if (m_sDialogID != aRespMsgBuf.DialogID)
      {
        FinMonitor.Singleton.Trace(aDialog, "*** Dialog ID of response message does not match dialog ID of request!");
      }

      if (m_nMsgNo != aRespMsgBuf.MsgNo)
      {
        FinMonitor.Singleton.Trace(aDialog, "*** Message number of response message does not match message number of request!");
      }
      
      // remove FinTS protocol encryption envelope

      if (aRespMsgBuf.Encrypted)
      {
        if (aDialog.Encryption == FinEncryption.PlainText)
        {
          // Plain-text envelope: Decrypt with no key or cipher, mirroring the PlainText send path.
          aRespMsgBuf.Decrypt(null, null);
        }
        else
        {
          // parse HNVSK from message buffer

          FinSegmentBuffer aHNVSKBuf = aRespMsgBuf.FirstBuffer;
          FinSegment aHNVSKSeg = new FinSegment();
          aHNVSKSeg.ParseBytes(aHNVSKBuf);

          int nUserKeyElem, nBankKeyElem;
          // HNVSK version 3 carries an extra leading security-profile element, so every later
          // index is one higher. The key name is at 8 versus 7 and the algorithm group at 7 versus
          // 6, the same layout _CreateHNVSK writes.
          if (aHNVSKSeg.Version >= 3)
          {
            nUserKeyElem = 7;
            nBankKeyElem = 8;
          }
          else
          {
            nUserKeyElem = 6;
            nBankKeyElem = 7;
          }

          // Key number and version from the HNVSK key name select which user ciphering key the
          // medium returns.
          int nBankKeyNr = aHNVSKSeg.GetIntegerElement(nBankKeyElem, 5);
          int nBankKeyNrVersion = aHNVSKSeg.GetIntegerElement(nBankKeyElem, 6);

          // obtain user ciphering key from the security medium

          FinSecureKey aUserKey = aMedium.ObtainKey(aContact, FinSecureKeyType.UserCipheringKey, nBankKeyNr, nBankKeyNrVersion);

          if (aUserKey == null)
            throw new FinSecurityException(FinSecurityExceptionCode.DecryptFailure, "Missing key for decryption!");

          // prepare cipher algorithm

          FinOperationMode nCryptOperationMode = (FinOperationMode)aHNVSKSeg.GetIntegerElement(nUserKeyElem, 2);
          FinCipher nCipher = (FinCipher)aHNVSKSeg.GetIntegerElement(nUserKeyElem, 3);
          // Operation mode and cipher come from the bank's HNVSK, not the contact's profile, so
          // the bank's choice governs decryption.
          IFinCipherAlgorithm aCipher = FinCipherAlgorithmFactory.CreateCipherAlgorithm(nCipher);

          if (aCipher == null)
            throw new FinSecurityException(FinSecurityExceptionCode.DecryptFailure, "Unknown cipher algorithm!");

          // get crypted session key

          int nSessionKeyCryptedElem = aHNVSKSeg.Version >= 3 ? 7 : 6;
          // Component 4 of the algorithm group holds the encrypted session key, the same slot
          // _CreateHNVSK fills with its cryptogram.
          byte[] vbCryptedSessionKey = aHNVSKSeg.GetBinaryElement(nSessionKeyCryptedElem, 4).ToArray();

          // decrypt session key

          byte[] vbDecryptedSessionKey =
            aMedium.Decrypt
            (
              aContact,
              aUserKey,
              nCryptOperationMode,
              vbCryptedSessionKey);

          // decrypt rest of HNVSK envelope and entire FinTS message

          aRespMsgBuf.Decrypt(vbDecryptedSessionKey, aCipher);
        }

        FinMonitor.Singleton.TraceMsgBuf(aDialog, "Server message after decryption", aRespMsgBuf);
      }

      // check bank signature and remove signature end segment (HNSHA)

      if (aRespMsgBuf.Signed)
      {
        // parse HNSHK from first buffer

        FinSegmentBuffer aHNSHKBuf = aRespMsgBuf.FirstBuffer;
        // Both signature segments are parsed before anything is removed, because removal shifts
        // the buffer positions.
        FinSegment aHNSHKSeg = new FinSegment();
        aHNSHKSeg.ParseBytes(aHNSHKBuf);

        // parse HNSHA from last buffer

        FinSegmentBuffer aHNSHABuf = aRespMsgBuf.LastBuffer;
        FinSegment aHNSHASeg = new FinSegment();
        aHNSHASeg.ParseBytes(aHNSHABuf);

        // get bank signature

        FinByteBuffer vBankSignature = aHNSHASeg.GetBinaryElement(3, 1);

        // remove HNSHA

        aRespMsgBuf.RemoveAt(aRespMsgBuf.Count - 3);

        // check "validation result" (if present)

        int nValidationResultElem = aHNSHKSeg.Version >= 4 ? 3 : 2;
        // Version 4 shifts this element by one, like the HNSHK layout built in _CreateHNSHK. For a
        // PIN/TAN contact, a result of 0 or 900 and above is recorded as a dummy signature and
        // verification is skipped; other contacts always go on to verification.
        int nValidationResult = aHNSHKSeg.GetIntegerElement(nValidationResultElem, 1);
        if ((nValidationResult == 0 || nValidationResult >= 900) && aContact.IsPinTan)
        {
          m_nBankSignature = FinMessageBankSignature.DummySignature;
        }
        else
        {
          if (vBankSignature == null)
          {
            m_nBankSignature = FinMessageBankSignature.VerifyFailed;
            throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure, "Bank signature value not found!");
          }

          // look for new key in identification dialog
          // (response to first message in bank key initialization)

          FinSecureKey aBankKey;
          bool fNewBankKey;
          // Only the first response of a bank-key initialization dialog takes its verifying key
          // from an HIISA in that same message. A successful check is then recorded as
          // TentativelyVerified rather than Verified.
          if (aDialog.DialogType == FinDialogType.InitBankKey && aRespMsgBuf.MsgNo == 1)
          {
            fNewBankKey = true;
            aBankKey = _ExtractHIISA(aRespMsgBuf);
          }
          else
          {
            fNewBankKey = false;
            aBankKey = aContact.GetBankKey(FinSecureKeyType.BankAuthenticationKey);
          }

          if (aBankKey == null)
          {
            // A PIN/TAN contact without TanBankSignature tolerates the missing key as a dummy
            // signature; every other contact fails here.
            if (aContact.IsPinTan && !aContact.TanBankSignature)
            {
              m_nBankSignature = FinMessageBankSignature.DummySignature;
            }
            else
            {
              m_nBankSignature = FinMessageBankSignature.BankKeyNotFound;
              throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure, "Missing key for signature verification!");
            }
          }
          else
          {
            // verify bank signature
          
            int nHashAlgorithmElem = (aHNSHKSeg.Version >= 4) ? 10 : 9;
            int nSigOpModeElem = (aHNSHKSeg.Version >= 4) ? 11 : 10;

            // Hash algorithm and operation mode are read from the bank's HNSHK, at elements 10 and
            // 11 for version 4 or 9 and 10 before, the positions _CreateHNSHK fills.
            FinOperationMode nSigOpMode = (FinOperationMode)aHNSHKSeg.GetIntegerElement(nSigOpModeElem, 3);
            FinHash nHashAlg = (FinHash)aHNSHKSeg.GetIntegerElement(nHashAlgorithmElem, 2);

            // calculate hash

            IFinHashAlgorithm aHash = _CreateHashAlgorithm(aContact.SecurityProfile, nHashAlg);
            if (aHash == null)
            {
              m_nBankSignature = FinMessageBankSignature.VerifyFailed;
              throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure, "Unknown hash algorithm!");
            }

            // Hashed after the HNSHA was removed and before the HNSHK is removed below. The hash
            // therefore spans HNSHK through the last content segment, as on the request side,
            // where hashing precedes appending the HNSHA.
            byte[] vbHash = aRespMsgBuf.Hash(aHash);

            // verify

            byte[] vbSignature = vBankSignature.ToArray();
            bool fSignatureOk = false;
            // The capability check mirrors the encryption side: the medium verifies when it can,
            // otherwise the bank key object does.
            if (aMedium != null && (aMedium.Capabilities & FinSecurityMediaCaps.CanVerifyEncrypt) != 0)
              fSignatureOk = aMedium.Verify(aContact, aBankKey, nSigOpMode, nHashAlg, vbHash, vbSignature);
            else
              fSignatureOk = aBankKey.Verify(nSigOpMode, nHashAlg, vbHash, vbSignature);

            if (!fSignatureOk)
            {
              m_nBankSignature = FinMessageBankSignature.VerifyFailed;
              throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure, "Bank signature is invalid!");
            }

            m_nBankSignature = fNewBankKey
              ? FinMessageBankSignature.TentativelyVerified
              : FinMessageBankSignature.Verified;
          }
        }

        // Only now is the HNSHK dropped, leaving the routing loop with just the content segments.
        aRespMsgBuf.RemoveAt(0);
      }
      else
      {
        // Unsigned response; no verification is attempted.
        m_nBankSignature = FinMessageBankSignature.None;
      }

      // distribute response segments into: message status, order status, order response, orphan

      foreach (FinSegmentBuffer aSegBuf in aRespMsgBuf.Buffers)
      {
        FinSegment aRespSeg = new FinSegment();
        aRespSeg.ParseBytes(aSegBuf);

        FinOrder aOrder = null;
        int nRefSegNo = aRespSeg.RefSegNo;
        // A reference number of 0 or less never matches an order. A number with no matching order
        // falls through to the type checks, so an HIRMS referencing 998, for example, becomes an
        // orphan status.
        if (nRefSegNo > 0)
          aOrder = FindOrder(nRefSegNo);

        if (aOrder != null)
        {
          // Every order that receives any response segment is tagged with this message's dialog ID
          // and number.
          aOrder.SetMessageRef(m_sDialogID, m_nMsgNo);

          if (aRespSeg.Type == "HIRMS")
            aOrder.SetStatusSegment(new FinStatusSegment(aRespSeg));
          else
            aOrder.AddResponseSegment(aRespSeg);
        }
        else if (aRespSeg.Type == "HIRMG")
        {
          // If several HIRMG segments arrive, the last one parsed is kept.
          m_aStatusSegment = new FinStatusSegment(aRespSeg);
        }
        else if (aRespSeg.Type == "HIRMS")
        {
          m_vOrphanStatusSegments.Add(new FinStatusSegment(aRespSeg));
        }
        else
        {
          m_vOrphanResponseSegments.Add(aRespSeg);
        }
      }

      m_nState = FinMessageState.Done;
    }

    // ----------------------------------------------------------------------
    // PRIVATE METHODS

    private static IFinHashAlgorithm _CreateHashAlgorithm (FinSecurityProfile aProfile, FinHash nHashAlg)
    {
      // Other RDH versions, and all other profiles, get exactly the requested algorithm. The
      // factory's result may be null, which the verification path reports as an unknown hash
      // algorithm.
      if ((aProfile.SecurityProcCode == "RDH") && (nHashAlg == FinHash.Sha256Sha256))
      {
        // single SHA-256 for RDH-7 and RDH-9
        if (aProfile.SecurityProcVersion == 7 || aProfile.SecurityProcVersion == 9)
          return FinHashAlgorithmFactory.CreateHashAlgorithm(FinHash.Sha256);
      }
      return FinHashAlgorithmFactory.CreateHashAlgorithm(nHashAlg);
    }

    private void _BeforeSign (
      FinContact aContact)
    {
      // Shared precondition for both Sign overloads: the contact needs a user ID and a matching
      // version, and the message must be in Init or already Signed.
      if (aContact.UserID == null || aContact.FinTSVersion != m_nFinTSVersion)
        throw new InvalidOperationException("_BeforeSign: Inappropriate FinContact.");
      if (m_nState != FinMessageState.Init && m_nState != FinMessageState.Signed)
        throw new InvalidOperationException("_BeforeSign: Message not in Init or Signed state.");

      // Only the first signature builds the buffer. An unknown count of 0 becomes 1, so orders
      // then start at segment 3.
      if (m_nState == FinMessageState.Init)
      {
        // build m_aReqMsgBuf

        if (m_nNumSignaturesRequired == 0)
          m_nNumSignaturesRequired = 1;

        _RenumOrders(m_nNumSignaturesRequired + 2);
        m_aReqMsgBuf = _GenerateReqMsgBuf();
      }
    }

    private void _AfterSign (
      FinContact aContact)
    {
      // Runs only after the HNSHA was appended, so a signing call that throws earlier neither
      // counts a signature nor changes the state.
      aContact.CountSignature();
      m_nState = FinMessageState.Signed;
    }

    private FinMessageResult _EvaluateStatusSegment (
      string sRequestSegmentType,
      FinStatusSegment aHIRMX)
    {
      // Scans the statuses in order and returns at the first code that maps to a result.
      // Type-independent codes come first, so 9931, for example, gives ErrorPin for any segment.
      // Type-specific checks pair a code of 9000 or above with the DEG/GD position the status
      // points at; a null type matches no case.
      foreach (FinStatus aStatus in aHIRMX)
      {
        int nCode = aStatus.Code;
        int nDEG = aStatus.DEG;
        int nGD = aStatus.GD;

        if (nCode == 9942
          || nCode == 9931)
          return FinMessageResult.ErrorPin;

        if (nCode == 3916
          || nCode == 3932
          || nCode == 9932)
          return FinMessageResult.MustChangePin;

        if (nCode == 9390)
          return FinMessageResult.ErrorSignatureID;

        if (nCode == 9955)
          return FinMessageResult.ErrorTanProcess;

        switch (sRequestSegmentType)
        {
          case "HNSHK":   // signature start
            if (nCode >= 9000 && nDEG == 6 && nGD == 3)
              return FinMessageResult.ErrorCustSysID;
            break;
          case "HNSHA":   // signature end
            if (nCode >= 9000 && nDEG == 4 && nGD == 1)
              return FinMessageResult.ErrorPin;
            break;
          case "HNVSK":   // encryption
            if (nCode >= 9000 && nDEG == 4 && nGD == 3)
              return FinMessageResult.ErrorCustSysID;
            break;
          case "HKIDN":   // identification
            if (nCode >= 9000 && nDEG == 4 && nGD == 0)
              return FinMessageResult.ErrorCustSysID;
            break;
          case "HKVVB":   // processing preparation
            if (nCode >= 9000 && nDEG == 1 && nGD == 3)
              return FinMessageResult.ErrorProcPrepVersion;
            // Only this exact text, together with code 9010, turns an HKVVB status into ErrorPin.
            if (nCode == 9010 && aStatus.Text == "Anmeldung gescheitert") // "login failed"
              return FinMessageResult.ErrorPin;
            break;
        }
      }
      return FinMessageResult.Success;
    }

    private FinSecureKey _ExtractHIISA (FinMessageBuffer aMsgBuf)
    {
      // Returns the first HIISA whose parsed key is a bank authentication key. Other HIISA keys
      // are discarded, and null is returned when none qualifies.
      FinSecureKey aBankKey = null;

      foreach (FinSegmentBuffer aSegBuf in aMsgBuf.Buffers)
      {
        if (aSegBuf.SegmentType == "HIISA")
        {
          FinSegment aSeg = new FinSegment();
          aSeg.ParseBytes(aSegBuf);
          aBankKey = FinSecureKey.ParseHIISA(aSeg);
          if (aBankKey != null && aBankKey.KeyType == FinSecureKeyType.BankAuthenticationKey)
            break;
          aBankKey = null;
        }
      }

      return aBankKey;
    }

    private void _RenumOrders (int nStartSegNo)
    {
      // traverse orders and re-assign segment numbers starting with the 
      // number indicated

      foreach (FinOrder aOrder in m_vOrders)
      {
        // Changes order segments in place before _GenerateReqMsgBuf serializes them; a start of 3
        // with three orders gives 3, 4 and 5.
        aOrder.OrderSegment.SegNo = nStartSegNo++;
      }
    }

    private FinMessageBuffer _GenerateReqMsgBuf ()
    {
      // Holds only order segments at first. The last argument counts two extra entries plus one
      // HNSHK/HNSHA pair per signature plus the orders; one signature and two orders gives 6.
      FinMessageBuffer aBuf = new FinMessageBuffer(
        m_nFinTSVersion,
        m_sDialogID,
        m_nMsgNo,
        0,
        2 + 2 * m_nNumSignaturesRequired + m_vOrders.Count);

      // Orders are serialized in insertion order, matching the numbers _RenumOrders just assigned.
      foreach (FinOrder aOrder in m_vOrders)
        aBuf.Add(aOrder.OrderSegment.GenerateBytes());

      return aBuf;
    }

    private FinSegment _CreateHNVSK (FinContact aContact, FinSecureKey aKey,
      byte[] vbCryptogram, FinEncryption nEncryption, FinCompression nCompression)
    {
      FinSecurityProfile aProfile = aContact.SecurityProfile;

      // Left-pads with zeros to the key's byte length, so a 126-byte cryptogram with a 128-byte
      // key gets two leading zero bytes. Padding is skipped when there is no key, as on the
      // PlainText path.
      if (aKey != null && vbCryptogram.Length < aKey.KeyLength)
      {
        // need to left-pad cryptogram to byte size of key

        byte[] vbData = new byte[aKey.KeyLength];
        System.Buffer.BlockCopy(vbCryptogram, 0, vbData,
          aKey.KeyLength - vbCryptogram.Length, vbCryptogram.Length);
        vbCryptogram = vbData;
      }

      FinSegment aHNVSK = new FinSegment(
        "HNVSK",
        (m_nFinTSVersion >= 300) ? 3 : 2);


      // standard header
      aHNVSK.SegNo = 998;
      // Segment number 998 is what EvaluateMessageResult maps back to HNVSK. Later elements are
      // placed through the running nElem, so the version-3 profile shifts every following index by
      // one.
      int nElem = 2;

      // security profile
      if (aHNVSK.Version == 3)
      {
        aHNVSK.SetStringElement(nElem, 1, aProfile.SecurityProcCode);
        aHNVSK.SetIntegerElement(nElem, 2, aProfile.SecurityProcVersion);
        nElem++;
      }

      aHNVSK.SetIntegerElement(nElem++, 1, (int)nEncryption);

      // security application area

      aHNVSK.SetStringElement(nElem++, 1, "1");           // role = issuer
      aHNVSK.SetStringElement(nElem, 1, "1");

      // The key CID shares this element group with the customer system ID in component 3.
      if (aKey != null && aKey.CID != null)
        aHNVSK.SetBinaryElement(nElem, 2, aKey.CID);

      // customer system ID
      if (aContact.CustSysStat != 0)
      {
        // Reached only when CustSysStat is nonzero; otherwise component 3 stays unset.
        if (aContact.CustSysID != null)
          aHNVSK.SetStringElement(nElem, 3, aContact.CustSysID);
        else
          aHNVSK.SetStringElement(nElem, 3, "0");   // must be filled in
      }

      nElem++;

      // Date and time come from a single DateTime.Now read, so both components agree.
      DateTime dt = System.DateTime.Now;
      aHNVSK.SetStringElement(nElem, 1, "1");
      aHNVSK.SetDateElement(nElem, 2, new SwiftDate(dt));
      aHNVSK.SetTimeElement(nElem, 3, new SwiftTime(dt));
      nElem++;

      aHNVSK.SetStringElement(nElem, 1, "2");
      aHNVSK.SetIntegerElement(nElem, 2, (int)aProfile.CipherOperationMode);
      aHNVSK.SetStringElement(nElem, 3, "13"); // encryption algorithm = 2-key triple DES
      // The padded cryptogram goes into component 4, the slot where ParseRespMsgBuf reads the
      // bank's encrypted session key.
      aHNVSK.SetBinaryElement(nElem, 4, vbCryptogram);
      // Component 5 depends only on whether the contact is RDH.
      if (aContact.IsRDH) aHNVSK.SetStringElement(nElem, 5, "6");
      else aHNVSK.SetStringElement(nElem, 5, "5");
      aHNVSK.SetStringElement(nElem, 6, "1");
      nElem++;

      // The key name comes from the bank key when present. Without one, as with PlainText, the
      // contact's country, bank code and user ID are used with letter V and key number and version
      // 0.
      if (aKey != null)
      {
        aHNVSK.SetStringElement(nElem, 1, aKey.CountryCode);
        aHNVSK.SetStringElement(nElem, 2, aKey.BankCode);
        aHNVSK.SetStringElement(nElem, 3, aKey.UserID);
        aHNVSK.SetStringElement(nElem, 4, aKey.KeyTypeLetter);
        aHNVSK.SetIntegerElement(nElem, 5, aKey.KeyNumber);
        aHNVSK.SetIntegerElement(nElem, 6, aKey.KeyVersion);
      }
      else
      {
        aHNVSK.SetStringElement(nElem, 1, aContact.CountryCode);
        aHNVSK.SetStringElement(nElem, 2, aContact.BankCode);
        aHNVSK.SetStringElement(nElem, 3, aContact.UserID);
        aHNVSK.SetStringElement(nElem, 4, "V");
        aHNVSK.SetStringElement(nElem, 5, "0");
        aHNVSK.SetStringElement(nElem, 6, "0");
      }
      nElem++;

      // Compression is always the last element.
      aHNVSK.SetIntegerElement(nElem, 1, (int)nCompression);

      return aHNVSK;
    }

    private FinSegment _CreateHNSHA (int nSegNo,
      byte[] vbSignature, string sPin, string sTan)
    {
      // Segment version 2 from FinTS 300. Signature and PIN are independent: key signing fills
      // element 3 and PIN/TAN fills element 4, and a TAN is written only together with a PIN.
      int nVersion = (this.m_nFinTSVersion >= 300) ? 2 : 1;
      FinSegment aHNSHA = new FinSegment("HNSHA", nVersion);
      aHNSHA.SegNo = nSegNo;

      // header
      aHNSHA.SetStringElement(2, 1, "1"); // security reference number - same as in HNSHK

      // signature
      if (vbSignature != null)
        aHNSHA.SetBinaryElement(3, 1, vbSignature);

      // password
      if (sPin != null)
      {
        aHNSHA.SetStringElement(4, 1, sPin);
        if (sTan != null)
          aHNSHA.SetStringElement(4, 2, sTan);
      }

      return aHNSHA;
    }

    private FinSegment _CreateHNSHK (
      FinContact aContact,
      FinSecureKey aKey,
      FinSignerRole nSignerRole,
      int nSegNo)
    {
      FinSegment aHNSHK = new FinSegment(
        "HNSHK",
        m_nFinTSVersion >= 300 ? 4 : 3);
      // Version 4 from FinTS 300 adds the leading profile element and shifts later ones;
      // ParseRespMsgBuf relies on the same shift when reading the bank's HNSHK.
      aHNSHK.SegNo = nSegNo;

      FinSecurityProfile aProfile = aContact.SecurityProfile;

      // security profile
      int nElem = 2;

      if (aHNSHK.Version == 4)
      {
        aHNSHK.SetStringElement(nElem, 1, aProfile.SecurityProcCode);
        aHNSHK.SetIntegerElement(nElem, 2, aProfile.SecurityProcVersion);
        nElem++;
      }

      int nSecurityFunction;
      // RDH from FinTS 300 uses 1 for security procedure version 1 or a user signature key, and 2
      // otherwise. RDH below 300 always uses 1, DDV always 2, and other procedures take the
      // contact's SecurityFunction.
      if (aContact.IsRDH)
      {
        if (m_nFinTSVersion >= 300)
        {
          if (aContact.SecurityProcVersion == 1)
            nSecurityFunction = 1;
          else if (aKey != null)
            nSecurityFunction = (aKey.KeyType == FinSecureKeyType.UserSignatureKey) ? 1 : 2;
          else
            nSecurityFunction = 2;
        }
        else
        {
          nSecurityFunction = 1;
        }
      }
      else if (aContact.IsDDV)
        nSecurityFunction = 2;
      else
        nSecurityFunction = aContact.SecurityFunction;

      aHNSHK.SetIntegerElement(nElem++, 1, nSecurityFunction);

      // security control reference number

      aHNSHK.SetStringElement(nElem++, 1, "1");
      aHNSHK.SetStringElement(nElem++, 1, "1");
      // Signer roles numbered 1000 or above are written as 1; the enum value itself still drives
      // the switch below.
      aHNSHK.SetIntegerElement(nElem++, 1, ((int)nSignerRole) < 1000 ? (int)nSignerRole : 1);       // role
      aHNSHK.SetStringElement(nElem, 1, "1");

      if (aKey != null && aKey.CID != null)
        aHNSHK.SetBinaryElement(nElem, 2, aKey.CID);   // key CID

      // The key's own signature ID wins when it is 0 or more. With contact 41, a key at -1 writes
      // 41 and a key at 7 writes 7.
      long nSigID = aContact.SignatureID;
      if (aKey != null && aKey.SignatureID >= 0)
        nSigID = aKey.SignatureID;
      string sSigID = nSigID.ToString();
      string sCustSysID = aContact.CustSysID;

      // Key initialization and customer-system-ID synchronization send customer system ID "0" and
      // signature ID "1". Signature-ID synchronization keeps the customer system ID but sends a
      // fixed signature ID.
      switch (nSignerRole)
      {
        case FinSignerRole.SignerInitUserKey:
          sCustSysID = "0";
          sSigID = "1";
          break;
        case FinSignerRole.SignerSyncCustSysID:
          sCustSysID = "0";
          sSigID = "1";
          break;
        case FinSignerRole.SignerSyncSigID:
          sSigID = "9999999999999999";
          break;
      }

      // A required but missing customer system ID is traced and replaced by "0" instead of
      // failing.
      if (aContact.CustSysStat != 0)
      {
        // customer system ID is required

        if (sCustSysID == null)
        {
          FinMonitor.Singleton.Trace(null, "*** Required CustSysID is missing!");
          sCustSysID = "0";
        }
        aHNSHK.SetStringElement(nElem, 3, sCustSysID);
      }

      nElem++;

      // signature ID
      aHNSHK.SetStringElement(nElem++, 1, sSigID);

      // date and time
      DateTime dt = System.DateTime.Now;
      aHNSHK.SetStringElement(nElem, 1, "1");
      aHNSHK.SetDateElement(nElem, 2, new SwiftDate(dt));
      aHNSHK.SetTimeElement(nElem, 3, new SwiftTime(dt));
      nElem++;

      FinHash nHashAlg = aProfile.SignatureHashAlgorithm;
      FinOperationMode nOpMode = aProfile.SignatureOperationMode;

      // Only a user signature key switches to the digital-signature hash and mode; every other
      // case keeps the plain signature settings.
      if (aKey != null && aKey.KeyType == FinSecureKeyType.UserSignatureKey)
      {
        nHashAlg = aProfile.DigitalSignatureHashAlgorithm;
        nOpMode = aProfile.DigitalSignatureOperationMode;
      }

      aHNSHK.SetStringElement(nElem, 1, "1");
      aHNSHK.SetIntegerElement(nElem, 2, (int)nHashAlg); // hash algorithm
      aHNSHK.SetStringElement(nElem, 3, "1");
      nElem++;

      aHNSHK.SetStringElement(nElem, 1, "6");
      // DDV contacts get a different signature-algorithm code than all other contacts.
      aHNSHK.SetStringElement(nElem, 2, aContact.IsDDV ? "1" : "10"); // signature algorithm
      aHNSHK.SetIntegerElement(nElem, 3, (int)nOpMode); // operation mode
      nElem++;

      // key name

      if (aKey != null)
      {
        // The key name comes from the key when given. Otherwise the contact supplies it, with
        // letter S and key number and version 0.
        aHNSHK.SetStringElement(nElem, 1, aKey.CountryCode);
        aHNSHK.SetStringElement(nElem, 2, aKey.BankCode);
        aHNSHK.SetStringElement(nElem, 3, aKey.UserID);
        aHNSHK.SetStringElement(nElem, 4, aKey.KeyTypeLetter);
        aHNSHK.SetIntegerElement(nElem, 5, aKey.KeyNumber);
        aHNSHK.SetIntegerElement(nElem, 6, aKey.KeyVersion);
      }
      else
      {
        aHNSHK.SetStringElement(nElem, 1, aContact.CountryCode);
        aHNSHK.SetStringElement(nElem, 2, aContact.BankCode);
        aHNSHK.SetStringElement(nElem, 3, aContact.UserID);
        aHNSHK.SetStringElement(nElem, 4, "S");
        aHNSHK.SetStringElement(nElem, 5, "0");                         // key number
        aHNSHK.SetStringElement(nElem, 6, "0");                         // key version
      }

      // ready

      return aHNSHK;
    }

    // ----------------------------------------------------------------------

    private int m_nFinTSVersion;
    /// <summary>
    /// Null until GenerateReqMsgBuf. A value of "0" is replaced by the response's dialog ID in
    /// ParseRespMsgBuf.
    /// </summary>
    private string m_sDialogID;
    private int m_nMsgNo;
    /// <summary>
    /// 0 means unknown. The property allows 1..3 and the first Sign forces 0 to 1; the value shapes
    /// both the segment numbering and the buffer size.
    /// </summary>
    private int m_nNumSignaturesRequired;

    private ArrayList m_vOrphanResponseSegments;
    private ArrayList m_vOrphanStatusSegments;
    /// <summary>
    /// Insertion order fixes segment numbering and the serialization order.
    /// </summary>
    private ArrayList m_vOrders;

    /// <summary>
    /// Advances Init, then Signed (optional), then Sent, then Done; each public mutator checks it
    /// first.
    /// </summary>
    private FinMessageState m_nState;
    /// <summary>
    /// Set from the response's HIRMG; null until then.
    /// </summary>
    private FinStatusSegment m_aStatusSegment;

    // generated by:
    // - Sign
    // - GenerateReqMsgBuf
    private FinMessageBuffer m_aReqMsgBuf;

    // generated by:
    // - ParseRespMsgBuf
    private FinMessageBankSignature m_nBankSignature;

    // ----------------------------------------------------------------------
    // STATIC FIELDS

    private static readonly byte[] PinTanDefaultValue = new byte[8];
  }
}
