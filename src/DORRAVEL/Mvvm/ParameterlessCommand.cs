using System;

namespace DORRAVEL.Mvvm
{
    /// <summary>
    /// A command which can be parameterised with delegates for it <see cref="Command.CanExecute"/> and <see cref="Command.Execute"/> methods.
    /// </summary>
    public sealed class ParameterlessCommand : Command
    {
        /// <summary>
        /// Creates an instance of the <see cref="Mvvm.ParameterlessCommand" /> class for a command that will always execute when the instructed to.
        /// </summary>
        /// <param name="execute">The action to execute when <see cref="Command.Execute"/> is called.</param>
        public ParameterlessCommand(Action execute)
            : this(execute, () => true)
        { }

        /// <summary>
        /// Creates an instance of the <see cref="Mvvm.ParameterlessCommand" /> class.
        /// </summary>
        /// <param name="execute">The action to execute when <see cref="Command.Execute"/> is called.</param>
        /// <param name="canExecute">An action that returns <code>true</code> if the execute method can be called.</param>
        public ParameterlessCommand(Action execute, Func<bool> canExecute)
        {
            // Neither delegate is checked for null here. A null execute action fails only when
            // Execute is called, which is how NonExecutableCommand passes null safely, since its
            // CanExecute always returns false.
            this.ExecuteAction = execute;
            // Called on every CanExecute query, so it should be cheap and free of side effects.
            this.CanExecuteFunc = canExecute;
        }

        /// <summary>
        /// Gets the action which will be executed when <see cref="Command.Execute"/> is called.
        /// </summary>
        public Action ExecuteAction { get; }

        /// <summary>
        /// Gets the method called when a call to <see cref="Command.CanExecute"/> is made.
        /// </summary>
        /// <returns><code>true</code> if the command is executable.</returns>
        public Func<bool> CanExecuteFunc { get; }

        /// <inheritdoc /> 
        public override bool CanExecute(object parameter) => this.CanExecuteFunc();

        /// <inheritdoc /> 
        public override void Execute(object parameter) => this.ExecuteAction();
    }
}
