/*
 * Lets a view model run asynchronous work after a copy-paste.
 */
namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface IHandleCopyPaste
{
    Task OnAfterCopyPaste();
}
