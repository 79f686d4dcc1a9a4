using System;

namespace DORRAVEL.Mvvm
{
    /// <summary>
    /// A command which can be parameterised, through generics, with delegates for it <see cref="Command.CanExecute"/> and <see cref="Command.Execute"/> methods,
    /// on a typed parameter.
    /// </summary>
    public sealed class ParametricCommand<TParameter> : Command
    {
        /// <summary>
        /// Creates an instance of the <see cref="ParametricCommand{TParameter}" /> class for a command that will always execute when the instructed to.
        /// </summary>
        /// <param name="execute">The action to execute when <see cref="Command.Execute"/> is called.</param>
        public ParametricCommand(Action<TParameter> execute)
            : this(execute, _ => true)
        { }

        /// <summary>
        /// Creates an instance of the <see cref="ParametricCommand{TParameter}" /> class.
        /// </summary>
        /// <param name="execute">The action to execute when <see cref="Command.Execute"/> is called.</param>
        /// <param name="canExecute">An action that returns <code>true</code> if the execute method can be called.</param>
        public ParametricCommand(Action<TParameter> execute, Func<TParameter, bool> canExecute)
        {
            // Neither delegate is checked for null. The parameter is cast to TParameter on every
            // call, so a parameter of the wrong type throws InvalidCastException. For a value
            // type, a null parameter throws NullReferenceException on unboxing.
            this.ExecuteAction = execute;
            // Receives the same cast parameter as Execute, so both delegates see identical input
            // for the same binding.
            this.CanExecuteFunc = canExecute;
        }

        /// <summary>
        /// Gets the action which will be executed when <see cref="Command.Execute"/> is called.
        /// </summary>
        public Action<TParameter> ExecuteAction { get; }

        /// <summary>
        /// Gets the method called when a call to <see cref="Command.CanExecute"/> is made.
        /// </summary>
        /// <returns><code>true</code> if the command is executable.</returns>
        public Func<TParameter, bool> CanExecuteFunc { get; }

        /// <inheritdoc />
        public override bool CanExecute(object parameter) => this.CanExecuteFunc((TParameter)parameter);

        /// <inheritdoc />
        public override void Execute(object parameter) => this.ExecuteAction((TParameter)parameter);
    }
}
