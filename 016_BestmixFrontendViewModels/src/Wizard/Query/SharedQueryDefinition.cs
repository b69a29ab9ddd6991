/*
 * Holds the query definition chosen in the wizard plus flags that pages read; HasPendingChanges
 * starts true so the first state update counts as a change.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.Query;

public class SharedQueryDefinition : ISharedQueryDefinition, ISharedPendingChanges
{
    public SharedQueryDefinition()
    {
        HasPendingChanges = true;
    }

    public QueryDefinition? QueryDefinition { get; set; }
    public bool HasPendingChanges { get; set; }
    public bool HasToRefetchResultItems { get; set; }
    public bool QueryDefinitionInitialized { get; set; }
}
