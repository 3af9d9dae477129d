/*
 * Generic ICommand that wraps a predicate and an action, checks the parameter's type and shows any
 * failure in a message box instead of throwing.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace LicenseManager
{
    public class RelayCommand<T> : ICommand
    {
        private readonly Predicate<T> _canExecute;
        private readonly Action<T> _execute;

        public RelayCommand(Predicate<T> canExecute, Action<T> execute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
            _canExecute = canExecute;
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            try
            {
                // A parameter that is not a T, including null, always counts as executable, as
                // does a predicate that throws.
                if (parameter is T typedParameter)
                {
                    return _canExecute == null || _canExecute(typedParameter);
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return true;
            }

        }
        public void Execute(object parameter)
        {
            try
            {
                // Null is passed on as default T. Any other non-T parameter, like any exception
                // from the action itself, ends in the message box below.
                if (parameter is null || parameter is T)
                {
                    _execute((T)parameter!);
                }
                else
                {
                    throw new ArgumentException($"Parameter is not of type {typeof(T)}", nameof(parameter));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error executing ExecuteCommand", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Changes are signalled only through WPF's CommandManager requery, so there is no method
        /// here to raise the event directly.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
