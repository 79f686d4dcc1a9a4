/*
 * Tests task view-models: status, result, DataContext and text following the wrapped task; one
 * completion notice plus a cancel requery; the cancel command; the static UnhandledException
 * event; and AsViewModel picking the typed or void view-model. Completion notices can arrive after
 * the completing call returns. Each test therefore waits on a ManualResetEventSlim bounded by
 * Bound and asserts that the wait succeeded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using DORRAVEL.Mvvm;
using Xunit;

namespace DORRAVEL.Mvvm.Tests
{
    public class TaskViewModelTests
    {
        /// <summary>
        /// Caps each wait so a missing notice fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Completes the task through <paramref name="complete"/> and waits for the view-model's
        /// completion notice.
        /// </summary>
        private static void CompleteAndWait(TaskViewModel viewModel, Action complete)
        {
            using (var notified = new ManualResetEventSlim())
            {
                // Attached before complete runs so the notice cannot be missed; any property
                // notice counts.
                viewModel.PropertyChanged += (s, e) => notified.Set();
                complete();
                Assert.True(notified.Wait(Bound));
            }
        }

        [Fact]
        public void StatusFollowsTheTask()
        {
            var running = new TaskCompletionSource<int>();
            var success = new TaskViewModel<int>(running.Task);
            Assert.True(success.IsRunningOrWaiting);
            Assert.False(success.IsCompleted);
            Assert.Null(success.DataContext);
            // An unfinished TaskCompletionSource task is WaitingForActivation; with no description
            // the text starts "Unnamed task".
            Assert.Equal("Unnamed task (WaitingForActivation)", success.ToString());
            Assert.False(success.HasDescription);
            CompleteAndWait(success, () => running.SetResult(7));
            Assert.True(success.IsSuccessful);
            Assert.False(success.IsRunningOrWaiting);
            Assert.Equal(7, success.Result);
            Assert.Equal(7, success.DataContext);
            Assert.Null(success.AggregateFault);

            var faults = new Exception[] { new InvalidOperationException(), new ArgumentException() };
            var failing = new TaskCompletionSource<int>();
            // The task faults before the view-model exists, so no waiting is needed.
            failing.SetException(faults);
            var faulted = new TaskViewModel<int>(failing.Task, "Loading");
            Assert.True(faulted.IsFaulted && faulted.IsCompleted);
            // On a fault, Result is default(int), 0, and DataContext is the first inner exception.
            Assert.Equal(0, faulted.Result);
            Assert.Equal(faults, faulted.AggregateFault.InnerExceptions);
            Assert.Same(faults[0], faulted.DataContext);
            Assert.True(faulted.HasDescription);
            Assert.Equal("Loading (Faulted)", faulted.ToString());

            // An already cancelled token gives a cancelled task, which yields a null DataContext
            // and a null AggregateFault.
            var cancelled = new VoidTaskViewModel(Task.FromCanceled(new CancellationToken(true)));
            Assert.True(cancelled.IsCancelled && cancelled.IsCompleted);
            Assert.False(cancelled.IsSuccessful);
            Assert.Null(cancelled.DataContext);
            Assert.Null(cancelled.AggregateFault);

            Assert.Throws<ArgumentNullException>(() => new VoidTaskViewModel(null));
            Assert.Throws<ArgumentNullException>(() => new TaskViewModel<int>(null));
        }

        [Fact]
        public void CompletionRaisesOneNoticeForEveryPropertyAndRequeriesCancel()
        {
            var source = new TaskCompletionSource<string>();
            // Passing a CancellationTokenSource gives a real CancelCommand whose CanExecuteChanged
            // can be watched.
            var viewModel = new TaskViewModel<string>(source.Task, "Fetch", new CancellationTokenSource());
            var notices = new List<PropertyChangedEventArgs>();
            using (var requeried = new ManualResetEventSlim())
            {
                viewModel.PropertyChanged += (s, e) => notices.Add(e);
                viewModel.CancelCommand.CanExecuteChanged += (s, e) => requeried.Set();
                source.SetResult("done");
                // The test waits for the requery, then expects the property notice to have been
                // recorded already.
                Assert.True(requeried.Wait(Bound));
            }
            // Exactly one notice, whose name matches both Result and IsCompleted, so it names all
            // properties.
            var notice = Assert.Single(notices);
            Assert.True(notice.IsFor(nameof(TaskViewModel<string>.Result)));
            Assert.True(notice.IsFor(nameof(TaskViewModel.IsCompleted)));
        }

        [Fact]
        public void CancelCommandCancelsOnlyWhileTheTaskRuns()
        {
            var cancellation = new CancellationTokenSource();
            var source = new TaskCompletionSource<bool>();
            // Cancelling the token cancels the task, as work observing the token would.
            cancellation.Token.Register(() => source.TrySetCanceled(cancellation.Token));
            var viewModel = new VoidTaskViewModel(source.Task, "Wait", cancellation);

            Assert.True(viewModel.CanBeCancelled);
            // Execute cancels the token; the registration then cancels the task, and its notice
            // ends the wait.
            CompleteAndWait(viewModel, () => viewModel.CancelCommand.Execute(null));
            Assert.True(cancellation.IsCancellationRequested);
            Assert.True(viewModel.IsCancelled);
            Assert.False(viewModel.CanBeCancelled);

            // Without a CancellationTokenSource, CancelCommand is the shared NonExecutableCommand.
            var uncancellable = new VoidTaskViewModel(new TaskCompletionSource<bool>().Task, "Wait");
            Assert.Same(Command.NonExecutableCommand, uncancellable.CancelCommand);
            Assert.False(uncancellable.CanBeCancelled);
        }

        [Fact]
        public void UnhandledExceptionReportsFaultsButNotCancellations()
        {
            // Reports may come from other threads, hence the locks around every access.
            var reports = new List<(object Sender, AggregateException Exception)>();
            TaskViewModel faulted = null;
            using (var reported = new ManualResetEventSlim())
            {
                EventHandler<TaskViewUnhandledExceptionEventArgs> handler = (s, e) =>
                {
                    lock (reports)
                    {
                        reports.Add((s, e.Exception));
                    }
                    // The event is static, so only the report for this test's faulted view-model
                    // releases the wait.
                    if (s == faulted)
                        reported.Set();
                };
                // Unsubscribing in finally keeps this handler from outliving the test on the
                // static event.
                TaskViewModel.UnhandledException += handler;
                try
                {
                    var cancelSource = new TaskCompletionSource<int>();
                    var cancelled = cancelSource.Task.AsViewModel();
                    // A cancellation, unlike a fault, must produce no report.
                    CompleteAndWait(cancelled, () => cancelSource.SetCanceled());

                    var fault = new InvalidOperationException();
                    var faultSource = new TaskCompletionSource<int>();
                    // Assigned before SetException so the handler's comparison can already match
                    // it.
                    faulted = faultSource.Task.AsViewModel();
                    faultSource.SetException(fault);
                    Assert.True(reported.Wait(Bound));
                    lock (reports)
                    {
                        // The report wraps the original exception as InnerException of an
                        // AggregateException.
                        Assert.Contains(reports, r => r.Sender == faulted && r.Exception.InnerException == fault);
                        Assert.DoesNotContain(reports, r => r.Sender == cancelled);
                    }
                }
                finally
                {
                    TaskViewModel.UnhandledException -= handler;
                }
            }
        }

        [Fact]
        public void AsViewModelPicksTheViewModelType()
        {
            Task<int> typed = Task.FromResult(3);
            Task untyped = Task.CompletedTask;

            // A Task<int> gives a view-model exposing Result; a plain Task gives a
            // VoidTaskViewModel, either with an optional description.
            Assert.Equal(3, typed.AsViewModel().Result);
            Assert.Equal("Count", typed.AsViewModel("Count").Description);
            Assert.IsType<VoidTaskViewModel>(untyped.AsViewModel());
            var described = Assert.IsType<VoidTaskViewModel>(untyped.AsViewModel("Save"));
            Assert.Equal("Save", described.Description);
        }
    }
}
