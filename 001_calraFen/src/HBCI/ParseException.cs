/*
 * Exception that reports a parse failure with its message, source name, line, column and character
 * offset. Message-only constructors set the position fields to -1 and the source name to empty.
 * Position constructors build the message from a ResourceStrings2 format text. The serialization
 * constructor and GetObjectData use the same five keys, so they must stay in step. Message returns
 * the stored text rather than the base message.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;
[Serializable()]
public class ParseException : Exception
{
    private string message;
    private string sourceName;
    private int columnNumber;
    private long offset;
    private int lineNumber;
    public ParseException() : this(null, null)
    {
    }
    public ParseException(string message) : this(message, null)
    {
    }
    public ParseException(string message, Exception innerException) : base(string.Empty, innerException)
    {
        // A null message becomes empty, so Message never returns null.
        this.message = message == null ? string.Empty : message;
        sourceName = string.Empty;
        // -1 stands for an unknown line, offset and column.
        lineNumber = -1;
        offset = -1L;
        columnNumber = -1;
    }
    public ParseException(string sourceName, int lineNumber, long offset, int columnNumber) : this(sourceName, lineNumber, offset, columnNumber, null)
    {
    }
    public ParseException(string sourceName, int lineNumber, long offset, int columnNumber, Exception innerException) : base(string.Empty, innerException)
    {
        this.sourceName = sourceName == null ? string.Empty : sourceName;
        this.lineNumber = lineNumber;
        this.offset = offset;
        this.columnNumber = columnNumber;
        // The format arguments go in the order offset, column, line, source, so the resource
        // text's placeholders must follow that order.
        message = string.Format(CultureInfo.InvariantCulture, ResourceStrings2.LocalizedText008(), this.offset, this.columnNumber, this.lineNumber, this.sourceName);

    }
    protected ParseException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        // Each key and getter type must match GetObjectData, for example GetInt64 for offset, or
        // deserialization throws.
        message = info.GetString(StringResolver.DecodeString(678254379));
        sourceName = info.GetString(StringResolver.DecodeString(678254395));
        lineNumber = info.GetInt32(StringResolver.DecodeString(678254409));
        offset = info.GetInt64(StringResolver.DecodeString(678254423));
        columnNumber = info.GetInt32(StringResolver.DecodeString(678254456));
    }
    public string GetSourceName()
    {
        return sourceName;
    }
    public int GetLineNumber()
    {
        return lineNumber;
    }
    public long GetOffset()
    {
        return offset;
    }
    public int GetColumnNumber()
    {
        return columnNumber;
    }
    public override string Message
    {
        get
        {
            return message;
        }
    }
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // The base call stores the exception's own state, such as the inner exception, before the
        // five extra fields.
        base.GetObjectData(info, context);
        info.AddValue(StringResolver.DecodeString(678254379), message);
        info.AddValue(StringResolver.DecodeString(678254395), sourceName);
        info.AddValue(StringResolver.DecodeString(678254409), lineNumber);
        info.AddValue(StringResolver.DecodeString(678254423), offset);
        info.AddValue(StringResolver.DecodeString(678254456), columnNumber);
    }
}
