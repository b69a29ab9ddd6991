/*
 * Holds mutable nutrient-constraint state, shared through the three interfaces it implements. The
 * constructor creates both collections empty and stores the configuration; every other property
 * keeps its default until a caller sets it.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;

public class RecipeChangeNutrientConstraintsSharedState : ISharedConfiguration, ISharedPendingChanges, IRecipeChangeNutrientConstraintsSharedState
{
    /// <summary>
    /// UseConstraintsOfNutrient and its nullable id start null, and both flags start false.
    /// </summary>
    public RecipeChangeNutrientConstraintsSharedState(Configuration configuration)
    {
        CustomerIdsFromSelectedRecipe = [];
        NutrientConstraintsRows = [];
        Configuration = configuration;
    }
    public List<int> CustomerIdsFromSelectedRecipe { get; set; }

    public ListNutrient UseConstraintsOfNutrient { get; set; }

    public bool HasPendingChanges { get; set; }
    public Configuration Configuration { get; set; }

    public NorrorelObservableCollection<BatchProcessingChangeNutrientConstraintsRow> NutrientConstraintsRows { get; set; }

    /// <summary>
    /// This id is not derived from UseConstraintsOfNutrient, so callers that change one must update
    /// the other.
    /// </summary>
    public int? UseConstraintsOfNutrientId { get; set; }

    public bool ShowValuesOnEndProduct { get; set; }
}
