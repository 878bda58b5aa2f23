/*
 * Code-behind that only loads the XAML-defined large track item template; it holds no logic or
 * state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Common.Mediator;
using SolraVio.UI.ViewModels;

namespace SolraVio.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for LargeTrackItemTemplate.xaml
    /// </summary>
    public partial class LargeTrackItemTemplate
    {
        public LargeTrackItemTemplate()
        {
            InitializeComponent();
        }
    }
}
