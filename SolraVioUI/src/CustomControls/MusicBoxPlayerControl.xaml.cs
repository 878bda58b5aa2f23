/*
 * A player control that fades the song title with an opacity mask only when the title is too wide
 * to fit. It watches the Text property of songText. On each change it measures the text
 * unconstrained in width and compares that width with the space left in expander.
 */
using System;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace SolraVio.UI.CustomControls
{
    public partial class MusicBoxPlayerControl : UserControl
    {
        private Brush _songTextOpacityMask;

        public MusicBoxPlayerControl()
        {
            InitializeComponent();
            // The mask defined in XAML is kept here so it can be restored after being cleared for
            // short titles.
            _songTextOpacityMask = stack.OpacityMask;
            DependencyPropertyDescriptor descprop = DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
            descprop.AddValueChanged(songText, OnSongChanged);
        }

        private void OnSongChanged(Object sender, EventArgs args)
        {
            songText.Measure(new Size(double.PositiveInfinity, songText.ActualHeight));
            double txtWidth = expander.ActualWidth;
            txtWidth -= song.Margin.Left+ song.Margin.Right;
            // Together with the line above, this subtracts the horizontal margins of song one and
            // a half times. For an expander 300 wide with margins of 10 and 10, that is 300 - 20 -
            // 10 = 270.
            txtWidth -= (song.Margin.Left + song.Margin.Right) / 2;
            double measuredWidth = songText.DesiredSize.Width;
            if (measuredWidth >= txtWidth)
            {
                if (stack.OpacityMask == null)
                {
                    stack.OpacityMask = _songTextOpacityMask;
                }
            }
            else
            {
                stack.OpacityMask = null;
            }
            
        }
    }
}
