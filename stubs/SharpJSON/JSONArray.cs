// Stand-in for the SharpJSON library (a JSON reader in the style of org.json) that the program
// uses to read suggestion responses. Only JSONArray, written over Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace SharpJSON
{
    /// <summary>
    /// A JSON array. Asking for an element of another type, or past the end, throws.
    /// </summary>
    public class JSONArray
    {
        private readonly JArray _array;

        /// <summary>
        /// Parses the text, which must be a JSON array; elements may be of any kind.
        /// </summary>
        public JSONArray(string jsonText)
            : this(JArray.Parse(jsonText))
        {
        }

        private JSONArray(JArray array)
        {
            _array = array;
        }

        public int Length
        {
            get { return _array.Count; }
        }

        /// <summary>
        /// The element at the index, which must be an array.
        /// </summary>
        public JSONArray GetJSONArray(int index)
        {
            return new JSONArray((JArray)_array[index]);
        }

        /// <summary>
        /// The element at the index, which must be a string.
        /// </summary>
        public string GetString(int index)
        {
            var value = (JValue)_array[index];
            if (value.Type != JTokenType.String)
                throw new System.InvalidCastException("Element " + index + " is not a string.");
            return (string)value;
        }
    }
}
