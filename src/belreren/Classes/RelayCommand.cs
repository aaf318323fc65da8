/*
 * Wraps delegates as WPF commands. Execute calls the stored action and CanExecute asks the stored
 * predicate; the generic form passes a typed argument and the plain form ignores the parameter.
 * Handlers added to CanExecuteChanged are registered twice. One registration is on
 * CommandManager.RequerySuggested, so WPF's own requery re-checks them. The other is on a private
 * event, so NotifyCanExecuteChanged can force a re-check of just this command.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace belreren.Classes
{
    public sealed class RelayCommand : IRelayCommand
    {
        private readonly Action _execute;

        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Without a predicate the command is always executable.
        /// </summary>
        public RelayCommand(Action execute)
            : this(execute, DefaultCanExecute)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException("execute");
            // A null predicate is kept as is, and CanExecute then returns false.
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
                CanExecuteChangedInternal += value;
            }

            // Removal mirrors add, so a handler is detached from both events.
            remove
            {
                CommandManager.RequerySuggested -= value;
                CanExecuteChangedInternal -= value;
            }
        }

        private event EventHandler CanExecuteChangedInternal;

        public void NotifyCanExecuteChanged()
        {
            CanExecuteChangedInternal?.Invoke(this, EventArgs.Empty);
        }

        private static bool DefaultCanExecute()
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CanExecute(object parameter)
        {
            return _canExecute != null && _canExecute();
        }
    }

    public sealed class RelayCommand<T> : IRelayCommand<T>
    {
        private readonly Action<T> _execute;

        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, DefaultCanExecute)
        { }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
                CanExecuteChangedInternal += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
                CanExecuteChangedInternal -= value;
            }
        }

        private event EventHandler CanExecuteChangedInternal;

        public void NotifyCanExecuteChanged()
        {
            CanExecuteChangedInternal?.Invoke(this, EventArgs.Empty);
        }

        private static bool DefaultCanExecute(T parameter)
        {
            return true;
        }

        public void Execute(T parameter)
        {
            _execute(parameter);
        }

        public void Execute(object parameter)
        {
            // The object parameter is cast to T: a parameter of another type throws
            // InvalidCastException, and null throws NullReferenceException when T is a value type.
            _execute((T)parameter);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CanExecute(T parameter)
        {
            return _canExecute != null && _canExecute(parameter);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CanExecute(object parameter)
        {
            // Same cast rule as Execute(object), so a mismatched CommandParameter throws while WPF
            // queries the command.
            return _canExecute != null && _canExecute((T)parameter);
        }
    }
}
