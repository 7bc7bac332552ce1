/*
 * A command whose work is a Task. ExecuteAsync awaits the work; while it runs, CanExecute is
 * false, so a bound control cannot start it a second time. ICommand.Execute starts ExecuteAsync
 * from WPF. CanExecuteChanged follows CommandManager.RequerySuggested, and the command asks WPF
 * to re-query when its work starts and ends.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace garvafen.ViewModel
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
        bool CanExecute();
    }

    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private bool _isExecuting;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute()
        {
            return !_isExecuting && (_canExecute == null || _canExecute());
        }

        public async Task ExecuteAsync()
        {
            if (!CanExecute())
            {
                return;
            }

            _isExecuting = true;
            CommandManager.InvalidateRequerySuggested();
            try
            {
                await _execute();
            }
            finally
            {
                _isExecuting = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute();
        }

        async void ICommand.Execute(object parameter)
        {
            await ExecuteAsync();
        }
    }
}
