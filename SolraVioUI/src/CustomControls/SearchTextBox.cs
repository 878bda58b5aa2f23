using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolraVio.UI.CustomControls
{
    /// <summary>
    /// The search box of the main window. Enter runs SearchCommand; typing runs
    /// TextChangedCommand with the text; Backspace in an empty box runs EmptyBackspaceCommand;
    /// ChooseCommand, sent to the box with a text, puts that text in the box and searches it.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly RoutedCommand ChooseCommand = new RoutedCommand("Choose", typeof(SearchTextBox));

        public static readonly DependencyProperty SearchCommandProperty = DependencyProperty.Register("SearchCommand", typeof(ICommand), typeof(SearchTextBox), new PropertyMetadata(null));
        public static readonly DependencyProperty TextChangedCommandProperty = DependencyProperty.Register("TextChangedCommand", typeof(ICommand), typeof(SearchTextBox), new PropertyMetadata(null));
        public static readonly DependencyProperty EmptyBackspaceCommandProperty = DependencyProperty.Register("EmptyBackspaceCommand", typeof(ICommand), typeof(SearchTextBox), new PropertyMetadata(null));

        static SearchTextBox()
        {
            CommandManager.RegisterClassCommandBinding(typeof(SearchTextBox), new CommandBinding(ChooseCommand, OnChoose));
        }

        public ICommand SearchCommand
        {
            get { return (ICommand)GetValue(SearchCommandProperty); }
            set { SetValue(SearchCommandProperty, value); }
        }

        public ICommand TextChangedCommand
        {
            get { return (ICommand)GetValue(TextChangedCommandProperty); }
            set { SetValue(TextChangedCommandProperty, value); }
        }

        public ICommand EmptyBackspaceCommand
        {
            get { return (ICommand)GetValue(EmptyBackspaceCommandProperty); }
            set { SetValue(EmptyBackspaceCommandProperty, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Search();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Backspace in an empty box is seen here, before the box's own Backspace command takes the key.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Back && string.IsNullOrEmpty(Text) && EmptyBackspaceCommand != null)
            {
                EmptyBackspaceCommand.Execute(null);
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Only the user's typing asks for suggestions, not text set by a binding.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (IsKeyboardFocused && TextChangedCommand != null)
            {
                TextChangedCommand.Execute(Text);
            }
        }

        private static void OnChoose(object sender, ExecutedRoutedEventArgs e)
        {
            var box = (SearchTextBox)sender;
            box.Text = e.Parameter as string;
            box.Search();
        }

        private void Search()
        {
            if (SearchCommand != null)
            {
                SearchCommand.Execute(Text);
            }
        }
    }
}
