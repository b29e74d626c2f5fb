/// <summary>
/// Lists how an error value is handled, with fixed numbers.
/// </summary>
public enum ErrorReplacement
{
    ParseError = 0,
    ReplaceByEmpty = 1,
    ReplaceByNull = 2,
}
