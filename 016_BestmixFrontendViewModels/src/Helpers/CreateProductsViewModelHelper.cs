/*
 * Sends the products chosen by id that still lack a recalculated consolidated composition to the
 * backend for calculation. If the backend logs any event, the first consolidated-composition error
 * is shown as a self-referencing loop warning, the shared state is flagged and false is returned.
 * Otherwise each returned product overwrites its match in the shared entity. In every other case
 * the incoming canContinue is passed back unchanged.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.CreateLabels;

namespace Bestmix.Frontend.ViewModels.Helpers
{
public static class CreateProductsViewModelHelper
{
    /// <summary>
    /// This method can only turn canContinue to false, never to true, so callers can chain it after
    /// earlier checks.
    /// </summary>
    public static async Task<bool> ConsolidateProducts(ICommonCreateProductOrLabels sharedState, ViewModelBase viewModel,
        bool canContinue,
        System.Collections.Generic.HashSet<int> productIdsToConsolidate)
    {
        if (productIdsToConsolidate.Any())
        {
            // Products already recalculated are skipped, so calling again with the same ids sends
            // nothing new for them.
            var products = sharedState.Entity.Products.Where(x =>
                    !x.IsConsolidatedCompositionRecalculated &&
                    productIdsToConsolidate.Contains(x.Id))
                .ToList();
            if (products.Any())
            {
                var result = (await viewModel.ExecuteFunction(
                        ApiFunction.CalculateConsolidatedCompositionForProducts,
                        new Product(),
                        new FunctionArgument().WithJsonObject(products)))
                    .Result.Json.FromJson<CalculateConsolidatedCompositionForProductsResult>();
                // Only the first consolidated-composition error is reported, even if more were
                // logged.
                if (result.EntityCreationLog.AnyLoggedEvents())
                {
                    var recursiveConsolidatedCompositionError =
                        result.EntityCreationLog.ConsolidatedCompositionErrors.First();
                    var productLoggingKey =
                        recursiveConsolidatedCompositionError.ProductLoggingKeyData.CreateLoggingKey(
                            viewModel.SharedBusinessServices);
                    var ingredientLoggingKey =
                        recursiveConsolidatedCompositionError.IngredientLoggingKeyData.CreateLoggingKey(
                            viewModel.SharedBusinessServices);
                    var message = NorrorelTranslateToken.MsgBox_SelfReferencingLoopForProductsDetectedUpfront.WithParams(
                        productLoggingKey,
                        ingredientLoggingKey);
                    viewModel.DialogProvider.ShowMessageBox(
                        viewModel,
                        message,
                        NorrorelTranslateToken.MsgBox_SelfReferencingLoopDetectedTitle,
                        MsgBoxButton.Ok,
                        MsgBoxImage.Warning,
                        false,
                        false,
                        MsgBoxResult.Ok);
                    // In this branch none of the returned products are merged into the entity.
                    sharedState.SelfReferencingLoopDetected = true;
                    canContinue = false;
                }
                else
                {
                    foreach (var product in result.Products)
                    {
                        // Single throws unless exactly one product in the entity has the returned
                        // id.
                        sharedState.Entity.Products
                            .Single(x => x.Id == product.Id)
                            .OverwriteFrom(product, false);
                    }
                }
            }
        }

        // For example, with canContinue true and an empty id set, true comes straight back.
        return canContinue;
    }
}
}
