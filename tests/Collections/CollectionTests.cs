/*
 * Checks three collection helpers. AddRange appends to any ICollection in order and hands back
 * that same collection. WeakReferenceList finds, copies and removes items by reference, not by
 * equality. OrderByPriority sorts ascending, ranks items without a priority as zero and keeps
 * input order among equal keys.
 */
namespace TalreTec.Tests.Collections;

using System.Collections.Generic;
using TalreTec.Collections;
using Xunit;

public class CollectionTests
{
    [Fact]
    public void AddRangeAddsInOrderAndReturnsTheTarget()
    {
        ICollection<int> target = new List<int> { 0 };

        Assert.Same(target, target.AddRange(new[] { 1, 2 }));
        Assert.Equal(new[] { 0, 1, 2 }, target);
    }

    [Fact]
    public void WeakReferenceListFindsAndRemovesByReference()
    {
        // new string gives a and twin equal text but separate objects, so the Contains and Remove
        // results for twin show that reference is compared.
        string a = new string('a', 1), b = new string('b', 1), twin = new string('a', 1);
        var list = new WeakReferenceList<string> { a };
        list.Insert(0, b);

        Assert.Same(b, list[0]);
        Assert.Equal(1, list.IndexOf(a));
        Assert.True(list.Contains(a));
        Assert.False(list.Contains(twin));

        var copy = new string[3];
        list.CopyTo(copy, 1);
        // CopyTo starts at index 1, so slot 0 keeps its null.
        Assert.Equal(new[] { null, b, a }, copy);

        Assert.False(list.Remove(twin));
        Assert.True(list.Remove(b));
        Assert.Equal(new[] { a }, list);
    }

    [Fact]
    public void OrderByPrioritySortsAscendingWithPlainItemsAtZeroAndStableTies()
    {
        var late = new Prioritized(5);
        var early = new Prioritized(-1);
        var zero = new Prioritized(0);

        // Traced, the priorities are 5, 0, -1, 0, 0. So -1 comes first, then the three zeros in
        // input order ("first", "second", zero), then 5.
        Assert.Equal(
            new object[] { early, "first", "second", zero, late },
            new object[] { late, "first", early, "second", zero }.OrderByPriority());
    }

    private sealed record Prioritized(int Priority) : IHasPriority;
}
