/*
 * Builds the three grid layouts that show a formula's nutrient analysis by serving, the form
 * holding the serving picker, and the filters that decide which rows each grid shows. All three
 * grids read the same Analysis rows and AnalysisContextSequencer through delegates. They differ
 * only in their value columns and in their fixed filter. SetServingsFilter combines AnalysisFilter
 * with a check on each row's constraint type. It stores the result as ServingsFilter for the
 * per-serving and per-day grids and as ServingsOnProductFilter for the serving-on-product grid.
 * Picking a serving writes it back to the recipe and reapplies servings to the existing analysis.
 */
#region

using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

#endregion

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel,
    IHasEntity, IHasNutrientSelectionTable,
    Caliburn.Micro.IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
    Caliburn.Micro.IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
    where TFormula : Formula
{
    /// <summary>
    /// Static in a generic class, so each closed TFormula type has its own counter starting at 1.
    /// </summary>
    internal static int ObjectIdCounter = 1;

    /// <summary>
    /// Serving-on-product grid: values use the weight-base unit and NumberOfDecimals, and it is the
    /// only one of the three grids with a Type column.
    /// </summary>
    private NorrorelGridContext<AnalysisRow> BuildServingOnProductGridContext()
    {
        var gridContext = new NorrorelGridContext<AnalysisRow>();
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Code, x => x.Nutrient.Code);
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Descr, x => x.Nutrient.DescriptionText);
        // The extended description column is present but hidden until the user shows it.
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.ExtDescr, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Unit, x => x.WeightBaseUnit.DescriptionOrNoDescription);
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Type, x => x.NutrientValueType.DisplayValue);
        gridContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Value, x => x.ServingOnProductValue, false, x => x.NumberOfDecimals);
        gridContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.ProductValue, x => x.ServingOnProductProductValue, false,x=>x.NumberOfDecimals);
        gridContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.RI, x => x.Ri, false,x=>x.NumberOfDecimals);
        gridContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.PercentageRI, x =>x.ServingOnProductPercentageRi, false,x=>x.NumberOfDecimals);
        // These are delegates, so the grid reads the current Analysis, sequencer and filter each
        // time it asks, not the values at build time.
        gridContext.DynamicItems = () => Analysis;
        gridContext.DynamicSequencer = () => AnalysisContextSequencer;
        gridContext.DynamicFixedFilter = () => ServingsOnProductFilter;
        gridContext.ShowAutoFilterRow = true;
        return gridContext;
    }

    /// <summary>
    /// Per-serving grid: value and product value use the absolute unit and
    /// NumberOfDecimalsAbsolute, while both RI columns keep NumberOfDecimals.
    /// </summary>
    private NorrorelGridContext<AnalysisRow> BuildPerServingContextGridContext()
    {
        var gridContext = new NorrorelGridContext<AnalysisRow>();
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Code, x => x.Nutrient.Code);
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Descr, x => x.Nutrient.DescriptionText);
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.ExtDescr, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Unit, x => x.AbsoluteUnit.DescriptionOrNoDescription);
        gridContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Value, x => x.PerServingValue, false,x=>x.NumberOfDecimalsAbsolute);
        gridContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.ProductValue, x => x.PerServingProductValue, false,x=>x.NumberOfDecimalsAbsolute);
        gridContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.RI, x => x.Ri, false,x=>x.NumberOfDecimals);
        gridContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.PercentageRI, x => x.PerServingPercentageRi, false,x=>x.NumberOfDecimals);
        gridContext.DynamicItems = () => Analysis;
        gridContext.DynamicSequencer = () => AnalysisContextSequencer;
        gridContext.DynamicFixedFilter = () => ServingsFilter;
        gridContext.ShowAutoFilterRow = true;
        return gridContext;
    }

    /// <summary>
    /// Per-day grid with the same layout as the per-serving grid. It uses the same ServingsFilter,
    /// so both grids list the same rows.
    /// </summary>
    private NorrorelGridContext<AnalysisRow> BuildPerDayGridContext()
    {
        var gridContext = new NorrorelGridContext<AnalysisRow>();
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Code, x => x.Nutrient.Code);
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Descr, x => x.Nutrient.DescriptionText);
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.ExtDescr, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(GridFieldKeys.FormulaAnalysisGridFieldKey.Unit, x => x.AbsoluteUnit.DescriptionOrNoDescription);
        gridContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.Value, x => x.PerDayValue, false,x=>x.NumberOfDecimalsAbsolute);
        gridContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.ProductValue, x => x.PerDayProductValue, false,x=>x.NumberOfDecimalsAbsolute);
        gridContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.RI, x => x.Ri, false,x=>x.NumberOfDecimals);
        gridContext.AddFieldNumeric(GridFieldKeys.FormulaAnalysisGridFieldKey.PercentageRI, x => x.PerDayPercentageRi, false,x=>x.NumberOfDecimals);
        gridContext.DynamicItems = () => Analysis;
        gridContext.DynamicSequencer = () => AnalysisContextSequencer;
        gridContext.DynamicFixedFilter = () => ServingsFilter;
        gridContext.ShowAutoFilterRow = true;
        return gridContext;
    }

    /// <summary>
    /// Only recipes get a serving picker; for any other Formula, ServingsFormContext is left as it
    /// was.
    /// </summary>
    private void BuildServingsFormContext()
    {
        RecipeBase recipeBase = Formula as RecipeBase;
        if (recipeBase != null)
        {
            IEnumerable<ListServing> servings = recipeBase.Servings.ServingsValues.ListObjects.Cast<ListServing>();
            // Falls back to the first listed serving when the recipe has none selected, and stays
            // null if the list is empty.
            SelectedServing = recipeBase.Servings.SelectedServing??servings.FirstOrDefault();
            var formContext = new NorrorelFormContext<FormulaAnalysisControlViewModel<TFormula>>(null);
            // The combo box lists the servings by Code and binds the ListServing itself, calling
            // OnSelectedServingChanged on a change.
            var context = GridContextBuilder.CreateComboBoxContext(servings, OnSelectedServingChanged ,
                x => x.Code, x => x); 
            // Null input is refused and the clear button is hidden, so once a serving is shown the
            // user cannot blank it.
            formContext.AddFieldLookupedit(BestmixToken.Field_Serving,
                            x => x.SelectedServing,context, DisplayWidth.L).WithAllowNullInput(false).WithHideClear(true);
            
            
            // The form's entity is this view model, so the lookup reads and writes SelectedServing
            // here.
            formContext.Entity = this;
            ServingsFormContext = formContext;
        }
    }

    /// <summary>
    /// Casts Formula to RecipeBase without a check; the combo box that calls this is only built
    /// when that cast succeeds.
    /// </summary>
    private async Task OnSelectedServingChanged(ListServing selectedServing)
    {
        var recipeBase = Formula as RecipeBase;
        // The id is stored on the recipe's Servings so the choice travels with the recipe, then
        // mirrored in SelectedServing for binding.
        recipeBase.Servings.SelectedServingId = selectedServing.Id;
        SelectedServing = selectedServing;
        // Raised by hand so bindings on HasServingsPerDay re-read it after the serving changes.
        NotifyOfPropertyChange(nameof(HasServingsPerDay));
        
        //refresh of the table
        if(Analysis != null)
        {
            // Recomputes serving-based values on the rows already loaded; with no analysis yet
            // there is nothing to refresh.
            await ApplyServings(Analysis);
        }
    }

    private void SetServingsFilter()
    {
        // Keeps rows whose constraint type is anything other than OnProduct.
        var filterPerServing = new  NorrorelFilter<AnalysisRow>(x=>x.NutrientConstraint.ConstraintTypeName, NorrorelFilterOperator.NorrorelFilterOperatorNotEqual, 
            BestmixFormulaNutrientValueType.OnProduct.Name);
        // Each composed filter holds the AnalysisFilter object current at this call, so replacing
        // AnalysisFilter later needs another call here.
        ServingsFilter = new  NorrorelFilter<AnalysisRow>(NorrorelBooleanOperator.And, AnalysisFilter, filterPerServing);
        
        // Keeps OnProduct rows, the opposite of the per-serving condition.
        var filterPerServingOnProduct = new  NorrorelFilter<AnalysisRow>(x=>x.NutrientConstraint.ConstraintTypeName, NorrorelFilterOperator.Equal, 
            BestmixFormulaNutrientValueType.OnProduct.Name);
        if (Formula.LiquidRecipe)
        {
            // For liquid recipes a second condition on the OnVolume constraint type is joined to
            // the on-product condition with Or, so only the serving-on-product grid depends on
            // LiquidRecipe.
            filterPerServingOnProduct.AddFilterField(NorrorelBooleanOperator.Or,x => x.NutrientConstraint.ConstraintTypeName,
                NorrorelFilterOperator.Equal,BestmixFormulaNutrientValueType.OnVolume.Name,NorrorelFilterFieldParenthesisMode.None);
        }
        // Example for a liquid recipe: an OnVolume row is not OnProduct, so it passes
        // ServingsFilter and also this filter, and appears in all three grids. An OnProduct row
        // appears only in the serving-on-product grid.
        ServingsOnProductFilter = new  NorrorelFilter<AnalysisRow>(NorrorelBooleanOperator.And, AnalysisFilter, filterPerServingOnProduct);
        
    }
}
