/*
 * Names collection kinds for the UI; None is the default value.
 */
namespace SolraVio.UI.Enums
{
    public enum CollectionKind
    {
        None,
        Albums,
        Tracks,
        Artists,
        Downloads
    }
}
