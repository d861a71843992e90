using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace TalreTec.Mvvm.ViewModels
{
    /// <summary>
    /// The view model of the projection of another list.
    /// </summary>
    /// <typeparam name="TItem">The type of the items.</typeparam>
    /// <seealso cref="TalreTec.Mvvm.ViewModels.ViewModel" />
    public abstract class ProjectionListViewModel<TItem> : ViewModel, INotifyCollectionChanged, IReadOnlyList<TItem>
    {
        #region Inner list

        private readonly IList<TItem> _source;

        /// <summary>
        /// The items as they stood after the last change, so a reset can detach those it removed.
        /// </summary>
        private IList<TItem> _attached = new List<TItem>();

        #endregion

        #region Ctor

        protected virtual void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectionListViewModel{TItem}"/> class.
        /// </summary>
        /// <param name="source">The projected list.</param>
        /// <exception cref="System.ArgumentNullException">source</exception>
        protected ProjectionListViewModel(IList<TItem> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            _source = source;

            // Change tracking happens only when the list raises change notifications; a plain list
            // is read as it is and never signals.
            if (_source is INotifyCollectionChanged observable)
            {
                // This is an async void handler, so the validation await runs after the event has
                // been forwarded, and its exceptions are not caught here.
                observable.CollectionChanged += async (s, e) =>
                {
                    // Old items are detached before new ones are attached, so an item moved or
                    // replaced within the list ends up attached.
                    if (e.OldItems != null)
                        foreach (object old in e.OldItems)
                            DetachFromThis(old);

                    if (e.NewItems != null)
                        foreach (object @new in e.NewItems)
                            AttachToThis(@new);

                    // A reset carries no item lists, so the items seen before it are detached and
                    // every item still in the source is attached again.
                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        foreach (TItem x in _attached)
                            DetachFromThis(x);
                        foreach (TItem x in _source)
                        {
                            AttachToThis(x);
                        }
                    }
                    _attached = new List<TItem>(_source);

                    // Fire event.
                    OnCollectionChanged(s, e);

                    // Check if validation required (cause VM can act as a view model).
                    await this.AssertAsync();
                };
            }
        }

        #endregion

        #region Implementation of IReadOnlyList<out T>

        /// <summary>
        /// Gets the <see cref="T" /> at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="T" />.
        /// </value>
        /// <param name="index">The index.</param>
        public TItem this[int index] => index < this.Count ? _source[index] : default(TItem);

        /// <summary>
        /// Gets the number of elements in the collection.
        /// </summary>
        /// <returns>
        /// The number of elements in the collection.
        /// </returns>
        public int Count => _source.Count;

        #endregion

        #region Implementation of INotifyCollectionChanged

        /// <summary>
        /// Occurs when the collection changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Implementation of IEnumerable

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<TItem> GetEnumerator()
        {
            return _source.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
