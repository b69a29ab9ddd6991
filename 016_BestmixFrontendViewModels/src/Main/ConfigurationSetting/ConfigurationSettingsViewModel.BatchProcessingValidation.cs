/*
 * Handles the batch-processing part of a configuration's settings. Each "do change" checkbox
 * handler is paired with a value handler, so the flag and its value stay consistent, and both mark
 * the view model dirty. A validation method collects translate tokens for an unselected equation,
 * a master configuration with no action selected, or a production date that is too early. Builder
 * methods load lookup data through ApiClient, create form and grid contexts and publish them to
 * view model properties. Those contexts read Entity.Settings directly, and a selection handler
 * keeps the post-processing actions consistent with the SaveProduct action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Handles the valid-from checkbox. Unticking it clears the stored date, so no date remains
    /// while the flag is off. Ticking it keeps any date already present. Either way the
    /// configuration is marked dirty.
    /// </summary>
    private Task OnDoChangeValidFromEdited(bool value)
    {
        if (!value)
        {
            Entity.Settings.ValidFromDateLocal = null;
        }

        // force configuration as dirty
        IsDirty = true;

        // finish
        return Task.CompletedTask;
    }

    /// <summary>
    /// Works the other way round to OnDoChangeValidFromEdited: entering a date switches the flag
    /// on, so the user does not have to tick it separately. Clearing the date to null leaves the
    /// flag as it was.
    /// </summary>
    private Task OnValidFromEdited(DateTime? validFrom)
    {
        if (validFrom != null)
        {
            Entity.Settings.DoChangeValidFrom = true;
        }

        // force configuration as dirty
        IsDirty = true;

        // finish
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same rule as the valid-from checkbox: unticking clears ValidTillDateLocal, and ticking keeps
    /// whatever date is already set.
    /// </summary>
    private Task OnDoChangeValidTillEdited(bool value)
    {
        if (!value)
        {
            Entity.Settings.ValidTillDateLocal = null;
        }

        // force configuration as dirty
        IsDirty = true;

        // finish
        return Task.CompletedTask;
    }

    /// <summary>
    /// Entering a valid-till date turns DoChangeValidTill on. A null date leaves the flag
    /// untouched.
    /// </summary>
    private Task OnValidTillEdited(DateTime? validTill)
    {
        if (validTill != null)
        {
            Entity.Settings.DoChangeValidTill = true;
        }

        // force configuration as dirty
        IsDirty = true;

        // finish
        return Task.CompletedTask;
    }

    /// <summary>
    /// Unticking clears the status through SetSettingsForeignKey with the property name
    /// "ChangeStatusId". That call is awaited before IsDirty is set. Ticking leaves the current
    /// status in place.
    /// </summary>
    private async Task OnDoChangeStatus(bool value)
    {
        if (!value)
        {
            await SetSettingsForeignKey(null, "ChangeStatusId");
        }

        // force configuration as dirty
        IsDirty = true;
    }

    /// <summary>
    /// Unticking resets the tri-state value to null, meaning no override, and writes the flag false
    /// explicitly. Ticking keeps the existing value.
    /// </summary>
    private Task OnDoChangeUseHistoricalRecalculatedPrice(bool value)
    {
        if (!value)
        {
            // set to default
            Entity.Settings.UseHistoricalRecalculatedPrice = null;
            Entity.Settings.DoChangeUseHistoricalRecalculatedPrice = false;
        }

        // force configuration as dirty
        IsDirty = true;

        // finish
        return Task.CompletedTask;
    }

    /// <summary>
    /// Mirrors the price handler for the historical recalculated analysis setting: unticking resets
    /// the value to null and the flag to false.
    /// </summary>
    private Task OnDoChangeUseHistoricalRecalculatedAnalysis(bool value)
    {
        if (!value)
        {
            // set to default
            Entity.Settings.UseHistoricalRecalculatedAnalysis = null;
            Entity.Settings.DoChangeUseHistoricalRecalculatedAnalysis = false;
        }

        // force configuration as dirty
        IsDirty = true;

        // finish
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds a list of translate tokens, and an empty list means the settings pass. The equation
    /// check, the at-least-one-action check and the date check run independently, so several errors
    /// can be returned together.
    /// </summary>
    private IEnumerable<NorrorelTranslateToken> GetBatchProcessingValidationErrors()
    {
        var errors = new List<NorrorelTranslateToken>();

        // Configurations of the recipe/ration equation composed type must name a permitted
        // evaluation equation. The helper returns null when they do.
        if (BestmixConfigurationComposedType.IsBatchProcessingRecipesRationsEquation(Entity?.ConfigurationComposedTypeName))
        {
            var errorBatchProcessingRecipesRation = GetValidationErrorForRecipeRationEquations(Entity);
            if (errorBatchProcessingRecipesRation != null)
            {
                errors.Add(errorBatchProcessingRecipesRation);
            }
        }

        // The at-least-one-action rule applies only when the domain type is one of the listed
        // master types. The nested checks below then narrow it further: DomainType2Name must be
        // empty, the composed type must not be an equation type, and it must not be the
        // assign-label-selections type.
        if ((Entity?.DomainTypeName == BestmixDomainType.Recipe.Name)
            || (Entity?.DomainTypeName == BestmixDomainType.Ration.Name)
            || (Entity?.DomainTypeName == BestmixDomainType.Ingredient.Name)
            || (Entity?.DomainTypeName == BestmixDomainType.Customer.Name)
            || (Entity?.DomainTypeName == BestmixDomainType.Lot.Name)
            || (Entity?.DomainTypeName == BestmixDomainType.Sample.Name)
            || (Entity?.DomainTypeName == BestmixDomainType.ProductionOrder.Name)
            || (Entity?.DomainTypeName == BestmixDomainType.ProductionOrder.Name)
            || (Entity?.DomainTypeName == BestmixDomainType.ProductMaster.Name))
        {
            // check type of the equation selected, only for master comnfigs
            if (string.IsNullOrEmpty(Entity?.DomainType2Name))
            {
                if (!BestmixConfigurationComposedType.IsBatchProcessingRecipesRationsEquation(Entity?.ConfigurationComposedTypeName))
                {
                    if (Entity.ConfigurationComposedType != BestmixConfigurationComposedType.BatchProcessingRecipesAssignLabelSelections)
                    {
                        // Each flag is coalesced to false, so a null Settings counts as no action
                        // selected and produces the error. Example: with only DoChangeMargin true,
                        // the whole conjunction is false and no error is added.
                        if (!(Entity.Settings?.DoChangeAnimalType ?? false)
                            && !(Entity.Settings?.DoChangeSite ?? false)
                            && !(Entity.Settings?.DoChangeTemplate ?? false)
                            && !(Entity.Settings?.DoChangeEquation ?? false)
                            && !(Entity.Settings?.DoChangeResponsible ?? false)
                            && !(Entity.Settings?.DoChangeStatus ?? false)
                            && !(Entity.Settings?.DoChangeCustomer ?? false)
                            && !(Entity.Settings?.DoChangeAnalysisBase ?? false)
                            && !(Entity.Settings?.DoChangePriceBase ?? false)
                            && !(Entity.Settings?.DoChangeProductionDate ?? false)
                            && !(Entity.Settings?.DoChangeProductionLine ?? false)
                            && !(Entity.Settings?.DoChangeIngredientPriceList ?? false)
                            && !(Entity.Settings?.DoChangeIntakeDate ?? false)
                            && !(Entity.Settings?.DoChangeAvailableDate ?? false)
                            && !(Entity.Settings?.DoChangeShelfLifeDate ?? false)
                            && !(Entity.Settings?.DoCreateProductMasters ?? false)
                            && !(Entity.Settings?.DoChangeEvaporationMethod ?? false)
                            && !(Entity.Settings?.DoChangeTypeWhenUsedInMultiblend ?? false)
                            && !(Entity.Settings?.DoChangeBatchWeight ?? false)
                            && !(Entity.Settings?.DoChangeReferenceNutrient ?? false)
                            && !(Entity.Settings?.DoChangeProductionCost ?? false)
                            && !(Entity.Settings?.DoChangeMargin ?? false)
                            && !(Entity.Settings?.DoChangeAddedCost ?? false)
                            && !(Entity.Settings?.DoChangeBlockedRecipe ?? false)
                            && !(Entity.Settings?.DoChangeRecipeComposition ?? false)
                            && !(Entity.Settings?.DoChangeWhenUsedAsSubRecipe ?? false)
                            && !(Entity.Settings?.DoChangeDefaultVersion ?? false)
                            && !(Entity.Settings?.DoChangeActivateNewProduct ?? false)
                            && !(Entity.Settings?.DoChangeUseHistoricalRecalculatedPrice ?? false)
                            && !(Entity.Settings?.DoChangeUseHistoricalRecalculatedAnalysis ?? false)
                            && !(Entity.Settings?.DoChangePerformGHSClassification ?? false)
                            && !(Entity.Settings?.DoChangePPConfigurationMainRecipe ?? false)
                            && !(Entity.Settings?.DoChangePPConfigurationSubRecipe ?? false))
                        {
                            errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneAction);
                        }
                    }
                }
            }
        }

        // With a null ChangeProductionDate the lifted comparison is false, so an unset date never
        // raises this error. Only an actual date before 1 January 1753 does.
        if (Entity.Settings?.ChangeProductionDate < new DateTime(1753, 1, 1))
        {
            errors.Add(BestmixToken.UILabel_BatchProcessingDateInvalid);
        }

        return errors;
    }

    /// <summary>
    /// Returns the need-to-select-equation token in two cases: when no equation id is set, and when
    /// the selected equation is not permitted by the subscription. It returns null otherwise. The
    /// configuration's Settings must not be null.
    /// </summary>
    private NorrorelTranslateToken GetValidationErrorForRecipeRationEquations(Configuration configuration)
    {
        if (!configuration.Settings.EvaluationEquationId.HasValue || !Permissions.IsPermittedBySubscription(configuration.Settings.EvaluationEquation))
        {
            return BestmixToken.UILabel_NeedToSelectEquation;
        }

        return null;
    }

    /// <summary>
    /// Builds a fresh general-settings form for equation-based batch processing and replaces
    /// GeneralSettingsFormContext with it. Without the UseEquations feature, the published form has
    /// no equation field.
    /// </summary>
    private async Task CreateBatchProcessingFormulaEquationsContext(string equationTypeName)
    {
        var generalSettingsFormContext = new NorrorelFormContext<Configuration>(this);

        // pick field
        if (Permissions.HasFeature(BestmixFeature.UseEquations))
        {
            // The API request fetches only equations of the requested type that the user may read.
            var apiFilterEquationsToBin = new ApiFilter { { "EquationTypeName", equationTypeName }, { "HasReadPermission", "True" } };
            var equationsToBin = await ApiClient.GetListObjects<ListEquation>(apiFilterEquationsToBin);

            // The lookup's default filter restricts on the same equation type as the loaded list.
            var defaultBinFilter = new NorrorelFilter<ListEquation>(x => x.EquationTypeName, equationTypeName);

            // Selecting an equation also writes its id through SetSettingsForeignKey, so the
            // navigation property and the foreign key stay in step.
            generalSettingsFormContext
                .AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Equation, x => x.Settings.EvaluationEquation,
                    equationsToBin, defaultBinFilter, null,
                    additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "EvaluationEquationId"));
        }

        // The entity is attached after all fields are added, and only then is the context
        // published to the view.
        generalSettingsFormContext.Entity = Entity;
        GeneralSettingsFormContext = generalSettingsFormContext;
    }

    /// <summary>
    /// Builds the copy-to-dimension form and publishes it together with a tree grid of selectable
    /// dimension items: a dimension lookup, a sub-recipe checkbox and the tree. Both contexts are
    /// assigned to view model properties at the end.
    /// </summary>
    private async Task CreateBatchProcessingRecipesCopyToDimensionsContext()
    {
        var generalSettingsFormContext = new NorrorelFormContext<Configuration>(this);

        var apiFilterDimensionsToBin = new ApiFilter { { "HasReadPermission", "True" } };
        // Loads every dimension the user has read permission on. Unlike the equation lookup, no
        // default filter is applied.
        var dimensionsToBin = await ApiClient.GetListObjects<ListDimension>(apiFilterDimensionsToBin);

        // The information dialog shows a different image depending on whether the view was opened
        // from the wizard.
        var information = IsOpenedFromWizard ? BestmixImage.CopyToDimension : BestmixImage.Configuration;

        // The watermark shows the no-dimension label while nothing is selected.
        generalSettingsFormContext
            .AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DimensionToCopyFrom, x => x.Settings.DimensionToCopyFrom,
                dimensionsToBin, null, null,
                additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, "DimensionToCopyFromId"))
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                information,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_DimensionToCopyFrom),
                BestmixToken.Tooltip_DimensionToCopyFrom,
                this))
            .WatermarkToken = BestmixToken.UiLabel_NoDimension;


        generalSettingsFormContext
            .AddFieldCheckBox(BestmixToken.Field_CopyValuesOfSubRecipes, x => x.Settings.CopyValuesOfSubRecipes);

        var selectiveCopyHelper = new SelectiveDimensionCopyHelper(this);
        // Only a new configuration gets a rebuilt, fully selected item hierarchy. An existing one
        // keeps its saved selections, so reopening it does not reset the user's choices.
        if (Entity.IsNew)
        {
            SetDimensionSelectionItems();
        }

        // Items are ordered by DisplaySequence before the helper turns them into the tree view
        // context.
        var copyDimensionSettingsGridContext = selectiveCopyHelper.CreateTreeViewContext(Entity.Selections.DimensionSelectionItems
            .OrderBy(x => x.DisplaySequence));

        CopyDimensionSettingsGridContext = copyDimensionSettingsGridContext;

        generalSettingsFormContext.Entity = Entity;
        GeneralSettingsFormContext = generalSettingsFormContext;
    }

    /// <summary>
    /// All dimension selection items must be selected initially.  But only when the entity is new.
    /// For this to work there is a field on the Norrorel Object DimensionSelectionItem called DisplaySequence.
    /// This is an indentifier to created the hierarchical view.
    /// it must be set correctly for each root, child, or grandchild list object.
    /// </summary>
    private void SetDimensionSelectionItems()
    {
        // The existing items are dropped before the newly built hierarchy replaces them.
        Entity.Selections.DimensionSelectionItems.Clear();
        // DimensionSelectionItem.CreateHierarchy supplies the root, child and grandchild items
        // whose DisplaySequence values the tree relies on.
        var list = DimensionSelectionItem.CreateHierarchy();

        // Inspired by the developerexpress example below https://js.devexpress.com/Demos/WidgetsGallery/Demo/TreeView/CheckboxesBinding/NetCore/Light/
        // In order for the checkboxes to function correctly all must be selected initially
        list.ForEach(x => { x.IsSelected = true; });

        // clear any possible selections
        Entity.Selections.DimensionSelectionItems.Clear();
        // The entity now holds exactly the freshly created items, all with IsSelected set to true.
        Entity.Selections.DimensionSelectionItems.AddRange(list);
    }

    /// <summary>
    /// Builds the post-processing general form with a single product-activation enum lookup. Null
    /// input is not allowed, and a selection is written back through SetSettingsEnum.
    /// </summary>
    private void CreateAndSetPostProcessingGeneralSettingsFormContext()
    {
        var context = new NorrorelFormContext<Configuration>();
        context.AddFieldEnumLookup(BestmixToken.Field_ActivateNewProduct,
            x => x.Settings.PostProcessingProductActivationTypeName,
            BestmixProductActivationType.GetAll(), x => SetSettingsEnum(x, "PostProcessingProductActivationTypeName"), displayWidth: DisplayWidth.Small, allowNullInput: false);
        // eigenlijk nodig omdat er geen keyfield aanwezig is -> auto veld wordt gebruikt
        context.DynamicEntity = () => Entity;
        // DynamicEntity is a delegate, so the form reads the Entity current at evaluation time
        // rather than one captured when the form was built.
        PostProcessingGeneralSettingsFormContext = context;
    }

    /// <summary>
    /// Builds the multiblend post-processing grid: a read-only field label column and an editable
    /// required checkbox column, both unsortable. Building it also makes the grid visible.
    /// </summary>
    private void CreateAndSetPostProcessingGeneralSettingsMultiblendGridContext()
    {
        var gridContext = new NorrorelGridContext<PostProcessingMultiblendProductSettings>();

        gridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.RequiredValue.DisplayValue)
            .WithIsSortable(false);

        gridContext.AddFieldCheckBox(BestmixToken.Field_Required, x => x.IsSelected, true,
            PostProcessingMultibendProductSettingsChanged, false)
            .WithIsSortable(false);

        // Rows are read from Entity.Settings each time the grid asks for them, so the settings
        // list is edited in place.
        gridContext.DynamicItems = () => Entity.Settings.PostProcessingMultiblendProductSettings;

        PostProcessingMultiblendGridSettingsContextVisible = true;
        PostProcessingMultiblendGridSettingsContext = gridContext;
    }

    /// <summary>
    /// Writes the checkbox value back to the row. A null or non-boolean cell value is stored as
    /// unselected.
    /// </summary>
    private Task PostProcessingMultibendProductSettingsChanged(RowCellValue arg)
    {
        var value = arg.CellValue as bool?;
        (arg.CurrentRow as PostProcessingMultiblendProductSettings).IsSelected = value ?? false;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds the post-processing actions grid with an editable selection checkbox and the action
    /// name. Rows come from Entity.Settings.PostProcessingActions and are filtered by
    /// PostProcessingActionsFilter, read through a delegate each time.
    /// </summary>
    private void CreateAndSetPostProcessingActionsSettingsGridContext()
    {
        var gridContext = new NorrorelGridContext<PostProcessingActionSetting>();

        gridContext.AddFieldCheckBox(BestmixToken.Field_Select, x => x.IsSelected, true,
            PostProcessingActionSelectionChanged, false)
            .WithIsSortable(false);

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Action, x => x.ActionNameProperty.DisplayValue)
        .WithIsSortable(false);

        gridContext.DynamicFixedFilter = () => PostProcessingActionsFilter;
        gridContext.DynamicItems = () => Entity.Settings.PostProcessingActions;
        PostProcessingActionsSettingsGridContext = gridContext;
    }

    /// <summary>
    /// Check save product and check save as ingredient / check save product if labels must be created / check save product when send OSP is selected
    /// </summary>
    private Task PostProcessingActionSelectionChanged(RowCellValue arg)
    {
        // SaveProduct is the prerequisite of the other actions. Ticking or unticking
        // SaveAsIngredient, GenerateLabels or SendProducts forces SaveProduct on, while
        // SaveProductPrice forces it on only when ticked.
        var value = arg.CellValue as bool?;
        var actionSetting = arg.CurrentRow as PostProcessingActionSetting;

        if (actionSetting.ActionName == PostProcessingAction.SaveAsIngredient.Name
            || actionSetting.ActionName == PostProcessingAction.GenerateLabels.Name
            || actionSetting.ActionName == PostProcessingAction.SendProducts.Name
            || (actionSetting.ActionName == PostProcessingAction.SaveProductPrice.Name && value == true))
        {
            // select depended on action settings
            Entity.Settings.PostProcessingActions.Single(x => x.ActionName == PostProcessingAction.SaveProduct.Name).IsSelected = true;
        }
        else if (actionSetting.ActionName == PostProcessingAction.SaveProduct.Name)
        {
            // Unticking SaveProduct clears the four dependent actions, and ticking it changes no
            // other row. Because Single is used, PostProcessingActions must hold exactly one entry
            // per action name, or an exception is thrown.
            if (value == false)
            {
                // deselct all other actions
                var actionSettingSaveAsIngredient = Entity.Settings.PostProcessingActions.Single(x => x.ActionName == PostProcessingAction.SaveAsIngredient.Name);
                var actionSettingGenerateLabels = Entity.Settings.PostProcessingActions.Single(x => x.ActionName == PostProcessingAction.GenerateLabels.Name);
                var actionSettingSendProduct = Entity.Settings.PostProcessingActions.Single(x => x.ActionName == PostProcessingAction.SendProducts.Name);
                var actionSettingSaveProductPrice = Entity.Settings.PostProcessingActions.Single(x => x.ActionName == PostProcessingAction.SaveProductPrice.Name);

                actionSettingSaveAsIngredient.IsSelected = false;
                actionSettingGenerateLabels.IsSelected = false;
                actionSettingSendProduct.IsSelected = false;
                actionSettingSaveProductPrice.IsSelected = false;
            }
        }

        // The handler changes only the settings objects and finishes synchronously.
        return Task.CompletedTask;
    }

}
