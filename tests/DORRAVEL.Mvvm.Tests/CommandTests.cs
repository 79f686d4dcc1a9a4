/*
 * Tests commands: that their delegates run, that parameters are cast to the declared type, and
 * which SynchronizationContext CanExecuteChanged is raised on. ConstructUnder sets
 * SynchronizationContext.Current only while a command is built, which fixes the context that
 * command captures. QueueContext holds posted callbacks instead of running them, so a test can see
 * whether raising was deferred and run it by hand.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using DORRAVEL.Mvvm;
using Xunit;

// Command.DefaultSynchronisationContext and TaskViewModel.UnhandledException are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DORRAVEL.Mvvm.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Queues what is posted to it, so a test sees whether a callback was posted or run inline.
        /// </summary>
        private sealed class QueueContext : SynchronizationContext
        {
            /// <summary>
            /// Callbacks wait here until a test dequeues and invokes them.
            /// </summary>
            public readonly Queue<SendOrPostCallback> Posted = new Queue<SendOrPostCallback>();

            /// <summary>
            /// The state argument is dropped, so tests invoke the callback with null.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => this.Posted.Enqueue(d);
        }

        /// <summary>
        /// Restoring the previous context in finally keeps the test thread's context unchanged even
        /// if construction throws.
        /// </summary>
        private static Command ConstructUnder(SynchronizationContext current)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(current);
            try
            {
                return new ParameterlessCommand(() => { });
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        [Fact]
        public void ParameterlessCommandRunsItsDelegates()
        {
            var runs = 0;
            var allowed = false;
            // allowed is captured by the closure, so each CanExecute call reads its current value.
            ICommand command = new ParameterlessCommand(() => runs++, () => allowed);

            Assert.False(command.CanExecute(null));
            allowed = true;
            Assert.True(command.CanExecute(null));
            command.Execute(null);
            Assert.Equal(1, runs);
            // With no predicate given, CanExecute is true.
            Assert.True(new ParameterlessCommand(() => { }).CanExecute(null));
            Assert.False(Command.NonExecutableCommand.CanExecute(null));
        }

        [Fact]
        public void ParametricCommandPassesTheTypedParameter()
        {
            string executed = null;
            ICommand command = new ParametricCommand<string>(p => executed = p, p => p == "go");

            Assert.True(command.CanExecute("go"));
            Assert.False(command.CanExecute("stop"));
            command.Execute("go");
            Assert.Equal("go", executed);
            Assert.True(new ParametricCommand<string>(_ => { }).CanExecute("anything"));
            // A non-string parameter such as 42 makes both Execute and CanExecute throw
            // InvalidCastException.
            Assert.Throws<InvalidCastException>(() => command.Execute(42));
            Assert.Throws<InvalidCastException>(() => command.CanExecute(42));
        }

        [Fact]
        public void CanExecuteChangedIsPostedToTheCapturedContext()
        {
            var context = new QueueContext();
            var command = ConstructUnder(context);
            var raised = 0;
            command.CanExecuteChanged += (s, e) => raised++;

            // Raising only posts; the handler runs when the queued callback is invoked.
            command.RaiseCanExecuteChanged();
            Assert.Equal(0, raised);
            context.Posted.Dequeue()(null);
            Assert.Equal(1, raised);
        }

        [Fact]
        public void CanExecuteChangedFallsBackToTheDefaultContextThenInline()
        {
            var context = new QueueContext();
            // The default is reset in finally so later tests see null.
            Command.DefaultSynchronisationContext = context;
            Command viaDefault;
            try
            {
                // With no current context, the command takes the default one.
                viaDefault = ConstructUnder(null);
            }
            finally
            {
                Command.DefaultSynchronisationContext = null;
            }
            // The default was already reset, yet the post still lands in the queue: the context is
            // fixed at construction.
            viaDefault.RaiseCanExecuteChanged();
            Assert.Single(context.Posted);

            // With neither a current nor a default context, the handler runs inline on the raising
            // thread.
            var inline = ConstructUnder(null);
            var raisedOn = -1;
            inline.CanExecuteChanged += (s, e) => raisedOn = Environment.CurrentManagedThreadId;
            inline.RaiseCanExecuteChanged();
            Assert.Equal(Environment.CurrentManagedThreadId, raisedOn);
        }
    }
}
