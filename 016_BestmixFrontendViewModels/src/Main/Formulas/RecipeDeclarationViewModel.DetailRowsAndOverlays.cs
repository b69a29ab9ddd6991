/*
 * Edits the declaration settings of the recipe's selected labeling component, rebuilds its
 * list-of-ingredients detail grid and rescales the shown values to 100. Split-category, declare-as
 * and optimization edits write into the settings row from the blob and mark the recipe declaration
 * dirty. Split-category and declare-as edits also run the shared RecipeUpdateDetailRows function
 * and then CreateDetailRows. CreateDetailRows builds rows from the details blob, applies the
 * ingredient, category and composition overlays, computes totals and runs one recalculation pass.
 * RecalculateToOneHundred rescales the rows and writes its flag back to the details blob.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
	public partial class RecipeDeclarationViewModel : FormulaDeclarationViewModelBase<Recipe>
    {
        /// <summary>
        /// Does nothing when there is no settings row or the value is unchanged. The flag is set on
        /// both the selected component and the settings row before the rebuild, because
        /// UpdateDeclarationRows reads SelectedLabelingComponent.SplitCategory into its function
        /// argument.
        /// </summary>
        private async Task OnSplitCategoryEdited(bool splitCategory)
        {
            var settings = GetSettingsSelectedRowFromBlob();
            if (settings is null || splitCategory == settings.SplitCategory) return;

            SelectedLabelingComponent.SplitCategory = splitCategory;
            settings.SplitCategory = splitCategory;

            await UpdateDeclarationRows();

            // The formula is marked dirty only after the detail rows have been rebuilt.
            Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);
        }

        private async Task OnDeclareAsEdited(string declareAs)
        {
            var settings = GetSettingsSelectedRowFromBlob();
            if (settings is null) return;
            if (declareAs == settings.LabelingDeclareAsName) return;

            SelectedLabelingComponent.DeclareAs = declareAs;

            // Split category is offered only for the ingredients-and-categories declaration. Any
            // other choice hides the option and forces split category to false on both the
            // settings row and the component, so the rebuild below never sees a stale true.
            if (declareAs == LayoutComponentDeclareAs.DeclarationIngredientsAndCategories.Name)
            {
                SplitCategoryIsVisible = true;
            }
            else
            {
                SplitCategoryIsVisible = false;
                settings.SplitCategory = false;
                SelectedLabelingComponent.SplitCategory = false;
            }

            settings.LabelingDeclareAsName = declareAs;

            await UpdateDeclarationRows();

            Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);
        }

        /// <summary>
        /// Calls .Value on the label definition, declaration set and layout component ids, so the
        /// selected tree row must have all three. The alternative set id may be null and is passed
        /// through as is.
        /// </summary>
        private async Task UpdateDeclarationRows()
        {
            var functionArgument = new RecipeUpdateDetailRowsArg(SelectedTreeViewRow.LabelDefinitionId.Value
                , SelectedTreeViewRow.DeclarationSetId.Value
                , SelectedTreeViewRow.AlternativeSetId
                , SelectedTreeViewRow.LayoutComponentId.Value
                , SelectedLabelingComponent.SplitCategory);

            await ExecuteSharedFunction(SharedFunction.RecipeUpdateDetailRows, Entity, functionArgument);

            // The shared function runs on Entity first, so CreateDetailRows reads the updated
            // details from the blob.
            CreateDetailRows();

            // Both grid contexts save their user settings before one of them is replaced, so the
            // layout survives the recreation.
            DetailsGridContext?.SaveUserSettings?.Invoke();
            DetailsGridContextWithGridBands?.SaveUserSettings?.Invoke();

            // The rehydrated-weight QUID rule uses the banded grid and every other rule uses the
            // plain grid. Only the matching context is recreated.
            if(SelectedLabelingComponent.QuidRule != BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name)
                DetailsGridContext = CreateDetailsGridContext(true);
            else
                DetailsGridContextWithGridBands = CreateDetailsGridContext(true);
        }

        /// <summary>
        /// Completes synchronously and does not rebuild rows. It mirrors the stored flag into
        /// IsUseForOptimizationChecked so the checkbox shows what the blob holds.
        /// </summary>
        private Task OnUseOptimizationEdited(bool useOptimization)
        {
            var settings = GetSettingsSelectedRowFromBlob();
            if (settings is null)
                return Task.CompletedTask;

            settings.UseForOptimization = useOptimization;
            IsUseForOptimizationChecked = settings.UseForOptimization;
            Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);

            return Task.CompletedTask;
        }


        public async Task GeneratePreview()
        {
            // The preview is built from the selected tree row's ids, and the non-alternative ids
            // are unwrapped with .Value.
            await DialogProvider.ShowWindow(
                new ListOfIngredientsPreviewViewModel(Entity, SelectedTreeViewRow.LayoutComponentId.Value,
                    SelectedTreeViewRow.LabelDefinitionId.Value, SelectedTreeViewRow.DeclarationSetId.Value,
                    SelectedTreeViewRow.AlternativeSetId), true, this);
        }

        /// <summary>
        /// Shown only when the running application reports internal scope.
        /// </summary>
        public bool IsIngredientDeclarationPreviewVisible => NorrorelApplication.CurrentApplication.IsInternalScope;

        public NorrorelTranslateToken GenerateIngredientDeclarationPreviewToken =>
            "Generate ingredient declaration preview".AsToken();

        public async Task GenerateIngredientDeclarationPreview()
        {
           // Passes the layout component settings row from the blob together with the selected
           // tree row and the entity.
           var settings = GetSelectedLayoutComponentRowFromBlob();

            await DialogProvider.ShowWindow(
                new IngredientDeclarationDialogPreviewViewModel(SelectedTreeViewRow, settings, Entity));
        }

        public bool RecalculateToOneHundred
        {
            get { return _recalculateToOneHundred; }
            set
            {
                // The field is assigned before RecalculateToHundred runs, because that method
                // branches on this property's current value. SetRecalculateSetting then stores the
                // new flag in the details blob.
                if (_recalculateToOneHundred == value) return;

                _recalculateToOneHundred = value;
                OnPropertyChanged(nameof(RecalculateToOneHundred));
                RecalculateToHundred();
                SetRecalculateSetting();
            }
        }

        /// <summary>
        /// Also true when no labeling component is selected, since a null QuidRule never equals the
        /// rule name.
        /// </summary>
        public bool IsPriorityRuleVisible => SelectedLabelingComponent?.QuidRule !=
                                             BestmixQuidRule.IngoingWeightOverEvaporatedWeight.Name;
        

        private void CreateDetailRows()
        {
            // Returns without touching the grid when the selected tree row has no parent.
            if (SelectedTreeViewRow?.ParentId == null)
                return;

            var labelingListOfIngredientsDetails = GetDetailsSelectedRowFromBlob();

            if (labelingListOfIngredientsDetails == null || labelingListOfIngredientsDetails.DetailRows == null || (!labelingListOfIngredientsDetails.DetailRows.Any()))
            {
                ListOfIngredientDetailRows.Clear();
                return;
            }

            //Here we check for the permissions because if the user doesn't have read permissions for any of the two sets
            //We must not show any data in the preview.
            if (!SelectedTreeViewRow.DeclarationSet.HasReadPermission ||
                (SelectedTreeViewRow.AlternativeSetId != null && !SelectedTreeViewRow.AlternativeSet.HasReadPermission))
            {
                ListOfIngredientDetailRows.Clear();
                return;
            }

            // Resetting this makes the single recalculation below predictable. If the blob flag
            // differs from the property, the setter runs RecalculateToHundred, which sets
            // IsRecalculated to true, and only priority checks follow. If the flag is unchanged,
            // the setter returns early and RecalculateToHundred is called explicitly. Because
            // IsRecalculated is false, fresh rows are never divided back.
            IsRecalculated = false;

            var listOfIngredientDetailRows = new NorrorelObservableCollection<ListOfIngredientDetailRow>();

            // Rows without a value are dropped and the rest are ordered by value, largest first.
            // priorityRowIds holds every id that appears in any row's Priorities list and is
            // passed to each created row.
            var labelingListOfIngredientDetailRows = labelingListOfIngredientsDetails.DetailRows.Where(x => x.Value.HasValue).OrderByDescending(x => x.Value).ToList();
            var priorityRowIds = labelingListOfIngredientsDetails.DetailRows.SelectMany(x => x.Priorities).Select(x => x.Id).ToHashSet();

            //Add all rows with a value except for ExtraConstraints
            foreach (var labelingListOfIngredientDetailRow in labelingListOfIngredientDetailRows)
            {
                listOfIngredientDetailRows.Add(CreateDetailRow(labelingListOfIngredientDetailRow, priorityRowIds));
            }

            //Add in all ExtraConstraints
            if (SelectedLabelingComponent.QuidRule != BestmixQuidRule.IngoingWeightOverEvaporatedWeight.Name)
            {
                listOfIngredientDetailRows.AddRange(CreateRowsWithExtraConstraints(labelingListOfIngredientsDetails, priorityRowIds));
            }

            // The whole collection is replaced in a single assignment rather than filled in place.
            ListOfIngredientDetailRows = listOfIngredientDetailRows;

            // Overlays run before the totals and the rescale because they set Remove, and
            // RecalculateToHundred skips removed rows.
            ApplyOverlays();
            SetExtraConstraintRowsReadOnly();
            CalculateCurrentActualTotal();
            RecalculateToOneHundred = labelingListOfIngredientsDetails.RecalculateToHundred;

            if (!IsRecalculated)
                RecalculateToHundred();
            else
                CheckPriorityViolations();
        }

        protected override void ApplyOverlays()
        {
            // These two lookups are the dictionaries that the three overlay passes below read
            // from.
            SelectedDeclarationIngredients = GetSelectedParentRowFromBlob().DeclarationIngredientsById;
            SelectedDeclarationCategories = GetSelectedParentRowFromBlob().DeclarationCategoriesById;

            ApplyOverlaysForDeclarationIngredients();
            ApplyOverlaysForDeclarationCategories();
            ApplyOverlaysForCompositionRows();
        }

        protected override void ApplyOverlaysForDeclarationIngredients()
        {
            // Covers only plain ingredient rows. Extra constraint information rows and composition
            // rows are excluded; composition rows have their own pass.
            var declarationIngredientRows = ListOfIngredientDetailRows.Where(x =>
                x.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name && !x.IsExtraConstraintInformationRow && !x.CompositionRow);
            foreach (var declarationIngredientRow in declarationIngredientRows)
            {
                // The ingredient can be missing from the lookup. Null-conditional access then
                // passes a null ingredient and a null overlay on to the apply methods.
                var declarationIngredient = SelectedDeclarationIngredients.GetValueForKey(declarationIngredientRow.MaterialId);
                var alternativeSetOverlays = declarationIngredient?.AlternativeSetOverlays
                    .FirstOrDefault(x => x.Id == SelectedLabelingComponent.AlternativeSetId);

                ApplyPrintValue(declarationIngredientRow, declarationIngredient);

                ApplyRemoveForDeclarationIngredient(declarationIngredientRow, declarationIngredient, alternativeSetOverlays);

                ApplySplitCategoryForDeclarationIngredient(declarationIngredientRow);

                // An alternative set overlay that carries a threshold overrides the ingredient's
                // own threshold. If there is no overlay, or its Threshold is null, the ingredient
                // supplies the threshold.
                ApplyThresholdAndActionForIngredient(declarationIngredientRow, alternativeSetOverlays?.Threshold == null ? declarationIngredient : (IHasThreshold) alternativeSetOverlays);
            }
        }

        protected override void ApplyOverlaysForDeclarationCategories()
        {
            var declarationCategoryRows = ListOfIngredientDetailRows.Where(x =>
                x.MaterialTypeName == BestmixDomainType.DeclarationCategory.Name && !x.IsExtraConstraintInformationRow && !x.CompositionRow);

            foreach (var declarationCategoryRow in declarationCategoryRows)
            {
                var declarationCategory = SelectedDeclarationCategories.GetValueForKey(declarationCategoryRow.MaterialId);
                var alternativeSetOverlays = declarationCategory?.AlternativeSetOverlays
                    .FirstOrDefault(x => x.Id == SelectedLabelingComponent.AlternativeSetId);

                ApplyPrintValue(declarationCategoryRow, declarationCategory);

                // Unlike ingredients, category removal ignores the alternative set overlay; only
                // split category and threshold use it.
                ApplyRemoveForDeclarationCategory(declarationCategoryRow, declarationCategory);

                ApplySplitCategoryForDeclarationCategory(declarationCategoryRow, declarationCategory, alternativeSetOverlays);

                ApplyThresholdAndActionForCategory(declarationCategoryRow, alternativeSetOverlays?.Threshold == null ? declarationCategory : (IHasThreshold) alternativeSetOverlays);
            }
        }

        protected override void ApplyOverlaysForCompositionRows()
        {
            var compositionRows = ListOfIngredientDetailRows.Where(x =>
                x.CompositionRow && !x.IsExtraConstraintInformationRow);

            foreach (var compositionRow in compositionRows)
            {
                // Composition rows are matched to a declaration ingredient by VisualMaterialId,
                // which must have a value.
                var declarationIngredient =
                    SelectedDeclarationIngredients.GetValueForKey(compositionRow.VisualMaterialId.Value);
                var alternativeSetOverlays = declarationIngredient?.AlternativeSetOverlays.FirstOrDefault(x =>
                    x.Id == SelectedLabelingComponent.AlternativeSetId);

                ApplyPrintValue(compositionRow, declarationIngredient);

                // Removal for composition rows ignores any alternative set overlay, so null is
                // passed.
                ApplyRemoveForDeclarationIngredient(compositionRow, declarationIngredient, null);

                //We always split the category if we want to show the composition.
                if (compositionRow.DeclaredAsProductRow)
                {
                    // The split is locked on and flagged as not set by the user, and the child
                    // rows are disabled.
                    compositionRow.SplitCategory = true;
                    compositionRow.DisableSplitCategory = true;
                    compositionRow.HasSetSplitCategory = false;
                    DisableChildRows(compositionRow);
                }
                else
                {
                    ApplySplitCategoryForDeclarationIngredient(compositionRow);
                }

                ApplyThresholdAndActionForIngredient(compositionRow, alternativeSetOverlays?.Threshold == null ? declarationIngredient : (IHasThreshold)alternativeSetOverlays);
            }
        }

        private bool _isRecalculated;
        /// <summary>
        /// True once RecalculateToHundred has run since CreateDetailRows last reset it. It is the
        /// condition for dividing values back when rescaling is switched off.
        /// </summary>
        public bool IsRecalculated
        {
            get => _isRecalculated;
            set
            {
               if(_isRecalculated == value) return;

               _isRecalculated = value;
                OnPropertyChanged(nameof(IsRecalculated));
            }
        }

        #region CalculateToHundred

        /// <summary>
        /// The scale factor is 100 divided by the current actual total. For example, a total of 80
        /// gives 1.25, so a value of 40 becomes 50. Non-water-hydrated values use their own total
        /// and factor. Extra constraint information rows and removed rows are left alone.
        /// </summary>
        protected override void RecalculateToHundred()
        {
            double numerator = 100;
            var factor = numerator / CurrentActualTotal;
            var factorForNonWaterHydratedValue = numerator / CurrentActualTotalForNonWaterHydrated;

            if (RecalculateToOneHundred)
            {
                ListOfIngredientDetailRows.Where(x => !x.IsExtraConstraintInformationRow && !x.Remove.Value)
                    .ForEach(x =>
                    {
                        x.VisualValue = factor * x.VisualValue;
                        x.VisualNonHydratedValue = factor * x.VisualNonHydratedValue;
                        x.VisualNonWaterHydratedValue = factorForNonWaterHydratedValue * x.VisualNonWaterHydratedValue;
                    });
            }
            else if (IsRecalculated && !RecalculateToOneHundred)
            {
                //Set values back to original
                ListOfIngredientDetailRows.Where(x => !x.IsExtraConstraintInformationRow && !x.Remove.Value)
                    .ForEach(x =>
                    {
                        x.VisualValue = x.VisualValue / factor;
                        x.VisualNonHydratedValue = x.VisualNonHydratedValue / factor;
                        x.VisualNonWaterHydratedValue = x.VisualNonWaterHydratedValue / factorForNonWaterHydratedValue;
                    });
            }

            // This is set even when neither branch ran, so a later switch from on to off divides
            // values back.
            IsRecalculated = true;

            //Write back visual values
            CalculateCurrentVisualTotal();
            CheckPriorityViolations();
        }

        #endregion CalculateToHundred

        #region SetRecalculateSettings

        /// <summary>
        /// Writes the flag into the details row in the blob without a null check, so a details row
        /// must exist for the current selection.
        /// </summary>
        public void SetRecalculateSetting()
        {
            var labelingListOfIngredientsDetails = GetDetailsSelectedRowFromBlob();

            labelingListOfIngredientsDetails.RecalculateToHundred = RecalculateToOneHundred;
        }

        #endregion SetRecalculateSettings

        protected override NorrorelMenuItemCollection GenerateContextMenuItems(string fieldName, System.Linq.Expressions.Expression<Func<bool>> hasAccess)
        {
            // Restoring this field's setting is gated by the caller's access expression. Restoring
            // all settings is always enabled and is marked with ContextMenuItemType.ShowSeperator.
            // Both call RestoreSettings with the field name; the second argument tells them
            // whether to apply to all.
            var restoreSetting = new NorrorelMenuButton(BestmixToken.Button_RestoreSetting, NorrorelImage.None, CommandBuilder.Create(() => RestoreSettings(fieldName, false)), hasAccess)
            {
                ContextMenuItemType = ContextMenuItemType.Normal
            };

            var restoreSettingForAll = new NorrorelMenuButton(BestmixToken.Button_RestoreAllSettings, NorrorelImage.None, CommandBuilder.Create((() => RestoreSettings(fieldName, true))), (() => true))
            {
                ContextMenuItemType = ContextMenuItemType.ShowSeperator
            };

            return new NorrorelMenuItemCollection(restoreSetting, restoreSettingForAll);
        }

        protected override Task OnPrintValueEdited(RowCellValue arg)
        {
            var listOfIngredientDetailRow = arg.CurrentRow as ListOfIngredientDetailRow;
            // The edited grid row is mapped to its row in the blob. If no matching row is found,
            // the edit is ignored and nothing is marked dirty.
            var labelingListOfIngredientDetailRow = GetLabelingListOfIngredientDetailRow(listOfIngredientDetailRow);

            if(labelingListOfIngredientDetailRow == null)
                return Task.CompletedTask;

            // The cell value is stored as a nullable bool, and the grid row is flagged as having a
            // user-set print value.
            labelingListOfIngredientDetailRow.PrintValue = (bool?)arg.CellValue;

            listOfIngredientDetailRow.HasSetPrintValue = true;

            Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.RecipeDeclaration);

            return Task.CompletedTask;
        }
    }
}
