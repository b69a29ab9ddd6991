using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

/// <summary>
/// Base contract for every screen: a Caliburn.Micro screen that also carries busy state,
/// validation, tab properties, pinning, visibility and pop-out support.
/// </summary>
public interface INorrorelViewModel : IScreen,
    ICanBeBusy,
    IHasImageWithToolTip,
    IHasDisplayToken,
    IHasValidity,
    ITabProperties,
    IPinnable,
    IHasVisibility,
    ICanPopOut
{
    /// <summary>
    /// This could be a view type, model type, any object, etc... 
    /// </summary>
    object? View { get; }
    
    /// <summary>
    /// The screen has child screen tabs that could be Caliburn.Micro.IScreen, or child Caliburn.Micro.Conductors (with more screens within them)
    /// </summary>
    IObservableCollection<IScreen> Items { get; }

    /// <summary>
    /// Set the parent conductor of this view model and is only to be used when opening this Model in a new view from a button that is within the view itself
    /// The parent view model here is the conductor (tab controller) of the view itself. Caliburn.Micro.Conductor
    /// </summary>
    void SetParentConductor(INorrorelViewModel parentViewModel);

    /// <summary>
    /// Get the IsInitialized that the view has been opened
    /// </summary>
    bool IsInitialized { get; }

    /// <summary>
    /// When the Caliburn.Micro view is rendered and IScreen is called and it is initialized then this function is called
    /// </summary>
    Task OnInitialized();

    /// <summary>
    /// Indication if this screen is a Detail screen or not (Pop Out indication is inside of Tab properties)
    /// </summary>
    bool IsDetailScreen { get; }

    /// <summary>
    /// Get if the view model is closing or already closed
    /// </summary>
    bool IsClosing { get; }
}
