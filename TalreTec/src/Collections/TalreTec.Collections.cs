/*
 * Adds sequences to collections in bulk and keeps a list whose slots hold weak references, so
 * listed objects can still be garbage collected. Each read turns a slot back into a strong
 * reference, yielding null once its object is gone, while Count keeps counting such dead slots.
 * Contains and Remove both search through IndexOf by reference identity.
 */
namespace TalreTec.Collections;

using System;
using System.Collections;
using System.Collections.Generic;

public static class CollectionExtensions
{
    /// <summary>
    /// Adds items in source order and returns the same target so calls can chain.
    /// </summary>
    public static ICollection<TItem> AddRange<TItem>(
        this ICollection<TItem> target,
        IEnumerable<TItem> source)
    {
        foreach (var item in source)
        {
            target.Add(item);
        }

        return target;
    }
}

public sealed class WeakReferenceList<TItem> : IList<TItem>
    where TItem : class
{
    private readonly List<WeakReference<TItem>> _adapted;

    public WeakReferenceList()
    {
        this._adapted = new List<WeakReference<TItem>>();
    }

    public TItem this[int index]
    {
        get
        {
            // The success flag is ignored, so a collected object reads as null.
            this._adapted[index].TryGetTarget(out var target);
            return target;
        }
        set => this._adapted[index] = new WeakReference<TItem>(value);
    }
    public int Count => this._adapted.Count;
    public bool IsReadOnly => false;

    public void Add(TItem item)
    {
        this._adapted.Add(new WeakReference<TItem>(item));
    }

    public void Clear()
    {
        this._adapted.Clear();
    }

    public bool Contains(TItem item)
    {
        return this.IndexOf(item) != -1;
    }

    public void CopyTo(TItem[] array, int arrayIndex)
    {
        for (var i = 0; i < this.Count; i++)
        {
            // Collected entries are copied as null.
            array[arrayIndex + i] = this[i];
        }
    }

    public IEnumerator<TItem> GetEnumerator()
    {
        for (var i = 0; i < this.Count; i++)
        {
            yield return this[i];
        }
    }

    public int IndexOf(TItem item)
    {
        for (var i = 0; i < this.Count; i++)
        {
            // This uses reference identity, not Equals, so searching for null matches the first
            // collected or null slot.
            if (ReferenceEquals(this[i], item))
            {
                return i;
            }
        }

        return -1;
    }

    public void Insert(int index, TItem item)
    {
        this._adapted.Insert(index, new WeakReference<TItem>(item));
    }

    public bool Remove(TItem item)
    {
        var index = this.IndexOf(item);
        if (index != -1)
        {
            this._adapted.RemoveAt(index);
        }

        return index != -1;
    }

    public void RemoveAt(int index)
    {
        this._adapted.RemoveAt(index);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
}
