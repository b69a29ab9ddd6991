/*
 * Remembers the first grid context that gets focus and builds the argument for the local nutrient
 * constraints parametrics wizard from that grid's selected cell. An argument is built only when
 * the grid has both a selected column and a selected item and the column's token name is among the
 * valid parametrics header names. Otherwise the out value stays null and false is returned.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.NutrientDetail
{
    public class MultiblendNutrientsFocussedGridManager
    {
        /// <summary>
        /// Null until the first SetGridFocus call, and never cleared or replaced afterwards.
        /// </summary>
        private INorrorelGridContext? _lastGridThatHadFocus;

        public void SetGridFocus(INorrorelGridContext gridContext)
        {
            if (_lastGridThatHadFocus is null)
            {
                // we only save the first grid context because it's hard to undo what has been changed so then we always only look at the change to
                //    the *first* edit of the grid with focus
                _lastGridThatHadFocus = gridContext;
            }            
        }
        
        public Boolean TryGetValidParametericsArg(out RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg? parametricsArg)
        {
            // Defaulted to null so that the return value at the end simply reports whether an
            // argument was built.
            parametricsArg = null;

            // The null-conditional on SelectedColumn also covers a missing grid, so with no
            // focused grid the whole condition is false.
            if (_lastGridThatHadFocus?.SelectedColumn is not null && _lastGridThatHadFocus.SelectedItem is not null &&
                            RecipeMultiblendShowOptimizationParametricsWizardArg.ValidColumnHeaderNames.Contains(_lastGridThatHadFocus.SelectedColumn.Token.Name))
            {
                // The selected item is assumed to be a nutrient detail row; any other row type
                // makes this hard cast throw.
                var selectedRow = (RecipeMultiblendNutrientDetailRow) _lastGridThatHadFocus.SelectedItem;
                // A cell value that is not a double turns into null instead of throwing, and the
                // wizard argument then carries a null starting value.
                var cellValue = _lastGridThatHadFocus.GetSelectedCellValue() as Double?;
                var nutrient = selectedRow.Nutrient;

                // The display name joins code and description with " - ", dropping custom format
                // tags from the description. The label puts the translated column name first, then
                // unit and value type in parentheses.
                parametricsArg = new RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg(cellValue, selectedRow.FormulaTypedId, $"{nutrient.Code} - {nutrient.DescriptionOrNoDescription.WithoutCustomFormatTags()}",
                    _lastGridThatHadFocus.SelectedColumn.Token, $"{_lastGridThatHadFocus.SelectedColumn.Token.TokenTranslatedValue} ({selectedRow.Unit.DescriptionOrNoDescription} - {selectedRow.NutrientValueType.TranslateToken.TokenTranslatedValue})".AsToken(),
                    BestmixMultiblendParametricsTarget.MapTokenToLocalNutrientTarget(_lastGridThatHadFocus.SelectedColumn.Token), 
                    selectedRow.Use, selectedRow.IsFixed, selectedRow.NutrientId, selectedRow.NutrientValueTypeName, selectedRow.NumberOfDecimals);
            }
            
            // True exactly when every check above passed and an argument was created.
            return parametricsArg != null;
        }
    }
}
