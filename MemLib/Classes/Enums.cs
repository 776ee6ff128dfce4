namespace MemLib.Classes.Enums
{
    public enum ErrorType
    {
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// The methods that compiled rule code exposes.
    /// </summary>
    public enum DynamicMethod
    {
        Execute,
        Validate
    }
}
