/*
 * Exposes an OK command for view models that have one.
 */
using TalreTec.Mvvm.Commands;

namespace TalreTec.Mvvm.ViewModels
{
	public interface IHasOkCommand
	{
		ICommand OkCommand { get; }
	}
}
