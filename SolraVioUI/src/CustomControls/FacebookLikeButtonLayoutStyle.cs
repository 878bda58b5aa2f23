/*
 * Three layout style values for a like button, named in lowercase.
 */
namespace SolraVio.UI.CustomControls
{
    public enum FacebookLikeButtonLayoutStyle
    {
        standart,
        box_count,
        button_count
    }
}
