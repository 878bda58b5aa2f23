namespace Common.Interfaces
{
    /// <summary>
    /// Tells whether a content can be used.
    /// </summary>
    public interface IContentValidator
    {
        bool IsValid(string content);
    }
}
