using System;
using System.Collections.Generic;

namespace TalreTec.Mvvm.ViewModels
{
    /// <summary>
    /// Extensions for <see cref="IDisposable"/>.
    /// </summary>
    public static class IDisposableExtensions
    {
        /// <summary>
        /// Attach the object into specified collection of disposables instance.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="disposable">The disposable.</param>
        /// <param name="compositeDisposable">The composite disposable.</param>
        /// <returns>Attached object.</returns>
        public static TSource AttachTo<TSource>(this TSource disposable, ICollection<IDisposable> compositeDisposable)
            where TSource : IDisposable
        {
            // The collection becomes responsible for disposing the item; the same instance is
            // returned so calls can be chained.
            compositeDisposable.Add(disposable);
            return disposable;
        }
    }
}
