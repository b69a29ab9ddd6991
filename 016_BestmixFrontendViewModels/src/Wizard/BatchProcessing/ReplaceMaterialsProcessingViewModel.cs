/*
 * Drives a batch-processing wizard step that replaces materials in the selected recipes with other
 * materials, products or recipes, reusing the change-composition step it derives from and pointing
 * it at the replace-material server functions. On activation it reads the chosen replace action
 * from the shared wizard state, and that action controls which composition columns show and
 * whether composition values are editable. Calculating rows turns the shared composition rows into
 * replacement requests and loads the returned per-recipe rows. Saving sends back only the rows
 * whose result is not "no action".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    [UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
    public class ReplaceMaterialsProcessingViewModel : ChangeCompositionProcessingViewModel
    {
        /// <summary>
        /// Starts at ReplaceWithoutAmount, which hides all composition columns until OnActivated
        /// assigns the action read from the shared state.
        /// </summary>
        private BestmixBatchProcessingReplaceMaterialsActions compositionAdjustmentAction = BestmixBatchProcessingReplaceMaterialsActions.ReplaceWithoutAmount;

        public ReplaceMaterialsProcessingViewModel(IFormulaChangeCompositionSharedState sharedState,
            NorrorelUserSettingKey processingUserSettingKey)
            : base(ConfigurationObjectIndex.Main, sharedState, processingUserSettingKey, true, false)
        {
        }

        protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingReplaceMaterialsRows;

        protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingReplaceMaterials;

        protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetCompositionValueReplaceMaterialBatchProcessing;

        /// <summary>
        /// Only the ReplaceAsPartFloaterMaterialIsAdjusted action makes
        /// ExecuteCalculateBatchProcessingRows call RefreshResult(true) after loading rows.
        /// </summary>
        protected override bool NeedRefreshResult => CompositionAdjustmentAction == BestmixBatchProcessingReplaceMaterialsActions.
            ReplaceAsPartFloaterMaterialIsAdjusted;

        public BestmixBatchProcessingReplaceMaterialsActions CompositionAdjustmentAction
        {
            get => compositionAdjustmentAction;
            set
            {
                // Returning early on an unchanged value avoids raising the four change
                // notifications below for nothing.
                if (Equals(compositionAdjustmentAction, value))
                {
                    return;
                }

                compositionAdjustmentAction = value;
                // The other notified properties are computed from the action, so bindings to them
                // must be told to re-read whenever it changes.
                OnPropertyChanged(nameof(NeedRefreshResult));
                OnPropertyChanged(nameof(AreCompositionColumnsVisible));
                OnPropertyChanged(nameof(AreNonPercentualColumnsVisible));
                OnPropertyChanged(nameof(CompositionAdjustmentAction));
            }
        }

        public override bool AreCompositionColumnsVisible
        {
            get
            {
                return CompositionAdjustmentAction != BestmixBatchProcessingReplaceMaterialsActions.ReplaceWithoutAmount;
            }
        }

        public override bool AreNonPercentualColumnsVisible
        {
            get
            {
                // For example, ReplaceOnTopBatchWeightIsAdjusted gives composition columns visible
                // but non-percentual columns hidden, while ReplaceWithoutAmount hides both,
                // because this property requires the composition columns to be visible first.
                return AreCompositionColumnsVisible  && CompositionAdjustmentAction !=
                            BestmixBatchProcessingReplaceMaterialsActions.ReplaceOnTopBatchWeightIsAdjusted;
            }
        }

        public override bool ShowVersionColumnInByRecipeViews => true;

        public override async Task OnInitialized()
        {
            // Assigned before base.OnInitialized runs, so the per-materials view is already
            // selected while the base initializes.
            ViewOptionName = BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name;
            await base.OnInitialized();
        }

        public override async Task OnActivated()
        {
            // Both the form context and the action are refreshed on every activation. Assigning
            // through the property raises the visibility notifications if the action chosen in the
            // shared state differs from the current one.
            CustomFieldViewContext = CreateCustomFieldViewContext();
            CompositionAdjustmentAction =
                BestmixBatchProcessingReplaceMaterialsActions.GetByName(((IFormulaChangeCompositionSharedState)_sharedState).ActionName);

            await base.OnActivated();
        }

        public override async Task ExecuteCalculateBatchProcessingRows()
        {
            var materialsTypedIds = new List<ReplaceMaterialRow>();
            // The recipe-version list exists only when recipe versions are enabled; otherwise null
            // is passed in the calculation argument.
            var replacementRecipeTypedIdsWithFormulaMasterGuid = this._applicationSettings.UseRecipeVersions
              ? new List<(NorrorelTypedId recipeTypedId, Guid formulaMasterGuid)>() : null;
            ChangeCompositionSharedState.CompositionRows.ForEach(x =>
            {
                // A ProductMaster replacement is sent as a Product typed id built from
                // ReplaceWithProductId; every other replacement type uses its own typed id as it
                // stands.
                var replacementMaterialEpitomeRowId = x.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name
                    ? NorrorelTypedId.Create(BestmixDomainType.Product, x.ReplaceWithProductId)
                    : x.ReplaceWithMaterialTypedId;

                materialsTypedIds.Add(new ReplaceMaterialRow(x.MaterialTypedId, replacementMaterialEpitomeRowId, x.CompositionValue, x.MaterialConstraint, x.ReplaceWithAsActiveProduct));
                // Only recipe replacements, and only with recipe versions enabled, are paired with
                // their formula master guid, so the list can be shorter than materialsTypedIds.
                if (this._applicationSettings.UseRecipeVersions && x.ReplaceByMaterialTypeName == BestmixDomainType.Recipe.Name)
                {
                    replacementRecipeTypedIdsWithFormulaMasterGuid.Add((replacementMaterialEpitomeRowId, x.ReplaceWithFormulaMasterGuid.Value));
                }
            });

            var arg = new CalculateBatchProcessingReplaceMaterialsRowArg(materialsTypedIds, ((IFormulaChangeCompositionSharedState)_sharedState).ActionName, replacementRecipeTypedIdsWithFormulaMasterGuid);
            // The server result JSON is deserialized into per-recipe rows that replace the current
            // BaseProcessingRows entirely.
            BaseProcessingRows = (await ExecuteFunction(CalculateBatchProcessingRows,
                _sharedState.Configuration, arg)).Result.Json.FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>();

            BaseProcessingRows.ForEach(x => x.SetSnapshot(false));

            // Composition values are editable only for the replace-on-top and replace-as-part
            // actions; every other action makes all returned rows read-only.
            if (BestmixBatchProcessingReplaceMaterialsActions.IsReplaceOnTopOrReplaceAsPart(((IFormulaChangeCompositionSharedState)_sharedState).ActionName))
            {
                BaseProcessingRows.ForEach(x => x.IsReadOnlyComposition = false);
            }
            else
            {
                BaseProcessingRows.ForEach(x => x.IsReadOnlyComposition = true);
            }

            if (NeedRefreshResult)
            {
                RefreshResult(true);
            }
        }

        public override INorrorelGridContext CreateMaterialNavigationGridContext()
        {
            // Materials falls back to the shared composition rows only when it is still null, so a
            // list assigned earlier is kept.
            Materials ??= ChangeCompositionSharedState.CompositionRows;
            // The grid context is built once and then reused on later calls, so its settings and
            // handlers are not registered twice.
            if (MaterialNavigationContext == null)
            {
                MaterialNavigationContext = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();
                MaterialNavigationContext.AddFieldLabel(BestmixToken.UiLabel_ReplaceWithMaterials, x => x.ReplaceWithDisplayValue)
                    .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(NavigationCompositionCodeDecorator)
                    .WithWidthInStars(1);
                MaterialNavigationContext.ShowGridLines = false;
                MaterialNavigationContext.ShowIndicator = false;
                MaterialNavigationContext.ShowAutoFilterRow = false;
                MaterialNavigationContext.AlternateRowColor = NorrorelColor.None;
                MaterialNavigationContext.IsMultiSelect = false;
                MaterialNavigationContext.ShowFooter = false;
                MaterialNavigationContext.ShowTotalOnFooter = false;

                // A delegate rather than a fixed list, so the grid reads whatever Materials holds
                // at the moment it asks for items.
                MaterialNavigationContext.DynamicItems = () => Materials;
                MaterialNavigationContext.SelectedItemChanged = async (material) =>
                {
                    // Selecting a material filters the per-material rows to its replacement,
                    // mapping ProductMaster to Product in the same way as the row calculation. For
                    // example, a ProductMaster replacement with product id 7 yields MaterialId in
                    // [7] And MaterialTypeName equal to the Product type name.
                    var replacementMaterialOrProductId =
                        material.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name
                            ? material.ReplaceWithProductId
                            : material.ReplaceWithMaterialId;
                    var typeName = material.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name
                        ? BestmixDomainType.Product.Name
                        : material.ReplaceByMaterialTypeName;
                    var filter1 = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(r => r.MaterialId,
                        [replacementMaterialOrProductId]);
                    var filter2 = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(r => r.MaterialTypeName,
                        typeName);
                    MaterialFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(
                        NorrorelBooleanOperator.And, filter1, filter2);
                    // The handler must return a Task but does no asynchronous work, so it awaits
                    // an already completed task.
                    await Task.CompletedTask;
                };
            }

            return MaterialNavigationContext;
        }

        public override INorrorelFormContext CreateCustomFieldViewContext()
        {
            var customFields = new NorrorelFormContext<ReplaceMaterialsProcessingViewModel>();

            // The "view per" lookup is bound to ViewOptionName and offers every view option;
            // ViewChanged is passed in to react when the user picks one.
            customFields.AddFieldEnumLookup(BestmixToken.UILabel_ViewPer, x => x.ViewOptionName,
                BatchProcessingRecipeChangeCompositionViewOptions.GetAll(), ViewChanged, DisplayWidth.W150);

            // Binding the form to this view model makes the lookup read and write ViewOptionName
            // here.
            customFields.Entity = this;
            customFields.ShowLabels = true;
            customFields.LabelWidth = 100;

            return customFields;
        }

        protected override HashSet<FormulaCompositionGridFieldKey> GetEditableGridColumns(HashSet<FormulaCompositionGridFieldKey> columns)
        {
            // Beyond the base set, ingoing weight and batch percentage are always editable.
            // Quantity columns are added only when every selected recipe is an absolute recipe,
            // which All also reports as true for an empty selection.
            columns = base.GetEditableGridColumns(columns);
            columns.Add(FormulaCompositionGridFieldKey.IngoingWeightUnitAbs);
            columns.Add(FormulaCompositionGridFieldKey.PercentBatch);
            if (Configuration.Selections.ObjectCollection1.ListObjects.Cast<ListRecipe>()
                .All(x => x.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name))
            {
                columns.Add(FormulaCompositionGridFieldKey.Quantity);
                columns.Add(FormulaCompositionGridFieldKey.QuantityUnit);
            }

            return columns;
        }

        public override async Task<bool> Save()
        {
            // The wait cursor and busy indicator are disposed when the block exits, including on
            // both early returns.
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                // Rows whose calculated result is NoAction are left out, so only rows that will
                // change anything are sent.
                var batchProcessingRowsToProcess = BaseProcessingRows
                    .Where(x => x.ChangeCompositionResultName != BestmixChangeCompositionResult.NoAction.Name).ToList();

                if (batchProcessingRowsToProcess.Any())
                {
                    // The reason for change is optional and passes null when none is set; the
                    // action name and replace declaration come from the shared wizard state.
                    var arg = new ExecuteBatchProcessingChangeMaterialsArg(batchProcessingRowsToProcess,
                        ReasonForChange?.ReasonForChange, ((IFormulaChangeCompositionSharedState)_sharedState).ActionName, ((IFormulaChangeCompositionSharedState)_sharedState).ReplaceDeclaration);

                    var result = await ExecuteFunction(ExecuteBatchProcessing, _sharedState.Configuration, arg);

                    return result.Success;
                }

                // Having no rows to process counts as a successful save and makes no server call.
                return true;
            }
        }

        protected override bool IsReplaceBatchProcessing()
        {
            // Always true, marking this step as a replace batch process for any base logic that
            // checks it.
            return true;
        }

        public NorrorelGridCellDecoration NavigationCompositionCodeDecorator(RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
        {
            var cellDecoration = new NorrorelGridCellDecoration();
            var currentRow = compositionRow.CurrentRow;
            // An icon is added only when the row has a replacement image; otherwise the cell gets
            // an empty decoration.
            if (currentRow.ReplaceWithImage != null)
            {
                cellDecoration.Icons.Add(new NorrorelGridIcon(currentRow.ReplaceWithImage));
            }
            return cellDecoration;
        }
    }
}
