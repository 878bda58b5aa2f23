/*
 * In-place title editing for a playlist item. Editing starts from the pencil button, or from a
 * mediator StartEditPlaylist message carrying this item's own view model. Entering edit mode saves
 * the visibility bindings of four child controls and the title's margin and opacity mask, then
 * overrides them with local values. Accept and cancel both restore what was saved. Only accept
 * writes the title back to its binding source, and an empty title falls back to the old one. The
 * _isMouseDown flag keeps LostFocus from cancelling while an accept or cancel action is in
 * progress.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Common.Mediator;
using SolraVio.UI.ViewModels;

namespace SolraVio.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for PlayListComboBoxItemControl.xaml
    /// </summary>
    public partial class PlayListComboBoxItemControl : UserControl
    {

        public PlayListComboBoxItemControl()
        {
            InitializeComponent();
            // Every instance registers the same handler, which filters messages down to its own
            // view model.
            Mediator<ViewModelMessage>.Instance.Register(StartEditPlaylist, ViewModelMessage.StartEditPlaylist);
        }

        private void StartEditPlaylist(object arg)
        {
            // This is a reference comparison, so only the item whose DataContext is the very
            // object sent enters edit mode.
            if (arg is PlayListViewModel && arg == this.DataContext)
            {
                PencilEditClick();
            }
        }

        /// <summary>
        /// Title captured when editing begins; cancel restores it, and so does accept when the box
        /// is left empty.
        /// </summary>
        private string oldTitle = "";

        private void pencil_Click(object sender, RoutedEventArgs e)
        {
            PencilEditClick();
            if (e != null)
            {
                // Marks the click handled so it does not route further up the element tree.
                e.Handled = true;
            }
        }

        private void PencilEditClick()
        {
            // A second entry while already editing does nothing, so the saved bindings and old
            // title are not overwritten with edit-mode values.
            if (!isInputState)
            {

                Border.Background = Brushes.White;

                _oldThickness = lblTitle.Margin;

                // The current bindings are saved before the local values below replace them;
                // accept and cancel set them again.
                _oldIsPlayedBinding = BindingOperations.GetMultiBinding(IsPlayed, Image.VisibilityProperty);

                _oldPencilBinding = BindingOperations.GetBinding(pencil, Button.VisibilityProperty);
                _oldBtnDeleteBinding = BindingOperations.GetBinding(btnDelete, Button.VisibilityProperty);
                _oldTracksNumberBinding = BindingOperations.GetBinding(TracksNumber, Label.VisibilityProperty);

                oldTitle = lblTitle.Text;
                isInputState = true;

                _oldOpacityMask = lblTitle.OpacityMask;
                lblTitle.OpacityMask = null;
                lblTitle.Focusable = true;
                lblTitle.IsEnabled = true;
                lblTitle.Margin = new Thickness(1, -1, -7, 0);									 
	    	    lblTitle.Focus();
                lblTitle.SelectAll();
                acceptInput.Visibility = System.Windows.Visibility.Visible;
                cancelInput.Visibility = System.Windows.Visibility.Visible;

                pencil.IsEnabled = false;
                // These local Hidden values override the saved bindings until accept or cancel
                // sets the bindings again.
                pencil.Visibility = System.Windows.Visibility.Hidden;
                btnDelete.Visibility = System.Windows.Visibility.Hidden;
                TracksNumber.Visibility = System.Windows.Visibility.Hidden;
                IsPlayed.Visibility = System.Windows.Visibility.Hidden;
                Border.BorderThickness = new Thickness(1);

                // This assignment follows the Hidden above and wins, so the delete button takes no
                // layout space while editing.
                btnDelete.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void acceptInputClick()
        {
            string newTitle = lblTitle.Text;

            // For example, clearing the box and accepting turns "" back into oldTitle before
            // anything is written to the source.
            if (newTitle == "")
            {
                newTitle = oldTitle;
            }

            if (newTitle != lblTitle.Text)
            {
                lblTitle.Text = newTitle;
            }

            Border.Background = Brushes.Transparent;
            isInputState = false;

            lblTitle.Focusable = false;
            lblTitle.IsEnabled = false;
            acceptInput.Visibility = System.Windows.Visibility.Hidden;
            cancelInput.Visibility = System.Windows.Visibility.Hidden;

            pencil.IsEnabled = true;
            pencil.SetBinding(Button.VisibilityProperty, _oldPencilBinding);
            btnDelete.SetBinding(Button.VisibilityProperty, _oldBtnDeleteBinding);
            TracksNumber.SetBinding(Label.VisibilityProperty, _oldTracksNumberBinding);
            IsPlayed.SetBinding(Image.VisibilityProperty, _oldIsPlayedBinding);

            lblTitle.Margin = _oldThickness;
            lblTitle.OpacityMask = _oldOpacityMask;
            Border.BorderThickness = new Thickness(0);

            // Pushes the accepted title to the bound source; cancel makes no such call.
            lblTitle.GetBindingExpression(TextBox.TextProperty).UpdateSource();

        }

        /// <summary>
        /// Runs the same restore steps as accept, but puts back oldTitle and writes nothing to the
        /// source.
        /// </summary>
        private void cancelInputClick()
        {
	        Border.Background = Brushes.Transparent;
            isInputState = false;
            lblTitle.Focusable = false;
            lblTitle.Text = oldTitle;
            lblTitle.IsEnabled = false;
            acceptInput.Visibility = System.Windows.Visibility.Hidden;
            cancelInput.Visibility = System.Windows.Visibility.Hidden;

            pencil.IsEnabled = true;
            pencil.SetBinding(Button.VisibilityProperty, _oldPencilBinding);
            btnDelete.SetBinding(Button.VisibilityProperty, _oldBtnDeleteBinding);
            TracksNumber.SetBinding(Label.VisibilityProperty, _oldTracksNumberBinding);
            IsPlayed.SetBinding(Image.VisibilityProperty, _oldIsPlayedBinding);

            lblTitle.Margin = _oldThickness;
            lblTitle.OpacityMask = _oldOpacityMask;
            Border.BorderThickness = new Thickness(0);
        }

        private void lblTitle_LostFocus(object sender, RoutedEventArgs e)
        {
            // Focus loss cancels the edit unless a button press or a Return or Escape key set
            // _isMouseDown first; in that case the action's own handler decides.
            if (!_isMouseDown)
            {
                cancelInputClick();
            }
        }
        /// <summary>
        /// True while an accept or cancel action is underway, so the focus changes it causes do not
        /// trigger a cancel.
        /// </summary>
        bool _isMouseDown;

		private void lblTitle_KeyDown(object sender, KeyEventArgs e)
		{

			switch (e.Key)
			{
				case Key.Return:
                    {
			            if (isInputState)
			            {
                            // Set before accepting so the focus move that follows cannot fire a
                            // cancel through LostFocus.
                            _isMouseDown = true;
				            acceptInputClick();
				            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
			                e.Handled = true;
			            }
	                    else
	                    {
				            // Outside edit mode, Return is left unhandled and keeps routing.
				            e.Handled = false;
	                    }
	                    _isMouseDown = false;
	                    break;
                    }
				case Key.Escape:
					{
                        _isMouseDown = true;
						cancelInputClick();
						this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
						_isMouseDown = false;
						e.Handled = true;
		                break;
					}
	            default:
	            {
		            break;
	            }

			}
		}

        private void btnDelete_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

	    private void acceptInput_MouseDown(object sender, MouseButtonEventArgs e)
	    {
	        _isMouseDown = true;
	    }

	    private void acceptInput_MouseUp(object sender, MouseButtonEventArgs e)
	    {
	        // Accepts only if the press began on this button, which set the flag in MouseDown, and
	        // the button still counts as pressed; the flag is true here, so the flip clears it.
	        if (acceptInput.IsPressed & _isMouseDown)
	        {
	            acceptInputClick();
	            _isMouseDown = !_isMouseDown;
	        }
	        else
	        {
	            // The press is over, whether or not it began on this button.
	            _isMouseDown = false;
	            // Otherwise focus returns to the title and the event is handled, so editing goes
	            // on.
	            lblTitle.Focus();
	            e.Handled = true;
	        }
	    }

	    /// <summary>
	    /// Cancel uses the tunnelling Preview events, so the flag is set before the button itself
	    /// handles the press.
	    /// </summary>
	    private void cancelInput_PreviewMouseDown(object sender, MouseButtonEventArgs e)
	    {
	        _isMouseDown = true;
	    }

	    private void cancelInput_PreviewMouseUp(object sender, MouseButtonEventArgs e)
	    {
	        if (cancelInput.IsPressed & _isMouseDown)
	        {
	            cancelInputClick();
	            _isMouseDown = !_isMouseDown;
	        }
	        else
	        {
	            _isMouseDown = false;
	            lblTitle.Focus();
	            e.Handled = true;
	        }
	    }

	    /// <summary>
	    /// Bindings saved on entering edit mode and set again on leaving it.
	    /// </summary>
	    private BindingBase _oldPencilBinding;
	    private BindingBase _oldBtnDeleteBinding;
	    private BindingBase _oldTracksNumberBinding;
	    private MultiBinding _oldIsPlayedBinding;
        private Thickness _oldThickness;
    	private Brush _oldOpacityMask;

    	/// <summary>
    	/// True from PencilEditClick until accept or cancel, and it guards against re-entering edit
    	/// mode.
    	/// </summary>
    	bool isInputState;
    }
}
