// Stand-in for the common library's commands: an ICommand that runs a delegate, enabled by a
// predicate, and asked again whenever WPF requeries its commands.
using System;
using System.Windows.Input;

namespace Agilent.ModularInstruments.Common.Sfp
{
    public class RelayCommandEx : ICommand
    {
        private readonly Action<object> mExecute;
        private readonly Func<bool> mCanExecute;

        public RelayCommandEx(Action<object> execute, Func<bool> canExecute)
        {
            mExecute = execute;
            mCanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return mCanExecute == null || mCanExecute();
        }

        public void Execute(object parameter)
        {
            mExecute(parameter);
        }
    }

    public class RelayCommand : RelayCommandEx
    {
        public RelayCommand(Action execute, Func<bool> canExecute)
            : base(parameter => execute(), canExecute)
        {
        }
    }
}
