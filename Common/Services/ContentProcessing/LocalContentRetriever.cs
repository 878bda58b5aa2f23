using System.IO;
using Common.Interfaces;

namespace Common.Services.ContentProcessing
{
    /// <summary>
    /// Gets the content of a resource embedded in the Common assembly, by its manifest name.
    /// </summary>
    public class LocalContentRetriever : IContentRetriever
    {
        private readonly string _resourceName;

        public LocalContentRetriever(string resourceName)
        {
            _resourceName = resourceName;
        }

        public string GetContent()
        {
            var stream = typeof(LocalContentRetriever).Assembly.GetManifestResourceStream(_resourceName);
            if (stream == null)
                throw new FileNotFoundException("No embedded resource " + _resourceName);
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
