/*
 * Each Set call overwrites only its own tab's field, and the matching Try method reads that field
 * later, so the three tabs never affect one another. A Try method succeeds only when the stored
 * grid exists, has a selected column and a selected item, and the column token's name is in
 * ValidColumnHeaderNames. Otherwise it returns false with a null argument. On success it casts the
 * selected item to that tab's row type, reads the selected cell as a nullable double, and maps the
 * column token to a tab-specific target. The formula supplies its typed id, and for the
 * consolidated and analysis tabs also its fixed flag.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials
{
    /// <summary>
    /// Keeps, for each snapshot tab, the grid that last reported focus, and builds the argument
    /// for the parametric optimisation wizard from that grid's selected cell.
    /// </summary>
    public class MultiblendFormulaDetailFocussedGridManager
    {
        /// <summary>
        /// Null until the tab reports a grid; while null, the matching Try method returns false.
        /// </summary>
        private INorrorelGridContext _compositionTabLastGridThatHadFocus;
        private INorrorelGridContext _consolidatedCompositionTabLastGridThatHadFocus;
        private INorrorelGridContext _analysisTabLastGridThatHadFocus;

        public void SetCompositionGridFocus(INorrorelGridContext gridContext)
        {
            // Each call replaces the stored grid, so the most recently focused grid is kept.
            _compositionTabLastGridThatHadFocus = gridContext;
        }

        public void SetConsolidatedCompositionGridFocus(INorrorelGridContext gridContext)
        {
            // Passing null clears the stored grid, after which the consolidated Try method returns
            // false.
            _consolidatedCompositionTabLastGridThatHadFocus = gridContext;
        }

        public void SetAnalysisGridFocus(INorrorelGridContext gridContext)
        {
            _analysisTabLastGridThatHadFocus = gridContext;
        }

        public bool TryGetValidParametericsArgForCompositionTab(FormulaData formula, out RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg parametricsArg)
        {
            parametricsArg = null;
            // The ?. operator covers a tab whose grid never reported focus; the header name check
            // limits the wizard to the column names it accepts.
            if (_compositionTabLastGridThatHadFocus?.SelectedColumn != null
                && _compositionTabLastGridThatHadFocus.SelectedItem != null
                && RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(_compositionTabLastGridThatHadFocus.SelectedColumn.Token.Name))
            {
                // The cast expects composition rows; a selected item of another type throws
                // InvalidCastException.
                var focussedRow = (RecipeMultiblendFormulaDetailCompositionRow)_compositionTabLastGridThatHadFocus.SelectedItem;
                // The as double? cast yields null when the cell holds anything other than a
                // double, and the argument is still built with that null value.
                var cellValue = Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridHelper.GetSelectedCellValue(_compositionTabLastGridThatHadFocus) as double?;
                // The column token is passed twice, for both column and target label. The
                // description reads "Code - Description", with custom format tags stripped. Fixed
                // flags, the version and the parent formula typed id come from the row.
                parametricsArg = new RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg(
                    cellValue,
                    focussedRow.MaterialTypedId,
                    $"{focussedRow.Code} - {focussedRow.Description.DescriptionOrNoDescription().WithoutCustomFormatTags()}",
                    _compositionTabLastGridThatHadFocus.SelectedColumn.Token,
                    _compositionTabLastGridThatHadFocus.SelectedColumn.Token,
                    BestmixMultiblendParametricsTarget.MapTokenToLocalMaterialTarget(_compositionTabLastGridThatHadFocus.SelectedColumn.Token),
                    focussedRow.Version,
                    focussedRow.Site,
                    focussedRow.Customer,
                    focussedRow.Use,
                    focussedRow.IsFixed,
                    focussedRow.IsMainFixed,
                    formula.GetTypedId(),
                    focussedRow.IsEnzyme,
                    focussedRow.IsProductOnlyMaterial,
                    focussedRow.MaterialParentFormulaTypedId);
            }
            // True exactly when the guarded block built an argument.
            return parametricsArg != null;
        }

        public bool TryGetValidParametericsArgForConsolidatedCompositionTab(FormulaData formula, out RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg parametricsArg)
        {
            parametricsArg = null;
            if (_consolidatedCompositionTabLastGridThatHadFocus?.SelectedColumn != null
                && _consolidatedCompositionTabLastGridThatHadFocus.SelectedItem != null
                && RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(_consolidatedCompositionTabLastGridThatHadFocus.SelectedColumn.Token.Name))
            {
                var focussedRow = (RecipeMultiblendConsolidatedMaterialCompositionRow)_consolidatedCompositionTabLastGridThatHadFocus.SelectedItem;
                var cellValue = Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridHelper.GetSelectedCellValue(_consolidatedCompositionTabLastGridThatHadFocus) as double?;
                // The enzyme flag is derived from the material's enzyme type name through two
                // EnzymeType conversions, whereas the composition tab reads it straight from the
                // row.
                var isEnzyme = EnzymeType.IsEnzyme(EnzymeType.EnzymeTypeFromBestmixEnzymeType(focussedRow.Material.EnzymeTypeName));
                // The fixed state comes from the formula, not the row, and no version, site or
                // parent formula id is passed.
                parametricsArg = new RecipeMultiblendShowLocalConsolidatedConstraintsOptimizationParametricsWizardArg(
                    cellValue,
                    focussedRow.MaterialTypedId,
                    $"{focussedRow.Code} - {focussedRow.Description.DescriptionOrNoDescription().WithoutCustomFormatTags()}",
                    _consolidatedCompositionTabLastGridThatHadFocus.SelectedColumn.Token,
                    _consolidatedCompositionTabLastGridThatHadFocus.SelectedColumn.Token,
                    BestmixMultiblendParametricsTarget.MapTokenToLocalConsolidatedTarget(_consolidatedCompositionTabLastGridThatHadFocus.SelectedColumn.Token),
                    focussedRow.Customer,
                    focussedRow.Use,
                    formula.IsFixed,
                    formula.GetTypedId(),
                    isEnzyme);
            }
            return parametricsArg != null;
        }

        public bool TryGetValidParametericsArgForAnalysisTab(FormulaData formula, out RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg parametricsArg)
        {
            parametricsArg = null;
            if (_analysisTabLastGridThatHadFocus?.SelectedColumn != null
                && _analysisTabLastGridThatHadFocus.SelectedItem != null
                && RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(_analysisTabLastGridThatHadFocus.SelectedColumn.Token.Name))
            {
                var focussedRow = (RecipeMultiblendFormulaDetailAnalysisRow)_analysisTabLastGridThatHadFocus.SelectedItem;
                var cellValue = Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridHelper.GetSelectedCellValue(_analysisTabLastGridThatHadFocus) as double?;
                // The argument is keyed on the formula's typed id rather than a material id. The
                // nutrient id, value type name and decimal count come from the row.
                parametricsArg = new RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg(cellValue,
                    formula.GetTypedId(),
                    $"{focussedRow.Code} - {focussedRow.Description.DescriptionOrNoDescription().WithoutCustomFormatTags()}",
                    _analysisTabLastGridThatHadFocus.SelectedColumn.Token,
                    $"{_analysisTabLastGridThatHadFocus.SelectedColumn.Token.TokenTranslatedValue} ({focussedRow.Unit.DescriptionOrNoDescription} - {focussedRow.NutrientValueType.TranslateToken.TokenTranslatedValue})".AsToken(),
                    BestmixMultiblendParametricsTarget.MapTokenToLocalNutrientTarget(_analysisTabLastGridThatHadFocus.SelectedColumn.Token),
                    focussedRow.Use,
                    formula.IsFixed,
                    focussedRow.NutrientId,
                    focussedRow.NutrientValueTypeName,
                    focussedRow.NumberOfDecimals);
            }
            return parametricsArg != null;
        }
    }
}
