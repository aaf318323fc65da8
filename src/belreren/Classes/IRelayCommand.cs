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

	/// <summary>
	/// Typed overloads sit beside the untyped ICommand members, so callers can skip casting the
	/// parameter.
	/// </summary>
	public interface IRelayCommand<in T> : IRelayCommand, ICommand
	{
		bool CanExecute(T parameter);
		void Execute(T parameter);
	}
}
