/*
 * An observable read-only view of a collection: its items, its count, and batches of added,
 * removed or updated items.
 */
using System;
using System.Collections.Generic;

namespace TalreTec.Mvvm.Models
{
	public interface IReadModel<out T>
	{
		IObservable<T> Items { get; }
		IObservable<long> Count { get; }

		IObservable<IEnumerable<T>> Added { get; }
		IObservable<IEnumerable<T>> Removed { get; }
		IObservable<IEnumerable<T>> Updated { get; }
	}
}
