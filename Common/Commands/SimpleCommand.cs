using System;
using System.Windows.Input;

namespace Common.Commands
{
    /// <summary>
    /// A command whose action is set after construction; it receives the command parameter.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        public Action<object> ExecuteDelegate { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return ExecuteDelegate != null;
        }

        public void Execute(object parameter)
        {
            if (ExecuteDelegate != null)
                ExecuteDelegate(parameter);
        }
    }
}
