/*
 * Holds the raw bytes of one FinTS segment. Read pulls bytes from a stream through a
 * FinSegmentScanner until it reports end of segment, enforcing a size limit and copying binary
 * payloads without scanning them. Scan finds the end of a segment already in a byte array and
 * returns a buffer for that range. ToString gives a printable form: control bytes become '·' and
 * chosen elements of some segment types are masked.
 */
using System;
using System.IO;
using System.Text;

namespace Galvira.FinTS
{
    public class FinSegmentBuffer : FinByteBuffer
    {
        /// <summary>
        /// The type is the text before the first ':', '+' or '\'', so "HNSHA:5:2+..." gives
        /// "HNSHA". An empty buffer gives null, and data with no delimiter throws
        /// FinParseException.
        /// </summary>
        public string SegmentType
        {
            get
            {
                if (Length == 0)
                    return null;
                StringBuilder aType = new StringBuilder(6);
                byte[] vbBytes = Bytes;
                for (int i = Offset, n = Offset + Length; i < n; i++)
                {
                    char chByte = (char)vbBytes[i];
                    if (chByte == ':' || chByte == '+' || chByte == '\'')
                        // Ende des Segmenttyps
                        return aType.ToString();
                    else 
                        aType.Append(chByte);
                }
                throw new FinParseException(FinParseExceptionCode.ScannerException, "Invalid segment data.");
            }
        }



        public FinSegmentBuffer()
        { }


        public FinSegmentBuffer(int nInitialCapacity)
         : base(nInitialCapacity)
        { }


        public FinSegmentBuffer(byte[] vbBytes, int nOffset, int nLength)
         : base(vbBytes, nOffset, nLength)
        { }


        /// <summary>
        /// Returns null when the stream is already at its end, or, with fSkipLeadingWhitespace,
        /// holds only whitespace.
        /// </summary>
        public static FinSegmentBuffer Read(Stream aStream, int nMaxSize, bool fSkipLeadingWhitespace)
        {
            if (aStream == null)
                throw new ArgumentNullException();
            if (nMaxSize <= 0)
                throw new ArgumentOutOfRangeException();

            FinSegmentBuffer aSegBuff = new FinSegmentBuffer();
            return aSegBuff._Read(aStream, nMaxSize, fSkipLeadingWhitespace) ? aSegBuff
                                                                             : null;
        }



        private bool _Read(Stream aStream, int nMaxSize, bool fSkipLeadingWhitespace)
        {
            FinSegmentScanner aScanner = new FinSegmentScanner();
            int nByte;
            // The loop stops on the first non-whitespace byte and keeps it in nByte, so the
            // do-loop appends it first.
            if (fSkipLeadingWhitespace) {
                while ((nByte = aStream.ReadByte()) >= 0 && Char.IsWhiteSpace((char)nByte))
                    ;
                // aber nicht das erste Nicht-Whitespace von dem Stream lesen!
            }
            else
                nByte = aStream.ReadByte();

            if (nByte < 0)
                return false;

            do {
                // nMaxSize is the remaining byte budget. With a limit of 5, a 5-byte segment ends
                // cleanly, while a sixth byte throws TooBig before it is appended.
                if (nMaxSize == 0)
                    throw new FinParseException(FinParseExceptionCode.TooBig, "FinSegment exceeds allowed max size.");
                AppendByte((byte)nByte);
                nMaxSize--;
                // Binary payloads are appended by AppendByteStream without going through Scan, so
                // delimiter bytes inside them cannot end the segment early.
                aScanner.Scan((byte)nByte);
                if (aScanner.EndOfSegment) {
                    return true;
                }
                else if (aScanner.State == FinSegmentScannerState.ParseError)
                    throw new FinParseException(FinParseExceptionCode.ScannerException,
                                                "FinSegment data is completely malformed.");
                // Binärdaten?
                else if (aScanner.State == FinSegmentScannerState.AfterBinLength && aScanner.BinLength > 0) {
                    // genug Platz für die Binärdaten?
                    if (aScanner.BinLength > nMaxSize)
                        throw new FinParseException(FinParseExceptionCode.TooBig,
                                                    "Binary size exceeds allowed max segment size.");
                    // lies die Binärdaten
                    int nReadLength = AppendByteStream(aStream, aScanner.BinLength);
                    // A stream that ends inside a binary payload gives a short read and counts as
                    // an incomplete segment.
                    if (nReadLength < aScanner.BinLength)
                        // Stream-Ende inmitten der Binärdaten
                        throw new FinParseException(FinParseExceptionCode.IncompleteSegment,
                                                    "End of data inside of binary data element.");
                    nMaxSize -= aScanner.BinLength;
                }
            }
            while ((nByte = aStream.ReadByte()) >= 0);

            // Reached only when the stream ends before the scanner has seen the segment
            // terminator.
            throw new FinParseException(FinParseExceptionCode.IncompleteSegment, "End of data inside of segment.");
        }



        /// <summary>
        /// Walks the array through the scanner and jumps the index over binary payloads instead of
        /// scanning them. The result uses nOffset and the scanner's Length. It throws
        /// IncompleteSegment when nLength runs out first.
        /// </summary>
        public static FinSegmentBuffer Scan(byte[] vbBytes, int nOffset, int nLength)
        {
            FinSegmentScanner aScanner = new FinSegmentScanner();
            int nIndex = nOffset;
            while (!aScanner.EndOfSegment) {
                if (nLength == 0)
                    throw new FinParseException(FinParseExceptionCode.IncompleteSegment, "End of data inside of segment.");
                byte nByte = vbBytes[nIndex++];
                nLength--;
                if (aScanner.Scan(nByte) == FinSegmentScannerState.AfterBinLength) {
                    // Binärdaten?
                    if (aScanner.BinLength > nLength)
                        throw new FinParseException(FinParseExceptionCode.IncompleteSegment,
                                                    "End of data inside of binary data element.");
                    nIndex += aScanner.BinLength;
                    nLength -= aScanner.BinLength;
                }
            }
            return new FinSegmentBuffer(vbBytes, nOffset, aScanner.Length);
        }
 
  

        // orderdaten durch · ersetzen, um in debug-strings aus sensiblen aber uninteressanten
        // segmenten die sensiblen aber uninteressanten Daten zu verheimlichen

        private static void _MaskElement(char[] vchSeg, int nDEG, int nGD)
        {
            // Masks one element: the StartElement whose DEG and GD match switches masking on, and
            // the next StartElement stops it. Binary payloads are skipped in every case, and are
            // overwritten only inside the target element.
            FinSegmentScanner aScanner = new FinSegmentScanner();
            bool fStartFound = false;

            for (int i = 0; i < vchSeg.Length; i++) {
                switch (aScanner.Scan((byte)vchSeg[i])) {
                case FinSegmentScannerState.StartElement: 
                    if (fStartFound)
                        return;

                    if (aScanner.DEG == nDEG && aScanner.GD == nGD)
                        fStartFound = true;

                    break;

                case FinSegmentScannerState.Vanilla:
                    if (fStartFound)
                        vchSeg[i] = '·';
                    break;

                case FinSegmentScannerState.AfterBinLength:
                    if (fStartFound) {
                        int j = i+1;
                        int n = j + aScanner.BinLength;
                        while (j < n)
                            vchSeg[j++] = '·';
                    }
                    // Moves i past the payload so its bytes are never fed to the scanner.
                    i += aScanner.BinLength;
                    break;

                case FinSegmentScannerState.EndOfSegment:
                case FinSegmentScannerState.ParseError:
                    return;
                }
            }
        }


        /// <summary>
        /// verwandelt "steuerzeichen" in daten in "·" und  verheimlicht einige daten in manchen
        /// segmenttypen.
        /// </summary>
        public override string ToString()
        {
            byte[] vbBytes = Bytes;
            char[] vchSeg = new char[Length];

            // Bytes below 0x20 other than CR and LF become character 183, the same '·'
            // _MaskElement writes.
            for (int i = 0; i < Length; i++) {
                byte nByte = vbBytes[Offset+i];
                vchSeg[i] = (char)((nByte >= 0x20 || nByte == '\n' || nByte == '\r')
                                   ? nByte
                                   : 183);
            }

            // SegmentType reads the buffer, not vchSeg, so it throws for data without a delimiter,
            // and so does ToString. HNSHA masks group 4 elements 1 and 2; DKPAE, HKPAE and HNVSD
            // mask group 2 element 1.
            switch (SegmentType) {
            case "HNSHA":
                _MaskElement(vchSeg, 4, 1);
                _MaskElement(vchSeg, 4, 2);
                break;

            case "DKPAE":
            case "HKPAE":
                _MaskElement(vchSeg, 2, 1);
                break;

            case "HNVSD":
                _MaskElement(vchSeg, 2, 1);
                break;
            }

            return new string(vchSeg);
        }


    }       // class FinSegmentBuffer
}
