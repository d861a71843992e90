using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TalreTec.Mvvm.ViewModels
{
    /// <summary>
    /// A view model of read-only list.
    /// </summary>
    /// <typeparam name="TItem">The type of the items.</typeparam>
    /// <seealso cref="TalreTec.Mvvm.ViewModels.ProjectionListViewModel{TItem}" />
    public abstract class ReadOnlyListViewModel<TItem> : ProjectionListViewModel<TItem>
    {
        #region Conversions

        /// <summary>
        /// A null source becomes an empty observable collection, so the base constructor never
        /// receives null from here.
        /// </summary>
        private static IList<TItem> ToList(IList<TItem> source)
        {
            // Only if it's observable.
            if (source is ObservableCollection<TItem> observable)
            {
                return observable;
            }

            // For null, return default collection.
            if (source == null)
            {
                return new ObservableCollection<TItem>();
            }

            return source;
        }

        private static IList<TItem> ToList(IReadOnlyList<TItem> source)
        {
            // Only if it's already observable.
            if (source is ObservableCollection<TItem> observable)
            {
                return observable;
            }

            // List is also valid input.
            if (source is IList<TItem> list)
            {
                return list;
            }

            // For null, return default collection.
            if (source == null)
            {
                return new ObservableCollection<TItem>();
            }

            // Otherwise wrap it in collection.
            return new ObservableCollection<TItem>(source);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The main ctor.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="dummy">This parameter should never be false.</param>
        private ReadOnlyListViewModel(IList<TItem> source, bool dummy) :
            base(source)
        {
            Source = source;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyListViewModel{TItem}" /> class.
        /// </summary>
        protected ReadOnlyListViewModel() :
            this(new ObservableCollection<TItem>(), true)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyListViewModel{TItem}" /> class.
        /// </summary>
        /// <param name="source">The source.</param>
        protected ReadOnlyListViewModel(List<TItem> source) :
            this((IList<TItem>)source)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyListViewModel{TItem}" /> class.
        /// </summary>
        /// <param name="source">The source.</param>
        protected ReadOnlyListViewModel(ObservableCollection<TItem> source) :
            this(source, true)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyListViewModel{TItem}" /> class.
        /// </summary>
        /// <param name="source">The source.</param>
        protected ReadOnlyListViewModel(IReadOnlyList<TItem> source) :
            this(ToList(source), true)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyListViewModel{TItem}" /> class.
        /// </summary>
        /// <param name="source">The source.</param>
        protected ReadOnlyListViewModel(IList<TItem> source) :
            this(ToList(source), true)
        { }

        #endregion

        #region Source

        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        protected IList<TItem> Source { get; }

        #endregion
    }
}
