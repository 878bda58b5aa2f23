using System.Windows;
using System.Windows.Input;

namespace SolraVio.UI.Views
{
    /// <summary>
    /// Runs a command with the DragEventArgs of each Drop that reaches the element. Set on an
    /// ancestor of a list, it runs after the list's own drop handlers.
    /// </summary>
    public static class DropCommand
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(DropCommand), new PropertyMetadata(null, OnCommandChanged));

        public static ICommand GetCommand(UIElement element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }

        public static void SetCommand(UIElement element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.Drop -= OnDrop;
            if (e.NewValue != null)
            {
                element.Drop += OnDrop;
            }
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var command = GetCommand((UIElement)sender);
            if (command != null)
            {
                command.Execute(e);
            }
        }
    }
}
