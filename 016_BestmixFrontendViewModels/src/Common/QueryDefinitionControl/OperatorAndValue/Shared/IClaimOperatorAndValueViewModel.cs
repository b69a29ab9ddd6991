/*
 * Operator-and-value view model for claim filters, filled asynchronously from an
 * IClaimValueFilter, exposing operator name and value.
 */
using Bestmix.Domain.Dtos.QueryDefinitions;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;

public interface IClaimOperatorAndValueViewModel : IOperatorAndValueViewModel
{
    Task InitializeFilter(IClaimValueFilter filter);

    string OperatorName { get; }

    object OperatorValue { get; }
}
