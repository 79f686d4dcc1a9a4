/*
 * Abstract ICommand base that raises CanExecuteChanged on the synchronization context captured
 * when the command was built, or on the static default if the constructing thread had none.
 * RaiseCanExecuteChanged posts the cached callback to that context, so handlers run later on that
 * context. If neither context existed, the callback runs at once on the caller's thread.
 * Subclasses supply Execute and CanExecute.
 */
using System;
using System.Threading;
using System.Windows.Input;

namespace DORRAVEL.Mvvm
{
    public abstract class Command : ICommand
    {
        private readonly SynchronizationContext SourceSyncContext;
        private readonly SendOrPostCallback CanExecuteCallback;

        protected Command()
        {
            CanExecuteCallback = InvokeCanExecuteChanged;
            // Captured once per instance, so DefaultSynchronisationContext must be set before
            // building commands on threads without a current context; later changes do not reach
            // existing commands.
            SourceSyncContext = SynchronizationContext.Current ?? DefaultSynchronisationContext;
        }

        public static SynchronizationContext DefaultSynchronisationContext { get; set; }

        private void InvokeCanExecuteChanged(object state) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        #region ICommand Members

        public event EventHandler CanExecuteChanged;
        /// <inheritdoc />
        public abstract void Execute(object parameter);

        /// <inheritdoc />
        public abstract bool CanExecute(object parameter);

        /// <summary>
        ///     Raises the <see cref="ICommand.CanExecuteChanged" /> event.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (SourceSyncContext == null)
                CanExecuteCallback(null);
            else SourceSyncContext.Post(CanExecuteCallback, null);
        }

        /// <summary>
        /// A command which will not execute and always return <code>false</code> for any call to <see cref="CanExecute"/>.
        /// </summary>
        public static Command NonExecutableCommand { get; } = new ParameterlessCommand(null, () => false);

        #endregion
    }
}
