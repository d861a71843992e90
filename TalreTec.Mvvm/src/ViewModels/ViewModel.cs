/*
 * A base view model that checks its own properties and reports errors through
 * INotifyDataErrorInfo. On construction it collects, once per concrete type, the public instance
 * property names, and keeps one error list per name. Any property change other than HasErrors is
 * throttled for 100 ms, moved to the Dispatcher, and then triggers AssertAsync. AssertAsync first
 * re-checks each owner, then refills every list from the overridable GetErrors and GetErrorsAsync,
 * and finally raises HasErrors and ErrorsChanged. A ViewModel assigned to another's property
 * records that one as its owner, so a change in the child also re-checks its parents.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using TalreTec.Collections;

namespace TalreTec.Mvvm.ViewModels
{
	public abstract partial class ViewModel :
		ObservableObject,
		INotifyDataErrorInfo,
		ViewModel.IAssertable
	{
		#region Ctors

		protected ViewModel()
		{
			_owners = new WeakReferenceList<IAssertable>();

			var type = GetType();
			IEnumerable<string> properties;
			// The name list is built once per concrete type and shared by all its instances
			// through the static cache.
			if (!_properties.TryGetValue(type, out properties))
			{
				var observableType = typeof(IObservable<>).GetTypeInfo();
				// Properties typed IObservable<T> are dropped, and so are the excluded names.
				properties = type
					.GetRuntimeProperties()
					.Where(x =>
						!(x.GetMethod?.IsStatic ?? true) &&
						(x.GetMethod?.IsPublic ?? false))
					.Select(x =>
						new
						{
							Name = x.Name,
							PropertyType = x.PropertyType.GetTypeInfo()
						})
					.Where(x =>
						!x.PropertyType.IsGenericType ||
						!observableType.IsAssignableFrom(x.PropertyType.GetGenericTypeDefinition().GetTypeInfo()))
					.Select(x =>
						x.Name)
					.Distinct()
					.Where(x =>
						ExcludedProperties.Contains(x) == false)
					.ToArray();

				// If two instances build the list at once, the later one replaces the earlier.
				// Both come from the same type, so they hold the same names.
				_properties.AddOrUpdate(type, properties, (key, value) => properties);
			}

			// Each instance gets its own error lists, one per property name, all empty until the
			// first check.
			_propertyErrors = properties.ToDictionary(x => x, x => new Collection<object>());

			// HasErrors changes are skipped because the check itself raises them. Changes that
			// come within 100 ms of each other lead to a single check.
			_disposable =
				WhenPropertyChanged
					.Where(x => x != nameof(HasErrors))
					.Throttle(TimeSpan.FromMilliseconds(100))
					.ObserveOn(Dispatcher)
					.Subscribe(async x => await AssertAsync());

			R = new Resources(this);
			IsVisible = new Visibility();
		}

		#endregion Ctors

		/// <summary>
		/// Moving the owner link from the old value to the new one keeps child owners current. A
		/// replaced child stops re-checking this one, and a new child starts.
		/// </summary>
		protected override void OnPropertyChanged(
			string propertyName,
			object before,
			object after)
		{
			base.OnPropertyChanged(propertyName, before, after);

			DetachFromThis(before);
			AttachToThis(after);
		}

		internal async Task AssertAsync() =>
			await ((IAssertable)this).AssertAsync();

		async Task IAssertable.AssertAsync()
		{
			// Owners are checked first, so a parent's errors are refreshed before this one raises
			// its own events. A check that comes back here through a cycle of owners returns at once.
			if (_isAssertingOwners)
				return;
			_isAssertingOwners = true;
			try
			{
				foreach (var owner in _owners.OfType<IAssertable>())
					await owner.AssertAsync();
			}
			finally
			{
				_isAssertingOwners = false;
			}

			var before = HasErrors;

			// Synchronous errors come before asynchronous ones in each list; the list is replaced,
			// only cleared once both are known, so an overlapping check never adds to it meanwhile.
			foreach (var propertyError in _propertyErrors)
			{
				var errors = GetErrors(propertyError.Key).OfType<object>().ToList();
				errors.AddRange((await GetErrorsAsync(propertyError.Key)).OfType<object>());
				propertyError.Value.Clear();
				propertyError.Value.AddRange(errors);
			}

			// HasErrors is raised with its old and new value, which WhenHasErrorsChanged reads as
			// After.
			OnPropertyChanged(nameof(HasErrors), before, HasErrors);

			// ErrorsChanged is raised for every property, since every list was rebuilt.
			foreach (var propertyError in _propertyErrors)
				ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyError.Key));
		}

		/// <summary>
		/// Registers this as an owner of a child ViewModel; other values are ignored.
		/// </summary>
		internal void AttachToThis(object instance)
		{
			var model = instance as ViewModel;
			if (model != null)
				model._owners.Add(this);
		}

		internal void DetachFromThis(object instance)
		{
			var model = instance as ViewModel;
			if (model != null)
				model._owners.Remove(this);
		}

		#region INotifyDataErrorInfo members

		/// <summary>
		/// True if any property's list holds at least one error from the last check.
		/// </summary>
		public bool HasErrors =>
			_propertyErrors
				.SelectMany(x => x.Value)
				.Any();

		/// <summary>
		/// Overrides return synchronous errors for one property; the default has none.
		/// </summary>
		protected virtual IEnumerable GetErrors(string propertyName) =>
			Enumerable.Empty<object>();

		protected virtual Task<IEnumerable> GetErrorsAsync(string propertyName) =>
			Task.FromResult<IEnumerable>(
				Enumerable.Empty<object>());

		/// <summary>
		/// Returns the list kept from the last check. A null name is looked up as the empty string,
		/// and unknown names give an empty sequence.
		/// </summary>
		IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName) =>
			_propertyErrors.TryGetValue(propertyName ?? string.Empty, out var errors)
				? errors
				: Enumerable.Empty<object>();

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		#endregion INotifyDataErrorInfo members

		public IObservable<bool> WhenIsValid =>
			WhenHasErrorsChanged
				.Select(x => !x);

		/// <summary>
		/// Emits the new HasErrors value each time that property change is raised; WhenIsValid is
		/// its negation.
		/// </summary>
		public IObservable<bool> WhenHasErrorsChanged =>
			WhenPropertyChangedEx
				.Where(x => x.PropertyName == nameof(HasErrors))
				.Select(x => x.After)
				.OfType<bool>();

		public Resources R { get; }

		private Visibility _isVisible;
		public Visibility IsVisible
		{
			get { return _isVisible; }
			protected set { this.SetProperty(ref _isVisible, value); }
		}

		#region Protected types

		/// <summary>
		/// Holds subscriptions that are all observed on one scheduler and disposes them together.
		/// Plain subscriptions are keyed by a fresh object, so only Dispose ends them. Connected
		/// view models are keyed by themselves, so Disconnect can end one alone.
		/// </summary>
		protected class SubscribtionManager :
			IDisposable
		{
			readonly IScheduler _scheduler;
			readonly Dictionary<object, IDisposable> _subscribtions;

			public SubscribtionManager(
				IScheduler scheduler)
			{
				_scheduler = scheduler;
				_subscribtions = new Dictionary<object, IDisposable>();
			}

			public void Dispose()
			{
				// Clearing after disposal leaves the manager empty and usable for new
				// subscriptions.
				foreach (var value in _subscribtions.Values)
					value?.Dispose();

				_subscribtions.Clear();
			}

			public SubscribtionManager Subscribe<TItem>(
				IObservable<TItem> source,
				Action<OnNext<TItem>> onNext)
			{
				_subscribtions.Add(
					new object(),
					source.ObserveOn(_scheduler).Subscribe(x => onNext(new OnNext<TItem>(this, x))));

				return this;
			}

			public SubscribtionManager Subscribe<TItem>(
				IObservable<TItem> source,
				Action<TItem> onNext)
			{
				_subscribtions.Add(
					new object(),
					source.ObserveOn(_scheduler).Subscribe(onNext));

				return this;
			}

			public SubscribtionManager Subscribe<TItem>(
				IObservable<TItem> source,
				Action<TItem, SubscribtionManager> onNext)
			{
				_subscribtions.Add(
					new object(),
					source.ObserveOn(_scheduler).Subscribe(x => onNext(x, this)));

				return this;
			}

			public SubscribtionManager Unsubscribe<TItem>(
				TItem item)
			{
				// Items that are not held are ignored.
				if (_subscribtions.TryGetValue(item, out var subscribtion))
				{
					subscribtion?.Dispose();
					_subscribtions.Remove(item);
				}

				return this;
			}

			public TViewModel Disconnect<TViewModel>(
				TViewModel viewModel)
				where TViewModel : IConnectable
			{
				Unsubscribe(viewModel);

				return viewModel;
			}

			public TViewModel Connect<TViewModel>(
				TViewModel viewModel)
				where TViewModel : IConnectable
			{
				// Connecting the same view model twice throws from Dictionary.Add, since it is its
				// own key.
				var subscribtion = viewModel.Connect(_scheduler);
				_subscribtions.Add(viewModel, subscribtion);

				return viewModel;
			}

			#region Protected types

			/// <summary>
			/// Passes the item together with the manager, so a handler can add or remove
			/// subscriptions.
			/// </summary>
			public class OnNext<TItem>
			{
				public OnNext(
					SubscribtionManager subscribtions,
					TItem item)
				{
					Subscribtions = subscribtions;
					Item = item;
				}

				public SubscribtionManager Subscribtions { get; }
				public TItem Item { get; }
			}

			#endregion Protected types
		}

		#endregion Protected types

		#region Private types

		private interface IAssertable
		{
			Task AssertAsync();
		}

		#endregion Private types

		#region Private fields

		/// <summary>
		/// A per-type cache of the property names that get error lists, shared by all instances.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, IEnumerable<string>> _properties =
			new ConcurrentDictionary<Type, IEnumerable<string>>();

		/// <summary>
		/// Names that never get an error list.
		/// </summary>
		private static string[] ExcludedProperties =
		{
			nameof(HasErrors),
			nameof(Dispatcher)
		};

		private readonly IDictionary<string, Collection<object>> _propertyErrors;
		private readonly WeakReferenceList<IAssertable> _owners;
		private readonly IDisposable _disposable;
		private bool _isAssertingOwners;

		#endregion Private fields
	}
}
