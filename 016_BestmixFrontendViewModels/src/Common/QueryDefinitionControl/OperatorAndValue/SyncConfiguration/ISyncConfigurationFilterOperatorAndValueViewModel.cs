/*
 * Accepts the collection of operator names a sync configuration filter may offer.
 */
namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.SyncConfiguration;

public interface ISyncConfigurationFilterOperatorAndValueViewModel
{
    void ApplyAllowedOperators(IReadOnlyCollection<string> allowedOperatorNames);
}
