/// <summary>
/// Lists three reactions to an error, with fixed numbers.
/// </summary>
public enum ErrorAction
{
    RaiseEvent = 0,
    AdvanceToNextLine = 1,
    ThrowException = 2,
}
