using System;
using System.Windows.Input;

namespace WALTR.CommonTypes
{
    /// <summary>
    /// A command that runs a method; it can run whenever its condition (if any) holds.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Common.Core.Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Common.Core.Action execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Common.Core.Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// A command that runs a method with the command parameter as its argument.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
