/*
 * Extends ICommand with one more parameterless call, NotifyCanExecuteChanged.
 */
using System.Windows.Input;

namespace belreren.Classes
{
	public interface IRelayCommand : ICommand
	{
		void NotifyCanExecuteChanged();
	}
}
