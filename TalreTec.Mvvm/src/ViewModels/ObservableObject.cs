using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace TalreTec.Mvvm.ViewModels
{
    /// <summary>
    /// Observable object.
    /// </summary>
    public abstract class ObservableObject : System.ComponentModel.INotifyPropertyChanged
    {
        #region Events

        // PropertyChanged event.
        private event System.ComponentModel.PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Implemented explicitly, so subscribers attach through the interface or through the
        /// observable streams.
        /// </summary>
        event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        #endregion

        #region Helpers

        private event EventHandler<ExPropertyChangedEventArgs> _exPropertyChanged;

        public class ExPropertyChangedEventArgs : System.ComponentModel.PropertyChangedEventArgs
        {
            public ExPropertyChangedEventArgs(string propertyName, object before, object after) : base(propertyName)
            {
                Before = before;
                After = after;
            }

            public object Before { get; }
            public object After { get; }
        }

        #endregion

        #region OnPropertyChanged

        /// <summary>
        /// On property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="before">The before.</param>
        /// <param name="after">The after.</param>
        protected virtual void OnPropertyChanged(string propertyName, object before, object after)
        {
            // The extended event is raised before the plain PropertyChanged, so Rx subscribers see
            // each change first.
            var eventArgs = new ExPropertyChangedEventArgs(propertyName, before, after);
            _exPropertyChanged?.Invoke(this, eventArgs);

            // Call more simple version.
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// On property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var eventArgs = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
            _propertyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Stores the value and raises the change with both states, unless it equals the field.
        /// </summary>
        /// <param name="field">The backing field.</param>
        /// <param name="value">The new value.</param>
        /// <param name="propertyName">Name of the property.</param>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            object before = field;
            field = value;
            OnPropertyChanged(propertyName, before, value);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Shared by all instances; changing it affects every object that does not override
        /// Dispatcher.
        /// </summary>
        public static IScheduler DefaultDispatcher { get; set; } = ImmediateScheduler.Instance;

        protected ObservableObject()
        {
            // Built once per instance. Each Rx subscription adds its own handler and removes it
            // when disposed.
            WhenPropertyChangedEx = Observable
                .FromEventPattern<ExPropertyChangedEventArgs>(
                h => _exPropertyChanged += h,
                h => _exPropertyChanged -= h)
                .Select(x => x.EventArgs);
        }

        #endregion

        #region Dispatcher, WhenPropertyChanged(Ex)

        /// <summary>
        /// Gets the dispatcher.
        /// </summary>
        /// <value>
        /// The dispatcher.
        /// </value>
        protected virtual IScheduler Dispatcher
        {
            get { return DefaultDispatcher; }
        }

        /// <summary>
        /// Gets the when property changed.
        /// </summary>
        /// <value>
        /// The when property changed.
        /// </value>
        public IObservable<string> WhenPropertyChanged
        {
            get
            {
                // A new projection on each get, over the same underlying stream.
                return WhenPropertyChangedEx.Select(x => x.PropertyName);
            }
        }

        public IObservable<ExPropertyChangedEventArgs> WhenPropertyChangedEx { get; }

        #endregion
    }
}
