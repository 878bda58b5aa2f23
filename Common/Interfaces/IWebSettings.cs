using System.Collections.Generic;

namespace Common.Interfaces
{
    /// <summary>
    /// Settings the maker sets on the web for a program, by name.
    /// </summary>
    public interface IWebSettings
    {
        IDictionary<string, string> Settings { get; }
    }
}
