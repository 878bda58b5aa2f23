/*
 * Picks the data template for a suggestion item by its runtime type. It checks Artist, then Album,
 * then Track, and falls back to CommonTemplate for anything else, including null.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using SolraVio.Interface;

namespace SolraVio.UI.CustomControls
{
    public class SuggestionItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ArtistTemplate { get; set; }
        public DataTemplate AlbumTemplate { get; set; }
        public DataTemplate TrackTemplate { get; set; }
        public DataTemplate CommonTemplate { get; set; }

        public override DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            // The first matching type check wins.
            if (item is Artist) {
                return ArtistTemplate;
            }
            if (item is Album) {
                return AlbumTemplate;
            }
            if (item is Track) {
                return TrackTemplate;
            }

            return CommonTemplate;
        }
    }
}
