/*
 * Caliburn.Micro closable wrapper holding the wrapped dialog and an async close callback taking a
 * bool.
 */
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Interfaces.Dialog;

public interface IShowOnceDialogWrapper : IClose
{
    IShowHideableDialogWrappable WrappedViewModel { get; set; }

    Func<bool, Task> CloseDialog { get; set; }
}
