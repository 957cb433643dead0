/*
 * Base for the WPF commands. Subclasses supply Execute, CanExecute stays true unless overridden,
 * and OnCanExecuteChanged raises the event that bound controls listen to.
 */
using System;
using System.Windows.Input;

namespace WelsaTro.Commands
{
    public abstract class CommandBase : ICommand
    {
        public abstract void Execute(object parameter);

        public event EventHandler? CanExecuteChanged;
        public virtual bool CanExecute(object? parameter) => true;
        protected void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }
}
