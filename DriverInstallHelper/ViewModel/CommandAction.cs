using System;
using System.Windows.Input;

namespace DriverInstallHelper.ViewModel
{
    public class CommandAction : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<bool> canExecute;

        public CommandAction(Action<object> execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute();
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
