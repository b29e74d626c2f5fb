namespace calraFen
{
    /// <summary>
    /// Texts of the rule editor
    /// </summary>
    internal static class Resources
    {
        internal static string ExceptionNoSearchArgument
        {
            get { return ResourceStrings2.GetResourceManager().GetString("ExceptionNoSearchArgument"); }
        }
    }
}
