/*
 * A command that reports whether it runs, runs asynchronously and offers a cancel command.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace TalreTec.Mvvm.Commands
{
	public interface ICommand : System.Windows.Input.ICommand
	{
		bool IsExecuting { get; }
		Task ExecuteAsync(object parameter);

		ICommand CancelCommand { get; }
	}
}
