/*
 * Holds a search's keyword text and a result limit that defaults to ten.
 */
namespace SolraVio.Interface
{
    public class SearchInfo
    {
        //Search text
        public string Keyword { get; set; }

        public int Limit = 10;
    }
}
