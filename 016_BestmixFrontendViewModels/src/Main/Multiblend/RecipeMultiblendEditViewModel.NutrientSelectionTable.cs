/*
 * Passes a newly selected nutrient selection table to the formulas and nutrients child view
 * models, then stores its id in user settings under the analysis key.
 */
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
{
    /// <summary>
    /// Each child call is awaited before the next one starts. A null table is still passed on to
    /// both children and saves a null id.
    /// </summary>
    private async Task OnAfterNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable)
    {
        // Child view models that are not set yet are skipped.
        if (FormulaMultiblendFormulasViewModel != null)
        {
            await FormulaMultiblendFormulasViewModel?.OnAfterNutrientSelectionTableSelected(nutrientSelectionTable);
        }

        if (FormulaMultiblendNutrientsViewModel != null)
        {
            await FormulaMultiblendNutrientsViewModel?.OnAfterNutrientSelectionTableSelected(nutrientSelectionTable);
        }

        //save the selected nutrient selection table

        UserSettingsService.Data.SetValueForKey(_analysisNstKey.Name,
            nutrientSelectionTable?.Id.ToString(), false);
    }
}
