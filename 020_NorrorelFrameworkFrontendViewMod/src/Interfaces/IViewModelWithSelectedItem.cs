using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModels;

/// <summary>
/// A screen that lets the user pick one item, such as a select-from-list pane; its owner sets
/// OnItemSelected to react to the pick.
/// </summary>
public interface IViewModelWithSelectedItem : INorrorelViewModel, IHasSelectedItem
{
}
