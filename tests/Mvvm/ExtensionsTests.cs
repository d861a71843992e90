/*
 * Tests two reactive helpers and a throttle default. WeakSubscribe delivers values to a weakly
 * held target and drops the subscription once that target is collected. AttachTo adds every
 * subscription it makes to a CompositeDisposable, so disposing that ends them all. Throttle
 * without arguments passes on only the last value of a quick burst.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TalreTec.Mvvm;
using TalreTec.Mvvm.ViewModels;
using Xunit;

namespace TalreTec.Tests.Mvvm
{
    public class ExtensionsTests
    {
        [Fact]
        public void WeakSubscribeDeliversWhileTheTargetLivesThenEnds()
        {
            var source = new Subject<int>();
            var target = new List<int>();
            source.WeakSubscribe(target, (t, x) => t.Add(x));
            source.OnNext(1);
            Assert.Equal(new[] { 1 }, target);

            // The target is created inside a non-inlined helper, so nothing here roots it. After a
            // full collection, the next value finds it gone and the subscription removes itself,
            // leaving no observers.
            var orphaned = new Subject<int>();
            SubscribeCollectableTarget(orphaned);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            orphaned.OnNext(1);
            Assert.False(orphaned.HasObservers);

            // TryGetTarget on a null reference gives null instead of throwing.
            Assert.Null(((WeakReference<object>)null).TryGetTarget());
        }

        [Fact]
        public async Task AttachToRecordsEachSubscriptionAndThrottleKeepsTheLastOfABurst()
        {
            var source = new Subject<int>();
            var disposables = new CompositeDisposable();
            var attached = source.AsObservable().AttachTo(disposables);
            var got = new List<int>();
            attached.Subscribe(got.Add);
            attached.Subscribe(got.Add);
            // Each of the two Subscribe calls adds one entry, giving 2.
            Assert.Equal(2, disposables.Count);
            disposables.Dispose();
            source.OnNext(1);
            Assert.Empty(got);

            // The burst is 1, a 20 ms pause, then 2 and 3. FirstAsync yields 3, so the default
            // window is longer than that pause and only the last value gets through.
            var last = source.Throttle().FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();
            source.OnNext(1);
            await Task.Delay(20);
            source.OnNext(2);
            source.OnNext(3);
            Assert.Equal(3, await last);
        }

        /// <summary>
        /// NoInlining keeps the new object confined to this frame, so the caller holds no reference
        /// to it during GC.Collect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SubscribeCollectableTarget(IObservable<int> source) =>
            source.WeakSubscribe(new object(), (t, x) => { });
    }
}
