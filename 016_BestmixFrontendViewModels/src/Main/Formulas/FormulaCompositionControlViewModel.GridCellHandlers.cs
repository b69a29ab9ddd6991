/*
 * Routes the edits, decorations and menu checks of the composition grid to shared helpers. Every
 * handler except ChangeMix differs only in the property name it passes, taken through nameof so
 * that a renamed property keeps the mapping, and each forwards the whole list of edited cells at
 * once. Limit columns are decorated by MaterialRestrictionsDecorator under the same property
 * names, and price columns by DecorationHelper. Most menu checks read the selected row or rows
 * from CompositionContext and fail when nothing is selected. The dosing place dialog runs the
 * AssignDosingPlacesToFormula shared function and marks the sub formula changed only when the
 * values really differ.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// The cell handlers, decorators and menu checks the composition grid (InitializeAddGridFieldsAsync) binds to. Each
/// edit is sent through SetFormulaMaterialValue or SetFormulaMaterialPrice under the name of the edited field.
/// </summary>
public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler
    where TFormula : Formula
{
    /// <summary>
    /// The list holds every cell of one edit, so several cells edited together reach
    /// SetFormulaMaterialValue in a single call.
    /// </summary>
    private Task ChangeIsUse(List<RowCellValue> args) => SetFormulaMaterialValue(nameof(MaterialConstraint.Use), args);

    private Task ChangeMinimum(List<RowCellValue> args) => SetFormulaMaterialValue(nameof(MaterialConstraint.VisualMinimum), args);

    private Task ChangeMaximum(List<RowCellValue> args) => SetFormulaMaterialValue(nameof(MaterialConstraint.VisualMaximum), args);

    private Task ChangeLowerLimit(List<RowCellValue> args) => SetFormulaMaterialValue(nameof(MaterialConstraint.VisualLowerLimit), args);

    private Task ChangeUpperLimit(List<RowCellValue> args) => SetFormulaMaterialValue(nameof(MaterialConstraint.VisualUpperLimit), args);

    private Task ChangeRootMinimum(List<RowCellValue> args) => SetFormulaMaterialValue(nameof(MaterialConstraint.VisualRootMinimum), args);

    private Task ChangeRootMaximum(List<RowCellValue> args) => SetFormulaMaterialValue(nameof(MaterialConstraint.VisualRootMaximum), args);

    private Task ChangeProductionMinimum(List<RowCellValue> args) => SetFormulaMaterialValue(nameof(MaterialConstraint.VisualProductionMinimum), args);

    private Task ChangeCapacity(List<RowCellValue> args) => SetFormulaMaterialValue(nameof(MaterialConstraint.VisualCapacity), args);

    private Task ChangeStepValue(List<RowCellValue> args) => SetFormulaMaterialValue(nameof(MaterialConstraint.VisualStepValue), args);

    private Task QuantityChanged(List<RowCellValue> args) => SetFormulaMaterialValue(nameof(CompositionValue.VisualQuantity), args);

    /// <summary>
    /// The amount kind says which main amount column was edited: 0 the dry-matter weight, 1 the weight, 2 the weight on
    /// the reference nutrient and 3 the percentage or batch amount.
    /// </summary>
    private Task ChangeCompositionValue(List<RowCellValue> args, int amountKind)
    {
        // Kinds 0 to 2 each name an absolute column, and any other value, 3 included, falls to the
        // percentage column, so a kind of 5 would also edit VisualAmountPercentageMain.
        var fieldName = amountKind switch
        {
            0 => nameof(CompositionValue.VisualAmountAbsoluteDMMain),
            1 => nameof(CompositionValue.VisualAmountAbsoluteMain),
            2 => nameof(CompositionValue.VisualAmountAbsoluteRefMain),
            _ => nameof(CompositionValue.VisualAmountPercentageMain),
        };
        return SetFormulaMaterialValue(fieldName, args);
    }

    /// <summary>
    /// Edits the amount of a material within its own sub-recipe, as weight or as percentage.
    /// </summary>
    private Task ChangeDisplayedCompoAmount(List<RowCellValue> args, bool isAbsolute)
        => SetFormulaMaterialValue(isAbsolute ? nameof(CompositionValue.VisualAmountAbsolute) : nameof(CompositionValue.VisualAmountPercentage), args);

    /// <summary>
    /// Price handlers pass the cells first and the field name second, the reverse of the order
    /// SetFormulaMaterialValue takes.
    /// </summary>
    private Task PriceChanged(List<RowCellValue> args) => SetFormulaMaterialPrice(args, nameof(CompositionValue.VisualPrice));

    private Task PriceInDryMatterChanged(List<RowCellValue> args) => SetFormulaMaterialPrice(args, nameof(CompositionValue.VisualPriceOnDM));

    private Task PricePercentInDryMatterChanged(List<RowCellValue> args) => SetFormulaMaterialPrice(args, nameof(CompositionValue.VisualPriceOnPercentDM));

    /// <summary>
    /// Mix only marks rows on the client; ManageSubRecipes takes the marked rows.
    /// </summary>
    private Task ChangeMix(RowCellValue arg)
    {
        // Rows that are not a CompositionRow are ignored, and nothing goes through
        // SetFormulaMaterialValue.
        if (arg.CurrentRow is CompositionRow row)
        {
            // A cell value that is not a bool, such as null, clears the mark.
            row.Mix = arg.CellValue as bool? ?? false;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Each limit decorator passes the same property name its edit handler uses, so a cell is
    /// decorated by the constraint it edits. The swing columns use CompositionRow property names
    /// instead.
    /// </summary>
    private NorrorelGridCellDecoration ValueDecoratingMinimum(RowCellValue x) => MaterialRestrictionsDecorator(x, nameof(MaterialConstraint.VisualMinimum));

    private NorrorelGridCellDecoration ValueDecoratingMaximum(RowCellValue x) => MaterialRestrictionsDecorator(x, nameof(MaterialConstraint.VisualMaximum));

    private NorrorelGridCellDecoration ValueDecoratingLowerLimit(RowCellValue x) => MaterialRestrictionsDecorator(x, nameof(MaterialConstraint.VisualLowerLimit));

    private NorrorelGridCellDecoration ValueDecoratingUpperLimit(RowCellValue x) => MaterialRestrictionsDecorator(x, nameof(MaterialConstraint.VisualUpperLimit));

    private NorrorelGridCellDecoration ValueDecoratingRootMinimum(RowCellValue x) => MaterialRestrictionsDecorator(x, nameof(MaterialConstraint.VisualRootMinimum));

    private NorrorelGridCellDecoration ValueDecoratingRootMaximum(RowCellValue x) => MaterialRestrictionsDecorator(x, nameof(MaterialConstraint.VisualRootMaximum));

    private NorrorelGridCellDecoration ValueDecoratingSwingMinimum(RowCellValue x) => MaterialRestrictionsDecorator(x, nameof(CompositionRow.VisualSwingMinimum));

    private NorrorelGridCellDecoration ValueDecoratingSwingMaximum(RowCellValue x) => MaterialRestrictionsDecorator(x, nameof(CompositionRow.VisualSwingMaximum));

    private NorrorelGridCellDecoration ValueDecoratingProductionMinimum(RowCellValue x) => MaterialRestrictionsDecorator(x, nameof(MaterialConstraint.VisualProductionMinimum));

    private NorrorelGridCellDecoration ValueDecoratingCapacity(RowCellValue x) => MaterialRestrictionsDecorator(x, nameof(MaterialConstraint.VisualCapacity));

    private NorrorelGridCellDecoration ValueDecoratingStepValue(RowCellValue x) => MaterialRestrictionsDecorator(x, nameof(MaterialConstraint.VisualStepValue));

    /// <summary>
    /// Marks where a price comes from (site or customer overlay, product, recipe, default price or discount); a
    /// formula without customer (-1) passes no customer name.
    /// </summary>
    private NorrorelGridCellDecoration ValueDecoratingPrice(RowCellValue x)
        => DecorationHelper.MaterialPriceDecorator(Formula.CustomerId == -1 ? null : Formula.Customer?.DescriptionOrNoDescription, ((CompositionRow)x.CurrentRow).CompositionValue, x.CellValue);

    /// <summary>
    /// The dry matter price column shares the price decoration, so both columns show the same
    /// origin marks.
    /// </summary>
    private NorrorelGridCellDecoration ValueDecoratingPriceDryMatter(RowCellValue x) => ValueDecoratingPrice(x);

    /// <summary>
    /// The context menu passes no command parameter, so the constraint is the one of the selected row; null when no
    /// row is selected.
    /// </summary>
    private MaterialConstraint GetMaterialConstraintOfMaterialEntityId(object materialEntityId) => CompositionContext?.SelectedItem?.MaterialConstraint;

    /// <summary>
    /// Any non-null constraint allows these actions, and the null returned when no row is selected
    /// disables them.
    /// </summary>
    private static bool MaterialCanBeReplaceByIngredient(MaterialConstraint materialConstraint) => materialConstraint != null;

    private static bool MaterialCanBeReplaceByRecipe(MaterialConstraint materialConstraint) => materialConstraint != null;

    private static bool MaterialCanBeRemoved(MaterialConstraint materialConstraint) => materialConstraint != null;

    private bool CanExecuteEditMaterial => CompositionContext?.SelectedItem != null;

    /// <summary>
    /// The property pattern fails on null, so no selected row gives false; product only materials
    /// and rows that are not ingredients are also excluded.
    /// </summary>
    private bool CanExecuteEditIngredientOverlay => CompositionContext?.SelectedItem is { IsProductOnlyMaterial: false } row
                                                    && row.MaterialTypeName == BestmixDomainType.Ingredient.Name;

    /// <summary>
    /// Both availability checks use the same test, so they are enabled together whenever any
    /// selected row can change. The == true turns a missing context or selection into false.
    /// </summary>
    private bool CanExecuteMakeMaterialAvailable => CompositionContext?.SelectedItems?.Any(CanChangeMaterialAvailability) == true;

    private bool CanExecuteMakeMaterialUnAvailable => CompositionContext?.SelectedItems?.Any(CanChangeMaterialAvailability) == true;

    /// <summary>
    /// Restoring is offered while any row has a rounded weight.
    /// </summary>
    private bool CanExecuteRestoreRoundedWeight => Composition.Any(x => x.VisualRoundedWeightInMainRecipe != null);

    /// <summary>
    /// Formula must be a RecipeBase and the row's Material a ListIngredient, or the casts below
    /// throw InvalidCastException.
    /// </summary>
    public async Task OpenAssignDosingPlaceDialog(CompositionRow compositionRow)
    {
        var recipeBase = (RecipeBase)Formula;

        var dialogViewModel = new AssignDosingPlaceDialogViewModel(recipeBase, (ListIngredient)compositionRow.Material);
        // Nothing is sent when the dialog is not applied.
        var apply = await DialogProvider.ShowDialog(dialogViewModel);

        if (apply)
        {
            // The current values are read before the shared function runs, matching the dosing
            // place entry by ingredient id; the result is null when the ingredient has no entry
            // yet.
            var currentDosingPlaces = recipeBase.DosingPlaces
                .FirstOrDefault(x => x.IngredientId == compositionRow.Id)?.DosingPlaceValues?.Clone();

            // The argument carries the row id first, then the dialog's values as JSON.
            var request = new FunctionArgument()
                .WithInt(compositionRow.Id)
                .WithJsonObject(dialogViewModel.DosingPlaceValues);

            var result = await ExecuteSharedFunction(SharedFunction.AssignDosingPlacesToFormula, recipeBase,
                request);

            // The sub formula is marked changed only when the function succeeded and the values
            // differ from those read before; applying unchanged values leaves it unmarked.
            if (result.Success && !DosingPlaceHelper.AreDosingPlaceValuesEqual(dialogViewModel.DosingPlaceValues,currentDosingPlaces))
            {
                Formula.SetChangedSubFormula(recipeBase.GetTypedId(), false);
            }
        }

        // This is raised whether or not the dialog was applied, so the dosing place cell is read
        // again in every case.
        compositionRow.NotifyOfPropertyChange(nameof(CompositionRow.DosingPlace));
    }
}
