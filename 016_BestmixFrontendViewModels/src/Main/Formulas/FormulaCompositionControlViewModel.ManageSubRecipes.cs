/*
 * Handles two actions on the formula composition grid. ManageSubRecipes takes the rows marked as
 * Mix, or the grid selection when none are marked, and rejects any scope that contains product
 * materials. It then works out whether merging is allowed and which sub-recipe templates are
 * compatible and preferred, and opens a dialog that receives a callback to rebuild the
 * composition. RecalculateVisualFE turns visual absolute amounts that the user typed into
 * main-unit amounts, one row at a time, and sends all of them together to the grid field's edit
 * handler.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas.ManageSubRecipes;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler where TFormula : Formula
{
    public async Task ManageSubRecipes()
    {
        // Rows flagged Mix define the scope of the action; the grid selection is used only when no
        // row is flagged.
        List<CompositionRow> mixRows = Composition.Where((CompositionRow x) => x.Mix).ToList();
        NorrorelFilter<ListCustomer> subRecipeCustomerFilter = new NorrorelFilter<ListCustomer>(x => x.Id, Formula.CustomerId, -1);
        // Each tuple holds the parent formula id, the material id, the concentrate flag and the
        // customer id, which is null when the row has no customer; the dialog receives this list.
        List<(NorrorelTypedId, NorrorelTypedId, bool, int?)> mixRowInfos = mixRows.Select(x => (x.ParentFormulaTypedId, x.MaterialTypedId, x.MaterialConstraint.IsConcentrate, x.Customer?.Id)).ToList();
        bool mergeAllowed = false;
        bool isSameComposition = false;
        // If there are no Mix rows and no selection, mergeAllowed and isSameComposition stay false
        // and the dialog still opens.
        if (mixRows.Any())
        {
            if (mixRows.Any(x => x.IsProductMaterial))
            {
                // Any product material in scope stops the action with a message and no dialog.
                DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_NeedsAllMaterialsSameLevelAndNotFromProducts, BestmixToken.UiLabel_ManageSubRecipes);
                return;
            }

            mergeAllowed = IsMergeAllowed(Formula, mixRowInfos.Select(x => x.Item1).ToList());
        }
        else if (CompositionContext != null && CompositionContext.SelectedItems.Any())
        {
            if (CompositionContext.SelectedItems.Any(x => x.IsProductMaterial))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_NeedsAllMaterialsSameLevelAndNotFromProducts, BestmixToken.UiLabel_ManageSubRecipes);
                return;
            }

            mergeAllowed = IsMergeAllowed(Formula, CompositionContext.SelectedItems.Select((CompositionRow x) => x.ParentFormulaTypedId).ToList());
            // Only the selection branch sets isSameComposition, and it becomes true as soon as one
            // selected row is a concentrate.
            isSameComposition = CompositionContext.SelectedItems.Any((CompositionRow x) => x.IsConcentrate);
        }

        List<int> compatibleSubRecipeTemplateIds = new List<int>();
        int? preferredTemplateId = null;
        // The parent key comes from the first Mix row alone, so templates are resolved for that
        // row's parent level.
        string parentHierarchicalKey = mixRows.FirstOrDefault()?.ParentHierarchicalKey;
        if (mixRows.Any() && parentHierarchicalKey != null)
        {
            // Single throws unless exactly one recipe-base row has this parent key.
            CompositionValue cv = Composition.Single((CompositionRow x) => x.CompositionValue.IsRecipeBase && x.ParentHierarchicalKey == parentHierarchicalKey).CompositionValue;
            if (cv.IsRecipeBase)
            {
                // The template belongs to the recipe-base material's sub-formula, or to the
                // formula itself, and the cast to FormulaTemplate assumes it is one.
                RecipeTemplate rt = await ApiClient.Get<RecipeTemplate>(Formula.GetSelfOrSubFormula(cv.MaterialTypedId).TemplateId);
                // If the template has no sub-recipe list, the null-conditional leaves the id list
                // null rather than empty.
                compatibleSubRecipeTemplateIds = ((FormulaTemplate)rt).TemplateSettings.SubRecipeTemplates?.Select((SubRecipeTemplatesSelectionValue t) => t.TemplateId).ToList();
                preferredTemplateId = ((FormulaTemplate)rt).TemplateSettings.SubRecipeTemplates?.FirstOrDefault((SubRecipeTemplatesSelectionValue x) => x.IsDefault)?.TemplateId;
            }
        }
        else if (!_isConcentrate || !Formula.FormulateAsConcentrate)
        {
            IFormulaTemplate formulaTemplate = FormulaCompositionViewModel.FormulaRelatedTemplate as IFormulaTemplate;
            compatibleSubRecipeTemplateIds = formulaTemplate?.SubRecipeTemplates?.Select((SubRecipeTemplatesSelectionValue t) => t.TemplateId).ToList();
            preferredTemplateId = formulaTemplate?.SubRecipeTemplates?.FirstOrDefault((SubRecipeTemplatesSelectionValue x) => x.IsDefault)?.TemplateId;
        }
        else if (Formula.ConcentrateRecipeId.HasValue)
        {
            // Without update permission on the concentrate recipe, the id list stays empty and no
            // preferred template is set.
            if (Permissions.HasDataPermission(Formula.ConcentrateRecipe, EntityPermission.Update, false))
            {
                RecipeTemplate rt2 = await ApiClient.Get<RecipeTemplate>(Formula.ConcentrateRecipe.TemplateId.Value);
                compatibleSubRecipeTemplateIds = ((FormulaTemplate)rt2).TemplateSettings.SubRecipeTemplates?.Select((SubRecipeTemplatesSelectionValue t) => t.TemplateId).ToList();
                preferredTemplateId = ((FormulaTemplate)rt2).TemplateSettings.SubRecipeTemplates?.FirstOrDefault((SubRecipeTemplatesSelectionValue x) => x.IsDefault)?.TemplateId;
            }
        }
        else
        {
            IFormulaTemplate formulaTemplate = FormulaCompositionViewModel.FormulaRelatedTemplate as IFormulaTemplate;
            compatibleSubRecipeTemplateIds = formulaTemplate?.SubRecipeTemplates?.Select((SubRecipeTemplatesSelectionValue t) => t.TemplateId).ToList();
            preferredTemplateId = formulaTemplate?.SubRecipeTemplates?.FirstOrDefault((SubRecipeTemplatesSelectionValue x) => x.IsDefault)?.TemplateId;
        }

        FormulaEditController formulaEditController = (FormulaEditController)Controller;
        // ResetMixColumns and the rebuild callback let the dialog clear the Mix flags and refresh
        // the grid after it changes the composition.
        await DialogProvider.ShowDialog(new FormulaManageSubRecipesSelectActionViewModel(this, Formula, compatibleSubRecipeTemplateIds, preferredTemplateId, mergeAllowed, formulaEditController, subRecipeCustomerFilter, mixRowInfos, ResetMixColumns, async delegate
        {
            // After the dialog changes the composition, this callback rebuilds the composition
            // so the grid shows it.
            await BuildComposition();
        }, IsParentFormulaCustomerSpecific(mixRows), ((ViewModelBase)FormulaCompositionViewModel.FormulaEditViewModel).TabManager, isSameComposition), this);
    }

    public async Task RecalculateVisualFE(IReadOnlyCollection<RowCellValue> args)
    {
        List<RowCellValue> valuesToEdit = new List<RowCellValue>();
        // The factor is computed once, from the formula against itself with a base of 1.0, and
        // reused for every row.
        double? factor = FormulaCompositionDisplayHelper.ApplyFactor100(Formula, Formula, 1.0, true);
        foreach (RowCellValue rowCell in args)
        {
            // Cells whose row is not a CompositionRow are skipped, and so is the cell value, which
            // is read as a nullable double.
            CompositionRow row = rowCell.CurrentRow as CompositionRow;
            double? absoluteVisualValue = rowCell.CellValue as double?;
            if (row == null)
            {
                continue;
            }

            // A quantity unit takes precedence over a measure, and such a row is converted without
            // any density lookup.
            if (row.CompositionValue.QuantityUnitId.HasValue)
            {
                double? calculatedAbsoluteMainMaterialAmount = await new RecipeMaterialQuantityHelper(SharedBusinessServices).CalculateVisualAmountAbsoluteMainForQuantityUnit(absoluteVisualValue, row.CompositionValue.QuantityUnitId, factor);
                valuesToEdit.Add(new RowCellValue(row, calculatedAbsoluteMainMaterialAmount));
                continue;
            }

            // Rows with neither a quantity unit nor a measure produce no value, so the batch
            // leaves them out.
            if (!row.CompositionValue.MeasureId.HasValue)
            {
                continue;
            }

            RecipeMaterialQuantityHelper recipeMaterialQuantityHelper = new RecipeMaterialQuantityHelper(SharedBusinessServices);
            IHasMeasures hasMeasures;
            // For a sub-formula row the measures come from the sub-formula; for an ingredient they
            // come from the formula cache, looked up by the row's id.
            if (!row.IsIngredient)
            {
                IHasMeasures ihm = Formula.GetSubFormula(row.MaterialTypedId);
                hasMeasures = ihm;
            }
            else
            {
                Dictionary<int, Ingredient> ingredientsById = Formula.FormulaRelatedData?.FormulaCache?.IngredientsById;
                IHasMeasures ihm = ((ingredientsById != null) ? ingredientsById.GetValueForKey(row.Id) : null);
                hasMeasures = ihm;
            }

            IHasMeasures mixBaseBase = hasMeasures;
            // The density uses the system nutrient density setting, and the measure-based
            // conversion needs it.
            double? mixBaseMaterialDensity = await FormulaDensityHelper.GetMaterialDensityForFormula(SharedBusinessServices, Formula, mixBaseBase, ApplicationSettings.SystemNutrientDensityId);
            // First throws if the material has no measure value for the row's measure.
            MeasureValue mixBaseMeasureValue = mixBaseBase.MeasureValues.First((x) => x.MeasureId == row.CompositionValue.MeasureId);
            double? calculatedMainMaterialAmount = await recipeMaterialQuantityHelper.CalculateVisualAmountAbsoluteMainForMeasure(absoluteVisualValue, mixBaseMeasureValue, mixBaseMaterialDensity, factor);
            valuesToEdit.Add(new RowCellValue(row, calculatedMainMaterialAmount));
        }

        // All converted amounts go through the grid's normal user-edit path for
        // VisualAmountAbsoluteMainFE as one batch, after the loop has finished.
        await CompositionContext.GetField((CompositionRow x) => x.CompositionValue.VisualAmountAbsoluteMainFE).OnGridCellsUserEdited(valuesToEdit);
    }
}
