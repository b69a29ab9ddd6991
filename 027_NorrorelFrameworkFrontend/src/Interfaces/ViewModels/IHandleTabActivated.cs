/*
 * Lets a view model run asynchronous work when its tab activates.
 */
namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface IHandleTabActivated
{
    Task OnTabActivated();
}
