using TalreTec.Mvvm.ViewModels;
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TalreTec.Mvvm.Commands
{
    /// <summary>
    /// The command
    /// </summary>
    public sealed class Command : ObservableObject, ICommand
    {
        /// <summary>
        /// The execute action
        /// </summary>
        private readonly Func<object, CancellationToken, Task> _executeAction;

        /// <summary>
        /// Whether it's executable.
        /// </summary>
        private bool _canExecute;

        /// <summary>
        /// The can execute event handler.
        /// </summary>
        private EventHandler _canExecuteHandler;

        #region Public methods

        /// <summary>
        /// Determines whether the command can execute.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public bool CanExecute(object parameter)
        {
            // Both the observed flag and the running state must allow it, so a command can never
            // be started again while it is still running.
            return !IsExecuting && _canExecute;
        }

        /// <summary>
        /// Explicit async void for the interface; exceptions other than OperationCanceledException
        /// raised by the action are not caught here.
        /// </summary>
        async void System.Windows.Input.ICommand.Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        /// <summary>
        /// Raised when [can execute changed].
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { _canExecuteHandler += value; }
            remove { _canExecuteHandler -= value; }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Called when [can execute changed].
        /// </summary>
        private void OnCanExecuteChanged()
        {
            _canExecuteHandler?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Command" /> class.
        /// </summary>
        /// <param name="executeAction">The execute action.</param>
        /// <param name="canExecute">The can execute.</param>
        public Command(Action<object> executeAction, IObservable<bool> canExecute = null)
            : this((x, ct) =>
                    {
                        executeAction(x);
                        return Task.CompletedTask;
                    }
               , canExecute)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Command" /> class.
        /// </summary>
        /// <param name="executeAction">The execute action.</param>
        /// <param name="canExecute">The can execute.</param>
        public Command(Func<object, CancellationToken, Task> executeAction, IObservable<bool> canExecute = null)
        {
            _executeAction = executeAction;
            // With no condition given, the command is always enabled; Observable.Return emits true
            // once and completes.
            canExecute = canExecute ?? Observable.Return(true);
            // A weak subscription, so the condition stream does not keep the command alive.
            canExecute.WeakSubscribe(this, (x, value) =>
            {
                x._canExecute = value;
                x.OnCanExecuteChanged();
            });
        }

        #endregion

        /// <summary>
        /// Whether it's executing.
        /// </summary>
        private bool _isExecuting;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is executing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is executing; otherwise, <c>false</c>.
        /// </value>
        public bool IsExecuting
        {
            get { return _isExecuting; }
            private set
            {
                if (_isExecuting == value)
                {
                    return;
                }
                // The values are boxed before and after the assignment so that listeners receive
                // both states in the extended event.
                object before = IsExecuting;
                _isExecuting = value;
                object after = IsExecuting;
                OnPropertyChanged(nameof(IsExecuting), before, after);
            }
        }

        #region Public methods

        /// <summary>
        /// Executes the asynchronous.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>Task.</returns>
        public async Task ExecuteAsync(object parameter)
        {
            // This is a quick check without the lock; the check inside the lock settles any race
            // between two callers.
            if (IsExecuting)
            {
                return;
            }
            // The delegate is readonly and exists once per command, so it serves as the lock
            // object.
            lock (_executeAction)
            {
                if (IsExecuting)
                {
                    return;
                }
                IsExecuting = true;
            }
            // Raised outside the lock so that handlers calling CanExecute do not run while the
            // lock is held.
            OnCanExecuteChanged();
            var cts = new CancellationTokenSource();
            // This task finishes only after the action ends, so a cancel command can await the end
            // of the running action.
            var tcs = new TaskCompletionSource<bool>();
            // A new cancel command is made for each run and exposed only while the run lasts.
            CancelCommand = new _CancelCommand(tcs.Task, cts);
            try
            {
                // Try to execute.
                await _executeAction.Invoke(parameter, cts.Token);
            }
            catch (OperationCanceledException)
            {
                // Good job.
            }
            finally
            {
                // Completed first, so a pending cancel command resumes before the state is reset.
                // A second SetResult would throw, but each run has its own source.
                tcs.SetResult(true);
                IsExecuting = false;
                OnCanExecuteChanged();
                // Cleared last, so bindings lose the cancel command only after IsExecuting is
                // false again.
                CancelCommand = null;
            }
        }

        #endregion

        #region _CancelCommand

        /// <summary>
        /// The cancel command.
        /// </summary>
        private sealed class _CancelCommand : ICommand
        {
            private readonly Task _mainCommandTask;
            private readonly CancellationTokenSource _cancellationTokenSource;

            public bool CanExecute(object parameter) { return true; }

            public async void Execute(object parameter)
            {
                await ExecuteAsync(parameter);
            }

            public event EventHandler CanExecuteChanged;

            public bool IsExecuting { get; private set; }

            public async Task ExecuteAsync(object parameter)
            {
                IsExecuting = true;
                // Cancelling only signals the token; the action has to observe it for the wait
                // below to end early.
                _cancellationTokenSource.Cancel();
                await _mainCommandTask;
                IsExecuting = false;
            }

            public ICommand CancelCommand { get { return this; } }

            public _CancelCommand(Task mainCommandTask, CancellationTokenSource cancellationTokenSource)
            {
                _mainCommandTask = mainCommandTask;
                _cancellationTokenSource = cancellationTokenSource;
            }
        }

        #endregion

        /// <summary>
        /// The cancel command.
        /// </summary>
        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            private set
            {
                // A reference comparison in practice, since _CancelCommand does not override
                // Equals; a new instance always counts as a change.
                if (object.Equals(_cancelCommand, value))
                {
                    return;
                }
                object before = CancelCommand;
                _cancelCommand = value;
                object after = CancelCommand;
                OnPropertyChanged(nameof(CancelCommand), before, after);
            }
        }
    }
}
