using System;

namespace TalreTec.Mvvm
{
    /// <summary>
    /// Extensions for IObservable with weak references.
    /// </summary>
    public static class ObservableExtensions
    {
        /// <summary>
        /// Weak subscribe or: Subscribe(Action{T}) + Store target as a weak reference
        /// </summary>
        /// <typeparam name="TTarget">The type of the target.</typeparam>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="action">The action.</param>
        /// <returns>IDisposable object.</returns>
        public static IDisposable WeakSubscribe<TTarget, TSource>(this IObservable<TSource> source, TTarget target,
            Action<TTarget, TSource> action) where TTarget : class
        {
            // Only a weak reference is captured, so this subscription alone does not keep the
            // target alive.
            var weakRef = new WeakReference<TTarget>(target);

            IDisposable returnValue = null;

            // The lambda reads returnValue when it runs, not when it is created, so it sees the
            // subscription once Subscribe has returned.
            returnValue = source.Subscribe(value =>
            {
                var liveTarget = weakRef.TryGetTarget();

                if (liveTarget != null)
                {
                    action(liveTarget, value);
                }
                else
                {
                    // The target has been collected, so the subscription removes itself. If the
                    // source emits synchronously during Subscribe, returnValue is still null here
                    // and nothing is disposed.
                    returnValue?.Dispose();
                }
            });

            return returnValue;
        }
    }
}
