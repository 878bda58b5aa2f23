using System;
using Newtonsoft.Json.Linq;

namespace Common.Services.ContentProcessing
{
    /// <summary>
    /// Accepts web settings that are a JSON object holding the update window's start setting as
    /// "true" or "false".
    /// </summary>
    public class WebSettingsValidator
    {
        public bool IsValid(string content)
        {
            try
            {
                var value = JObject.Parse(content)["Start_Product_Update"];
                bool start;
                return value != null && bool.TryParse(value.ToString(), out start);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
