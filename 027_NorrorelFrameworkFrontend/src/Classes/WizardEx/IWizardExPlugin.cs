/*
 * Extra button for the extended wizard: caption, an async action and an enable check on a
 * parameter object, shortcut key and modifiers, and a sequence number. Unlike IWizardPlugin, it
 * has no IsVisible.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.WizardEx
{
	public interface IWizardExPlugin
	{
		NorrorelTranslateToken ButtonText { get; }
		Func<object, System.Threading.Tasks.Task> ExecuteAsync { get; }
		Func<object, bool> CanExecute { get; }
		Key Key { get; }
		ModifierKeys Modifiers { get; }

		int Sequence { get; }
	}
}
