/*
 * Creates a product composition sub view model for a given NorrorelEnum option; the result exposes
 * Validate and HasErrors.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Products;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;

public interface IProductCompositionSubViewModelFactory
{
    IProductCompositionSubViewModel CreateProductCompositionSubViewModel(NorrorelEnum option);
}
