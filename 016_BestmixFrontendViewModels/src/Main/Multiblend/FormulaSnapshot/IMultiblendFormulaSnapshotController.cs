/*
 * Controller contract for multiblend formula snapshot views. The general members list snapshot
 * contexts and build a grid cell decoration and a context menu for one snapshot. The Repopulate
 * methods fill a row collection passed in by the caller for composition, consolidated composition
 * or analysis. They work from the selected formula, dimension, site and value option. The
 * composition variants also take a value type, a number of decimals and a price visibility flag,
 * and the consolidated one needs the recipe id too.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaSnapshot
{
    public interface IMultiblendFormulaSnapshotController
    {
        // General
        List<RecipeMultiblendSnapshotContext> GetSnapshotContexts();
        /// <summary>
        /// index picks the snapshot, while the two flags let the decoration differ for highlighted
        /// or differing cells.
        /// </summary>
        NorrorelGridCellDecoration SnapshotDecorator(
            int index,
            bool highLight,
            bool isDifferent);
        NorrorelMenuItemCollection SnapshotContextMenuItem(
            DateTime snapshotTime,
            bool usesLoadedResults);

        // Specific for Composition
        Task RepopulateCompositionRows(RecipeMultiblendFormulaSnapshotCompositionRowCollection rows,
            NorrorelTypedId selectedFormulaTypedId,
            int selectedDimensionId,
            int selectedSiteId,
            string valueOptionName,
            string valueTypeName,
            int numberOfDecimals,
            bool showPrices);
        Task RepopulateConsolidatedCompositionRows(
            RecipeMultiblendFormulaSnapshotConsolidatedCompositionRowCollection rows,
            int recipeId,
            NorrorelTypedId selectedFormulaTypedId,
            int selectedDimensionId,
            int selectedSiteId,
            string valueOptionName,
            string valueTypeName,
            int numberOfDecimals,
            bool showPrices);

        // Specific for Analysis
        Task RepopulateAnalysisRows(
            RecipeMultiblendFormulaSnapshotAnalysisRowCollection rows,
            NorrorelTypedId selectedFormulaTypedId,
            int selectedDimensionId,
            int selectedSiteId,
            string valueOptionName);
        /// <summary>
        /// Awaited lookup of the nutrient value types for the selected formula.
        /// </summary>
        Task<List<Domain.NorrorelEnums.BestmixFormulaNutrientValueType>> GetAllNutrientValueTypes(NorrorelTypedId selectedFormulaTypedId);
    }
}
