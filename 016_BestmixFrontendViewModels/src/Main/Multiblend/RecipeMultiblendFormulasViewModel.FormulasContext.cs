/*
 * Builds the grid context for a multiblend recipe's formulas list. Permissions and application
 * settings are read once at the start. The columns added then depend on those settings, on whether
 * the entity is a batch project, and on the swing and product flags. Edit callbacks for use,
 * sequence, forecast, optimization type and composition state go to handlers of the enclosing
 * class. Menu, selection, double-click, filter, items, user settings and empty state are attached
 * last, before the context is returned.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendFormulasViewModel : EditViewModelPartBase<RecipeMultiblend>
{
    public event EventHandler<MainFormulaValueChangedEventArgs> MainFormulaValueEdited;

    /// <summary>
    /// Each call returns a new context, so the handlers added to RowDoubleClicked and
    /// SelectedItemChanged belong to that instance only.
    /// </summary>
    private NorrorelGridContext<RecipeMultiblendRecipeOverviewRow> CreateFormulasContext()
    {
        // The null-forgiving operator is applied only here, and the later Permissions calls rely
        // on it.
        var hasPermissionToSetCompositionStateOperational = Permissions!.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_SetCompositionState);

        // Each change-to permission counts as granted if the user holds either the single-level or
        // the multilevel variant; these three flags limit the composition states the lookup column
        // offers.
        var hasPermissionToChangeToOptimizable = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableRecipe) ||
                                                 Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToOptimizableMultilevelRecipe);
        var hasPermissionToChangeToManual = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualRecipe) ||
                                            Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToManualMultilevelRecipe);
        var hasPermissionToChangeToFixed = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedRecipe) ||
                                           Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ChangeToFixedMultilevelRecipe);

        var ctx = new NorrorelGridContext<RecipeMultiblendRecipeOverviewRow>();

        // The flags UseRecipeVersions, UseRecipeStatuses and UseArticles on this object decide
        // whether the optional version, status and article columns are added.
        var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        // The true argument makes the check box editable, and OnUseFormulaChanged receives each
        // toggle.
        ctx.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true, OnUseFormulaChanged);

        // The text shows Status, while the decorator is driven by OptimizationStatus, a separate
        // property.
        ctx.AddFieldText(BestmixToken.Field_OptimizationStatus, x => x.Status).WithDecorator<RecipeMultiblendRecipeOverviewRow>(FormulaMultiblendFormulaStatusDecorator, x => x.OptimizationStatus);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code).WithDecorator<RecipeMultiblendRecipeOverviewRow>(FormulaMultiblendFormulaCodeDecorator, x => x.CompositionState);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        // The column is added but starts hidden.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);

        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
        ctx.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.AnimalType);

        if (applicationSettings.UseRecipeVersions)
        {
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);
        }

        if (applicationSettings.UseRecipeStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
        }

        // Batch projects get only the single-blend price; others also get the multiblend price and
        // the multi-minus-single difference, all rounded to _priceValuesDecimals.
        if (Entity.IsBatchProject == false)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_MultiblendPrice, x => x.PriceMultiblend, numberOfDecimals: _priceValuesDecimals);
        }

        ctx.AddFieldNumeric(BestmixToken.Field_SingleblendPrice, x => x.PriceSingleBlend, numberOfDecimals: _priceValuesDecimals);

        if (Entity.IsBatchProject == false)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_MultiMinusSingleblendPrice, x => x.PriceMultiMinusSingle, numberOfDecimals: _priceValuesDecimals);
        }

        // Sequence is editable through OnSequenceChanged and sorts with a custom handler.
        ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Sequence, x => x.DisplaySequence, true, OnSequenceChanged).WithCustomSortHandler(new BestmixCustomSortBySequenceHandler());
        ctx.AddFieldNumeric(BestmixToken.Field_Evaporation, x => x.Evaporation, numberOfDecimals: 2);
        // Forecast is editable unless the row's IsForecastReadonly is true; edits go to
        // OnForecastEdited, and ForecastReplace supplies the column's replacement values.
        ctx.AddFieldNumeric(BestmixToken.Field_Forecast, x => x.Forecast, true, _forecastValueDecimals, OnForecastEdited)
            .WithDynamicIsReadonly<RecipeMultiblendRecipeOverviewRow>(x => x.IsForecastReadonly)
            .WithColumnReplaceValues(ForecastReplace);

        // multi and single productions
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.OptimizationType, BestmixMultiblendOptimizationType.GetForProjectType(Entity.ProjectTypeName), OptimizationTypeChanged)
            .WithDynamicIsReadonly<RecipeMultiblendRecipeOverviewRow>(x => x.InheritedOptimizationType)
            .WithDecorator<RecipeMultiblendRecipeOverviewRow>(FormulaMultiblendOptimizationTypeManualDecorator, x => x.UserSetOptimizationType)
            .WithColumnReplaceValues(OptimizationTypeReplace);

        // The offered states come from the three change-to flags, while the SetCompositionState
        // permission decides whether the column can be edited at all.
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_RecipeComposition, x => x.CompositionState, BestmixFormulaCompositionState.GetAllMainWithPermissions(hasPermissionToChangeToOptimizable, hasPermissionToChangeToManual, hasPermissionToChangeToFixed), CompositionStateChanged)
            .WithIsEditable(hasPermissionToSetCompositionStateOperational)
            .WithColumnReplaceValues(CompositionStateReplace);

        // The swing column needs both _swingEnabled and a project template whose
        // ApplySwingConstraintsSettingName resolves to applying swing constraints.
        if (_swingEnabled && BestmixApplySwingConstraintsSetting.ApplySwingConstraints(_viewModelHelper.ProjectTemplate.ApplySwingConstraintsSettingName))
        {
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_Swing, x => x.ApplySwingConstraints);
        }

        // Product comparison needs both the UseProducts feature and
        // _showCompareWithProductionColumns; batch projects compare the single-blend price with
        // the product, others the multiblend price.
        if (Permissions.HasFeature(BestmixFeature.UseProducts) && _showCompareWithProductionColumns)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_ProductPrice, x => x.PriceProduct, numberOfDecimals: _priceValuesDecimals);

            if (Entity.IsBatchProject)
            {
                ctx.AddFieldNumeric(BestmixToken.Field_SingleMinusProductPrice, x => x.PriceSingleMinusProduct, numberOfDecimals: _priceValuesDecimals);
            }
            else
            {
                ctx.AddFieldNumeric(BestmixToken.Field_MultiMinusProductPrice, x => x.PriceMultiMinusProduct, numberOfDecimals: _priceValuesDecimals);
            }

            ctx.AddFieldDate(BestmixToken.Field_ProductCreatedOn, x => x.ProductCreatedOn);
        }

        // Article code and description are added hidden when articles are enabled.
        if (applicationSettings.UseArticles)
        {
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ArticleCode, x => x.ArticleCode).WithIsVisible(false);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, x => x.ArticleDescription).WithIsVisible(false);
        }

        // All three buttons require HasAccessRead. Remove also binds the Delete key, Edit is
        // enabled only when CanEditMainFormula allows the selected row, and Reset type needs both
        // HasMinimumForecast and CanResetType for the selection. The lambdas capture ctx, so they
        // read SelectedItems or SelectedItem when the command runs.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_RemoveEntities.WithParamsToLower(NorrorelDomainType.GetByType<ListRecipe>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ => { await Remove(ctx.SelectedItems); }, null, Key.Delete), hasAccess: () => HasAccessRead) { AutomationTokenParams = [NorrorelDomainType.GetByType<ListRecipe>().TranslateToken] },
            new NorrorelMenuButton(BestmixToken.Button_Edit_WithParams.WithParams(Entity.ForFormulaType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), NorrorelImage.Edit, CommandBuilder.CreateAsync(async () => await EditMainFormula(ctx.SelectedItem), () => _viewModelHelper.CanEditMainFormula(ctx.SelectedItem)), hasAccess: () => HasAccessRead) { AutomationTokenParams = [Entity.ForFormulaType.TranslateToken] },
            new NorrorelMenuButton(BestmixToken.Button_ResetType, NorrorelImage.ResetData, CommandBuilder.CreateAsync(async () => await ResetType(ctx.SelectedItems), () => Entity?.HasMinimumForecast == true && CanResetType(ctx.SelectedItems)), hasAccess: () => HasAccessRead) { AutomationTokenParams = [NorrorelDomainType.GetByType<ListRecipe>().TranslateToken] }
        };

        // Filter and items are given as delegates, so the grid gets whatever
        // RecipeMultiblendRecipeFilter and Formulas hold each time it invokes them.
        ctx.DynamicFixedFilter = () => RecipeMultiblendRecipeFilter;
        ctx.DynamicItems = () => Formulas;

        // Selection changes go to SelectedFormulaChanged, and a double-click opens the row through
        // the same EditMainFormula used by the menu.
        ctx.SelectedItemChanged = SelectedFormulaChanged;
        ctx.RowDoubleClicked += EditMainFormula;

        // Turns on the grid's auto-filter row for this context.
        ctx.ShowAutoFilterRow = true;

        // Column layout settings are stored under a user template key derived from
        // FormulasGridSettingKey, so they can differ per template.
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(FormulasGridSettingKey));

        // Only the empty and no-result states are configured; EmptyGridStateCallback picks between
        // them, and the message asks the user to select a dimension in the button bar.
        ctx.EmptyStatesManager = NorrorelGridControlEmptyStatesManager.WithOnlyEmptyAndNoResultState(
            EmptyGridStateCallback,
            EEmptyStatesViewSize.Medium,
            NorrorelTranslateToken.SelectDimensionInButtonBar);

        // The caller receives the fully configured context; nothing else in this method keeps a
        // reference to it.
        return ctx;
    }
}
