namespace Common
{
    /// <summary>
    /// Gives the addresses of a program's pages on the social sites.
    /// </summary>
    public interface ISocialButtonsLinkCreator
    {
        string GetFacebookLink();

        string GetYoutubeLink();
    }
}
