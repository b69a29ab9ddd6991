/*
 * Bundles the inputs for building info-on-top typed values: a dimension, an ingredient pricelist,
 * site and dimension filter ids, an update flag and a helper-data object. The constructor stores
 * each reference as given in a get-only property. The object therefore holds the caller's
 * instances rather than copies, and later changes to them remain visible through it.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildInfoOnTopTypedValuesArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildInfoOnTopTypedValuesArg(
        ListDimension dimension,
        ListIngredientPricelist ingredientPricelist,
        int selectedSiteForFilterId,
        int selectedDimensionForFilterId,
        bool updateDimension,
        MultiblendCalculateInfoOnTopData infoOnTopHelperData)
    {
        Dimension = dimension;
        IngredientPricelist = ingredientPricelist;
        SelectedSiteForFilterId = selectedSiteForFilterId;
        SelectedDimensionForFilterId = selectedDimensionForFilterId;
        UpdateDimension = updateDimension;
        InfoOnTopHelperData = infoOnTopHelperData;
    }

    public ListDimension Dimension { get; }
    public ListIngredientPricelist IngredientPricelist { get; }
    public int SelectedSiteForFilterId { get; }
    public int SelectedDimensionForFilterId { get; }
    public bool UpdateDimension { get; }
    public MultiblendCalculateInfoOnTopData InfoOnTopHelperData { get; }
}
