using System.Windows.Input;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Builders;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    public static class CommandExtensions
    {
        /// <summary>
        /// The shortcut of a RelayCommand that has a key; any other command has none (null).
        /// </summary>
        public static KeyGesture? ToKeyGesture(this ICommand command)
        {
            return command is RelayCommand relayCommand && relayCommand.Key != Key.None
                ? new KeyGesture(relayCommand.Key, relayCommand.Modifiers)
                : null;
        }

        /// <summary>
        /// A command that runs the plugin's action, gated by its CanExecute and carrying its key,
        /// so the button and the shortcut share one command.
        /// </summary>
        public static ICommand ToCommand(this IWizardPlugin plugin, ICommandBuilder commandBuilder)
        {
            return commandBuilder.CreateAsync(plugin.ExecuteAsync, plugin.CanExecute, plugin.Key, plugin.Modifiers);
        }
    }
}
