/*
 * Builds the grid context for the change-composition batch processing step, picking one of three
 * views (per recipe, per material, per recipe and material) by ViewOptionName.
 * SetProcessingGridContext can first clear the two derived row lists. It then refreshes the
 * editable columns and loads the constraint types once. It rebuilds any empty derived list from
 * BaseProcessingRows before handing off to the matching Create method. Each Create method computes
 * a template-quantity flag, passes the shared callbacks to a base overload and binds the grid's
 * items to a lambda over its row list. Each also attaches a view-specific "Set all" context menu.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Business;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

public partial class ChangeCompositionProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingChangeCompositionPerRecipeRow>
{
    /// <summary>
    /// With refreshData true, the derived lists are emptied so the checks below rebuild them from
    /// BaseProcessingRows. With false, existing derived rows and their edits are kept. The clearing
    /// must come before those checks or no rebuild would happen.
    /// </summary>
    protected override async Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData )
    {
        //D#40941 begin
        if (refreshData)
        {
            MaterialProcessingRows.Clear();
            RecipeAndMaterialProcessingRows.Clear();
        }
        //D#40941 end

        _editableGridColumns = GetEditableGridColumns();

        // The ??= loads the translated constraint types only on the first call; later calls reuse
        // the stored value even when refreshData is true.
        ConstraintTypes ??= await GetTranslatedFormulaMaterialConstraintTypes();

        //D#40941
        if (MaterialProcessingRows.IsNullOrEmpty() && !BaseProcessingRows.IsNullOrEmpty())
        {
            // A derived list is built only when it is empty and BaseProcessingRows has rows. An
            // empty base leaves both lists empty without error.
            CalculateMaterialProcessingRows();
        }

        if (RecipeAndMaterialProcessingRows.IsNullOrEmpty() && !BaseProcessingRows.IsNullOrEmpty())
        {
            CalculateRecipeAndMaterialProcessingRows();
        }

        // ViewOptionName is compared against the Name strings of the view options, so the first
        // matching branch decides which row type the grid shows.
        if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipe.Name)
        {
            return CreateRecipeProcessingGridContext();
        }

        if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name)
        {
            return CreateMaterialProcessingGridContext();
        }

        if (ViewOptionName == BatchProcessingRecipeChangeCompositionViewOptions.ViewPerRecipeAndMaterials.Name)
        {
            return CreateRecipeAndMaterialProcessingGridContext();
        }

        // Any name matching none of the three options, null included, ends here instead of
        // returning a grid.
        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }

    /// <summary>
    /// Builds one per-material row for each base row by assigning its properties at creation. Later
    /// assignments to a base row's properties are not carried over to these rows unless the list is
    /// cleared and rebuilt.
    /// </summary>
    private void CalculateMaterialProcessingRows()
    {
        // TranslatedEnumKey is set on the base row itself first, so base rows change too, and the
        // copy then takes that same token.
        foreach (var recipeRow in BaseProcessingRows)
        {
            // ReSharper disable once UsePatternMatching
            recipeRow.TranslatedEnumKey = ChangeCompositionSharedState.FormulaTranslatedEnumHelper.Token;

            MaterialProcessingRows.Add(new BatchProcessingChangeCompositionPerMaterialRow()
            {
                AlternateChangeCompositionResultName = recipeRow.AlternateChangeCompositionResultName,
                ChangeCompositionResultName = recipeRow.ChangeCompositionResultName,
                ChangeCompositionResultNameBefore = recipeRow.ChangeCompositionResultNameBefore,
                RecipeId = recipeRow.RecipeId,
                MaterialTypeName = recipeRow.MaterialTypeName,
                MaterialId = recipeRow.MaterialId,
                MaterialConstraint = recipeRow.MaterialConstraint,
                PossibleConstraintTypesFilterValue = recipeRow.PossibleConstraintTypesFilterValue,
                TakeOverAmount = recipeRow.TakeOverAmount,
                TranslatedEnumKey = recipeRow.TranslatedEnumKey,
                IsMaterialInvalid = recipeRow.IsMaterialInvalid,
                CompositionValue = recipeRow.CompositionValue,
                IsQuantityCheckedInTemplate = recipeRow.IsQuantityCheckedInTemplate,
                IsReadOnlyComposition = recipeRow.IsReadOnlyComposition,
                HasFloater = recipeRow.HasFloater
            });
        }
    }

    private void CalculateRecipeAndMaterialProcessingRows()
    {
        // Read once before the loop, so every generated row carries the same UseVersions value.
        var useVersions = _applicationSettings.UseRecipeVersions;

        foreach (var recipeRow in BaseProcessingRows)
        {
            // ReSharper disable once UsePatternMatching
            recipeRow.TranslatedEnumKey = ChangeCompositionSharedState.FormulaTranslatedEnumHelper.Token;

            // Compared with the per-material rows, these rows also get UseVersions and
            // MaterialAsActiveProduct.
            RecipeAndMaterialProcessingRows.Add(new BatchProcessingChangeCompositionPerRecipeAndMaterialRow()
            {
                AlternateChangeCompositionResultName = recipeRow.AlternateChangeCompositionResultName,
                ChangeCompositionResultName = recipeRow.ChangeCompositionResultName,
                ChangeCompositionResultNameBefore = recipeRow.ChangeCompositionResultNameBefore,
                RecipeId = recipeRow.RecipeId,
                MaterialTypeName = recipeRow.MaterialTypeName,
                MaterialId = recipeRow.MaterialId,
                MaterialConstraint = recipeRow.MaterialConstraint,
                PossibleConstraintTypesFilterValue = recipeRow.PossibleConstraintTypesFilterValue,
                TakeOverAmount = recipeRow.TakeOverAmount,
                TranslatedEnumKey = recipeRow.TranslatedEnumKey,
                UseVersions = useVersions,
                CompositionValue = recipeRow.CompositionValue,
                IsMaterialInvalid = recipeRow.IsMaterialInvalid,
                IsQuantityCheckedInTemplate = recipeRow.IsQuantityCheckedInTemplate,
                IsReadOnlyComposition = recipeRow.IsReadOnlyComposition,
                HasFloater = recipeRow.HasFloater,
                MaterialAsActiveProduct = recipeRow.MaterialAsActiveProduct
            });
        }
    }

    private NorrorelGridContext<BatchProcessingChangeCompositionPerRecipeRow> CreateRecipeProcessingGridContext()
    {
        // True only when every recipe in the configured entity collection is absolute; an empty
        // collection also yields true from All. Cast throws if an item is not a ListRecipe.
        var isAbsoluteFormulaSubType = Configuration.GetEntityIdCollection(ObjectIndex).ListObjects
            .Cast<ListRecipe>().All(x => x.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name);

        //D#32338
        var recipeWithTemplateQuantity = isAbsoluteFormulaSubType && BaseProcessingRows.Any(x => x.IsQuantityCheckedInTemplate);

        // The flag passed here needs both conditions. Example: three absolute recipes with one row
        // having IsQuantityCheckedInTemplate gives true; add one non-absolute recipe and it
        // becomes false.
        var gridContext = CreateRecipeProcessingGridContext(ConstraintTypes, _editableGridColumns, SetFormulaMaterialValue, ConstraintTypeChanged, _compositionDecimals,
            base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits, false),
            _hasPushPullDataForRecipeDict
            , ShowEditMaterialConstrainsColumns, ShowTakeOverAmountColumn, TakeOverAmountChanged, recipeWithTemplateQuantity, CompositionColumnChanged, QuantityUnitColumnChanged, _weightUnitList, MaterialUseChanged);

        // Lambdas rather than list instances, so the grid reads the current rows and filter each
        // time it evaluates them.
        gridContext.DynamicItems = () => BaseProcessingRows;
        gridContext.DynamicFixedFilter = () => RecipeFilter;

        // Passing true makes "Set all" apply in recipe mode; the other two views pass false.
        gridContext.ContextMenuItems = CreateContextMenuButtons(true);
        return gridContext;
    }

    private NorrorelGridContext<BatchProcessingChangeCompositionPerMaterialRow> CreateMaterialProcessingGridContext()
    {
        // Same all-absolute check as the recipe view, evaluated against the same configured
        // collection.
        var isAbsoluteFormulaSubType = Configuration.GetEntityIdCollection(ObjectIndex).ListObjects
            .Cast<ListRecipe>().All(x => x.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name);

        //D#32338
        var isReadOnlyVersion = isAbsoluteFormulaSubType && BaseProcessingRows.Any(x => x.IsQuantityCheckedInTemplate);

        // The same flag as in the recipe view under another local name; it is passed in the same
        // argument position.
        var gridContext = CreateMaterialProcessingGridContext(ConstraintTypes, _editableGridColumns, SetFormulaMaterialValue, ConstraintTypeChanged, _compositionDecimals,
            base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits, false),
            _hasPushPullDataForRecipeDict
            , ShowEditMaterialConstrainsColumns, ShowTakeOverAmountColumn, TakeOverAmountChanged, isReadOnlyVersion, CompositionColumnChanged, QuantityUnitColumnChanged, _weightUnitList, MaterialUseChanged);

        // Items come from the derived per-material list, filtered by MaterialFilter instead of
        // RecipeFilter.
        gridContext.DynamicItems = () => MaterialProcessingRows;
        gridContext.DynamicFixedFilter = () => MaterialFilter;

        gridContext.ContextMenuItems = CreateContextMenuButtons(false);

        return gridContext;
    }

    private NorrorelGridContext<BatchProcessingChangeCompositionPerRecipeAndMaterialRow> CreateRecipeAndMaterialProcessingGridContext()
    {
        // Again true only when all configured recipes are absolute.
        var isAbsoluteFormulaSubType = Configuration.GetEntityIdCollection(ObjectIndex).ListObjects
            .Cast<ListRecipe>().All(x => x.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name);

        //D#32338
        var isReadOnlyVersion = isAbsoluteFormulaSubType && BaseProcessingRows.Any(x => x.IsQuantityCheckedInTemplate);

        // Same callbacks and flag as the other views, so edits in this grid go through the same
        // handlers.
        var gridContext = CreateRecipeAndMaterialProcessingGridContext(ConstraintTypes, _editableGridColumns, SetFormulaMaterialValue, ConstraintTypeChanged, _compositionDecimals,
            base.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits, false),
            _hasPushPullDataForRecipeDict
            , ShowEditMaterialConstrainsColumns, ShowTakeOverAmountColumn, TakeOverAmountChanged, isReadOnlyVersion, CompositionColumnChanged, QuantityUnitColumnChanged, _weightUnitList, MaterialUseChanged);

        // Unlike the other two views, no DynamicFixedFilter is set here.
        gridContext.DynamicItems = () => RecipeAndMaterialProcessingRows;
        gridContext.ContextMenuItems = CreateContextMenuButtons(false);

        return gridContext;
    }

    /// <summary>
    /// Creates a one-button menu whose command is tied to the view's mode flag.
    /// </summary>
    private NorrorelMenuItemCollection CreateContextMenuButtons(bool recipeProcessingContext)
    {
        // The flag is captured by the lambda, so the command always runs in the mode its view was
        // created with. CanSetAllChangeCompositionProcessing is read each time the command's
        // can-execute is queried.
        ICommand command = CommandBuilder.CreateAsync(() => SetAllFormulaMaterialValues(recipeProcessingContext), () => CanSetAllChangeCompositionProcessing);
        var menuItemCollection = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, command)
        };

        return menuItemCollection;
    }

    /// <summary>
    /// D#37820
    /// </summary>
    public async Task QuantityUnitColumnChanged(RowCellValue rowCellArg)
    {
        // Forwards a quantity unit change to the composition handler under the "QuantityUnitId"
        // column key, wrapping the single cell in a one-element collection.
        await CompositionColumnChanged($"QuantityUnitId", [rowCellArg]);
    }
}
