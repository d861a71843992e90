/*
 * Tests change notification and validation on ObservableObject and ViewModel. SetProperty reports
 * each real change once through the event and two observables, the extended one carrying old and
 * new values. Validation lists the synchronous errors of a property before its asynchronous ones,
 * and overlapping checks do not add up. An owner whose property holds a child view model, or a
 * list view model holding children, revalidates when a child's errors change and stops once the
 * child is detached. R texts come from the type path unless added, and IsVisible flags default to
 * true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using TalreTec.Mvvm.Samples;
using TalreTec.Mvvm.ViewModels;
using Xunit;

namespace TalreTec.Tests.Mvvm
{
    public class ViewModelTests
    {
        [Fact]
        public void SetPropertyRaisesEachChangeOnceWithBothStates()
        {
            var note = new Note { Text = "before" };
            var plain = new List<string>();
            var names = new List<string>();
            var changes = new List<ObservableObject.ExPropertyChangedEventArgs>();
            ((INotifyPropertyChanged)note).PropertyChanged += (s, e) => plain.Add(e.PropertyName);
            note.WhenPropertyChanged.Subscribe(names.Add);
            note.WhenPropertyChangedEx.Subscribe(changes.Add);

            note.Text = "after";
            // Setting the same value again raises nothing, so each list holds a single entry.
            note.Text = "after";

            Assert.Equal(new[] { nameof(Note.Text) }, plain);
            Assert.Equal(new[] { nameof(Note.Text) }, names);
            var change = Assert.Single(changes);
            Assert.Equal("before", change.Before);
            Assert.Equal("after", change.After);
        }

        [Fact]
        public async Task ValidationCollectsSyncThenAsyncErrorsAndClearsThem()
        {
            var person = new Person();
            var errors = (INotifyDataErrorInfo)person;
            var valid = new List<bool>();
            person.WhenIsValid.Subscribe(valid.Add);

            // The wait is started before the change so that the ErrorsChanged raised by the check
            // cannot be missed.
            var check = Checked(person, true);
            person.Name = "Al";
            await check;
            // "Al" fails both checks. Its length 2 is under 3, giving "too short" from GetErrors,
            // and GetErrorsAsync adds "taken" after it.
            Assert.Equal(new[] { "too short", "taken" }, errors.GetErrors(nameof(Person.Name)));
            Assert.False(valid.Last());

            check = Checked(person, false);
            // "Alice" passes both checks, so the errors clear and the last validity value is true.
            person.Name = "Alice";
            await check;
            Assert.Empty(errors.GetErrors(nameof(Person.Name)));
            Assert.True(valid.Last());
            Assert.Empty(errors.GetErrors("Unknown"));
            // An unknown or null property name yields no errors.
            Assert.Empty(errors.GetErrors(null));

            // Starts two overlapping checks on Slow. The check for "b" is released before the one
            // for "a", so the earlier check ends last.
            var slow = new Slow();
            slow.Name = "a";
            await slow.Entered.WaitAsync(TimeSpan.FromSeconds(10));
            slow.Name = "b";
            await slow.Entered.WaitAsync(TimeSpan.FromSeconds(10));
            // Each wait is subscribed before its gate opens, so the HasErrors change raised when
            // that check ends is caught.
            check = slow.WhenHasErrorsChanged.FirstAsync().ToTask(TaskPoolScheduler.Default);
            slow.Gates[1].SetResult(true);
            await check;
            check = slow.WhenHasErrorsChanged.FirstAsync().ToTask(TaskPoolScheduler.Default);
            slow.Gates[0].SetResult(true);
            await check;

            // After both checks end, only one "taken" remains: the late-ending earlier check does
            // not add its error to the later one.
            Assert.Equal(new[] { "taken" }, ((INotifyDataErrorInfo)slow).GetErrors(nameof(Slow.Name)));
        }

        [Fact]
        public async Task ChildViewModelsRevalidateTheirOwners()
        {
            var child = new Person { Name = "" };
            var other = new Person { Name = "Bob" };
            var source = new ObservableCollection<Person>();
            var people = new People(source);
            var form = new Form();
            // The form's only error depends on Person.Name, and the child's empty name gives "no
            // name".
            var check = Checked(form, true);
            form.Person = child;
            await check;

            check = Checked(child, false);
            child.Name = "Alice";
            await check;
            // Fixing the child's name is enough to clear the form's error without touching the
            // form.
            Assert.False(form.HasErrors);

            check = Checked(form, false);
            form.Person = other;
            await check;
            var formChecks = 0;
            // The form now holds a different child, so changes to the old child must trigger no
            // check on the form.
            using (form.WhenHasErrorsChanged.Subscribe(x => formChecks++))
            {
                check = Checked(child, true);
                child.Name = "";
                await check;
            }
            Assert.Equal(0, formChecks);

            source.Add(child);
            // Adding a nameless child makes the list report errors straight after Add, since
            // People validates Count.
            Assert.True(people.HasErrors);
            check = Checked(child, false);
            child.Name = "Alice";
            await check;
            Assert.False(people.HasErrors);

            // The cleared child no longer drives the list's checks, so listChecks stays 0.
            source.Clear();
            var listChecks = 0;
            using (people.WhenHasErrorsChanged.Subscribe(x => listChecks++))
            {
                check = Checked(child, true);
                child.Name = "";
                await check;
            }
            Assert.Equal(0, listChecks);

            // Two pairs that refer to each other. The pair's check still has to end with no errors
            // within the timeout.
            var pair = new Pair();
            var mate = new Pair();
            check = Checked(pair, false);
            pair.Other = mate;
            mate.Other = pair;
            await check;
        }

        [Fact]
        public void TextsComeFromTheTypePathOrFromAdd()
        {
            var person = new Person();

            // An added or built-in text wins for a key. An unknown key falls back to the type's
            // path below the test root plus the key, joined by underscores, for example
            // Mvvm_ViewModelTests_Person_Missing.
            Assert.Equal("Person", person.R["Title"]);
            Assert.Equal("Mvvm_ViewModelTests_Person_Missing", person.R["Missing"]);
            person.R.Add("Title", "Someone");
            person.R.Add("Title", "Anyone");
            // Adding a key twice keeps the later text.
            Assert.Equal("Anyone", person.R["Title"]);
            // Pair lies outside the test root, so its fallback uses the full namespace:
            // TalreTec_Mvvm_Samples_Pair_Title.
            Assert.Equal("TalreTec_Mvvm_Samples_Pair_Title", new Pair().R["Title"]);
        }

        [Fact]
        public void VisibilityFlagsAreTrueUntilSetFalse()
        {
            var person = new Person();

            // A flag never set reads as true.
            Assert.True(person.IsVisible["Details"]);
            person.IsVisible["Details"] = false;
            Assert.False(person.IsVisible["Details"]);
        }

        /// <summary>
        /// Waits for the next check of the model that ends with the given HasErrors.
        /// </summary>
        private static Task Checked(ViewModel model, bool hasErrors) =>
            Observable.FromEventPattern<DataErrorsChangedEventArgs>(
                    x => model.ErrorsChanged += x,
                    x => model.ErrorsChanged -= x)
                .FirstAsync(x => model.HasErrors == hasErrors)
                .Timeout(TimeSpan.FromSeconds(10))
                .ToTask(TaskPoolScheduler.Default);

        private sealed class Note : ObservableObject
        {
            private string _text;

            public string Text
            {
                get { return _text; }
                set { SetProperty(ref _text, value); }
            }
        }

        public sealed class Person : ViewModel
        {
            private string _name;

            public string Name
            {
                get { return _name; }
                set { SetProperty(ref _name, value); }
            }

            protected override IEnumerable GetErrors(string propertyName) =>
                propertyName == nameof(Name) && Name?.Length < 3 ? new[] { "too short" } : new string[0];

            protected override async Task<IEnumerable> GetErrorsAsync(string propertyName)
            {
                // Yield makes the asynchronous check finish after the synchronous one instead of
                // inline.
                await Task.Yield();
                return propertyName == nameof(Name) && Name == "Al" ? new[] { "taken" } : new string[0];
            }
        }

        private sealed class Form : ViewModel
        {
            private Person _person;

            public Person Person
            {
                get { return _person; }
                set { SetProperty(ref _person, value); }
            }

            protected override IEnumerable GetErrors(string propertyName) =>
                propertyName == nameof(Person) && string.IsNullOrEmpty(Person?.Name) ? new[] { "no name" } : new string[0];
        }

        private sealed class Slow : ViewModel
        {
            private string _name;

            public string Name
            {
                get { return _name; }
                set { SetProperty(ref _name, value); }
            }

            /// <summary>
            /// Entered is released once per started check, so the test can wait until a check is
            /// running.
            /// </summary>
            public SemaphoreSlim Entered { get; } = new SemaphoreSlim(0);

            /// <summary>
            /// Gates holds one completion per check in start order, which lets the test decide the
            /// order in which the checks finish.
            /// </summary>
            public List<TaskCompletionSource<bool>> Gates { get; } = new List<TaskCompletionSource<bool>>();

            protected override async Task<IEnumerable> GetErrorsAsync(string propertyName)
            {
                if (propertyName != nameof(Name))
                    return new string[0];
                var gate = new TaskCompletionSource<bool>();
                Gates.Add(gate);
                Entered.Release();
                await gate.Task;
                return new[] { "taken" };
            }
        }

        private sealed class People : ReadOnlyListViewModel<Person>
        {
            public People(ObservableCollection<Person> source) : base(source) { }

            /// <summary>
            /// Errors hang on Count, so any child without a name marks the whole list as invalid.
            /// </summary>
            protected override IEnumerable GetErrors(string propertyName) =>
                propertyName == nameof(Count) && this.Any(x => string.IsNullOrEmpty(x.Name)) ? new[] { "no name" } : new string[0];
        }
    }
}

namespace TalreTec.Mvvm.Samples
{
    /// <summary>
    /// Lies outside the test assembly's namespace and may hold another of its kind.
    /// </summary>
    public sealed class Pair : ViewModel
    {
        /// <summary>
        /// Backs Other, which may point to another Pair and so form a cycle.
        /// </summary>
        private Pair _other;

        public Pair Other
        {
            get { return _other; }
            set { SetProperty(ref _other, value); }
        }
    }
}
