/*
 * Runs a view model's command from a window's event handler when the command allows it.
 */
using System.Windows.Input;

namespace garvafen.ViewModel
{
    public static class CommandExtensions
    {
        public static void Run(this ICommand command, object parameter = null)
        {
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
