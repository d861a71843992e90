using System;
using System.Collections;
using System.Linq;
using TalreTec.Mvvm.Commands;
using TalreTec.Mvvm.ViewModels;

namespace Example.ViewModels
{
    /// <summary>
    /// A person whose name must not be empty; OK is allowed only while it is valid.
    /// </summary>
    public sealed class PersonViewModel : ViewModel, IHasOkCommand
    {
        private string _name;

        public PersonViewModel()
        {
            OkCommand = new Command(x => Console.WriteLine($"OK ran for {Name}"), WhenIsValid);
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public ICommand OkCommand { get; }

        protected override IEnumerable GetErrors(string propertyName) =>
            propertyName == nameof(Name) && string.IsNullOrEmpty(Name)
                ? new[] { "Name is required." }
                : Enumerable.Empty<object>();
    }

    /// <summary>
    /// The people on screen, over a list that the program changes.
    /// </summary>
    public sealed class PeopleViewModel : ReadOnlyListViewModel<PersonViewModel>
    {
        public PeopleViewModel(System.Collections.ObjectModel.ObservableCollection<PersonViewModel> people)
            : base(people)
        { }
    }
}
