/*
 * Shared query wizard state: the QueryDefinition, a flag that result items must be fetched again,
 * a flag that the definition is initialized, and pending changes.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.Query
{
    public interface ISharedQueryDefinition : ISharedPendingChanges
    {
        public QueryDefinition QueryDefinition { get; set; }

        public bool HasToRefetchResultItems { get; set; }

        public bool QueryDefinitionInitialized { get; set; }
    }
}
