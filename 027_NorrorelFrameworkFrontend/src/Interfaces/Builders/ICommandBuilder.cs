using System;
using System.Windows.Input;
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.Builders
{
	/// <summary>
	/// Implementiert den Command Builder
	/// </summary>
	public interface ICommandBuilder
	{
		/// <summary>
		/// Erstellt einen Command (Sync)
		/// </summary>
		ICommand Create(Action syncexecute, Func<bool> canExecute = null, System.Windows.Input.Key key = Key.None, ModifierKeys modifier = ModifierKeys.None, bool useFocusCleanerDuringCommand = true);

		/// <summary>
		/// Erstellt einen Command (Sync)
		/// </summary>
		ICommand Create(Action<object> syncexecute, Func<object, bool> canExecute = null, System.Windows.Input.Key key = Key.None, ModifierKeys modifier = ModifierKeys.None, bool useFocusCleanerDuringCommand = true);

		/// <summary>
		/// Erstellt einen Command (Async)
		/// </summary>
		ICommand CreateAsync(Func<Task> asyncexecute, Func<bool> canExecute = null, System.Windows.Input.Key key = Key.None, ModifierKeys modifier = ModifierKeys.None, bool useFocusCleanerDuringCommand = true);

		/// <summary>
		/// Erstellt einen Command (Async)
		/// </summary>
		ICommand CreateAsync(Func<object, Task> asyncexecute, Func<object, bool> canExecute = null, System.Windows.Input.Key key = Key.None, ModifierKeys modifier = ModifierKeys.None, bool useFocusCleanerDuringCommand = true);
	}
}
