namespace Common.Interfaces
{
    /// <summary>
    /// Gets a text content from some source; throws when the source cannot be read.
    /// </summary>
    public interface IContentRetriever
    {
        string GetContent();
    }
}
