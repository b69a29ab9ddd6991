/*
 * Validation contract for product composition sub view models: Validate plus HasErrors.
 */
using Bestmix.Domain.Dtos.QueryDefinitions.Product;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Products;

public interface IProductCompositionSubViewModel
{
    void Validate();

    bool HasErrors { get; }
}
