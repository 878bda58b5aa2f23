using System.Collections.Generic;
using System.Linq;
using Common.Interfaces;
using Newtonsoft.Json.Linq;

namespace Common.Services
{
    /// <summary>
    /// Web settings read from a JSON object; each property is one setting, kept as text.
    /// </summary>
    public class WebSettings : IWebSettings
    {
        public WebSettings(string content)
        {
            Settings = JObject.Parse(content).Properties().ToDictionary(p => p.Name, p => p.Value.ToString());
        }

        public IDictionary<string, string> Settings { get; private set; }
    }
}
