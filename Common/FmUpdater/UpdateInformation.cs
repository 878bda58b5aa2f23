namespace FmUpdater
{
    /// <summary>
    /// The latest release of a program as the update service describes it.
    /// </summary>
    public class UpdateInformation
    {
        public string AppVersion { get; set; }

        public string DownloadURL { get; set; }

        public string ChangelogURL { get; set; }

        /// <summary>
        /// The release date in the form "dd/MM/yy".
        /// </summary>
        public string ReleaseDate { get; set; }
    }
}
