using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Example.ViewModels;

namespace Example
{
    public static class Program
    {
        public static async Task Main()
        {
            var person = new PersonViewModel();
            Console.WriteLine(person.R["Title"]);

            await Check(person, "");
            await Check(person, "Ada");

            if (person.OkCommand.CanExecute(null))
                await person.OkCommand.ExecuteAsync(null);

            var source = new ObservableCollection<PersonViewModel>();
            var people = new PeopleViewModel(source);
            source.Add(person);
            Console.WriteLine($"People: {people.Count}");
        }

        /// <summary>
        /// Changes the name, then waits for the check that runs about 100 ms later.
        /// </summary>
        private static async Task Check(PersonViewModel person, string name)
        {
            // Resumed on the task pool, so the next change is not made inside the throttle's callback,
            // which would drop it.
            var checkedOnce = person.WhenIsValid.FirstAsync().Timeout(TimeSpan.FromSeconds(10))
                .ToTask(TaskPoolScheduler.Default);
            person.Name = name;
            await checkedOnce;
            var errors = ((INotifyDataErrorInfo)person).GetErrors(nameof(person.Name)).Cast<object>();
            Console.WriteLine($"Name '{name}': errors [{string.Join(", ", errors)}], HasErrors {person.HasErrors}");
        }
    }
}
