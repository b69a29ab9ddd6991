/*
 * A WPF ICommand extended with a settable Name string.
 */
using System.Windows.Input;

namespace Norrorel.Framework.Frontend.Classes.Menu;

public interface INorrorelCommand : ICommand
{
    string Name { get; set; }
}
