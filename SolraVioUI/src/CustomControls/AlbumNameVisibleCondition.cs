/*
 * Reports a condition as met only when the first bound value is a non-empty string, so null,
 * non-string or empty values fail.
 */
using System;
using System.Windows;

namespace SolraVio.UI.CustomControls
{
    public class AlbumNameVisibleCondition : SolraVio.UI.Conditions.ConditionBase
    {
        protected override bool CheckIsSatisfied(object[] values)
        {
            var albumName = values[0] as String;

            if (!String.IsNullOrEmpty(albumName))
            {
                return true;
            }

            return false;
        }
    }
}
