/*
 * A delete button that asks for confirmation through a popup. Clicking the button opens the popup.
 * The popup's cancel element closes it, and its delete element runs DeleteCommand with the control
 * itself as the parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SolraVio.UI;
using SolraVio.UI.Conditions;
using System.Windows.Controls.Primitives;
using Common;
using System.Windows.Threading;
using SolraVio.PlaylistParser;
using SolraVio.Interface;

namespace SolraVio.UI.CustomControls
{
    public partial class DeletePlaylistWithMenu : UserControl
    {
        private bool _isMouseEntered;

        public bool IsMenuVisible
        {
            get { return (bool)GetValue(IsMenuVisibleProperty); }
            // Setting false also closes the popup. Bindings or styles that set the dependency
            // property directly skip this setter.
            set {
                if (!value) {
                    popup.IsOpen = false;
                }
                SetValue(IsMenuVisibleProperty, value);
            }
        }

        public static readonly DependencyProperty DeleteCommandProperty = DependencyProperty.Register("DeleteCommand", typeof(ICommand), typeof(DeletePlaylistWithMenu), new PropertyMetadata(null));
        public ICommand DeleteCommand
        {
            get { return (ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }

        public static readonly DependencyProperty IsMenuVisibleProperty = DependencyProperty.Register("IsMenuVisible", typeof(bool), typeof(DeletePlaylistWithMenu), new PropertyMetadata(false));

        public DeletePlaylistWithMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking the preview event handled stops the press from going on to other mouse-down
        /// handling for that element.
        /// </summary>
        private void cancel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            popup.IsOpen = false;
            e.Handled = true;
        }

        /// <summary>
        /// DeleteCommand is expected to be set. The popup stays open, since only cancel or
        /// IsMenuVisible set to false closes it.
        /// </summary>
        private void deletePl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            e.Handled = true;
            DeleteCommand.Execute(this);
        }

        
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = true;
        }
    }
}
