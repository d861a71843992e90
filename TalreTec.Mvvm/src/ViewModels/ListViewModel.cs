using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TalreTec.Mvvm.ViewModels
{
    /// <summary>
    /// The view model of the list.
    /// </summary>
    /// <typeparam name="TItem">The type of the items.</typeparam>
    /// <seealso cref="ObservableCollection{TItem}" />
    /// <seealso cref="ViewModel" />
    [Obsolete("Use ReadOnlyListViewModel instead and use Source property to implement changing behavior")]
    public abstract class ListViewModel<TItem> : ObservableCollection<TItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewModel{TItem}"/> class.
        /// </summary>
        protected ListViewModel()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewModel{TItem}"/> class.
        /// </summary>
        /// <param name="items">The items.</param>
        protected ListViewModel(IEnumerable<TItem> items)
            : base(items)
        { }
    }
}
