/*
 * Runs the library's commands and task view-models on the console, one step at a time. The steps
 * cover a parameterless command guarded by CanExecute and a typed command whose predicate rejects
 * empty text. They also cover a view-model over a hand-completed TaskCompletionSource, a
 * cancellable view-model over an endless delay, and failing work reported through the static
 * UnhandledException event. Notices can arrive after the triggering call returns, so each
 * asynchronous step blocks on a ManualResetEventSlim or the task before printing the state that
 * follows.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DORRAVEL.Mvvm;

namespace Example
{
    /// <summary>
    /// Shows a caller's use of the commands and task view-models, printing each step.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            ICommand greet = new ParameterlessCommand(() => Console.WriteLine("Parameterless command executed"));
            if (greet.CanExecute(null))
                greet.Execute(null);

            ICommand echo = new ParametricCommand<string>(
                text => Console.WriteLine($"Parametric command executed with \"{text}\""),
                text => !string.IsNullOrEmpty(text));
            // The predicate rejects empty text, so this prints False.
            Console.WriteLine($"Can execute with \"\": {echo.CanExecute(string.Empty)}");
            echo.Execute("hello");

            var answer = new TaskCompletionSource<int>();
            var sum = answer.Task.AsViewModel("Adding numbers");
            using (var ended = new ManualResetEventSlim())
            {
                // Subscribing before SetResult means the completion notice cannot be missed; Set
                // releases the Wait below.
                sum.PropertyChanged += (s, e) =>
                {
                    Console.WriteLine($"PropertyChanged is for Result: {e.IsFor("Result")}");
                    ended.Set();
                };
                // Prints before completion, as "Adding numbers (WaitingForActivation)".
                Console.WriteLine(sum);
                // Completes with 42, which then shows as both Result and DataContext.
                answer.SetResult(40 + 2);
                ended.Wait();
            }
            Console.WriteLine($"{sum}: Result {sum.Result}, DataContext {sum.DataContext}");

            var cancellation = new CancellationTokenSource();
            // The delay never ends by itself; only cancelling the token given here completes it.
            var wait = new VoidTaskViewModel(Task.Delay(Timeout.Infinite, cancellation.Token), "Waiting", cancellation);
            Console.WriteLine($"{wait}: can be cancelled {wait.CanBeCancelled}");
            wait.CancelCommand.Execute(null);
            // WhenAny finishes once the cancelled task does, without the exception a direct Wait
            // on it would throw.
            Task.WhenAny(wait.InnerTask).Wait();
            Console.WriteLine($"{wait}: cancelled {wait.IsCancelled}, can be cancelled {wait.CanBeCancelled}");

            using (var reported = new ManualResetEventSlim())
            {
                // The event is static, so the handler goes on before the failing work starts.
                TaskViewModel.UnhandledException += (s, e) =>
                {
                    // e.Exception wraps the thrown InvalidOperationException as its
                    // InnerException.
                    Console.WriteLine($"UnhandledException from {s}: {e.Exception.InnerException.Message}");
                    reported.Set();
                };
                // The view-model is discarded; the fault reaches the program only through the
                // static event.
                Task.Run(() => Fail()).AsViewModel("Failing work");
                reported.Wait();
            }
        }

        private static void Fail() => throw new InvalidOperationException("the work failed");
    }
}
