/*
 * Remembers which grids on the multiblend materials tabs (consumption, market, stock, contract
 * stock and position monitor) took focus, and from that state builds the argument for the
 * optimization parametrics wizard. As focus moves, the view side calls the Set...GridFocus
 * methods; on each change of screen section these store the first overview grid context for good,
 * and otherwise the detail grid context together with the section. Later a
 * TryGetValidParametericsArg... method reads the stored contexts, takes the selected or first
 * overview row and the selected column, and builds a global, local per-recipe or per-site wizard
 * argument when the column's token is a valid parametrics column. The working data set is used
 * only for the currency and price weight unit that label price targets.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Caliburn.Micro;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Utilities;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials
{
    /// <summary>
    /// Each materials tab has its own three fields: the overview grid, the last detail grid and the
    /// last focused section. The tabs share no state except the working data set, and one tab's Set
    /// and Try methods never touch another tab's fields.
    /// </summary>
    public class MultiblendMaterialsFocussedGridManager
    {
        /// <summary>
        /// Set once in the constructor and read only by GetTargetDisplayToken, for the currency and
        /// price weight unit descriptions.
        /// </summary>
        private WorkingDataSet _wds;

        // Grid that had focus in consumption tab is saved for looking the parametrics menu button.
        private INorrorelGridContext _consumptionTabOverviewGridThatHadFocus;
        /// <summary>
        /// Detail grid stored on a change of section on the consumption tab. It is read only when
        /// the stored section is DetailPerRecipe or DetailPerSite, and which row type its selected
        /// item is cast to depends on that section.
        /// </summary>
        private INorrorelGridContext _consumptionTabLastDetailGridThatHadFocus;
        /// <summary>
        /// Last section reported for the consumption tab. The Set method compares against it, so a
        /// repeated report of the same section does nothing. The Try method uses it to choose which
        /// kind of argument to build.
        /// </summary>
        private MaterialsConsumptionTabFocusedScreenSection _consumptionTabLastFocusedScreenSection;
        /// <summary>
        /// The market, stock and contract stock tabs keep the same three fields under the same
        /// rules as the consumption tab. Their detail grids are read only for the DetailPerSite
        /// section.
        /// </summary>
        private INorrorelGridContext _marketTabOverviewGridThatHadFocus;
        private INorrorelGridContext _marketTabLastDetailGridThatHadFocus;
        private MaterialsMarketTabFocusedScreenSection _marketTabLastFocusedScreenSection;
        private INorrorelGridContext _stockTabOverviewGridThatHadFocus;
        private INorrorelGridContext _stockTabLastDetailGridThatHadFocus;
        private MaterialsStockTabFocusedScreenSection _stockTabLastFocusedScreenSection;
        private INorrorelGridContext _contractStockTabOverviewGridThatHadFocus;
        private INorrorelGridContext _contractStockTabLastDetailGridThatHadFocus;
        private MaterialsContractStockTabFocusedScreenSection _contractStockTabLastFocusedScreenSection;

        //Only overview grid for position monitor
        private INorrorelGridContext _positionMonitorTabLastGridThatHadFocus;

        /// <summary>
        /// No grid focus is recorded until the Set methods are called, so every Try method returns
        /// false with a null argument before then, because the overview fields start as null.
        /// </summary>
        public MultiblendMaterialsFocussedGridManager(WorkingDataSet wds)
        {
            _wds = wds;
        }

        /// <summary>
        /// Called when a grid on the consumption tab gets focus. Only a change of section is acted
        /// on. The first Overview report stores the overview grid; any other report, including
        /// Overview once an overview grid is stored, stores the context as the detail grid. Moving
        /// between two grids of the same section therefore leaves the stored grid unchanged.
        /// </summary>
        public void SetConsumptionGridFocus(MaterialsConsumptionTabFocusedScreenSection screenSection, INorrorelGridContext gridContext)
        {
            // A section equal to the last one returns at once. Without this guard every focus
            // event would overwrite the detail grid and the section.
            if (_consumptionTabLastFocusedScreenSection != screenSection)
            {
                _consumptionTabLastFocusedScreenSection = screenSection;
                // The overview grid is captured once and never replaced in this class, so the Try
                // method always reads the first overview context it was given.
                if (screenSection == MaterialsConsumptionTabFocusedScreenSection.Overview && _consumptionTabOverviewGridThatHadFocus == null)
                    _consumptionTabOverviewGridThatHadFocus = gridContext;
                else
                    _consumptionTabLastDetailGridThatHadFocus = gridContext;

            }
        }

        /// <summary>
        /// Market tab counterpart of SetConsumptionGridFocus, with the same rules: act only on a
        /// change of section, keep the first overview grid, and store everything else as the detail
        /// grid.
        /// </summary>
        public void SetMarketGridFocus(MaterialsMarketTabFocusedScreenSection screenSection, INorrorelGridContext gridContext)
        {
            if (_marketTabLastFocusedScreenSection != screenSection)
            {
                _marketTabLastFocusedScreenSection = screenSection;
                if (screenSection == MaterialsMarketTabFocusedScreenSection.Overview && _marketTabOverviewGridThatHadFocus == null)
                    _marketTabOverviewGridThatHadFocus = gridContext;
                else
                    _marketTabLastDetailGridThatHadFocus = gridContext;

            }
        }

        /// <summary>
        /// Stock tab counterpart of SetConsumptionGridFocus, with the same section-change and
        /// first-overview rules.
        /// </summary>
        public void SetStockGridFocus(MaterialsStockTabFocusedScreenSection screenSection, INorrorelGridContext gridContext)
        {
            if (_stockTabLastFocusedScreenSection != screenSection)
            {
                _stockTabLastFocusedScreenSection = screenSection;
                if (screenSection == MaterialsStockTabFocusedScreenSection.Overview && _stockTabOverviewGridThatHadFocus == null)
                    _stockTabOverviewGridThatHadFocus = gridContext;
                else
                    _stockTabLastDetailGridThatHadFocus = gridContext;

            }
        }

        /// <summary>
        /// Contract stock tab counterpart. Its stored grids are later read as stock overview rows
        /// and stock per-site detail rows.
        /// </summary>
        public void SetContractStockGridFocus(MaterialsContractStockTabFocusedScreenSection screenSection, INorrorelGridContext gridContext)
        {
            if (_contractStockTabLastFocusedScreenSection != screenSection)
            {
                _contractStockTabLastFocusedScreenSection = screenSection;
                if (screenSection == MaterialsContractStockTabFocusedScreenSection.Overview && _contractStockTabOverviewGridThatHadFocus == null)
                    _contractStockTabOverviewGridThatHadFocus = gridContext;
                else
                    _contractStockTabLastDetailGridThatHadFocus = gridContext;

            }
        }

        /// <summary>
        /// The position monitor tab has no screen sections, so only a single grid context is
        /// tracked.
        /// </summary>
        public void SetPositionMonitorGridFocus(INorrorelGridContext gridContext)
        {
            // Only the first non-null context is kept. Later calls are ignored while the field is
            // set, and passing null leaves it unset so that a later call can still fill it.
            if (_positionMonitorTabLastGridThatHadFocus == null)
                _positionMonitorTabLastGridThatHadFocus = gridContext;
        }

        /// <summary>
        /// Builds the wizard argument for the consumption tab. It returns false with a null
        /// argument when no overview grid was stored, when the overview grid has neither a selected
        /// row nor a first row, when the selected column is missing or not a valid parametrics
        /// column, or when the stored section matches none of the handled ones. dimensionId and
        /// siteId are used only to filter market constraints for the market price column.
        /// </summary>
        public bool TryGetValidParametericsArgForConsumptionTab(RecipeMultiblend recipeMultiblend, int dimensionId, int siteId, out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg)
        {
            // Start from null so that the final null check reports whether any branch produced an
            // argument.
            parametricsArg = null;
            if (_consumptionTabOverviewGridThatHadFocus != null)
            {
                // With no selection, the first row of the grid's items is used. DynamicItems is an
                // expression that is compiled and invoked on each call. Both paths cast to the
                // consumption overview row type, so items of another type throw instead of
                // returning false.
                RecipeMultiblendMaterialConsumptionOverviewRow gridMaterialRow = _consumptionTabOverviewGridThatHadFocus.SelectedItem == null
                        ? _consumptionTabOverviewGridThatHadFocus.DynamicItems.Compile()().Cast<RecipeMultiblendMaterialConsumptionOverviewRow>().FirstOrDefault()
                        : (RecipeMultiblendMaterialConsumptionOverviewRow)_consumptionTabOverviewGridThatHadFocus.SelectedItem;

                // An empty grid with no selection gives null here, and the method returns false.
                // This overview row also supplies the code, description, version, site and
                // customer for the detail arguments below.
                if (gridMaterialRow != null)
                {

                    // The overview and detail branches test different section values, so at most
                    // one of them assigns parametricsArg.
                    if (_consumptionTabLastFocusedScreenSection == MaterialsConsumptionTabFocusedScreenSection.Overview)
                    {
                        // The column token is converted to NorrorelEnum and its Name is looked up
                        // in the wizard's list of valid column header names. Other columns, and a
                        // grid with no selected column, produce no argument.
                        if (_consumptionTabOverviewGridThatHadFocus?.SelectedColumn != null && RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(((NorrorelEnum)_consumptionTabOverviewGridThatHadFocus.SelectedColumn.Token).Name))
                        {
                            // The as double? conversion yields null when the cell holds anything
                            // other than a boxed double, including a null cell, and the wizard
                            // then receives a null value.
                            double? selectedValue = NorrorelGridHelper.GetSelectedCellValue(_consumptionTabOverviewGridThatHadFocus) as double?;
                            // For the market price column only, this collects the typed ids of the
                            // other materials that have a market constraint at the given site.
                            // Example: with constraints for materials A and B at site 1 and C at
                            // site 2, selected row A and siteId 1, the result is [B]. Except also
                            // drops repeated ids. For any other column the list is null.
                            var materialMarketConstraintTypedIds = _consumptionTabOverviewGridThatHadFocus.SelectedColumn.Token == BestmixToken.Field_MarketPrice
                                ? recipeMultiblend.MaterialMarketConstraints.Where(x =>
                                {
                                    // In a multi-dimension recipe, a non-zero dimensionId also
                                    // narrows the match to that dimension. A dimensionId of 0, or
                                    // a single-dimension recipe, matches on site alone.
                                    if (recipeMultiblend.IsMultiDimension && dimensionId != 0)
                                        return x.DimensionId == dimensionId && x.SiteId == siteId;
                                    else
                                        return x.SiteId == siteId;
                                }).Select(x => x.MaterialTypedId).Except(new[] { gridMaterialRow.MaterialTypedId }).ToList()
                                : null;

                            // Global argument: the description has its custom rich-text format
                            // tags stripped, the display token comes from GetTargetDisplayToken so
                            // price columns get a currency and unit suffix, and the target is
                            // mapped with the global consumption mapping.
                            parametricsArg = new RecipeMultiblendShowGlobalConstraintsOptimizationParametricsWizardArg(selectedValue,
                                                                                                                gridMaterialRow.MaterialTypedId,
                                                                                                                $"{gridMaterialRow.Code} - {RichTextParser.WithoutCustomFormatTags(gridMaterialRow.Description.DescriptionOrNoDescription())}",
                                                                                                                _consumptionTabOverviewGridThatHadFocus.SelectedColumn.Token,
                                                                                                                GetTargetDisplayToken(_consumptionTabOverviewGridThatHadFocus.SelectedColumn.Token),
                                                                                                                BestmixMultiblendParametricsTarget.MapTokenToGlobalConsumptionTarget(_consumptionTabOverviewGridThatHadFocus.SelectedColumn.Token),
                                                                                                                gridMaterialRow.MaterialVersion,
                                                                                                                gridMaterialRow.MaterialSite,
                                                                                                                gridMaterialRow.MaterialCustomer,
                                                                                                                gridMaterialRow.ProductOnlyMaterial,
                                                                                                                gridMaterialRow.IsEnzyme,
                                                                                                                materialMarketConstraintTypedIds);
                        }
                    }
                    // The detail branch needs a stored detail grid with both a selected column and
                    // a selected row, plus a valid column header. Unlike the overview branch,
                    // there is no fallback to the first row.
                    if ((_consumptionTabLastDetailGridThatHadFocus?.SelectedColumn != null && _consumptionTabLastDetailGridThatHadFocus.SelectedItem != null && RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(((NorrorelEnum)_consumptionTabLastDetailGridThatHadFocus.SelectedColumn.Token).Name)))
                    {
                        // DetailPerRecipe builds a local material argument from the per-recipe
                        // row.
                        if (_consumptionTabLastFocusedScreenSection == MaterialsConsumptionTabFocusedScreenSection.DetailPerRecipe)
                        {
                            // The cast assumes the stored detail grid holds per-recipe rows and
                            // throws if it holds another row type.
                            var recipeMaterialConsumptionGridRow = (RecipeMultiblendMaterialConsumptionDetailPerRecipeRow)_consumptionTabLastDetailGridThatHadFocus.SelectedItem;
                            double? selectedValue = NorrorelGridHelper.GetSelectedCellValue(_consumptionTabLastDetailGridThatHadFocus) as double?;

                            // Local argument: the column token serves as both the token and the
                            // display token, so no currency suffix is added, and the target uses
                            // the local material mapping. The material id comes from the detail
                            // row, while code and description come from the overview row.
                            parametricsArg = new RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg(selectedValue,
                                                                                                                           recipeMaterialConsumptionGridRow.MaterialTypedId,
                                                                                                                           $"{gridMaterialRow.Code} - {RichTextParser.WithoutCustomFormatTags(gridMaterialRow.Description.DescriptionOrNoDescription())}",
                                                                                                                           _consumptionTabLastDetailGridThatHadFocus.SelectedColumn.Token,
                                                                                                                           _consumptionTabLastDetailGridThatHadFocus.SelectedColumn.Token,
                                                                                                                           BestmixMultiblendParametricsTarget.MapTokenToLocalMaterialTarget(_consumptionTabLastDetailGridThatHadFocus.SelectedColumn.Token),
                                                                                                                           gridMaterialRow.MaterialVersion,
                                                                                                                           gridMaterialRow.MaterialSite,
                                                                                                                           gridMaterialRow.MaterialCustomer,
                                                                                                                           recipeMaterialConsumptionGridRow.Use,
                                                                                                                           recipeMaterialConsumptionGridRow.IsFixedRecipe,
                                                                                                                           recipeMaterialConsumptionGridRow.IsFixedRecipe,
                                                                                                                           recipeMaterialConsumptionGridRow.FormulaTypedId,
                                                                                                                           recipeMaterialConsumptionGridRow.IsEnzyme,
                                                                                                                           false,
                                                                                                                           recipeMaterialConsumptionGridRow.FormulaTypedId);
                        }

                        // DetailPerSite builds a per-site argument instead. Since the section
                        // holds a single value, only one of the two detail blocks runs.
                        if (_consumptionTabLastFocusedScreenSection == MaterialsConsumptionTabFocusedScreenSection.DetailPerSite)
                        {
                            // The cast assumes the stored detail grid holds per-site consumption
                            // rows.
                            var recipeMaterialConsumptionGridRow = (RecipeMultiblendMaterialConsumptionDetailPerSiteRow)_consumptionTabLastDetailGridThatHadFocus.SelectedItem;
                            double? selectedValue = NorrorelGridHelper.GetSelectedCellValue(_consumptionTabLastDetailGridThatHadFocus) as double?;

                            // Per-site argument: site and dimension come from the detail row, and
                            // the target uses the global consumption mapping, not the local one.
                            parametricsArg = new RecipeMultiblendShowPerSiteConstraintsOptimizationParametricsWizardArg(selectedValue,
                                                                                                                        recipeMaterialConsumptionGridRow.MaterialTypedId,
                                                                                                                        $"{gridMaterialRow.Code} - {RichTextParser.WithoutCustomFormatTags(gridMaterialRow.Description.DescriptionOrNoDescription())}",
                                                                                                                        _consumptionTabLastDetailGridThatHadFocus.SelectedColumn.Token,
                                                                                                                        _consumptionTabLastDetailGridThatHadFocus.SelectedColumn.Token,
                                                                                                                        BestmixMultiblendParametricsTarget.MapTokenToGlobalConsumptionTarget(_consumptionTabLastDetailGridThatHadFocus.SelectedColumn.Token),
                                                                                                                        gridMaterialRow.MaterialVersion,
                                                                                                                        gridMaterialRow.MaterialSite,
                                                                                                                        false,
                                                                                                                        gridMaterialRow.IsEnzyme,
                                                                                                                        recipeMaterialConsumptionGridRow.SiteId,
                                                                                                                        recipeMaterialConsumptionGridRow.DimensionId);
                        }
                    }
                }
            }
            // True exactly when one branch built an argument; otherwise the out value is null.
            return parametricsArg != null;
        }

        /// <summary>
        /// Market tab version of the consumption method. It has the same overview fallback and the
        /// same market price constraint filter, and maps targets with the global market mapping.
        /// Only the DetailPerSite section produces a detail argument.
        /// </summary>
        public bool TryGetValidParametericsArgForMarketTab(RecipeMultiblend recipeMultiblend, int dimensionId, int siteId, out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg)
        {
            parametricsArg = null;
            if (_marketTabOverviewGridThatHadFocus != null)
            {

                // The selected row, or the first item when nothing is selected. A row of another
                // type throws, as on the consumption tab.
                RecipeMultiblendMaterialMarketOverviewRow gridMaterialRow = _marketTabOverviewGridThatHadFocus.SelectedItem == null
                                                                                ? _marketTabOverviewGridThatHadFocus.DynamicItems.Compile()().Cast<RecipeMultiblendMaterialMarketOverviewRow>().FirstOrDefault()
                                                                                : (RecipeMultiblendMaterialMarketOverviewRow)_marketTabOverviewGridThatHadFocus.SelectedItem;
                if (gridMaterialRow != null)
                {
                    // The overview argument is built only while the market tab's last reported
                    // section is Overview.
                    if (_marketTabLastFocusedScreenSection == MaterialsMarketTabFocusedScreenSection.Overview)
                    {
                        if (_marketTabOverviewGridThatHadFocus?.SelectedColumn != null && RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(((NorrorelEnum)_marketTabOverviewGridThatHadFocus.SelectedColumn.Token).Name))
                        {
                            double? selectedValue = NorrorelGridHelper.GetSelectedCellValue(_marketTabOverviewGridThatHadFocus) as double?;
                            // Same filter as on the consumption tab: the other materials with a
                            // market constraint at siteId, and also at dimensionId when the recipe
                            // is multi-dimension and dimensionId is non-zero. For columns other
                            // than market price the list is null.
                            var materialMarketConstraintTypedIds = _marketTabOverviewGridThatHadFocus.SelectedColumn.Token == BestmixToken.Field_MarketPrice
                                ? recipeMultiblend.MaterialMarketConstraints.Where(x =>
                                                                                    {
                                                                                        if (recipeMultiblend.IsMultiDimension && dimensionId != 0)
                                                                                            return x.DimensionId == dimensionId && x.SiteId == siteId;
                                                                                        else
                                                                                            return x.SiteId == siteId;
                                                                                    }).Select(x => x.MaterialTypedId).Except(new[] { gridMaterialRow.MaterialTypedId }).ToList()
                                : null;

                            // Global argument with the market mapping. Price columns are labelled
                            // through GetTargetDisplayToken.
                            parametricsArg = new RecipeMultiblendShowGlobalConstraintsOptimizationParametricsWizardArg(selectedValue,
                                                                                                                        gridMaterialRow.MaterialTypedId,
                                                                                                                        $"{gridMaterialRow.Code} - {RichTextParser.WithoutCustomFormatTags(gridMaterialRow.Description.DescriptionOrNoDescription())}",
                                                                                                                        _marketTabOverviewGridThatHadFocus.SelectedColumn.Token,
                                                                                                                        GetTargetDisplayToken(_marketTabOverviewGridThatHadFocus.SelectedColumn.Token),
                                                                                                                        BestmixMultiblendParametricsTarget.MapTokenToGlobalMarketTarget(_marketTabOverviewGridThatHadFocus.SelectedColumn.Token),
                                                                                                                        gridMaterialRow.MaterialVersion,
                                                                                                                        gridMaterialRow.MaterialSite,
                                                                                                                        gridMaterialRow.MaterialCustomer,
                                                                                                                        gridMaterialRow.ProductOnlyMaterial,
                                                                                                                        gridMaterialRow.IsEnzyme,
                                                                                                                        materialMarketConstraintTypedIds);
                        }
                    }
                    // All detail conditions, including the DetailPerSite section check, sit in one
                    // test here. With Overview stored as the section this test fails, so an
                    // overview argument built above is not overwritten.
                    if (_marketTabLastDetailGridThatHadFocus?.SelectedColumn != null && _marketTabLastDetailGridThatHadFocus.SelectedItem != null && RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(((NorrorelEnum)_marketTabLastDetailGridThatHadFocus.SelectedColumn.Token).Name) && _marketTabLastFocusedScreenSection == MaterialsMarketTabFocusedScreenSection.DetailPerSite)
                    {
                        // As on the other tabs, a cell that does not hold a double gives a null
                        // value.
                        double? selectedValue = NorrorelGridHelper.GetSelectedCellValue(_marketTabLastDetailGridThatHadFocus) as double?;
                        var recipeMaterialMarketGridRow = (RecipeMultiblendMaterialMarketDetailPerSiteRow)_marketTabLastDetailGridThatHadFocus.SelectedItem;

                        // Per-site argument for the market detail row. The column token is passed
                        // unchanged as the display token, and code and description come from the
                        // overview row.
                        parametricsArg = new RecipeMultiblendShowPerSiteConstraintsOptimizationParametricsWizardArg(selectedValue,
                                                                                                                recipeMaterialMarketGridRow.MaterialTypedId,
                                                                                                                $"{gridMaterialRow.Code} - {RichTextParser.WithoutCustomFormatTags(gridMaterialRow.Description.DescriptionOrNoDescription())}",
                                                                                                                _marketTabLastDetailGridThatHadFocus.SelectedColumn.Token,
                                                                                                                _marketTabLastDetailGridThatHadFocus.SelectedColumn.Token,
                                                                                                                BestmixMultiblendParametricsTarget.MapTokenToGlobalMarketTarget(_marketTabLastDetailGridThatHadFocus.SelectedColumn.Token),
                                                                                                                gridMaterialRow.MaterialVersion,
                                                                                                                gridMaterialRow.MaterialSite,
                                                                                                                false,
                                                                                                                gridMaterialRow.IsEnzyme,
                                                                                                                recipeMaterialMarketGridRow.SiteId,
                                                                                                                recipeMaterialMarketGridRow.DimensionId);
                    }



                }
            }
            // Reports whether either branch built an argument.
            return parametricsArg != null;
        }
        /// <summary>
        /// Stock tab version. It takes no recipe, dimension or site, because stock arguments carry
        /// no market constraint list. Both the overview and the per-site detail use the global
        /// stock mapping.
        /// </summary>
        public bool TryGetValidParametericsArgForStockTab(out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg)
        {
            parametricsArg = null;
            if (_stockTabOverviewGridThatHadFocus != null)
            {

                // Falls back to the first row as on the other tabs. The cast requires stock
                // overview rows.
                RecipeMultiblendMaterialStockOverviewRow gridMaterialRow = _stockTabOverviewGridThatHadFocus.SelectedItem == null
                                                                                ? _stockTabOverviewGridThatHadFocus.DynamicItems.Compile()().Cast<RecipeMultiblendMaterialStockOverviewRow>().FirstOrDefault()
                                                                                : (RecipeMultiblendMaterialStockOverviewRow)_stockTabOverviewGridThatHadFocus.SelectedItem;



                if (gridMaterialRow != null)
                {
                    // The overview argument is built only while the stock tab's last reported
                    // section is Overview.
                    if (_stockTabLastFocusedScreenSection == MaterialsStockTabFocusedScreenSection.Overview)
                    {
                        if (_stockTabOverviewGridThatHadFocus?.SelectedColumn != null && RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(((NorrorelEnum)_stockTabOverviewGridThatHadFocus.SelectedColumn.Token).Name))
                        {
                            double? selectedValue = NorrorelGridHelper.GetSelectedCellValue(_stockTabOverviewGridThatHadFocus) as double?;
                            // Always null for stock, so the wizard receives no list of other
                            // constrained materials.
                            List<NorrorelTypedId> materialMarketConstraintTypedIds = null;

                            // Global argument with the stock mapping. Price columns are labelled
                            // through GetTargetDisplayToken.
                            parametricsArg = new RecipeMultiblendShowGlobalConstraintsOptimizationParametricsWizardArg(selectedValue,
                                                                                                                gridMaterialRow.MaterialTypedId,
                                                                                                                $"{gridMaterialRow.Code} - {RichTextParser.WithoutCustomFormatTags(gridMaterialRow.Description.DescriptionOrNoDescription())}",
                                                                                                                _stockTabOverviewGridThatHadFocus.SelectedColumn.Token,
                                                                                                                GetTargetDisplayToken(_stockTabOverviewGridThatHadFocus.SelectedColumn.Token),
                                                                                                                BestmixMultiblendParametricsTarget.MapTokenToGlobalStockTarget(_stockTabOverviewGridThatHadFocus.SelectedColumn.Token),
                                                                                                                gridMaterialRow.MaterialVersion,
                                                                                                                gridMaterialRow.MaterialSite,
                                                                                                                gridMaterialRow.MaterialCustomer,
                                                                                                                gridMaterialRow.ProductOnlyMaterial,
                                                                                                                gridMaterialRow.IsEnzyme,
                                                                                                                materialMarketConstraintTypedIds);
                        }
                    }
                    // A detail argument is built only for the DetailPerSite section, with a
                    // selected row and a selected column whose header is valid. The Overview
                    // section never reaches this block.
                    if (_stockTabLastDetailGridThatHadFocus?.SelectedColumn != null && _stockTabLastDetailGridThatHadFocus.SelectedItem != null && RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(((NorrorelEnum)_stockTabLastDetailGridThatHadFocus.SelectedColumn.Token).Name) && _stockTabLastFocusedScreenSection == MaterialsStockTabFocusedScreenSection.DetailPerSite)
                    {


                        // The cast assumes stock per-site rows in the stored detail grid.
                        var recipeMaterialStockGridRow = (RecipeMultiblendMaterialStockDetailPerSiteRow)_stockTabLastDetailGridThatHadFocus.SelectedItem;
                        double? selectedValue = NorrorelGridHelper.GetSelectedCellValue(_stockTabLastDetailGridThatHadFocus) as double?;

                        // Per-site stock argument. Site and dimension come from the detail row;
                        // code, description, version and site come from the overview row.
                        parametricsArg = new RecipeMultiblendShowPerSiteConstraintsOptimizationParametricsWizardArg(selectedValue,
                                                                                                                   recipeMaterialStockGridRow.MaterialTypedId,
                                                                                                                   $"{gridMaterialRow.Code} - {RichTextParser.WithoutCustomFormatTags(gridMaterialRow.Description.DescriptionOrNoDescription())}",
                                                                                                                   _stockTabLastDetailGridThatHadFocus.SelectedColumn.Token,
                                                                                                                   _stockTabLastDetailGridThatHadFocus.SelectedColumn.Token,
                                                                                                                   BestmixMultiblendParametricsTarget.MapTokenToGlobalStockTarget(_stockTabLastDetailGridThatHadFocus.SelectedColumn.Token),
                                                                                                                   gridMaterialRow.MaterialVersion,
                                                                                                                   gridMaterialRow.MaterialSite,
                                                                                                                   false,
                                                                                                                   gridMaterialRow.IsEnzyme,
                                                                                                                   recipeMaterialStockGridRow.SiteId,
                                                                                                                   recipeMaterialStockGridRow.DimensionId);
                    }
                }
            }
            // True only when one of the two branches built an argument.
            return parametricsArg != null;
        }

        /// <summary>
        /// Contract stock version. It follows the same flow as the stock tab and reads stock
        /// overview and stock per-site rows, but maps targets with the global contract stock
        /// mapping.
        /// </summary>
        public bool TryGetValidParametericsArgForContractStockTab(out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg)
        {
            parametricsArg = null;
            if (_contractStockTabOverviewGridThatHadFocus != null)
            {

                // The selected row, or the first item when nothing is selected. The items must be
                // stock overview rows for the cast to succeed.
                RecipeMultiblendMaterialStockOverviewRow gridMaterialRow = _contractStockTabOverviewGridThatHadFocus.SelectedItem == null
                                                                                ? _contractStockTabOverviewGridThatHadFocus.DynamicItems.Compile()().Cast<RecipeMultiblendMaterialStockOverviewRow>().FirstOrDefault()
                                                                                : (RecipeMultiblendMaterialStockOverviewRow)_contractStockTabOverviewGridThatHadFocus.SelectedItem;



                if (gridMaterialRow != null)
                {
                    // The overview argument is built only while the contract stock tab's last
                    // reported section is Overview.
                    if (_contractStockTabLastFocusedScreenSection == MaterialsContractStockTabFocusedScreenSection.Overview)
                    {
                        if (_contractStockTabOverviewGridThatHadFocus?.SelectedColumn != null && RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(((NorrorelEnum)_contractStockTabOverviewGridThatHadFocus.SelectedColumn.Token).Name))
                        {
                            double? selectedValue = NorrorelGridHelper.GetSelectedCellValue(_contractStockTabOverviewGridThatHadFocus) as double?;
                            // No market constraint list is passed for contract stock either.
                            List<NorrorelTypedId> materialMarketConstraintTypedIds = null;

                            // Global argument with the contract stock mapping. Price columns are
                            // labelled through GetTargetDisplayToken.
                            parametricsArg = new RecipeMultiblendShowGlobalConstraintsOptimizationParametricsWizardArg(selectedValue,
                                                                                                                gridMaterialRow.MaterialTypedId,
                                                                                                                $"{gridMaterialRow.Code} - {RichTextParser.WithoutCustomFormatTags(gridMaterialRow.Description.DescriptionOrNoDescription())}",
                                                                                                                _contractStockTabOverviewGridThatHadFocus.SelectedColumn.Token,
                                                                                                                GetTargetDisplayToken(_contractStockTabOverviewGridThatHadFocus.SelectedColumn.Token),
                                                                                                                BestmixMultiblendParametricsTarget.MapTokenToGlobalContractStockTarget(_contractStockTabOverviewGridThatHadFocus.SelectedColumn.Token),
                                                                                                                gridMaterialRow.MaterialVersion,
                                                                                                                gridMaterialRow.MaterialSite,
                                                                                                                gridMaterialRow.MaterialCustomer,
                                                                                                                gridMaterialRow.ProductOnlyMaterial,
                                                                                                                gridMaterialRow.IsEnzyme,
                                                                                                                materialMarketConstraintTypedIds);
                        }
                    }
                    // As on the stock tab, only the DetailPerSite section with a selected row and
                    // a valid selected column yields a detail argument.
                    if (_contractStockTabLastDetailGridThatHadFocus?.SelectedColumn != null && _contractStockTabLastDetailGridThatHadFocus.SelectedItem != null && RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(((NorrorelEnum)_contractStockTabLastDetailGridThatHadFocus.SelectedColumn.Token).Name) && _contractStockTabLastFocusedScreenSection == MaterialsContractStockTabFocusedScreenSection.DetailPerSite)
                    {


                        var recipeMaterialStockGridRow = (RecipeMultiblendMaterialStockDetailPerSiteRow)_contractStockTabLastDetailGridThatHadFocus.SelectedItem;
                        double? selectedValue = NorrorelGridHelper.GetSelectedCellValue(_contractStockTabLastDetailGridThatHadFocus) as double?;

                        // Per-site argument for contract stock, using site and dimension from the
                        // detail row and the contract stock mapping for the target.
                        parametricsArg = new RecipeMultiblendShowPerSiteConstraintsOptimizationParametricsWizardArg(selectedValue,
                                                                                                                   recipeMaterialStockGridRow.MaterialTypedId,
                                                                                                                   $"{gridMaterialRow.Code} - {RichTextParser.WithoutCustomFormatTags(gridMaterialRow.Description.DescriptionOrNoDescription())}",
                                                                                                                   _contractStockTabLastDetailGridThatHadFocus.SelectedColumn.Token,
                                                                                                                   _contractStockTabLastDetailGridThatHadFocus.SelectedColumn.Token,
                                                                                                                   BestmixMultiblendParametricsTarget.MapTokenToGlobalContractStockTarget(_contractStockTabLastDetailGridThatHadFocus.SelectedColumn.Token),
                                                                                                                   gridMaterialRow.MaterialVersion,
                                                                                                                   gridMaterialRow.MaterialSite,
                                                                                                                   false,
                                                                                                                   gridMaterialRow.IsEnzyme,
                                                                                                                   recipeMaterialStockGridRow.SiteId,
                                                                                                                   recipeMaterialStockGridRow.DimensionId);
                    }
                }
            }
            // True only when one of the two branches built an argument.
            return parametricsArg != null;
        }

        /// <summary>
        /// Chooses the token shown for a global target. Columns whose names appear in the list
        /// without prices keep their own token. Any other column gets a new token made of its
        /// translated text followed by the working data set's currency and price weight unit.
        /// Example: a column translated as Price, with currency EUR and unit kg, becomes "Price
        /// (EUR / kg)".
        /// </summary>
        NorrorelTranslateToken GetTargetDisplayToken(NorrorelTranslateToken token)
        {
            // The name lookup uses the same NorrorelEnum conversion as the validity checks in the
            // Try methods. The suffixed text is turned back into a token with AsToken, so the
            // caller always receives a token.
            return RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNamesWithoutPrices.Contains(((NorrorelEnum)token).Name) ? token : $"{token.TokenTranslatedValue} ({_wds.Currency.DescriptionOrNoDescription} / {_wds.PriceWeightUnit.DescriptionOrNoDescription})".AsToken();
        }
    }
}
