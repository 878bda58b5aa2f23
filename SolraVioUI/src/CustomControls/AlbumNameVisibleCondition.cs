using System;
using System.Windows;

namespace SolraVio.UI.CustomControls
{
    /// <summary>
    /// Satisfied when the first value is a non-empty string.
    /// </summary>
    public class AlbumNameVisibleCondition : SolraVio.UI.Conditions.ConditionBase
    {
        protected override bool CheckIsSatisfied(object[] values)
        {
            // A null or non-string first value counts as not satisfied.
            var musicAlbumItem = values[0] as String;

            if (!String.IsNullOrEmpty(musicAlbumItem))
            {
                return true;
            }

            return false;
        }
    }
}
