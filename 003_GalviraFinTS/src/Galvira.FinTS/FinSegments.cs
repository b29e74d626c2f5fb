/*
 * Holds an ordered list of segments and moves it to and from a stream. Read keeps calling
 * FinSegment.Read until it returns null, and Write writes the segments back in list order, with an
 * optional CR LF after each one. FindSegment picks a segment by type and version.
 */
using System;
using System.Collections;
using System.IO;

namespace Galvira.FinTS {
public class FinSegments : IEnumerable {
    private ArrayList m_vaSegments;

    public FinSegment this[int i] { get { return GetSegment(i); } }
    public FinSegment GetSegment(int i) {
        if (i<0 || i>=m_vaSegments.Count) throw new ArgumentOutOfRangeException();
        return (FinSegment)m_vaSegments[i];
    }

    public int Count { get { return m_vaSegments.Count; } }
    
    public FinSegments() { 
        m_vaSegments = new ArrayList(); 
    }

    /// <summary>
    /// Returns the first segment of the type whose version equals nMaxSegmentVersion, or the first
    /// of that type when the limit is 0; otherwise the highest version below the limit, or null.
    /// Versions above the limit are never chosen. Example: with versions 3, 5, 4 and limit 6, 3 is
    /// kept, then replaced by 5, and 4 is skipped, so the result is 5; with limit 4, the 4 is
    /// returned at once.
    /// </summary>
    public FinSegment FindSegment(string sSegmentType, int nMaxSegmentVersion) {
        if (sSegmentType==null)  throw new ArgumentNullException();
        if (nMaxSegmentVersion<0)  throw new ArgumentOutOfRangeException();

        int nLastVersion = -1;
        FinSegment aResult = null;
        foreach (FinSegment aSegment in m_vaSegments) {
            if (sSegmentType == aSegment.Type) {
                if (nMaxSegmentVersion==0 || nMaxSegmentVersion==aSegment.Version) {
                    aResult = aSegment;
                    break;
                }
                if (aSegment.Version<nMaxSegmentVersion && aSegment.Version>nLastVersion) {
                    nLastVersion = aSegment.Version;
                    aResult = aSegment;
                }
            }
        }
        return aResult;
    }

    public void Write(Stream aStream, bool fAddWhitespace) {
        foreach (FinSegment aSegment in m_vaSegments) {
            aSegment.Write(aStream);
            if (fAddWhitespace) {
                aStream.WriteByte(0x0D);  // CR
                aStream.WriteByte(0x0A);  // LF
            }
        }
    }

    public static FinSegments Read(Stream aStream, bool fSkipWhitespace) {
        FinSegments aResult = new FinSegments();
        // The loop ends only when FinSegment.Read returns null; if Read throws, the exception
        // propagates and no partial collection is returned.
        while (true) {
            FinSegment aSegment = FinSegment.Read(aStream, Int32.MaxValue, fSkipWhitespace);
            if (aSegment==null)  break;
            aResult.Add(aSegment);
        }
        return aResult;
    }

    public void Add(FinSegment aSegment) { m_vaSegments.Add(aSegment); }
    public void Remove(FinSegment aSegment) { m_vaSegments.Remove(aSegment); }
    public void Clear() { m_vaSegments.Clear(); }

    public IEnumerator GetEnumerator() { 
        return m_vaSegments.GetEnumerator();
    }
}

}  // namespace
