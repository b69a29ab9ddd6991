/*
 * Describes an extra wizard button: its caption, an async action and an enable check that both
 * take a parameter object, a shortcut given as Key plus ModifierKeys, a Sequence number and
 * visibility.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{
	public interface IWizardPlugin
	{
		NorrorelTranslateToken ButtonText { get; }
		Func<object, System.Threading.Tasks.Task> ExecuteAsync { get; }
		Func<object, bool> CanExecute { get; }
		Key Key { get; }
		ModifierKeys Modifiers { get; }

		int Sequence { get; }
		bool IsVisible { get; }
	}
}
