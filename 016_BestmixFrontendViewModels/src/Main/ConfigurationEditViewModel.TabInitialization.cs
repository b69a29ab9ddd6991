/*
 * Decides which tabs of the configuration editor are shown and prepares their child view models,
 * and builds grid contexts for collections of entity ids. The Settings, References and Items
 * initializers each set a visibility flag from the entity's configuration type, composed type and
 * domain type names. Each one awaits its child view model's OnInitialized only when that flag is
 * true. Visibility also reads IsExportTranslation, IsFormSelectionsVisible and
 * AreFeedingLivestockGridsVisible at call time, so those must already hold current values. The
 * grid helper returns an audited overview grid with an optional delete context menu and empty
 * states tied to read permission.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.DomainObjects;
using System.Collections;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;

namespace Bestmix.Frontend.ViewModels.Main
{
	public sealed partial class ConfigurationEditViewModel : EditViewModelBase<Configuration>, IHasTabIndexValidation
	{
        #region Private methods

        /// <summary>
        /// Builds the grid synchronously and wraps it in a completed task. collectionAsDynamic is
        /// passed through as an expression, and domainType supplies both the list object type and
        /// the wording of the remove button.
        /// </summary>
        private Task<INorrorelGridContext> CreateOverviewGridContextWithAudit(System.Linq.Expressions.Expression<Func<IEnumerable>> collectionAsDynamic, NorrorelDomainType domainType, Norrorel.Framework.NorrorelEnums.NorrorelApiFunction removeFunction, bool addContextMenu, bool addSelectColumn, bool hideBlockedBySecurity = false)
        {
            // With no domain type the caller gets a bare, empty-typed context: no context menu, no
            // security hiding and no empty-state manager are set up.
            if (domainType == null) return Task.FromResult((INorrorelGridContext)new NorrorelGridContext<Norrorel.Framework.DomainObjectInterfaces.IDomainObject>());
            var ctx = CommonGridContexts.CreateOverviewGridContextWithAuditForEntityIdBlobCollection(collectionAsDynamic, domainType.ListObjectType);

            if (addContextMenu)
            {
                // The button label is a parameterized token that carries the domain type's
                // translated name, lowercased according to the UI language's capitalization rules.
                var removeCtxButtonToken = BestmixToken.Button_RemoveEntities.WithParams(domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

                // ctx.SelectedItems is read when the command runs, not when it is built, so the
                // current selection is removed. Besides the menu button, the command is bound to
                // the Delete key with no modifier.
                var removeCtxCommand = CommandBuilder.CreateAsync(async o =>
                {
                    await EntityIdBlobCollectionHelper.RemoveFromCollection(this, domainType, removeFunction, ctx.SelectedItems);
                }, null, Key.Delete, ModifierKeys.None, true);

                // The menu button's availability is bound to HasAccessUpdate, evaluated each time
                // through the delegate rather than once here.
                ctx.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(removeCtxButtonToken, Norrorel.Framework.NorrorelEnums.NorrorelImage.Delete, removeCtxCommand, () => HasAccessUpdate));
            }

            // Set on every path that has a domain type, whether or not a context menu was added.
            ctx.HideEntitiesBlockedBySecurity = hideBlockedBySecurity;
            // throwExceptionIfNoPermission is false, so a missing read right gives false here
            // instead of an exception. That lets the empty-state manager show a permission state
            // rather than the grid failing.
            var hasRead = Permissions.HasPermissionForGivenDomainType(domainType, Norrorel.Framework.Enums.EntityPermission.Read, throwExceptionIfNoPermission: false);
            ctx.WithEmptyStatesManager(Norrorel.Framework.Frontend.Classes.Grid.EmptyStates.NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(hasRead));

            return Task.FromResult((INorrorelGridContext)ctx);
        }

        #endregion

        #region Inheritance

        private async Task InitializeSettingsTab()
        {
            // Every ?. lets a null Entity fall through the comparisons instead of throwing. A
            // report type counts only when both the first and second domain type names are set.
            var isReport = (Entity?.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name ||
                            Entity?.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name ||
                            Entity?.ConfigurationTypeName == BestmixConfigurationType.FlashReport.Name) && Entity?.DomainTypeName != null && Entity?.DomainType2Name != null;

            var isBatchRecIng = Entity?.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name && Entity?.DomainTypeName == BestmixDomainType.Ingredient.Name && Entity?.DomainType2Name == BestmixDomainType.Nutrient.Name;
            // Differs from isBatchRecIng only by the second domain type. Here it must be null or
            // empty, so an Ingredient/Nutrient pairing never matches both flags.
            var isBatchIng = Entity?.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name && Entity?.DomainTypeName == BestmixDomainType.Ingredient.Name && string.IsNullOrEmpty(Entity?.DomainType2Name);
            var isBatchCus = Entity?.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name && Entity?.DomainTypeName == BestmixDomainType.Customer.Name && string.IsNullOrEmpty(Entity?.DomainType2Name);

            var isBatchLot = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingLotsDetail.Name;
            var isBatchAnaly = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingLotsAnalysis.Name;

            var isPostProRec = Entity?.ConfigurationTypeName == BestmixConfigurationType.PostProcessing.Name && Entity?.DomainTypeName == BestmixDomainType.Recipe.Name && string.IsNullOrEmpty(Entity?.DomainType2Name);
            var isPostProMulProRec = Entity?.ConfigurationTypeName == BestmixConfigurationType.PostProcessingMultiblend.Name && Entity?.DomainTypeName == BestmixDomainType.Recipe.Name;

            var isImportExport = Entity?.ConfigurationTypeName == BestmixConfigurationType.Import.Name && Entity?.DomainTypeName != null;
            var isExport = Entity?.ConfigurationTypeName == BestmixConfigurationType.Export.Name && Entity?.DomainTypeName != null;
            // The assign-label-selections composed type is excluded here because it has its own
            // flag, isAssignLabelSelection, which is checked separately in the settings condition.
            var isOneRecRecFieldSelect = Entity?.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name && (Entity?.DomainTypeName == BestmixDomainType.Recipe.Name || Entity?.DomainTypeName == BestmixDomainType.Ration.Name) && string.IsNullOrEmpty(Entity?.DomainType2Name) && string.IsNullOrEmpty(Entity?.DomainType3Name) && Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections.Name;
            // The third domain type name must be exactly null here; an empty string does not
            // match.
            var isTwoRecLabFieldSelect = Entity?.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name && Entity?.DomainTypeName == BestmixDomainType.Recipe.Name && Entity?.DomainType2Name == BestmixDomainType.Product.Name && Entity?.DomainType3Name == null;
            var isList = Entity?.ConfigurationTypeName == BestmixConfigurationType.ListReport.Name;
            var isBatchSam = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingSamplesDetail.Name;
            var isBatchProdOrd = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductionOrdersDetail.Name;
            var isBatchPSub = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsSubstitution.Name;
            var isBatchPRef = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsRefresh.Name;
            var isBatchPRecUpdate = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsRecursiveUpdate.Name;
            var isBatchIUpdatePT = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsUpdatePremixIngredients.Name;
            var isLivestockFeed = Entity?.ConfigurationTypeName == BestmixConfigurationType.LivestockFeeding.Name;
            var isApprove = Entity?.ConfigurationTypeName == BestmixConfigurationType.Approve.Name;
            // Compares the composed type object itself rather than its Name, unlike the other
            // composed-type flags.
            var isPriceCalculation = Entity?.ConfigurationComposedType == BestmixConfigurationComposedType.BatchProcessingRecipePriceCalculation;
            var isMatEval = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.MaterialEvaluationRations.Name;
            var isBatchRecRationEq = BestmixConfigurationComposedType.IsBatchProcessingRecipesRationsEquation(Entity?.ConfigurationComposedTypeName);
            var isBatchRecCopyToDimensions = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesCopyToDimensions.Name;
            var isDeviationReport = Entity?.ConfigurationTypeName == BestmixConfigurationType.DeviationReport.Name && Entity?.DomainTypeName == BestmixDomainType.Recipe.Name;
            var isAssignLabelSelection = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections.Name;
            var isCompareRecipes = Entity?.ConfigurationTypeName == BestmixConfigurationType.CompareRecipe.Name;
            var isProductMaster = Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductMastersDetail.Name;

            // Selections needs both the function permission and at least one of the two visibility
            // properties. It does not use any of the flags computed above.
            SelectionsSectionVisible = Permissions.HasFunctionPermission(BestmixFunctionPermission.Configuration_TabSelections) &&
                                       (IsFormSelectionsVisible || AreFeedingLivestockGridsVisible);

            // Settings needs the function permission plus at least one matching flag. A
            // configuration kind that sets none of these flags leaves the tab hidden, and its
            // settings view model is never initialized.
            SettingsSectionVisible = Permissions.HasFunctionPermission(BestmixFunctionPermission.Configuration_TabSettings) &&
                                     (isReport || isBatchRecIng || isPostProRec || isPostProMulProRec || isImportExport || isExport || isOneRecRecFieldSelect || isList ||
                                         isBatchIng || isBatchCus || isBatchLot || isBatchSam || isBatchAnaly || isBatchProdOrd || isBatchPSub || isBatchPRef || isBatchPRecUpdate || isBatchIUpdatePT
                                     || isTwoRecLabFieldSelect || isLivestockFeed || isApprove || isPriceCalculation || isMatEval || isBatchRecRationEq || isBatchRecCopyToDimensions || isDeviationReport || isAssignLabelSelection || isCompareRecipes || isProductMaster);

            if (SettingsSectionVisible)
            {
                // Reached only when the tab is visible, so a hidden tab never loads its settings.
                await ConfigurationSettingsViewModel.OnInitialized();
            }
        }

        private async Task InitializeReferencesTab()
        {
            // Entity.DomainTypeName has no ?., but a null Entity makes both type comparisons
            // false. The && then short-circuits, so it is never evaluated. For example, Entity
            // null gives false || false, which is false, and the dereference is skipped.
            var isImportExportWithDomainTypeName =  (Entity?.ConfigurationTypeName == BestmixConfigurationType.Import.Name ||
                                                     Entity?.ConfigurationTypeName == BestmixConfigurationType.Export.Name) && Entity.DomainTypeName != null;

            // Export translations are kept out of References. Items shows exactly when
            // IsExportTranslation is true, so for a given IsExportTranslation value the two tabs
            // cannot both be visible.
            var isImportExportWithDomainTypeNameAndNotExportTranslation = isImportExportWithDomainTypeName && !IsExportTranslation;
            ReferencesSectionVisible = isImportExportWithDomainTypeNameAndNotExportTranslation;

            if (ReferencesSectionVisible)
            {
                await ConfigurationCrossReferenceTableViewModel.OnInitialized();
            }
        }

        private async Task InitializeItemTab()
        {
            // Visibility depends only on IsExportTranslation; the configuration or domain type is
            // not checked here.
            ItemsSectionVisible = IsExportTranslation;

            if (ItemsSectionVisible)
            {
                // The translation items view model is initialized only when the Items tab is
                // shown.
                await ConfigurationTranslationItemViewModel.OnInitialized();
            }
        }

        #endregion
    }
}
