/*
 * Toggles showing general items; access to the toggle and its current state are separate
 * properties.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanShowHideGeneral
{
    Task ToggleShowHideGeneralItems();

    bool HasAccessShowHideGeneralItems { get; }
    bool IsShowingGeneralItems { get; set; }
}
