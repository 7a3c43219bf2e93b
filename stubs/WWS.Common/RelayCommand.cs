// Stand-in for the WWS.Common library (RelayCommand), written from the client's calls.
using System;
using System.Windows.Input;

namespace WWS.Common
{
    /// <summary>
    /// An ICommand that runs the given delegates. Without a canExecute predicate the command can
    /// always run. CanExecuteChanged follows WPF's CommandManager requery.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
