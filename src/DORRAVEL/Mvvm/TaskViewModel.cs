using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DORRAVEL.Mvvm
{
    /// <summary>
    /// Bindable wrapper around a task. It raises a single change notification for all properties
    /// and reports faults through a static event once the task finishes.
    /// </summary>
    public abstract class TaskViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every view-model in the process raises it. Handlers that are never removed
        /// keep their targets alive.
        /// </summary>
        public static event EventHandler<TaskViewUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Gets the result object that will be returned on this object as <see cref="DataContext"/>
        /// once the <see cref="InnerTask"/> has run to completion.
        /// </summary>
        protected abstract object TaskSuccessfulResult { get; }

        /// <summary>
        /// Construct a view-model around the specified <paramref name="inner"/> task
        /// that cannot be cancelled.
        /// </summary>
        /// <param name="inner">The task to which this object will represent.</param>
        protected TaskViewModel(Task inner)
            : this(inner, null, null)
        { }

        /// <summary>
        /// Construct a view-model around the specified <paramref name="inner"/> task
        /// that cannot be cancelled.
        /// </summary>
        /// <param name="inner">The task to which this object will represent.</param>
        /// <param name="description">Gives an (optionally) user-facing description of the given task.</param>
        protected TaskViewModel(Task inner, string description)
            : this(inner, description, null)
        { }

        /// <summary>
        /// Construct a view-model around the specified <paramref name="inner"/> task
        /// that can be cancelled through <see cref="CancelCommand"/>.
        /// </summary>
        /// <param name="inner">The task to which this object will represent.</param>
        /// <param name="description">Gives an (optionally) user-facing description of the given task.</param>
        /// <param name="cancellationTokenSource"> The source of the <see cref="CancellationToken"/> given to the task,
        /// which lets you cancel the task. Must have a <see cref="CancellationTokenSource.Token"/> property equal to
        /// that of the CancellationToken struct given to the task (i.e. they're the same source). If omitted, <see cref="CancelCommand"/>
        /// will be a no-op.</param>
        protected TaskViewModel(Task inner, string description, CancellationTokenSource cancellationTokenSource)
        {
            // Cancellation is offered only while the task is running or waiting. Once the task
            // finishes, the command reports that it cannot execute.
            if (cancellationTokenSource != null)
            {
                this.CancelCommand = new ParameterlessCommand(cancellationTokenSource.Cancel, () => this.IsRunningOrWaiting);
            }
            else
            {
                // The shared command never executes, so CanBeCancelled is always false here.
                CancelCommand = Command.NonExecutableCommand;
            }
            Description = description;
            // Description and CancelCommand are assigned before this check, but a null task still
            // throws and no instance is created.
            InnerTask = inner ?? throw new ArgumentNullException();
            // The continuation runs on the default scheduler, usually a thread-pool thread. For an
            // already completed task it may run almost immediately, so subscribers attached after
            // construction can miss it.
            inner.ContinueWith(RaisePropertyChangedContinuation);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs once, when the task reaches any final state.
        /// </summary>
        private void RaisePropertyChangedContinuation(Task t)
        {
            // A null property name tells binding engines that every property changed. This event
            // is raised on the continuation's thread, not posted to a synchronization context.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            (CancelCommand as Command)?.RaiseCanExecuteChanged();
            // Raised after the property notification, only for faulted tasks. Cancelled tasks do
            // not raise it.
            if (t.IsFaulted)
            {
                // Reading Exception here counts as observing the fault.
                UnhandledException?.Invoke(this, new TaskViewUnhandledExceptionEventArgs(t.Exception));
            }
        }

        /// <summary>
        /// Gets the task wrapped  by this view-model.
        /// </summary>
        public Task InnerTask { get; }

        /// <summary>
        /// Gets a deferred command that can be executed to cancel task execution. Depending on the kind of task
        /// represented by this view-model.
        /// </summary>
        public ICommand CancelCommand { get; }

        #region Status Properties
        //
        // Exposes a number of properties reflecting the current state of 
        // the wrapped task rx with its public API.
        //
        /// <summary>
        /// Gets a value indicating whether the wrapepd task has run to completion
        /// successfully or unsuccessfully duing execution. When <code>true</code>, implies
        /// one of <see cref="IsSuccessful"/>, <see cref="IsFaulted"/> or <see cref="IsCancelled"/>
        /// are also <code>true</code>.
        /// </summary>
        public bool IsCompleted => InnerTask.IsCompleted;

        /// <summary>
        /// Gets a value indicating whether the wrapepd task has run successfully.
        /// When <code>true</code> infers that <see cref="IsCompleted"/> is also true.
        /// </summary>
        public bool IsSuccessful =>
            InnerTask?.Status == TaskStatus.RanToCompletion;

        /// <summary>
        /// Gets a value indicating whether the wrapepd task was cancelled
        /// successfully during execution, through it <see cref="CancellationToken"/>. 
        /// When <code>true</code> infers that <see cref="IsCompleted"/> is also true.
        /// </summary>
        public bool IsCancelled => InnerTask.IsCanceled;

        /// <summary>
        /// Gets a value indicating whether the wrapepd task faulted
        /// during execution due to an unhandled exception. 
        /// When <code>true</code> infers that <see cref="IsCompleted"/> is also true.
        /// </summary>
        public bool IsFaulted => InnerTask.IsFaulted;

        /// <summary>
        /// Gets a value indicating whether the wrapepd task is currently running, or is
        /// still waiting to run once another task has completed.
        /// </summary>
        public bool IsRunningOrWaiting => InnerTask.Status < TaskStatus.RanToCompletion;

        /// <summary>
        /// Gets the current status if the wrapped task.
        /// </summary>
        public TaskStatus Status => InnerTask.Status;

        /// <summary>
        /// Gets a value indicating whether the user can cancel the task represented
        /// by this view-model (through <see cref="CancelCommand"/>).
        /// </summary>
        public bool CanBeCancelled => CancelCommand.CanExecute(null);

        /// <summary>
        /// If the task faulted, gets the <code>AggregateException</code> which describes
        /// the unhandled exceptions.
        /// </summary>
        public AggregateException AggregateFault => IsFaulted ? InnerTask.Exception : null;

        /// <summary>
        /// Gets the object context of the <see cref="InnerTask"/>, which varies depending
        /// on its <see cref="IsSuccessful"/>, <see cref="IsFaulted"/>, and <see cref="IsCancelled"/> states.
        /// <list type="bullet">
        ///     <item>
        ///         When <see cref="InnerTask"/> has <code>Status == TaskStatus.RanToCompletion</code>,
        ///         this will be the <code>object</code> result returned by the unwrapped task.
        ///     </item>
        ///     <item>
        ///         If the task faulted with an exception, this will be the inner exception
        ///         of <see cref="AggregateFault"/>.
        ///     </item>
        ///     <item>
        ///         While still running, or if the task was cancelled, this will be <code>null</code>.
        ///     </item>
        /// </list>
        /// </summary>
        public object DataContext
        {
            // Successful results take priority. Faults yield the first inner exception, and a
            // cancelled or unfinished task yields null.
            get
            {
                if (IsSuccessful)
                    return TaskSuccessfulResult;
                // Only the first inner exception is exposed. The full set is available through
                // AggregateFault.
                return IsFaulted ? InnerTask.Exception.InnerException : null;
            }
        }
        #endregion

        #region Additional Properties

        /// <summary>
        /// Gets whether or not a textual description of this task was given.
        /// </summary>
        public bool HasDescription => Description != null;

        /// <summary>
        /// Gets a user-facing description of the given task that was provided during construction
        /// or <code>null</code> if no description was specified.
        /// </summary>
        public string Description { get; }

        #endregion

        /// <summary>
        /// Return a string comprised of the <see cref="Description"/> and status of the task.
        /// </summary>
        public override string ToString() =>
            $"{Description ?? "Unnamed task"} ({InnerTask.Status})";
    }

    /// <summary>
    /// A view-model around <see cref="Task" />
    /// </summary>
    public sealed class VoidTaskViewModel : TaskViewModel
    {
        /// <summary>
        /// Construct a view-model around the specified <paramref name="inner"/> task
        /// that cannot be cancelled.
        /// </summary>
        /// <param name="inner">The task to which this object will represent.</param>
        public VoidTaskViewModel(Task inner)
            : base(inner)
        { }

        /// <summary>
        /// Construct a view-model around the specified <paramref name="inner"/> task
        /// that cannot be cancelled.
        /// </summary>
        /// <param name="inner">The task to which this object will represent.</param>
        /// <param name="description">Gives an (optionally) user-facing description of the given task.</param>
        public VoidTaskViewModel(Task inner, string description)
            : base(inner, description)
        { }

        /// <summary>
        /// Construct a view-model around the specified <paramref name="inner"/> task
        /// that can be cancelled through <see cref="TaskViewModel.CancelCommand"/>.
        /// </summary>
        /// <param name="inner">The task to which this object will represent.</param>
        /// <param name="description">Gives an (optionally) user-facing description of the given task.</param>
        /// <param name="cancellationTokenSource"> The source of the <see cref="CancellationToken"/> given to the task,
        /// which lets you cancel the task. Must have a <see cref="CancellationTokenSource.Token"/> property equal to
        /// that of the CancellationToken struct given to the task (i.e. they're the same source). If omitted, <see cref="TaskViewModel.CancelCommand"/>
        /// will be a no-op.</param>
        public VoidTaskViewModel(Task inner, string description, CancellationTokenSource cancellationTokenSource)
            : base(inner, description, cancellationTokenSource)
        { }

        /// <summary>
        /// Gets the result object that will be returned on this object as <see cref="TaskViewModel.DataContext"/>
        /// once the <see cref="TaskViewModel.InnerTask"/> has run to completion.
        /// </summary>
        protected override object TaskSuccessfulResult => null;
    }

    /// <summary>
    /// A view-model around <see cref="Task{TResult}" />
    /// </summary>
    /// <typeparam name="TResult">The result type of the the task.</typeparam>
    public sealed class TaskViewModel<TResult> : TaskViewModel
    {
        /// <summary>
        /// Construct a view-model around the specified <paramref name="inner"/> task
        /// that can be cancelled through <see cref="TaskViewModel.CancelCommand"/>.
        /// </summary>
        /// <param name="inner">The task to which this object will represent.</param>
        /// <param name="description">Gives an (optionally) user-facing description of the given task.</param>
        /// <param name="cancellationTokenSource"> The source of the <see cref="CancellationToken"/> given to the task,
        /// which lets you cancel the task. Must have a <see cref="CancellationTokenSource.Token"/> property equal to
        /// that of the CancellationToken struct given to the task (i.e. they're the same source). If omitted, <see cref="TaskViewModel.CancelCommand"/>
        /// will be a no-op.</param>
        public TaskViewModel(Task<TResult> inner, string description, CancellationTokenSource cancellationTokenSource)
            :base(inner, description, cancellationTokenSource)
        {
            // Hides the base InnerTask with the typed task, which is the same instance. The base
            // constructor has already rejected null.
            this.InnerTask = inner;
        }

        /// <summary>
        /// Construct a view-model around the specified <paramref name="inner"/> task
        /// that can be cancelled through <see cref="TaskViewModel.CancelCommand"/>.
        /// </summary>
        /// <param name="inner">The task to which this object will represent.</param>
        /// <param name="description">Gives an (optionally) user-facing description of the given task.</param>
        public TaskViewModel(Task<TResult> inner, string description)
            : this(inner, description, null)
        { }

        /// <summary>
        /// Construct a view-model around the specified <paramref name="inner"/> task
        /// that cannot be cancelled.
        /// </summary>
        /// <param name="inner">The task to which this object will represent.</param>
        public TaskViewModel(Task<TResult> inner) : base(inner)
        {
            // The same typed reference as the base property, kept so Result can be read without a
            // cast.
            this.InnerTask = inner;
        }

        /// <summary>
        /// Gets the <see cref="Task{TResult}" /> represented by this view-model.
        /// </summary>
        public new Task<TResult> InnerTask { get; }

        /// <summary>
        /// Only valid if <see cref="TaskViewModel.InnerTask"/>.<see cref="Task.Status" /> is <code>TaskStatus.RanToCompletion</code>.
        /// Gets the result of the wrapped task, null if the task is still running or
        /// if it faulted or was cancelled.
        /// </summary>
        public TResult Result => this.InnerTask == null || !this.IsSuccessful ? default(TResult) : this.InnerTask.Result;


        /// <summary>
        /// Gets the result object that will be returned on this object as <see cref="TaskViewModel.DataContext"/>
        /// once the <see cref="TaskViewModel.InnerTask"/> has run to completion.
        /// </summary>
        protected override object TaskSuccessfulResult => this.Result;
    }

    /// <summary>
    /// A set of extension methods on <see cref="System.Threading.Tasks.Task"/>
    /// </summary>
    public static class TaskViewModelExtensions
    {
        /// <summary>
        /// Returns a <see cref="TaskViewModel{TResult}"/> for the task.
        /// </summary>
        public static TaskViewModel<TResult> AsViewModel<TResult>(this Task<TResult> task)
            => new TaskViewModel<TResult>(task);

        /// <summary>
        /// Returns a <see cref="VoidTaskViewModel"/> for the task.
        /// </summary>
        public static VoidTaskViewModel AsViewModel(this Task task)
           => new VoidTaskViewModel(task);

        /// <summary>
        /// Returns a <see cref="TaskViewModel{TResult}"/> for the task.
        /// </summary>
        public static TaskViewModel<TResult> AsViewModel<TResult>(this Task<TResult> task, string description)
            => new TaskViewModel<TResult>(task, description);

        /// <summary>
        /// Returns a <see cref="VoidTaskViewModel"/> for the task.
        /// </summary>
        public static VoidTaskViewModel AsViewModel(this Task task, string description)
           => new VoidTaskViewModel(task, description);
    }



    /// <summary>
    /// Carries the fault of a wrapped task to handlers of the static UnhandledException event.
    /// </summary>
    public class TaskViewUnhandledExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Stored as given. The view-model passes the faulted task's Exception, which is never null
        /// for a faulted task.
        /// </summary>
        public TaskViewUnhandledExceptionEventArgs(AggregateException ex)
        {
            Exception = ex;
        }

        public AggregateException Exception { get; }
    }
}
