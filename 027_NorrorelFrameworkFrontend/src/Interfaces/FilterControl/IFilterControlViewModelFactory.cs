/*
 * Builds a filter control for a domain type asynchronously; the flags and setting name decide
 * whether its state is restored from or written to user settings.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Frontend.Interfaces.FilterControl;

public interface IFilterControlViewModelFactory
{
    Task<IFilterControlViewModel> CreateFilterControl(NorrorelDomainType domainType, System.Action updateFilter, bool updateUserSettings, string userSettingName, bool restoreFromUserSettings, FilterContext filterContext = null);
}
