using System;
using Common.Interfaces;
using NLog;

namespace Common.Services.ContentProcessing
{
    /// <summary>
    /// Chooses the content to use: the remote one when it arrives and is valid, else the local one.
    /// </summary>
    public class ContentDeterminator
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly IContentRetriever _remote;

        private readonly IContentRetriever _local;

        private readonly WebSettingsValidator _validator;

        public ContentDeterminator(IContentRetriever remote, IContentRetriever local, WebSettingsValidator validator)
        {
            _remote = remote;
            _local = local;
            _validator = validator;
        }

        public string GetContent()
        {
            try
            {
                string content = _remote.GetContent();
                if (_validator.IsValid(content))
                    return content;
                _logger.Warn("Remote content is not valid; the local one is used");
            }
            catch (Exception e)
            {
                _logger.Warn("Remote content cannot be read (" + e.Message + "); the local one is used");
            }
            return _local.GetContent();
        }
    }
}
