// Stand-in for Microsoft.Xaml.Behaviors' InvokeCommandAction (Microsoft.Xaml.Behaviors.Wpf, not served): holds a
// command and runs it when invoked.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors
{
    public sealed class InvokeCommandAction : DependencyObject
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>Runs the command with CommandParameter, or the given parameter when none is set.</summary>
        public void Invoke(object parameter)
        {
            var command = Command;
            var argument = CommandParameter ?? parameter;
            if (command != null && command.CanExecute(argument))
                command.Execute(argument);
        }
    }
}
