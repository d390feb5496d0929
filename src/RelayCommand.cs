/*
 * Wraps an action and its availability test as a WPF command; the command parameter is ignored.
 */
using System;
using System.Windows.Input;

namespace Lic3Conf
{
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers go to CommandManager.RequerySuggested, so WPF asks CanExecute again after
            // input and focus changes.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// canExecute is called directly, so it must not be null.
        /// </summary>
        public bool CanExecute(object parameter) { return canExecute(); }

        public void Execute(object parameter) { execute(); }
    }
}
