/*
 * Exposes the filter control view model attached to a view model.
 */
using Norrorel.Framework.Frontend.Interfaces.FilterControl;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface IHasFilterControlViewModel
{
    IFilterControlViewModel FilterControlViewModel { get; }
}
