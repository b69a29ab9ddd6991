/*
 * Per-clause flags deciding application, reverting to user settings and forced query execution.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Frontend.Interfaces.FilterControl;

public interface IFilterControlClauseViewModel : IHasAutomationId
{
    bool ShouldBeApplied { get; }
    bool ShouldAlwaysRevertToUserSettings { get; }
    bool ForceExecution { get; }
}
