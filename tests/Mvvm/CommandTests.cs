/*
 * Exercises Command in two situations. When idle, it runs a plain or token-taking action through
 * ExecuteAsync or ICommand.Execute, and an observable condition gates CanExecute. While a run is
 * in progress, it refuses a second run and offers a CancelCommand that cancels the token and waits
 * for the body to end. It reports IsExecuting through its extended property-change stream.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using TalreTec.Mvvm.Commands;
using Xunit;

namespace TalreTec.Tests.Mvvm
{
    public class CommandTests
    {
        [Fact]
        public async Task RunsItsActionAndFollowsItsCondition()
        {
            var runs = new List<object>();
            var plain = new Command(x => runs.Add(x));
            var withToken = new Command((x, ct) =>
            {
                runs.Add(x);
                return Task.CompletedTask;
            });

            // Without a condition the command is enabled from the start.
            Assert.True(plain.CanExecute(null));
            await plain.ExecuteAsync(1);
            ((System.Windows.Input.ICommand)plain).Execute(2);
            await withToken.ExecuteAsync(3);
            Assert.Equal(new object[] { 1, 2, 3 }, runs);

            var condition = new Subject<bool>();
            var guarded = new Command(x => { }, condition);
            var raised = 0;
            guarded.CanExecuteChanged += (s, e) => raised++;

            // A conditioned command stays disabled until the condition first yields true. Each of
            // the two values that follow raises CanExecuteChanged once, which gives the count of
            // 2.
            Assert.False(guarded.CanExecute(null));
            condition.OnNext(true);
            Assert.True(guarded.CanExecute(null));
            condition.OnNext(false);
            Assert.False(guarded.CanExecute(null));
            Assert.Equal(2, raised);
        }

        [Fact]
        public async Task WhileRunningItRefusesAnotherRunAndCanBeCancelled()
        {
            var runs = 0;
            var ended = false;
            // Awaiting started ensures the body is really running before the busy state is probed.
            var started = new TaskCompletionSource<bool>();
            var command = new Command(async (x, ct) =>
            {
                runs++;
                started.SetResult(true);
                try
                {
                    await Task.Delay(Timeout.Infinite, ct);
                }
                finally
                {
                    // Because of this delay, ended is true after cancelling only if CancelCommand
                    // waits for the body's finally block to finish.
                    await Task.Delay(10);
                    ended = true;
                }
            });
            var executing = new List<object>();
            command.WhenPropertyChangedEx
                .Where(x => x.PropertyName == nameof(Command.IsExecuting))
                .Subscribe(x => executing.Add(x.After));

            // CancelCommand is null while no run is in progress.
            Assert.Null(command.CancelCommand);
            var run = command.ExecuteAsync(null);
            await started.Task;

            Assert.False(command.CanExecute(null));
            // During a run, a second ExecuteAsync completes without entering the body, so runs
            // stays 1.
            await command.ExecuteAsync(null);
            Assert.Equal(1, runs);

            await command.CancelCommand.ExecuteAsync(null);
            Assert.True(ended);

            await run;
            Assert.Null(command.CancelCommand);
            Assert.True(command.CanExecute(null));
            // One run gives exactly two IsExecuting changes: true on start, false on end.
            Assert.Equal(new object[] { true, false }, executing);

            // This body reacts to cancellation by throwing from ThrowIfCancellationRequested
            // instead of from Task.Delay. Awaiting the run still completes, and the command
            // becomes executable again.
            var polling = new Command(async (x, ct) =>
            {
                while (true)
                {
                    ct.ThrowIfCancellationRequested();
                    await Task.Delay(10);
                }
            });
            run = polling.ExecuteAsync(null);
            await polling.CancelCommand.ExecuteAsync(null);
            await run;
            Assert.True(polling.CanExecute(null));
        }
    }
}
