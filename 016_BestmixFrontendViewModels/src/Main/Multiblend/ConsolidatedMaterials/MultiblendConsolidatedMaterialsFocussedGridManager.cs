/*
 * Remembers which consolidated-materials grids last had focus. From their selected row and column
 * it builds the argument for the optimization parametrics wizard. SetGridFocus is called as focus
 * moves between the overview and per-recipe detail sections. TryGetValidParametericsArg then reads
 * the stored grid contexts and the last focused section. The overview grid is needed in every
 * case, because even a detail argument takes its code, description, version and customer from the
 * overview row.
 */
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials;

public class MultiblendConsolidatedMaterialsFocussedGridManager
{
    /// <summary>
    /// Both contexts stay null until SetGridFocus stores them.
    /// </summary>
    private INorrorelGridContext? _lastOverviewGridThatHadFocus;
    private INorrorelGridContext? _lastDetailGridThatHadFocus;
    private ConsolidatedMaterialsTabFocusedScreenSection _lastFocusedScreenSection;

    /// <summary>
    /// Acts only when the section changes, so focusing another grid in the same section keeps the
    /// grid already stored. The overview grid is stored only the first time the overview section
    /// gains focus. Every later section change stores the given grid as the detail grid.
    /// </summary>
    public void SetGridFocus(ConsolidatedMaterialsTabFocusedScreenSection screenSection, INorrorelGridContext gridContext)
    {
        if (_lastFocusedScreenSection != screenSection)
        {
            _lastFocusedScreenSection = screenSection;
            
            if (screenSection == ConsolidatedMaterialsTabFocusedScreenSection.Overview && _lastOverviewGridThatHadFocus == null)
            {
                _lastOverviewGridThatHadFocus = gridContext;
                return;
            }
            
            _lastDetailGridThatHadFocus = gridContext;
        }
    }
    
    /// <summary>
    /// Returns true with an argument only when the overview grid is known, an overview row can be
    /// found, and the focused section's grid has a selected column allowed for parametrics.
    /// Otherwise the out value is null.
    /// </summary>
    public bool TryGetValidParametericsArg(RecipeMultiblend recipeMultiblend, int dimensionId, int siteId, out RecipeMultiblendShowOptimizationParametricsWizardArg? parametricsArg)
    {
        parametricsArg = null;
        
        if (_lastOverviewGridThatHadFocus != null)
        {
            // Without a selected row, the grid's item expression is compiled and invoked and its
            // first row is used. An empty grid gives null and no argument.
            var materialConsolidatedOverview = _lastOverviewGridThatHadFocus.SelectedItem != null ?
                (RecipeMultiblendConsolidatedMaterialOverviewRow)_lastOverviewGridThatHadFocus.SelectedItem :
                _lastOverviewGridThatHadFocus.DynamicItems.Compile()().Cast<RecipeMultiblendConsolidatedMaterialOverviewRow>().FirstOrDefault();
                
            if (materialConsolidatedOverview != null)
            {
                if (_lastFocusedScreenSection == ConsolidatedMaterialsTabFocusedScreenSection.Overview)
                {
                    // The overview checks against the full list of column names, prices included,
                    // unlike the detail grid below.
                    if (_lastOverviewGridThatHadFocus?.SelectedColumn != null &&
                        RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(_lastOverviewGridThatHadFocus.SelectedColumn.Token.Name))
                    {
                        // The as-cast gives null when the cell does not hold a double, and the
                        // argument is then built with a null value.
                        var selectedCellValue = NorrorelGridHelper.GetSelectedCellValue(_lastOverviewGridThatHadFocus) as double?;
                        var isEnzyme = EnzymeType.IsEnzyme(EnzymeType.EnzymeTypeFromBestmixEnzymeType(materialConsolidatedOverview.Material.EnzymeTypeName));

                        // Only the market price column gets an exclusion list: the ids of all
                        // other materials with consolidated constraints at the same site. For
                        // example, in a multi-dimension blend with site 3 and dimension 2, only
                        // constraints at site 3 and dimension 2 count. With dimension 0, every
                        // dimension at site 3 counts. Except also drops duplicate ids.
                        var consolidatedTargetExcludings =
                            _lastOverviewGridThatHadFocus.SelectedColumn.Token == BestmixToken.Field_MarketPrice
                                ? recipeMultiblend.ConsolidatedMaterialConstraints.Where(x =>
                                {
                                    if (recipeMultiblend.IsMultiDimension && dimensionId != 0)
                                    {
                                        return x.SiteId == siteId && x.DimensionId == dimensionId;
                                    }

                                    return x.SiteId == siteId;
                                }).Select(x => x.MaterialTypedId).Except([materialConsolidatedOverview.MaterialTypedId])
                                    .ToList()
                                : null;

                        parametricsArg = new RecipeMultiblendShowGlobalConstraintsOptimizationParametricsWizardArg(selectedCellValue, materialConsolidatedOverview.MaterialTypedId
                            , $"{materialConsolidatedOverview.Code} - {materialConsolidatedOverview.Description.DescriptionOrNoDescription().WithoutCustomFormatTags()}"
                            , _lastOverviewGridThatHadFocus.SelectedColumn.Token, _lastOverviewGridThatHadFocus.SelectedColumn.Token
                            , BestmixMultiblendParametricsTarget.MapTokenToGlobalConsolidatedTarget(_lastOverviewGridThatHadFocus.SelectedColumn.Token)
                            , materialConsolidatedOverview.MaterialVersion, materialConsolidatedOverview.MaterialSite, materialConsolidatedOverview.MaterialCustomer, false, isEnzyme, consolidatedTargetExcludings);
                    }
                }
                else
                {
                    // The detail branch needs a selected row and a column from the list without
                    // prices. It is taken only when the last section is the per-recipe detail.
                    if (_lastDetailGridThatHadFocus?.SelectedColumn != null && _lastDetailGridThatHadFocus.SelectedItem != null &&
                        RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNamesWithoutPrices.Contains(_lastDetailGridThatHadFocus.SelectedColumn.Token.Name) &&
                        _lastFocusedScreenSection == ConsolidatedMaterialsTabFocusedScreenSection.DetailPerRecipe)
                    {
                        // The material id, use, fixed-recipe flag, enzyme flag and formula id come
                        // from the detail row. The label, version and customer come from the
                        // overview row, and no site is passed.
                        var materialConsolidatedDetailPerRecipe = (RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow)_lastDetailGridThatHadFocus.SelectedItem;
                        var selectedCellValue = NorrorelGridHelper.GetSelectedCellValue(_lastDetailGridThatHadFocus) as double?;
                            
                        parametricsArg = new RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg(selectedCellValue, materialConsolidatedDetailPerRecipe.MaterialTypedId
                            , $"{materialConsolidatedOverview.Code} - {materialConsolidatedOverview.Description.DescriptionOrNoDescription().WithoutCustomFormatTags()}"
                            , _lastDetailGridThatHadFocus.SelectedColumn.Token, _lastDetailGridThatHadFocus.SelectedColumn.Token
                            , BestmixMultiblendParametricsTarget.MapTokenToLocalMaterialTarget(_lastDetailGridThatHadFocus.SelectedColumn.Token)
                            , materialConsolidatedOverview.MaterialVersion, null, materialConsolidatedOverview.MaterialCustomer, materialConsolidatedDetailPerRecipe.Use, materialConsolidatedDetailPerRecipe.IsFixedRecipe, false, null, materialConsolidatedDetailPerRecipe.IsEnzyme, false, materialConsolidatedDetailPerRecipe.FormulaTypedId);
                    }
                }
            }
        }

        // Success is judged only by whether either branch built an argument.
        return parametricsArg != null;
    }
}
