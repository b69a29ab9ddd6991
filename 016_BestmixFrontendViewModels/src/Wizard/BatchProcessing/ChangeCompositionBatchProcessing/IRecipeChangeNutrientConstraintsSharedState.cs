/*
 * Shared state for the recipe change nutrient constraints batch wizard. It holds the customer ids
 * from the selected recipe, the editable constraint rows, the nutrient whose constraints are
 * reused (as an object and a nullable id), an end-product display flag and the configuration.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;

public interface IRecipeChangeNutrientConstraintsSharedState : ISharedPendingChanges
{
    List<int> CustomerIdsFromSelectedRecipe { get; set; }
    NorrorelObservableCollection<BatchProcessingChangeNutrientConstraintsRow> NutrientConstraintsRows { get; set; }
    ListNutrient UseConstraintsOfNutrient { get; set; }
    int? UseConstraintsOfNutrientId { get; set; }
    bool ShowValuesOnEndProduct { get; set; }
    Configuration Configuration { get; set; }
}
