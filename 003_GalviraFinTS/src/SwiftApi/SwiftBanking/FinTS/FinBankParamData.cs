/*
 * Holds a server's bank parameter data as an ordered list of FinSegment objects, with the HIBPA
 * header expected at index 0. Segments come in through Add, either one at a time or from Read,
 * which pulls segments off a stream until none are left. Add also caches the HIPINS, DIPINS and
 * HISHV segments for the PIN/TAN and security-method properties, and records where the parameter
 * segments begin. The HIBPA properties read fixed group/element positions of the first segment.
 * Count, the indexer and FinParamDataEnumerator all count from the recorded start, so enumeration
 * skips the leading segments, while Write stores the whole sequence.
 */
using System;
using System.IO;
using System.Collections;

namespace Galvira.FinTS
{
    #region Helper Classes
    /// <summary>
    /// The enumerator class cannot be instantiated from outside.
    /// Lets collections enumerate the FinTS segments in their collections.
    /// </summary>
    internal class FinParamDataEnumerator : IEnumerator
    {
        /// <summary>
        /// The collection being walked. Elements are fetched through its indexer, so positions are
        /// relative to its first parameter segment, not to the stored sequence.
        /// </summary>
        private FinBankParamData m_aBPD;
        /// <summary>
        /// Current position; -1 means before the first element, as set by the constructor and
        /// Reset.
        /// </summary>
        private int m_nIndex;

        #region IEnumerator members
        public void Reset()
        {
            m_nIndex = -1;
        }

        public object Current
        {
            get
            {
                // Only the before-start position is rejected here; an index at or past Count is
                // handed on to the collection's indexer.
                if (m_nIndex == -1)
                {
                    throw new InvalidOperationException();
                }
                return m_aBPD[m_nIndex];
            }
        }

        public bool MoveNext()
        {
            // Advances first and then compares with Count, so the first call moves from -1 to 0.
            // Count throws InvalidOperationException on an empty collection, so enumerating an
            // empty instance raises that exception from here.
            m_nIndex++;
            return (m_nIndex < m_aBPD.Count);
        }
        #endregion

        internal FinParamDataEnumerator(FinBankParamData aBPD)
        {
            m_aBPD = aBPD;
            m_nIndex = - 1;
        }
    }
    #endregion

    /// <summary>
    /// A collection of freely exchangeable bank parameter data segments.
    /// </summary>
    public sealed class FinBankParamData : IEnumerable
    {
        #region Construction
        /// <summary>
        /// Private accessors for special BPD segments.
        /// </summary>
        private FinSegment m_aHIPINS;
        /// <summary>
        /// Set by Add when these segments arrive, so the PIN/TAN properties need no search; DIPINS
        /// is used only when no HIPINS segment was added.
        /// </summary>
        private FinSegment m_aDIPINS;
        /// <summary>
        /// Holds the HISHV segment wrapped in FinSecurityMethodParam; the HISHV and
        /// SecurityMethodParam properties both read from this one wrapper.
        /// </summary>
        private FinSecurityMethodParam m_aHISHV;

        /// <summary>
        /// The index of the first BPD segment which is not from the composite element part.
        /// </summary>
        private int m_iFirstParamData;

        /// <summary>
        /// Holds all BPD segments.
        /// </summary>
        private FinSegments m_aBPDSequence = new FinSegments();

        /// <summary>
        /// Construction of the instance.
        /// </summary>
        public FinBankParamData() { }

        /// <summary>
        /// Construction of the instance.
        /// </summary>
        /// <param name="aHIBPA">The mandatory first BPD element.</param>
        public FinBankParamData(FinSegment aHIBPA)
        {
            // Puts the segment into the sequence directly, without going through Add, so HIBPA
            // sits at index 0 and later Add calls still find the start of the parameter segments.
            if (aHIBPA == null)
                throw new ArgumentNullException();

            if (aHIBPA.Type != "HIBPA")
                throw new ArgumentException();

            m_aBPDSequence.Add(aHIBPA);
        }

        #endregion
        #region Loading

        /// <summary>
        /// Returns whether the BPD collection is empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return (m_aBPDSequence.Count == 0); }
        }

        /// <summary>
        /// Clears all BPD data.
        /// </summary>
        public void Clear()
        {
            // Resets the cached segments and the start index together with the sequence, so a
            // reused instance keeps no references into the discarded data.
            m_aBPDSequence.Clear();
            m_aHIPINS = null;
            m_aDIPINS = null;
            m_aHISHV = null;
            m_iFirstParamData = 0;
        }

        /// <summary>
        /// Adds another collection element / segment while validating the 
        /// collection content.
        /// </summary>
        /// <param name="aBPDSegment"></param>
        internal void Add(FinSegment aBPDSegment)
        {
            // Types not listed here are only appended. A second DIPINS, HIPINS or HISHV replaces
            // the cached one, while both copies stay in the sequence.
            switch (aBPDSegment.Type)
            {
                // Wichtige Segmente.
                case "DIPINS":
                    m_aDIPINS = aBPDSegment;
                    break;
                case "HIPINS":
                    m_aHIPINS = aBPDSegment;
                    break;
                case "HISHV":
                    m_aHISHV = new FinSecurityMethodParam(aBPDSegment);
                    break;
            }

            // Marks the first segment with a six-character type as the start of the parameter
            // segments. For example, adding HIBPA, HIKOM, HISHV and then HISALS sets the index to
            // 3 when HISALS arrives, because its position equals the current count. A nonzero
            // index is kept from then on; a value of 0 is checked again on the next add.
            if (m_iFirstParamData == 0 && aBPDSegment.Type.Length == 6)
            {
                m_iFirstParamData = m_aBPDSequence.Count;
            }

            // Appended after the index check, so the recorded position is this segment's own
            // index.
            m_aBPDSequence.Add(aBPDSegment);
        }
        #endregion

        #region HIBPA
        public FinSegment HIBPA
        {
            get
            {
                // Every HIBPA property below goes through this getter, so each one throws
                // InvalidOperationException when the collection is empty or index 0 holds another
                // segment type.
                if (IsEmpty)
                {
                    throw new InvalidOperationException("HIBPA: No BPD segments are available.");
                }
                FinSegment aHIBPA = m_aBPDSequence[0];
                if (aHIBPA.Type != "HIBPA")
                {
                    throw new InvalidOperationException("HIBPA: First BPD segment is no HIBPA segment.");
                }
                return aHIBPA;
            }
        }

        public string CountryCode
        {
            // Country code and bank code are elements 1 and 2 of group 3 of the HIBPA segment.
            get { return HIBPA.GetStringElement(3, 1); }
        }

        public string BankCode
        {
            get { return HIBPA.GetStringElement(3, 2); }
        }

        public int Version
        {
            get { return HIBPA.GetIntegerElement(2, 1); }
        }

        public string BankName
        {
            get { return HIBPA.GetStringElement(4, 1); }
        }

        public int MaxOrderTypes
        {
            get { return HIBPA.GetIntegerElement(5, 1); }
        }

        public FinLanguage[] Languages
        {
            get
            {
                // The array size comes from MaxGD for group 6, and the 1-based element positions
                // are copied into a 0-based array; FinTSVersions does the same for group 7.
                int iCount = HIBPA.MaxGD(6);
                FinLanguage[] aLanguages = new FinLanguage[iCount];
                for (int i = 1; i <= iCount; ++i)
                {
                    aLanguages[i-1] = (FinLanguage) HIBPA.GetIntegerElement(6, i);
                }
                return aLanguages;
            }
        }

        public int[] FinTSVersions
        {
            get
            {
                int iCount = HIBPA.MaxGD(7);
                int[] aVersions = new int[iCount];
                for (int i = 1; i <= iCount; ++i)
                {
                    aVersions[i - 1] = HIBPA.GetIntegerElement(7, i);
                }
                return aVersions;
            }
        }

        public int MaxMsgSize
        {
            get { return HIBPA.GetIntegerElement(8, 1); }
        }

        public int MinTimeout
        {
            get { return HIBPA.GetIntegerElement(9, 1); }
        }

        public int MaxTimeout
        {
            get { return HIBPA.GetIntegerElement(10, 1); }
        }
        #endregion

        #region Specific BPD Segments
        /// <summary>
        /// Das HIKOM-Segment.
        /// </summary>
        public FinSegment HIKOM
        {
            get
            {
                // Searched by type across the whole sequence on each access, unlike the segments
                // that Add caches.
                return m_aBPDSequence.FindSegment("HIKOM", 0);
            }
        }

        /// <summary>
        /// Das HISHV-Segment.
        /// </summary>
        public FinSegment HISHV
        {
            get
            {
                // Null until a HISHV segment has been added.
                if (m_aHISHV != null)
                {
                    return m_aHISHV.HISHV;
                }
                return null;
            }
        }

        public FinSecurityMethodParam SecurityMethodParam
        {
            get
            {
                return m_aHISHV;
            }
        }

        /// <summary>
        /// Das HIKPV-Segment.
        /// </summary>
        public FinSegment HIKPV
        {
            get
            {
                return m_aBPDSequence.FindSegment("HIKPV", 0);
            }
        }

        public int MinLenPin
        {
            get
            {
                // The result is 0 when neither PIN segment is present. With HIPINS, element 1 of
                // group 5 is used and a value of 0 becomes 1; with only DIPINS, the fixed value 1
                // applies.
                int n = 0;
                if (m_aHIPINS != null)
                {
                    n = m_aHIPINS.GetIntegerElement(5, 1);
                    if (n == 0)
                    {
                        n = 1;
                    }
                }
                else if (m_aDIPINS != null)
                {
                    n = 1;
                }
                return n;
            }
        }

        public int MaxLenPin
        {
            get
            {
                int n = 0;
                if (m_aHIPINS != null)
                {
                    // Same pattern as MinLenPin with element 2: a value of 0 becomes 99, and
                    // DIPINS alone gives 6.
                    n = m_aHIPINS.GetIntegerElement(5, 2);
                    if (n == 0)
                    {
                        n = 99;
                    }
                }
                else if (m_aDIPINS != null)
                {
                    n = 6;
                }
                return n;
            }
        }

        public int MaxLenTan
        {
            get
            {
                int n = 0;
                if (m_aHIPINS != null)
                {
                    // Element 3 of group 5: a value of 0 becomes 99, and DIPINS alone gives 35.
                    n = m_aHIPINS.GetIntegerElement(5, 3);
                    if (n == 0)
                    {
                        n = 99;
                    }
                }
                else if (m_aDIPINS != null)
                {
                    n = 35;
                }
                return n;
            }
        }

        /// <summary>
        /// Gibt den Text "Benutzerkennung" aus dem Element HIPINS Gruppe 5 zurück.
        /// </summary>
        public string TextUserID
        {
            get
            {
                if (m_aHIPINS != null)
                {
                    // Null when no HIPINS segment exists; DIPINS is not consulted here.
                    return m_aHIPINS.GetStringElement(5, 4);
                }
                return null;
            }
        }

        /// <summary>
        /// Gibt den Text "Kundenkennung" aus dem Element HIPINS Gruppe 5 zurück.
        /// </summary>
        public string TextCustID
        {
            get
            {
                if (m_aHIPINS != null)
                {
                    return m_aHIPINS.GetStringElement(5, 5);
                }
                return null;
            }
        }

        public FinSegment HIPINS
        {
            get
            {
                return m_aHIPINS;
            }
        }

        public FinSegment DIPINS
        {
            get
            {
                return m_aDIPINS;
            }
        }
        #endregion

        #region Methods
        public FinSegment FindParameterSegment(string sSegmentType, int nMaxSegmentVersion)
        {
            // Searches the whole stored sequence, leading segments included, and passes the
            // version limit to FinSegments.FindSegment.
            return m_aBPDSequence.FindSegment(sSegmentType, nMaxSegmentVersion);
        }

        /// <summary>
        /// Ist TAN für die Segmentart nötig?
        /// </summary>
        /// <param name="sSegmentType"></param>
        /// <returns>1: TAN nötig; 0: keine TAN nötig; -1: Segmentart nicht unterstützt.</returns>
        public int TanRequired(string sSegmentType)
        {
            // A null type throws ArgumentNullException and an empty one
            // ArgumentOutOfRangeException, both before any segment is read.
            if (sSegmentType == null)
            {
                throw new ArgumentNullException();
            }
            if (sSegmentType.Length == 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            FinSegment segment = null;
            int res = -1;
            int nGroup = 0;
            int nIndex = 0;
            // HIPINS takes precedence over DIPINS. With neither present, the type counts as
            // unsupported and -1 is returned.
            if (m_aHIPINS != null)
            {
                segment    = m_aHIPINS;
                nGroup = 5;
                nIndex = 6; // Start bei Einzeltext 6 der 5. Gruppe.
            }
            else if (m_aDIPINS != null)
            {
                segment    = m_aDIPINS;
                nGroup = 4;
                nIndex = 1; // Start bei Einzeltext 1 der 4. Gruppe.
            }
            else
            {
                return -1;
            }

            // Walks pairs of elements: a segment type followed by its TAN flag. For example, if
            // HIPINS group 5 holds HKUEB, true, HKSAL, false from element 6 on, a call for HKSAL
            // skips elements 6 and 7, matches at 8 and returns 0 from the flag at 9. The loop
            // stops at the first null element, which leaves -1 when the type is not listed.
            while (true)
            {
                string sType = segment.GetStringElement(nGroup, nIndex);
                if (sType == null)
                {
                    break;
                }
                if (segment.GetStringElement(nGroup, nIndex) == sSegmentType)
                {
                    res = segment.GetBoolElement(nGroup, nIndex + 1) ? 1 : 0;
                    break;
                }
                // Skips the flag and moves to the next type.
                nIndex += 2;
            }
            return res;
        }
        #endregion

        #region IEnumerable

        /// <summary>
        /// Returns the number of segments in the collection, excluding header.
        /// </summary>
        public int Count
        {
            get
            {
                if (IsEmpty)
                {
                    throw new InvalidOperationException("Count: No BPD segments are available.");
                }
                // Segments before the recorded start are left out. With seven stored segments and
                // a start index of 3, Count is 4.
                return (m_aBPDSequence.Count - m_iFirstParamData);
            }
        }

        /// <summary>
        /// Access to a specific segment via index.
        /// </summary>
        public FinSegment this[int i]
        {
            get
            {
                if (IsEmpty)
                {
                    throw new InvalidOperationException("Indexer: No BPD segments are available.");
                }
                // Index i is offset by the start index, so with a start of 3, this[0] returns the
                // fourth stored segment.
                return m_aBPDSequence[m_iFirstParamData + i];
            }
        }

        /// <summary>
        /// Returns an enumerator which allows to enumerate the segments in a collection.
        /// </summary>
        /// <returns>The enumerator object.</returns>
        public IEnumerator GetEnumerator()
        {
            // Each call returns a new enumerator, positioned before the first parameter segment.
            return new FinParamDataEnumerator(this);
        }
        #endregion

        #region Loading and Storing
        /// <summary>
        /// Writes the segment sequence to a stream.
        /// </summary>
        /// <param name="aStream">Target stream.</param>
        public void Write(Stream aStream)
        {
            if (aStream == null)
            {
                throw new System.ArgumentNullException();
            }

            // Writes the full sequence, header segments included, unlike Count and the indexer.
            m_aBPDSequence.Write(aStream, false);
        }

        /// <summary>
        /// Reads segments from an incoming text stream until it is exhausted.
        /// </summary>
        /// <param name="aStream">Incoming stream.</param>
        /// <returns>A new FinBankParamData instance holding all segments read from the stream.</returns>
        public static FinBankParamData Read(Stream aStream)
        {
            if (aStream == null)
            {
                throw new System.ArgumentNullException();
            }

            FinBankParamData aBPD = new FinBankParamData();
            // Each segment goes through Add, so the cached segments and the start index are set as
            // in normal loading. A stream with no segments gives an empty instance, whose HIBPA
            // and Count then throw.
            while (true)
            {
                FinSegment aSegment = FinSegment.Read(aStream, Int32.MaxValue, true);
                if (aSegment == null)
                {
                    break;
                }
                aBPD.Add(aSegment);
            }
            return aBPD;
        }
        #endregion
    }
}
