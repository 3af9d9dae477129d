/*
 * Async counterpart of RelayCommand: it uses the same parameter checks and message-box error
 * handling, but the action returns a Task that is awaited.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LicenseManager
{
    public class RelayCommandAsync<T> : ICommand
    {
        private readonly Predicate<T> _canExecute;
        private readonly Func<T, Task> _execute;

        public RelayCommandAsync(Predicate<T> canExecute, Func<T, Task> execute)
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
                // A non-T parameter, including null, and a predicate that throws both make the
                // command executable.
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
        /// <summary>
        /// ICommand requires a void Execute, so this method is async void. Exceptions cannot escape
        /// it because ExecuteAsync catches them all.
        /// </summary>
        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }
        /// <summary>
        /// Callers can await this directly. Faults thrown synchronously or after an await inside
        /// the action are both caught and shown.
        /// </summary>
        public async Task ExecuteAsync(object parameter)
        {
            try
            {
                // Null is passed on as default T; any other non-T parameter raises an
                // ArgumentException.
                if (parameter is null || parameter is T)
                {
                    await _execute((T)parameter!);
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

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
