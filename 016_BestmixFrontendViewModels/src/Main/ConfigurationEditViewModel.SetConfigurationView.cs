/*
 * Builds the selection area of the configuration editor from the entity's composed type, domain
 * types and grid visibility flags. One branch picks the buttons and grid for the main collection.
 * Collections 2 to 5, the custom grid, the item selection grid and the feeding livestock grids are
 * then each built only when their flag allows. Every step writes to view-model properties that the
 * view binds to. The selected selections tab is set last, after all the grids exist.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Microsoft.Extensions.Logging;

namespace Bestmix.Frontend.ViewModels.Main;

/// <summary>
/// ViewModel for editing Configuration entities with custom grid management
/// </summary>
public sealed partial class ConfigurationEditViewModel : EditViewModelBase<Configuration>, IHasTabIndexValidation
{
    /// <summary>
    /// Runs the steps in a fixed order: optional main selection form, main buttons and grid, then
    /// collections 2 to 5, custom grid, item selection grid, feeding livestock grids, token
    /// overwrite and tab index. Later steps read Entity without a null check, so callers need it
    /// set.
    /// </summary>
    private async Task SetConfigurationView()
    {
        // The main selection-or-query form is built only when three things hold: the main grid is
        // visible, the main domain type supports that choice, and the type is not
        // MaterialEvaluationRations, which gets its own grid below.
        if (MainGridContextVisible
            && BestmixConfigurationComposedType.CanUseSelectionOrQueryDefinitionSelect(Entity?.DomainTypeName)
            && Entity?.ConfigurationComposedTypeName != BestmixConfigurationComposedType.MaterialEvaluationRations.Name)
        {
            // Passes a getter expression and a setter for SelectViaOptionMainName. It also passes
            // the selection and query definition type names for the main domain type, and two
            // predicates that report which option is active. ConfigurationObjectIndex.Main marks
            // this form as the one for the main collection.
            MainItemSelectionFormContext = await CreateItemSelectionFormContext(new CreateItemSelectionFormArg(Entity.DomainType, x => x.Settings.SelectViaOptionMainName,
                optionName => Entity.Settings.SelectViaOptionMainName = optionName, BestmixSelectionType.GetForDomainType(Entity.DomainTypeName).Name,
                BestmixQueryDefinitionType.GetForDomainType(Entity.DomainTypeName).Name, () => IsSelectViaOptionMainSelection, () => IsSelectViaOptionMainQueryDefinition, ConfigurationObjectIndex.Main));
        }

        // The first matching composed type name decides the main buttons and grid. Any type not
        // listed falls through to the default grid at the end of the chain.
        if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportProducts.Name)
        {
            // Fills the placeholder label with the supported tokens, each on its own tab-indented
            // line.
            var properties = BestmixToken.UiLabel_DynamicPlaceholders.WithParams("\n\t%Date%\n\t%Time%\n\t%Code%\n\t%Description%\n\t%CustomerCode%\n\t%SiteCode%\n\t%Version%\n\t%Name%\n\t%WindowsUser%\n\t%LanguageCode%");
            // Two newlines between the texts leave a blank line between the post-processing note
            // and the placeholder list.
            var tooltip = string.Join(Environment.NewLine + Environment.NewLine, (string)BestmixToken.UiLabel_FilePathsAndFormatsOnlyAppliedInPostProcessing, (string)properties).AsToken();
            // The dialog command shows the tooltip text. It is handed to the menu buttons so the
            // information icon appears beside the add buttons.
            var questionIcon = FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Configuration, BestmixToken.Field_FilePathInformation, tooltip, this);
            // These buttons add to ReportDefinitionFilePathCollection in Settings, not to the main
            // object collection.
            MainSelectionButtons =
                CreateMenuButtons(Entity.Settings
                    .ReportDefinitionFilePathCollection.DomainType, ApiFunction.AddIdsToReportDefinitionFilePathObjectCollection, questionIcon);
            MainGridContext = CreateReportDefinitionFilePathGridContext();
            // The user setting is attached after the grid is created, under its own key, so this
            // grid's layout is stored apart from the other grids.
            MainGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Configuration_ReportDefinitionFilePathGrid);
        }
        else if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.MaterialEvaluationRations.Name)
        {
            // Reads the decimals as JSON. When no value is stored the null propagates and 4 is
            // used, so a user who never changed the setting sees four decimals.
            var decimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
            MainSelectionButtons = CreateMenuButtonsForMaterialEvaluation();
            var workingDataSet = new WorkingDataSet(SharedBusinessServices.Context);
            // CompositionUnit is only read when a unit system exists. Without one the unit text is
            // empty.
            var compositionUnit = workingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription ?? string.Empty;
            // The translated constraint types include the composition unit. They are stored once
            // and the same list is assigned to every ingredient row below.
            TranslatedMaterialEvaluationConstraintTypes = FormulaTranslatedEnumHelper.TranslateFormulaMaterialConstraintEnumsForConfiguration(compositionUnit);
            // Nothing happens when Settings or the ingredient collection is null.
            Entity?.Settings?.MaterialEvaluationIngredientCollection?.ForEach(x => { x.TranslatedMaterialTypes = TranslatedMaterialEvaluationConstraintTypes; });
            MainGridContext = CreateMaterialEvaluationGridContext(decimals);
        }
        else if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsUpdatePremixIngredients.Name)
        {
            // Asks the server for the ids of ingredients that have product sources. The JSON
            // result is parsed to an int sequence and passed to the update-premix buttons.
            var result = await ExecuteFunction(ApiFunction.GetIngredientIdsThatHaveProductSources, new Ingredient());
            var ingredientIds = result.Result.Json.FromJson<IEnumerable<int>>();
            MainSelectionButtons = CreateMenuButtonsForUpdatePremixIngredients(ingredientIds);
            // The grid reads MainDomainObjectCollection lazily through the lambda. Removing rows
            // calls RemoveIdsFromMainObjectCollection, and the last argument is the negated
            // show-blocked flag for the main grid.
            MainGridContext = await CreateGridContext(() => MainDomainObjectCollection.ListObjects, MainDomainObjectCollection.DomainType, ApiFunction.RemoveIdsFromMainObjectCollection, true, false, !ShouldShowBlockedEntitiesForMainGridCtx);
        }
        else if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsParameterValues.Name || Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingProductsDetail.Name || Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections.Name)
        {
            MainSelectionButtons = CreateMenuButtons(Entity?.DomainType, ApiFunction.AddIdsToMainObjectCollection);
            // These three batch-processing types show an overview grid in place of the default
            // list grid.
            MainGridContext = await CreateOverviewGridContext();
        }
        else if (Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.LotAnalysis.Name || Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingLotsAnalysis.Name || Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingLotsDetail.Name)
        {
            MainSelectionButtons = CreateMenuButtons(Entity?.DomainType, ApiFunction.AddIdsToMainObjectCollection);
            // Collects the distinct product ids that cached lots link to through
            // LinkedMaterialTypeName equal to Product.
            var productIdsWithLot = SharedBusinessServices.ListObjectCache.Get<ListLot>().Where(x => x.LinkedMaterialTypeName == BestmixDomainType.Product.Name).Select(x => x.LinkedMaterialId).ToHashSet();
            // The return value is discarded, so this call runs only for its side effects before
            // the grid is built.
            ApiClient.ListObjectCache.Get<ListProduct>(productIdsWithLot);
            MainGridContext = await CreateGridContext(() => MainDomainObjectCollection.ListObjects, MainDomainObjectCollection.DomainType, ApiFunction.RemoveIdsFromMainObjectCollection, true, false, !ShouldShowBlockedEntitiesForMainGridCtx);
        }
        else
        {
            MainSelectionButtons = CreateMenuButtons(Entity?.DomainType, ApiFunction.AddIdsToMainObjectCollection);
            MainGridContext = await CreateGridContext(() => MainDomainObjectCollection.ListObjects, MainDomainObjectCollection.DomainType, ApiFunction.RemoveIdsFromMainObjectCollection, true, false, !ShouldShowBlockedEntitiesForMainGridCtx);
        }

        // Every composed type except ItemReportProductionOrders gets buttons for collection 2,
        // whether or not grid 2 is visible.
        if (Entity.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ItemReportProductionOrders.Name)
        {
            SelectionButtons2 = CreateMenuButtons(Entity?.DomainType2, ApiFunction.AddIdsToObjectCollection2);
        }

        if (GridVisible2)
        {
            // Grid 2 gets its own selection-or-query form only when DomainType2 supports that
            // choice. The grid itself is built either way.
            if (BestmixConfigurationComposedType.CanUseSelectionOrQueryDefinitionSelect(Entity?.DomainType2Name))
            {
                Item2SelectionFormContext = await CreateItemSelectionFormContext(new CreateItemSelectionFormArg(Entity.DomainType2, x => x.Settings.SelectViaOption2Name,
                    optionName => Entity.Settings.SelectViaOption2Name = optionName, BestmixSelectionType.GetForDomainType(Entity.DomainType2Name).Name,
                    BestmixQueryDefinitionType.GetForDomainType(Entity.DomainType2Name).Name, () => IsSelectViaOption2Selection, () => IsSelectViaOption2QueryDefinition, ConfigurationObjectIndex.Index2));
            }

            GridContext2 = await CreateGridContext(() => DomainObjectCollection2.ListObjects, DomainObjectCollection2.DomainType, ApiFunction.RemoveIdsFromObjectCollection2, true, false, !ShouldShowBlockedEntitiesForSecondGridCtx);
        }
        else if (Entity?.Selections?.ObjectCollection2 is not null && Entity?.ConfigurationComposedType != BestmixConfigurationComposedType.ListReportRecipeMaterialConsumption)
        {
            Entity.Selections.ObjectCollection2.EntityIds.Clear();
        }

        // ExportIngredients builds grids 3 and 4 even when their visibility flags are false.
        if (GridVisible3 || Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
        {
            if (BestmixConfigurationComposedType.CanUseSelectionOrQueryDefinitionSelect(Entity?.DomainType3Name))
            {
                Item3SelectionFormContext = await CreateItemSelectionFormContext(new CreateItemSelectionFormArg(Entity.DomainType3, x => x.Settings.SelectViaOption3Name,
                                                                                    optionName => Entity.Settings.SelectViaOption3Name = optionName, BestmixSelectionType.GetForDomainType(Entity.DomainType3Name).Name,
                    BestmixQueryDefinitionType.GetForDomainType(Entity.DomainType3Name).Name, () => IsSelectViaOption3Selection, () => IsSelectViaOption3QueryDefinition, ConfigurationObjectIndex.Index3));
            }

            SelectionButtons3 = CreateMenuButtons(Entity?.DomainType3, ApiFunction.AddIdsToObjectCollection3);
            // The last argument is ShouldHideBlockedEntitiesForThirdGridCtx as it stands, while
            // grids 2 and 4 pass a negated show flag.
            GridContext3 = await CreateGridContext(() => DomainObjectCollection3.ListObjects, DomainObjectCollection3.DomainType, ApiFunction.RemoveIdsFromObjectCollection3, true, false, ShouldHideBlockedEntitiesForThirdGridCtx);
        }

        if (GridVisible4 || Entity?.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
        {
            if (BestmixConfigurationComposedType.CanUseSelectionOrQueryDefinitionSelect(Entity?.DomainType4Name))
            {
                Item4SelectionFormContext = await CreateItemSelectionFormContext(new CreateItemSelectionFormArg(Entity.DomainType4, x => x.Settings.SelectViaOption4Name,
                                                                                    optionName => Entity.Settings.SelectViaOption4Name = optionName, BestmixSelectionType.GetForDomainType(Entity.DomainType4Name).Name,
                    BestmixQueryDefinitionType.GetForDomainType(Entity.DomainType4Name).Name, () => IsSelectViaOption4Selection, () => IsSelectViaOption4QueryDefinition, ConfigurationObjectIndex.Index4));
            }

            SelectionButtons4 = CreateMenuButtons(Entity?.DomainType4, ApiFunction.AddIdsToObjectCollection4);
            GridContext4 = await CreateGridContext(() => DomainObjectCollection4.ListObjects, DomainObjectCollection4.DomainType, ApiFunction.RemoveIdsFromObjectCollection4, true, false, !ShouldShowBlockedEntitiesForFourthGridCtx);
        }

        if (GridVisible5)
        {
            if (BestmixConfigurationComposedType.CanUseSelectionOrQueryDefinitionSelect(Entity?.DomainType5Name))
            {
                Item5SelectionFormContext = await CreateItemSelectionFormContext(new CreateItemSelectionFormArg(Entity.DomainType5, x => x.Settings.SelectViaOption5Name,
                                                                                    optionName => Entity.Settings.SelectViaOption5Name = optionName, BestmixSelectionType.GetForDomainType(Entity.DomainType5Name).Name,
                    BestmixQueryDefinitionType.GetForDomainType(Entity.DomainType5Name).Name, () => IsSelectViaOption5Selection, () => IsSelectViaOption5QueryDefinition, ConfigurationObjectIndex.Index5));
            }

            SelectionButtons5 = CreateMenuButtons(Entity?.DomainType5, ApiFunction.AddIdsToObjectCollection5);
            // Grid 5 always passes true as the last argument, with no user flag involved.
            GridContext5 = await CreateGridContext(() => DomainObjectCollection5.ListObjects, DomainObjectCollection5.DomainType, ApiFunction.RemoveIdsFromObjectCollection5, true, false, true);
        }

        if (CustomGridVisible)
        {
            // SecurityRoleFunctional gets a dedicated grid context. Every other custom type uses
            // the generic custom grid.
            if (Entity.CustomTypeName == BestmixConfigurationCustomType.SecurityRoleFunctional.Name)
            {
                CustomGridContext = CreateSecurityRoleFunctionalGridContext();
            }
            else
            {
                CustomGridContext = CreateCustomGridContext();
            }
        }

        if (ItemSelectionGridVisible)
        {
            // The option to update existing sub-recipes is enabled only when sub-recipes are not
            // copied to the new version. For example, CopySubRecipesToNewVersion true disables it.
            IsUpdateExistingSubRecipesEnabled = !Entity.Settings.CopySubRecipesToNewVersion;
            // The helper receives both the entity and this view model. Its form context is awaited
            // before the item selection grid is created.
            CopyToSitesTypeFormContext = await new BatchProcessingCopyToSitesViewModelHelper(Entity, this).CreateCopyToSitesTypeFormContext();
            ItemSelectionGrid = await CreateSelectionItemsGridContext();
        }

        if (AreFeedingLivestockGridsVisible)
        {
            // Nutrients and parameters each get their own buttons, grid and user-setting key. The
            // buttons add to the matching collection in Entity.Selections.
            FeedingLivestockSelectionButtons1 = CreateMenuButtons(Entity.Selections.FeedingLivestockNutrientsCollection.DomainType, ApiFunction.AddIdsToFeedingLivestockNutrientObjectCollection);
            FeedingLivestockGridContext1 = CreateFeedingLivestockNutrientGridContext(Entity.Selections.FeedingLivestockNutrientsCollection.DomainType);
            FeedingLivestockGridContext1.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Configuration_FeedingLivestock_NutrientsGrid);

            FeedingLivestockSelectionButtons2 = CreateMenuButtons(Entity.Selections.FeedingLivestockParametersCollection.DomainType, ApiFunction.AddIdsToFeedingLivestockParameterObjectCollection);
            FeedingLivestockGridContext2 = CreateFeedingLivestockParametersGridContext(Entity.Selections.FeedingLivestockParametersCollection.DomainType);
            FeedingLivestockGridContext2.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Configuration_FeedingLivestock_ParametersGrid);
        }

        // Runs after all grid contexts exist.
        SetTranslateTokenOverwrite();
        // Tab 5 is chosen when the feeding livestock grids show. Otherwise tab 1 is chosen when
        // the main grid is hidden, else tab 0. For example, feeding livestock hidden and main grid
        // hidden gives 1.
        SelectionsSelectedTabIndex = AreFeedingLivestockGridsVisible ? 5 : !MainGridContextVisible ? 1 : 0;
    }
}
