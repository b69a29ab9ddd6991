// Stand-in for DevExpress WPF (DevExpress.Mvvm.Native), not served: only the members the project calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;

namespace DevExpress.Mvvm.Native
{
    // Stand-in for DevExpress DevExpress.Mvvm.Native.EnumerableExtensions: runs an action on each item.
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }

    // Stand-in for DevExpress DevExpress.Mvvm.Native.DelegateCommandFactory.
    public static class DelegateCommandFactory
    {
        public static ICommand Create(Action execute, bool useCommandManager) => new ActionCommand(_ => execute());

        // The command the factory makes: runs its action, can always execute.
        internal sealed class ActionCommand : ICommand
        {
            private readonly Action<object> _execute;

            public ActionCommand(Action<object> execute)
            {
                _execute = execute;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => _execute(parameter);
        }
    }
}
