using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace TalreTec.Mvvm.ViewModels
{
    /// <summary>
    /// Lighter IObservable.
    /// </summary>
    public static class IObservableExtensions
    {
        /// <summary>
        /// Sugar for "AttachTo".
        /// </summary>
        public static IObservable<T> AttachTo<T>(this IObservable<T> source, ICollection<IDisposable> disposables)
        {
            // The stream is not subscribed here; every later subscription is added to the
            // collection when Subscribe runs.
            return new Wrapper<T>(source, disposables);
        }

        public static IObservable<T> Throttle<T>(this IObservable<T> source)
        {
            // Waits for 200 ms without a new value before passing on the latest one.
            return source.Throttle(TimeSpan.FromMilliseconds(200));
        }

        /// <summary>
        /// Wraps source observable to the disposable
        /// so it can be subscribe as a normal observable.
        /// </summary>
        private sealed class Wrapper<T> : IObservable<T>
        {
            private readonly IObservable<T> _inner;
            private readonly ICollection<IDisposable> _disposables;

            public Wrapper(IObservable<T> inner, ICollection<IDisposable> disposables)
            {
                _inner = inner;
                _disposables = disposables;
            }

            public IDisposable Subscribe(IObserver<T> observer)
            {
                // Every subscription is recorded, so disposing the collection ends all
                // subscriptions made through this wrapper.
                return _inner.Subscribe(observer).AttachTo(_disposables);
            }
        }
    }
}
