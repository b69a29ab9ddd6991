/*
 * Declares a screen that can pop out and has a tab manager. It holds child screens with a
 * settable, nullable active one, and an asynchronous close that returns a bool.
 */
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

public interface IPoppedOutContainerViewModel : ICanPopOut,
    IHasTabManager, 
    IScreen
{
    IObservableCollection<IScreen> Items { get; }
    IScreen? ActiveItem { get; set; }
    Task<bool> Close();
}
