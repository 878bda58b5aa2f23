namespace Common
{
    /// <summary>
    /// Marks the class that knows a program's pages on the social sites.
    /// </summary>
    public interface ISocialButtonsLinkCreator
    {
    }
}
