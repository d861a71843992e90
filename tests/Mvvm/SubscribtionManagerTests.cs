/*
 * Tests SubscribtionManager in three steps. First, values subscribed through three callback shapes
 * arrive only when the manager's scheduler runs. Second, Connect passes that scheduler to an
 * IConnectable and keeps the handle it returns. Third, Disconnect, Unsubscribe and Dispose each
 * end a held handle exactly once, and Dispose also stops the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using TalreTec.Mvvm.ViewModels;
using Xunit;

namespace TalreTec.Tests.Mvvm
{
    /// <summary>
    /// A view model itself, since only subclasses reach the subscription manager.
    /// </summary>
    public class SubscribtionManagerTests : ViewModel
    {
        [Fact]
        public void DeliversOnItsSchedulerAndEndsWhatItHolds()
        {
            // HistoricalScheduler runs queued work only on Start, so the test can check delivery
            // both before and after.
            var scheduler = new HistoricalScheduler();
            var source = new Subject<int>();
            var got = new List<string>();
            var manager = new SubscribtionManager(scheduler);
            // Subscribe returns the manager for chaining. The three shapes receive the item with
            // its manager, the bare value, or the value with the manager, and they are called in
            // subscription order.
            manager
                .Subscribe(source, (SubscribtionManager.OnNext<int> x) => got.Add($"item {x.Item} {x.Subscribtions == manager}"))
                .Subscribe(source, (int x) => got.Add($"value {x}"))
                .Subscribe(source, (int x, SubscribtionManager m) => got.Add($"pair {x} {m == manager}"));

            source.OnNext(1);
            Assert.Empty(got);
            scheduler.Start();
            Assert.Equal(new[] { "item 1 True", "value 1", "pair 1 True" }, got);

            var first = new Connectable();
            Assert.Same(first, manager.Connect(first));
            Assert.Same(scheduler, first.Scheduler);
            manager.Disconnect(first);
            var second = manager.Connect(new Connectable());
            // Unsubscribing the same handle twice still disposes it once.
            manager.Unsubscribe(second);
            manager.Unsubscribe(second);
            var third = manager.Connect(new Connectable());

            manager.Dispose();
            // After Dispose, a new value reaches no callback, so got stays at three entries.
            source.OnNext(2);
            scheduler.Start();
            Assert.Equal(3, got.Count);
            // Each handle is disposed once: first by Disconnect, not again by Dispose; second by
            // the first Unsubscribe; third by Dispose.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { first.Disposed, second.Disposed, third.Disposed });
        }

        /// <summary>
        /// Connect records the scheduler and returns itself as the handle, so Disposed counts how
        /// often the manager ends the connection.
        /// </summary>
        private sealed class Connectable : IConnectable, IDisposable
        {
            public IScheduler Scheduler { get; private set; }

            public int Disposed { get; private set; }

            public IDisposable Connect(IScheduler scheduler)
            {
                Scheduler = scheduler;
                return this;
            }

            public void Dispose() => Disposed++;
        }
    }
}
