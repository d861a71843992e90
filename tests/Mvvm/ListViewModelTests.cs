/*
 * Checks that ReadOnlyListViewModel reads an ObservableCollection, a List, a read-only list and a
 * null source alike. Its indexer returns the default value past the end, and it forwards an
 * observable source's change events together with its new count.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using TalreTec.Mvvm.ViewModels;
using Xunit;

namespace TalreTec.Tests.Mvvm
{
    public class ListViewModelTests
    {
        [Fact]
        public void ReadsEachKindOfSourceAndForwardsItsChanges()
        {
            var observable = new ObservableCollection<int> { 1, 2 };
            var lists = new[]
            {
                new Numbers(observable),
                new Numbers(new List<int> { 1, 2 }),
                new Numbers((IReadOnlyList<int>)new[] { 1, 2 }),
            };
            foreach (var list in lists)
            {
                Assert.Equal(2, list.Count);
                Assert.Equal(2, list[1]);
                // Index 2 lies past the two items, yet the indexer returns default 0 instead of
                // throwing.
                Assert.Equal(0, list[2]);
                Assert.Equal(new[] { 1, 2 }, list);
            }
            // A null source reads as an empty list.
            Assert.Empty(new Numbers((IList<int>)null));

            NotifyCollectionChangedEventArgs forwarded = null;
            lists[0].CollectionChanged += (s, e) => forwarded = e;
            // The add shows up both as a forwarded event carrying the new item and as a count of
            // 3.
            observable.Add(3);
            Assert.Equal(3, Assert.Single(forwarded.NewItems));
            Assert.Equal(3, lists[0].Count);
        }

        /// <summary>
        /// Each constructor takes a distinct source type, so every case reaches the base
        /// constructor overload for that type.
        /// </summary>
        private sealed class Numbers : ReadOnlyListViewModel<int>
        {
            public Numbers(ObservableCollection<int> source) : base(source) { }

            public Numbers(List<int> source) : base(source) { }

            public Numbers(IReadOnlyList<int> source) : base(source) { }

            public Numbers(IList<int> source) : base(source) { }
        }
    }
}
