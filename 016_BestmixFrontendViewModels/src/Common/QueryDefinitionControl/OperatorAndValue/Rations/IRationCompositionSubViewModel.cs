/*
 * Validation contract for ration composition sub view models: Validate plus HasErrors.
 */
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Rations;

public interface IRationCompositionSubViewModel
{
    void Validate();

    bool HasErrors { get; }
}
