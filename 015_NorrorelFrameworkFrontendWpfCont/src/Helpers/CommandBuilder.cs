/*
 * Factory that turns plain delegates into RelayCommand instances, with an optional can-execute
 * check, key gesture, modifier and focus-cleaner flag. The parameterless overloads wrap each
 * delegate in a lambda that ignores the command parameter. The object-parameter overloads pass
 * their delegates through unchanged.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.Frontend.Interfaces.Builders;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    public class CommandBuilder : ICommandBuilder
    {
        public ICommand Create(System.Action syncexecute, System.Func<bool> canExecute = null, Key key = Key.None, ModifierKeys modifier = ModifierKeys.None, bool useFocusCleanerDuringCommand = true)
        {
            // A null delegate stays null instead of being wrapped, so RelayCommand receives the
            // same null it would get from the object-parameter overload.
            return new RelayCommand(syncexecute == null ? null : o => syncexecute(),
                                    canExecute == null ? null : o => canExecute(),
                                    key,
                                    modifier,
                                    useFocusCleanerDuringCommand
                                    );
        }

        /// <summary>
        /// The delegates, key, modifier and flag go to RelayCommand as given. Key and modifier
        /// default to Key.None and ModifierKeys.None.
        /// </summary>
        public ICommand Create(System.Action<object> syncexecute, System.Func<object, bool> canExecute = null, Key key = Key.None, ModifierKeys modifier = ModifierKeys.None, bool useFocusCleanerDuringCommand = true)
        {
            return new RelayCommand(syncexecute,
                                    canExecute,
                                    key,
                                    modifier,
                                    useFocusCleanerDuringCommand
                                    );
        }

        public ICommand CreateAsync(System.Func<Task> asyncexecute, System.Func<bool> canExecute = null, Key key = Key.None, ModifierKeys modifier = ModifierKeys.None, bool useFocusCleanerDuringCommand = true)
        {
            // The wrapping matches the synchronous overload: the command parameter is dropped, and
            // asyncexecute is called with no arguments.
            return new RelayCommand(asyncexecute == null ? null : o => asyncexecute(), 
                                    canExecute == null ? null : o => canExecute(), 
                                    key, 
                                    modifier,
                                    useFocusCleanerDuringCommand
                                    );
        }

        /// <summary>
        /// The object-parameter async delegates are passed straight to RelayCommand.
        /// </summary>
        public ICommand CreateAsync(System.Func<object, Task> asyncexecute, System.Func<object, bool> canExecute = null, Key key = Key.None, ModifierKeys modifier = ModifierKeys.None, bool useFocusCleanerDuringCommand = true)
        {
            return new RelayCommand(asyncexecute,
                                    canExecute,
                                    key,
                                    modifier,
                                    useFocusCleanerDuringCommand
                                    );
        }
    }
}
