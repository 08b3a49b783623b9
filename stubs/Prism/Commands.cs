// Stand-in for Prism's commands (Prism.Commands), which the package registry here does not serve.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raised at once on the calling thread; Prism posts it to the synchronization context it
        /// captured.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
        {
            // A null executeMethod is stored here, whereas Prism throws ArgumentNullException.
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod ?? (() => true);
        }

        public override bool CanExecute(object parameter) => _canExecuteMethod();

        public override void Execute(object parameter) => _executeMethod();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod ?? (p => true);
        }

        public override bool CanExecute(object parameter) => _canExecuteMethod((T)parameter);

        public override void Execute(object parameter) => _executeMethod((T)parameter);
    }
}
