/*
 * Drives the edit screen for a recipe template by specialising the generic formula-template editor
 * with recipe-specific tab positions, permission-gated tab visibility, per-user grid keys and form
 * contexts. Opening an entity builds a validator from all parameters, keeps only the user settings
 * tables matching the recipe subtype, and creates the allergen and claim selection grids. The
 * general parameters form starts its list fetches together and awaits each one just before the
 * field that needs it. Many fields bind visibility or read-only state to properties of this class
 * through expression trees, so field callbacks raise change notifications for those properties to
 * refresh them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Management.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Management.FormulaTemplates;

/// <summary>
/// Closes the generic editor over RecipeTemplate, Recipe and ListRecipe; that closed base type is
/// also the type argument of the allergen and claim selection view models below.
/// </summary>
public class RecipeTemplateEditViewModel : FormulaTemplateEditViewModel<RecipeTemplate, Recipe, ListRecipe>
{
	/// <summary>
	/// Created in the constructor. Its flags (UseRecipeStatuses, UseDimensions, EnablePackaging,
	/// UsePremix, UseRecipeVersions) decide which general fields are added or shown.
	/// </summary>
	private readonly ApplicationSettings _appSettings;
	/// <summary>
	/// Supplies the unit system for the batch weight postfix and the swing switches behind
	/// SwingUseConstraintVisible and ShowSwingPeriod.
	/// </summary>
	private readonly WorkingDataSet _workingDataSet;

    /// <summary>
    /// Backing field, written only through the property setter so that bindings get a change
    /// notification.
    /// </summary>
    private AllergenSelectionTableSelectionValueViewModel<FormulaTemplateEditViewModel<RecipeTemplate, Recipe, ListRecipe>>
        _allergenSelectionTableSelectionValueViewModel;
    private ClaimSelectionTableSelectionValueViewModel<FormulaTemplateEditViewModel<RecipeTemplate, Recipe, ListRecipe>>
        _claimSelectionTableSelectionValueViewModel;

    /// <summary>
    /// Tab order runs 0 to 10, with allergen and claim selections at 4 and 5 ahead of library.
    /// GetFieldsOnTab compares against these values, so renumbering a tab changes which fields are
    /// reported for it.
    /// </summary>
    protected override int TabIndexGeneral => 0;

    protected override int TabIndexSettings => 1;

    protected override int TabIndexNutrientSelection => 2;

    protected override int TabIndexParameters => 3;

    /// <summary>
    /// Not overrides, unlike the other indices: only this class uses them, in GetFieldsOnTab.
    /// </summary>
    protected int TabIndexAllergenSelections => 4;

    protected int TabIndexClaimSelections => 5;

    protected override int TabIndexLibrary => 6;

    protected override int TabIndexReportSelection => 7;

    protected override int TabIndexConstraints => 8;

    protected override int TabIndexExtraInfoOnTop => 9;

    protected override int TabIndexNutritionalInfo => 10;

    /// <summary>
    /// Each visibility property asks the permissions object on every read; nothing is cached.
    /// </summary>
    public override bool IsScreenSettingsVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeTemplateEdit_Tab_ScreenSettings);

    public override bool IsNutrientSelectionsVisible => Permissions.HasFunctionPermission(
        BestmixFunctionPermission.RecipeTemplateEdit_Tab_NutrientSelections);

    public override bool IsParametersVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeTemplateEdit_Tab_Parameters);

    public bool IsAllergenSelectionsVisible => Permissions.HasFunctionPermission(
        BestmixFunctionPermission.RecipeTemplateEdit_Tab_AllergenSelections);

    public bool IsClaimSelectionsVisible => Permissions.HasFunctionPermission(
        BestmixFunctionPermission.RecipeTemplateEdit_Tab_ClaimSelections);

    public override bool IsLibraryVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeTemplateEdit_Tab_Library);

    public override bool IsReportsVisible => Permissions.HasFunctionPermission(
        BestmixFunctionPermission.RecipeTemplateEdit_Tab_Reports);

    public override bool IsConstraintsVisible => Permissions.HasFunctionPermission(
        BestmixFunctionPermission.RecipeTemplateEdit_Tab_Constraints);

    public override bool IsExtraInformationOnTopVisible => Permissions.HasFunctionPermission(
        BestmixFunctionPermission.RecipeTemplateEdit_Tab_ExtraInformationOnTop);

    public override bool AdditionalNutritionalInformationVisible =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RecipeTemplateEdit_Tab_NutritionalInfo);

    public override bool SubRecipeTemplatesVisible => Permissions.HasFunctionPermission(
        BestmixFunctionPermission.RecipeTemplateEdit_Tab_SubRecipeTemplates);

    /// <summary>
    /// Tells the base editor which domain type and equation type this template works with.
    /// </summary>
    protected override NorrorelDomainType FormulaType => BestmixDomainType.Recipe;

    protected override BestmixEquationType EquationType => BestmixEquationType.RecipeEquation;

    /// <summary>
    /// Each grid's column layout is stored under its own recipe-template user setting key.
    /// </summary>
    protected override NorrorelUserSettingKey FieldConfigurationsGridContextKey =>
        UserSettingKey.RecipeTemplate_Edit_FieldConfigurationsGrid;

    protected override NorrorelUserSettingKey TabsGridContextKey => UserSettingKey.RecipeTemplate_Edit_TabsGrid;

    protected override NorrorelUserSettingKey SubTabsGridContextKey => UserSettingKey.RecipeTemplate_Edit_SubTabsGrid;

    protected override NorrorelUserSettingKey
        CompositionColumnsGridContextKey => UserSettingKey.RecipeTemplate_Edit_CompositionColumnsGrid;

    protected override NorrorelUserSettingKey AnalysisColumnsGridContextKey =>
        UserSettingKey.RecipeTemplate_Edit_AnalysisColumnsGrid;

    /// <summary>
    /// Depends on IsPercentualRecipe, so it needs an opened entity. Percentual recipes get only
    /// non-absolute constraint types; absolute recipes get all non-concentrate types.
    /// </summary>
    protected override List<BestmixFormulaNutrientValueType> PossibleConstraintTypes => IsPercentualRecipe
        ? FormulaNutrientConstraintHelper.GetNonAbsolute(true)
        : FormulaNutrientConstraintHelper.GetAllNonConcentrate(true);

    protected override NorrorelUserSettingKey ExtraGeneralInformationGridSettingKey =>
        UserSettingKey.RecipeTemplate_Edit_ExtraGeneralParameterInformationGrid;

    /// <summary>
    /// False when Entity is null, because null never equals the method name. Only one of
    /// ShowEvaporation and ShowEvaporationTill can be true at a time, since the entity holds a
    /// single method name.
    /// </summary>
    public bool ShowEvaporation =>
        Entity?.EvaporationMethodName ==
        BestmixFormulaEvaporationMethod.Evaporation.Name;

    public bool ShowEvaporationTill =>
        Entity?.EvaporationMethodName ==
        BestmixFormulaEvaporationMethod.EvaporationTill.Name;

    /// <summary>
    /// Read through an expression tree by the pricelist field. The UsePricelistFrom callback raises
    /// its change notification.
    /// </summary>
    public bool IsPriceReadOnly => Entity?.PricelistSourceName == BestmixPricelistSource.Dimension.Name;

    /// <summary>
    /// Needs both the working data set's swing period switch and the entity's SwingUseConstraints
    /// flag; a null entity counts as false.
    /// </summary>
    public bool ShowSwingPeriod => _workingDataSet.SwingPeriodEnabled() && (Entity?.SwingUseConstraints ?? false);

    /// <summary>
    /// Only builds the settings helpers from the client context; no entity is available yet.
    /// </summary>
    public RecipeTemplateEditViewModel()
    {
        _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        _workingDataSet = new WorkingDataSet(ApplicationServices.ClientContext);
    }

    /// <summary>
    /// The base runs first, so the validator, the subtype filter and the grid builds work on the
    /// entity and tables it has loaded.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        // Every parameter is fetched so the validator can check the template against them.
        var allParameters = await ApiClient.GetListObjects<ListParameter>();
        Validator = new RecipeTemplateValidator(this, allParameters);

        // A `when` guard is used because the subtype names are runtime values, not constants.
        // Absolute and percentual templates keep only their own user settings table type; any
        // other subtype leaves the list unchanged.
        switch (Entity.DomainSubTypeName)
        {
            case var someVal when someVal ==
                                  BestmixRecipeSubType.AbsoluteRecipe.Name:
                UserSettingsTables = UserSettingsTables.Where(x =>
                    x.DomainSubTypeName == BestmixUserSettingsTableType.RecipeTemplateAbsoluteUserSettingsTable.Name)
                    .ToList();
                break;

            case var someVal when someVal == BestmixRecipeSubType.PercentualRecipe
                .Name:
                UserSettingsTables = UserSettingsTables.Where(x =>
                    x.DomainSubTypeName == BestmixUserSettingsTableType
                        .RecipeTemplatePercentualUserSettingsTable
                        .Name).ToList();
                break;
        }

        // The allergen and claim grids are rebuilt on each open, and each assignment raises its
        // property change.
        CreateAllergenSelectionTableGridContext();
        CreateClaimSelectionTableGridContext();
    }

    /// <summary>
    /// All seven list requests start here before any await, so they run together. Each is awaited
    /// only where its field is added, which keeps the fields in this order on the form.
    /// </summary>
    public override async Task CreateGeneralParametersFormContext()
    {
        var animalTypesTask = ApiClient.GetListObjects<ListAnimalType>();
        // Statuses are already filtered server-side to recipe statuses; the lookup below adds the
        // same subtype as a form filter.
        var getStatusTask = ApiClient.GetListObjects<ListStatus>(
            ApiFilter.ForField(nameof(ListStatus.DomainSubTypeName),
                BestmixStatusType.RecipeStatus.Name));
        var getIngredientPricelistsTask = ApiClient.GetListObjects<ListIngredientPricelist>();
        var getNutrientsTask = ApiClient.GetListObjects<ListNutrient>();
        var getPushPullFrameworks =
            ApiClient.GetListObjects<ListPushPullFramework>();
        var getOtherRecipesTask = ApiClient.GetListObjects<ListRecipe>();
        // Only material pricelists the user can read; the flag is passed as the string "True".
        var getAllMaterialPricelistsTask =
            ApiClient.GetListObjects<ListMaterialPriceList>(
                new ApiFilter {{nameof(ListMaterialPriceList.HasReadPermission), "True"}});

        var ctx = new NorrorelFormContext<RecipeTemplate>(this);

        // The model animal group choices include the petfood groups only when the Petfood feature
        // is present.
        ctx.AddFieldEnumLookup(this, BestmixToken.Field_ModelAnimalGroup, x => x.ModelAnimalGroupName,
            BestmixModelAnimalGroup.GetAll(Permissions.HasFeature(BestmixFeature.Petfood)),
            ApiFunction.SetModelAnimalGroup);

        var res = await animalTypesTask;
        ctx.AddFieldForeignKeyLookup(
            this, this, BestmixToken.Field_AnimalType, x => x.AnimalType, res, new NorrorelFilter<ListAnimalType>(),
            NorrorelApiFunction.SetForeignKey);

        if (_appSettings.UseRecipeStatuses)
        {
            var res2 = await getStatusTask;
            var filter =
                new NorrorelFilter<ListStatus>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal,
                    BestmixStatusType.RecipeStatus.Name);
            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Status, x => x.Status, res2, filter,
                NorrorelApiFunction.SetForeignKey);
        }

        // The price source choice needs both the Dimension feature and the UseDimensions setting.
        // Its callback notifies IsPriceReadOnly so the pricelist field re-evaluates its read-only
        // state; awaiting Task.FromResult only makes the lambda async.
        if (Permissions.HasFeature(BestmixFeature.Dimension) && _appSettings.UseDimensions)
        {
            ctx.AddFieldEnumLookup(
                this, BestmixToken.Field_UsePricelistFrom, x => x.PricelistSourceName,
                NorrorelEnum.GetAll<BestmixPricelistSource>(),
                ApiFunction.SetPricelistSourceForRecipeTemplate,
                async x =>
                {
                    NotifyOfPropertyChange(nameof(IsPriceReadOnly));
                    await Task.FromResult(true);
                });
        }

        var res3 = await getIngredientPricelistsTask;
        // The read-only rule is built as an expression over the public getter found by name.
        // Renaming IsPriceReadOnly without updating the string makes GetMethod return null, and
        // Expression.Property then throws.
        ctx.AddFieldForeignKeyLookup(
                this, this, BestmixToken.Field_Pricelist, x => x.IngredientPricelist, res3)
            .WithDisplayWidth(DisplayWidth.W600)
            .WithDynamicIsReadOnly(Expression.Lambda<Func<bool>>(Expression.Property(Expression.Constant(this),
                typeof(RecipeTemplateEditViewModel).GetMethod("get_IsPriceReadOnly"))));

        // The packaging pricelist field appears only with EnablePackaging.
        if (_appSettings.EnablePackaging)
        {
            var packagingPricelists = await getAllMaterialPricelistsTask;
            ctx.AddFieldForeignKeyLookup(
                this, this, BestmixToken.Field_PackagingMaterialPricelist, x => x.MaterialPriceList,
                packagingPricelists).WithDisplayWidth(DisplayWidth.W600);
        }

        // Null-conditional on UnitSystem, so unitName can be null when no unit system is set.
        var unitName = _workingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;

        // Batch weight is shown with two decimals, followed by the composition unit's description.
        ctx.AddFieldNumeric(
                BestmixToken.Field_BatchWeight,
                x => x.VisualBatchWeight, DisplayWidth.W150,
                SetBatchWeight)
            .WithPostfixToken(NorrorelTranslateToken.FromText(unitName))
            .WithNumberOfDecimals(2);

        // Written straight to the entity without an API function. It becomes read-only once the
        // entity is no longer new, so the liquid choice can only be made on a new template.
        ctx.AddFieldCheckBox(BestmixToken.Field_LiquidRecipe, x => x.LiquidRecipe, x =>
            {
                Entity.LiquidRecipe = x;
                return Task.CompletedTask;
            })
            .WithDynamicIsReadOnly(Expression.Lambda<Func<bool>>(
                Expression.Property(
                    Expression.Property(Expression.Constant(this),
                        typeof(EditViewModelBase<RecipeTemplate>).GetMethod("get_Entity")),
                    typeof(DomainObject).GetMethod("get_IsNotNew"))));

        // Evaporation fields exist only with the feature. The method callback refreshes both Show
        // properties so the matching numeric field appears. For example, picking EvaporationTill
        // hides the plain percentage and shows the till field.
        if (Permissions.HasFeature(BestmixFeature.Evaporation))
        {
            var allEvaporations = BestmixFormulaEvaporationMethod.GetAllForDropdown();
            ctx.AddFieldEnumLookup(
                this, BestmixToken.Field_EvaporationMethod, x => x.EvaporationMethodName, allEvaporations,
                ApiFunction.SetEvaporationMethod, async x =>
                {
                    NotifyOfPropertyChange(nameof(ShowEvaporation));
                    NotifyOfPropertyChange(nameof(ShowEvaporationTill));
                    await Task.FromResult(true);
                });

            // Indentation of 25 nests the value under the method dropdown; its postfix is the
            // literal percent sign.
            ctx.AddFieldNumeric(
                    BestmixToken.Field_Evaporation, x => x.VisualEvaporation,
                    DisplayWidth.W150,
                    SetEvaporation)
                .WithIndentation(25)
                .WithNumberOfDecimals(2)
                .WithDynamicIsVisible(Expression.Lambda<Func<bool>>(Expression.Property(Expression.Constant(this),
                    typeof(RecipeTemplateEditViewModel).GetMethod("get_ShowEvaporation"))))
                .WithPostfixToken(NorrorelTranslateToken.FromText("%"));

            // Same layout as the evaporation value, but the postfix is the percentage-DM token.
            ctx.AddFieldNumeric(
                    BestmixToken.Field_EvaporationTill, x => x.VisualEvaporationTill,
                    DisplayWidth.W150,
                    SetEvaporationTill)
                .WithIndentation(25)
                .WithNumberOfDecimals(2)
                .WithDynamicIsVisible(Expression.Lambda<Func<bool>>(Expression.Property(Expression.Constant(this),
                    typeof(RecipeTemplateEditViewModel).GetMethod("get_ShowEvaporationTill"))))
                .WithPostfixToken(BestmixToken.Field_PercentageDM);
        }

        // Plain checkboxes bound without a setter callback.
        ctx.AddFieldCheckBox(BestmixToken.Field_IgnoreIngredientRehydrationFactor,
            x => x.IgnoreIngredientRehydrationFactor);

        ctx.AddFieldCheckBox(BestmixToken.Field_AllowManualAnalysis, x => x.AllowManualAnalysis);

        // Only nutrients flagged CanBeReferenceNutrient can be picked; changing one reapplies the
        // formatting of the value field.
        var res4 = await getNutrientsTask;
        var filterCanBeReferenceNutrients =
            new NorrorelFilter<ListNutrient>(x => x.CanBeReferenceNutrient,
                NorrorelFilterOperator.Equal, true);
        ctx.AddFieldForeignKeyLookup(
                this, this, BestmixToken.Field_ReferenceNutrient, x => x.ReferenceNutrient,
                res4, filterCanBeReferenceNutrients,
                ApiFunction.SetReferenceNutrient,
                o => SetReferenceNutrientValueFormatting());

        // Assigned directly instead of through WithDynamicIsReadOnly. The value stays read-only
        // while the entity reports HasInvalidReferenceNutrient.
        ctx.AddFieldNumeric(
                BestmixToken.Field_ReferenceNutrientValue, x => x.VisualReferenceNutrientValue, DisplayWidth.W150,
                SetReferenceNutrientValue)
            .DynamicIsReadOnly = Expression.Lambda<Func<bool>>(
            Expression.Property(
                Expression.Property(Expression.Constant(this),
                    typeof(EditViewModelBase<RecipeTemplate>).GetMethod("get_Entity")),
                typeof(FormulaTemplate).GetMethod("get_HasInvalidReferenceNutrient")));

        // Locked while the entity reports HasInvalidReferenceNutrientAndValue, so the option needs
        // both a valid reference nutrient and a value.
        ctx.AddFieldCheckBox(BestmixToken.Field_OptimizeMinPricePerRefNutr,
                x => x.OptimizeMinPricePerRefNutr)
            .DynamicIsReadOnly = Expression.Lambda<Func<bool>>(
            Expression.Property(
                Expression.Property(Expression.Constant(this),
                    typeof(EditViewModelBase<RecipeTemplate>).GetMethod("get_Entity")),
                typeof(FormulaTemplate).GetMethod("get_HasInvalidReferenceNutrientAndValue")));

        // Shown only when the UsePremix setting is on (via UsePremixVisible), and, like
        // LiquidRecipe, locked once the entity has been saved.
        ctx.AddFieldCheckBox(BestmixToken.Field_Premix, x => x.Premix)
            .WithInformationTokenDialogCommand(
                FieldInformationDialogViewModel.CreateDialogCommand(Image,
                    BestmixToken.MsgBox_PremixInformation_Title,
                    BestmixToken.MsgBox_PremixInformationRecipe_Message, this))
            .WithDynamicIsVisible(
                Expression.Lambda<Func<bool>>(Expression.Property(Expression.Constant(this),
                    typeof(RecipeTemplateEditViewModel).GetMethod("get_UsePremixVisible"))))
            .WithDynamicIsReadOnly(
                Expression.Lambda<Func<bool>>(
                    Expression.Property(
                        Expression.Property(Expression.Constant(this),
                            typeof(EditViewModelBase<RecipeTemplate>).GetMethod("get_Entity")),
                        typeof(DomainObject).GetMethod("get_IsNotNew"))));

        // The label token gets the translated recipe type name in lower case as its parameter.
        ctx.AddFieldCheckBox(BestmixToken.Field_SetReferenceWhenOpeningFormula.WithParamsToLower(BestmixDomainType
                .Recipe.TranslateToken.TokenTranslatedValue),
            x => x.SetReferenceWhenOpeningFormula);

        // Autocorrection of the highest amount is offered only for percentual templates.
        if (IsPercentualRecipe)
        {
            ctx.AddFieldCheckBox(BestmixToken.Field_AutocorrectHighestAmount, x => x.AutocorrectHighestAmount)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Image,
                    BestmixToken.Tooltip_FieldInformation.WithParams(
                        BestmixToken.Field_AutocorrectHighestAmount),
                    BestmixToken.Field_AutocorrectHighestAmountInfo, this));
        }

        ctx.AddFieldCheckBox(BestmixToken.Field_BlockedRecipe, x => x.BlockedRecipe);

        // Writes the flag directly, then notifies ShowSwingPeriod so the period field shows or
        // hides. The checkbox itself is visible only when swing is enabled in the working data
        // set.
        ctx.AddFieldCheckBox(BestmixToken.Field_UseSwingConstraints, x => x.SwingUseConstraints, x =>
        {
            Entity.SwingUseConstraints = x;
            NotifyOfPropertyChange(nameof(ShowSwingPeriod));
            return Task.CompletedTask;
        }).WithDynamicIsVisible(Expression.Lambda<Func<bool>>(Expression.Property(Expression.Constant(this),
            typeof(RecipeTemplateEditViewModel).GetMethod("get_SwingUseConstraintVisible"))));
        // A null input is passed on as null; any other value is cast to int? before SetSwingPeriod
        // stores it. The field carries the UseSwingConstraints form key and a days suffix.
        ctx.AddFieldNumericInt(
                BestmixToken.Field_SwingPeriod,
                x => x.SwingPeriod, DisplayWidth.W150,
                x =>
                {
                    SetSwingPeriod(
                        x == null
                            ? null
                            : (int?)
                            x);
                    return Task.CompletedTask;
                })
            .WithIndentation(25)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.UseSwingConstraints)
            .WithDynamicIsVisible(Expression.Lambda<Func<bool>>(Expression.Property(Expression.Constant(this),
                typeof(RecipeTemplateEditViewModel).GetMethod("get_ShowSwingPeriod"))))
            .WithPostfixToken(BestmixToken.UiLabel_Days_Suffix);

        // The main composition state offers the GetAllMain list; the incoming state below offers
        // GetAllInc. Both come with an information dialog.
        ctx.AddFieldEnumLookup(this, BestmixToken.Field_CompositionState, x => x.CompositionStateName,
                BestmixFormulaCompositionState.GetAllMain(),
                ApiFunction.SetCompositionState)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Image,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CompositionState),
                BestmixToken.Field_CompositionStateInfo, this));

        ctx.AddFieldEnumLookup(this, BestmixToken.Field_CompositionStateInc, x => x.CompositionStateIncName,
                BestmixFormulaCompositionState.GetAllInc(),
                ApiFunction.SetCompositionStateInc)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Image,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_CompositionStateInc),
                BestmixToken.Field_CompositionStateIncInfo, this));

        // The explanation text depends on whether recipe versions are in use.
        var allowUpdateDuringCopyMsg = _appSettings.UseRecipeVersions
            ? BestmixToken.Field_AllowUpdateAsSubRecipeWhenCopyingVersionInfo
            : BestmixToken.Field_AllowUpdateAsSubRecipeWhenCopyingInfo;

        ctx.AddFieldCheckBox(BestmixToken.Field_AllowUpdateAsSubRecipeWhenCopying,
                x => x.AllowUpdateAsSubDuringCopy)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Image,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AllowUpdateAsSubRecipeWhenCopying),
                allowUpdateDuringCopyMsg, this));

        ctx.AddFieldEnumLookup(this, BestmixToken.Field_TypeWhenUsedInMultiblend, x => x.WhenUsedInMultiblendName,
                BestmixMultiblendOptimizationType.GetAll(),
                ApiFunction.SetWhenUsedInMultiblendForRecipeTemplate)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Image,
                BestmixToken.Tooltip_FieldInformation.WithParams(
                    BestmixToken.Field_TypeWhenUsedInMultiblend),
                BestmixToken.Field_TypeWhenUsedInMultiblendInfo, this));

        // The UseProducts feature adds this checkbox here and a second one after the reference
        // recipe.
        if (Permissions.HasFeature(BestmixFeature.UseProducts))
        {
            ctx.AddFieldCheckBox(BestmixToken.Field_UseProductRecipe, x => x.UseProduct);
        }

        // Only push-pull frameworks of the recipe subtype are offered.
        var res5 = await getPushPullFrameworks;
        var filterPushPullFrameworkForRecipes =
            new NorrorelFilter<ListPushPullFramework>(x => x.DomainSubTypeName,
                NorrorelFilterOperator.Equal,
                BestmixPushPullFrameworkType.Recipes.Name);
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_PushPullFramework,
            x => x.PushPullFramework, res5, filterPushPullFrameworkForRecipes);

        // Reference recipes are limited to those the user can read.
        var res6 = await getOtherRecipesTask;
        var filterRefRecipesHasReadPermission =
            new NorrorelFilter<ListRecipe>(x => x.HasReadPermission,
                NorrorelFilterOperator.Equal,
                true);
        ctx.AddFieldForeignKeyLookup(
                this, this, BestmixToken.Field_ReferenceRecipe, x => x.ReferenceRecipe, res6,
                filterRefRecipesHasReadPermission)
            .WithDisplayWidth(DisplayWidth.W600);

        if (Permissions.HasFeature(BestmixFeature.UseProducts))
        {
            ctx.AddFieldCheckBox(BestmixToken.Field_UseProductFromReferenceRecipe,
                x => x.UseProductFromReferenceRecipe);
        }

        // An expression that reads Entity each time it is evaluated, so the form follows the
        // current entity rather than the one present at build time.
        ctx.DynamicEntity = Expression.Lambda<Func<RecipeTemplate>>(Expression.Property(Expression.Constant(this),
            typeof(EditViewModelBase<RecipeTemplate>).GetMethod("get_Entity")));

        // The context is published before the formatting call, which runs once for the starting
        // reference nutrient.
        GeneralParametersFormContext = ctx;

        await SetReferenceNutrientValueFormatting();
    }

    /// <summary>
    /// Public, like UsePremixVisible, because the form finds these getters with
    /// Type.GetMethod(string), which sees only public members.
    /// </summary>
    public bool SwingUseConstraintVisible => _workingDataSet.SwingEnabled();

    public bool UsePremixVisible => _appSettings.UsePremix;

    /// <summary>
    /// Reads Entity without a null check, so callers need an opened entity.
    /// </summary>
    public bool IsPercentualRecipe =>
        Entity.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name;

    /// <summary>
    /// Sends the value through the API function with a double argument; a null is passed on as is.
    /// SetEvaporationTill works the same way with its own function.
    /// </summary>
    protected async Task SetEvaporation(double? arg)
    {
        await ExecuteFunction(ApiFunction.SetEvaporation,
            Entity,
            new FunctionArgument().WithDouble(arg));
    }

    protected async Task SetEvaporationTill(double? arg)
    {
        await ExecuteFunction(ApiFunction.SetEvaporationTill,
            Entity,
            new FunctionArgument().WithDouble(arg));
    }

    /// <summary>
    /// Unlike the evaporation setters, this writes straight to the entity with no API call.
    /// </summary>
    private void SetSwingPeriod(int? swingPeriodInDays)
    {
        Entity.SwingPeriod = swingPeriodInDays;
    }

    public override NorrorelTranslateToken DefaultFormulaTemplateToken => BestmixToken.DefaultRecipe;

    /// <summary>
    /// Fetches parameters and recipes together, then builds the default recipe lookup and the
    /// constraints parameter lookup.
    /// </summary>
    protected override async Task CreateParameterConstraintsFormContext()
    {
        var getAllParametersTask = ApiClient.GetListObjects<ListParameter>();

        var getAllFormulasTask =
            ApiClient.GetListObjects<ListRecipe>();

        var ctx = new NorrorelFormContext<RecipeTemplate>(this);


        var allParameters = await getAllParametersTask;
        var allFormulas = await getAllFormulasTask;


        // Only recipes of the template's own subtype can serve as the default.
        var isSameSubTypeFilter =
            new NorrorelFilter<ListRecipe>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal,
                Entity.DomainSubTypeName);

        var blockedRecipeFilter =
            new NorrorelFilter<ListRecipe>(x => x.BlockedRecipe, NorrorelFilterOperator.Equal, false);

        // Without the IgnoreBlockedRecipe permission, blocked recipes are also excluded. For
        // example, such a user editing a percentual template sees only percentual recipes whose
        // BlockedRecipe is false; with the permission, blocked percentual recipes appear too.
        var recipeFilter = !Permissions.HasFunctionPermission(BestmixFunctionPermission
            .RecipeFunction_IgnoreBlockedRecipe)
            ? new NorrorelFilter<ListRecipe>(NorrorelBooleanOperator.And,
                new INorrorelFilter[] {isSameSubTypeFilter, blockedRecipeFilter})
            : isSameSubTypeFilter;

        ctx.AddFieldForeignKeyLookup(
                this, this, DefaultFormulaTemplateToken, x => x.UndefinedParameterValueRecipe,
                allFormulas,
                recipeFilter, null, null, true)
            .WithDisplayWidth(DisplayWidth.W600);

        // The created field is kept in ConstraintsParameterField. Choosing a parameter reapplies
        // its unit, and the final call sets the unit for the starting value.
        ConstraintsParameterField = ctx.AddFieldForeignKeyLookup(
            this, this, NorrorelTranslateToken.Field_Parameter,
            x => x.ConstraintsParameter, allParameters,
            ParameterFilterHelper.ParameterFilterFieldListNoReport(),
            ApiFunction.FormulaTemplateSetConstraintsParameter, o => SetConstraintsParameterUnit());

        // Given as a plain lambda here, but like the expression above it reads the current Entity.
        ctx.DynamicEntity = () => Entity;

        ParameterConstraintsFormContext = ctx;

        await SetConstraintsParameterUnit();
    }

    /// <summary>
    /// The general tab merges the bound fields of the header, general parameters and equations
    /// forms. The nutrient, allergen and claim tabs each report one mandatory field name, and every
    /// other tab reports none. For example, index 4 yields only MandatoryAllergenSelectionTable.
    /// </summary>
    public override List<string> GetFieldsOnTab(int tabIndex)
    {
        if (tabIndex == TabIndexGeneral)
        {
            return TabValidator.GetBoundFields(HeaderFormContext, GeneralParametersFormContext,
                EquationsFormContext);
        }

        if (tabIndex == TabIndexNutrientSelection)
        {
            return new List<string>() {nameof(RecipeTemplate.MandatoryNST)};
        }

        if (tabIndex == TabIndexAllergenSelections)
        {
            return new List<string>() {nameof(RecipeTemplate.MandatoryAllergenSelectionTable)};
        }

        if (tabIndex == TabIndexClaimSelections)
        {
            return new List<string>() {nameof(RecipeTemplate.MandatoryClaimSelectionTable)};
        }

        return new();
    }

    /// <summary>
    /// Only tab 0 has sub tabs: 0 is the header, 1 the general parameters and 2 the equations. Any
    /// other pair yields an empty list.
    /// </summary>
    public override List<string> GetFieldsOnSubTab(int tabIndex, int subTabIndex)
    {
        if (tabIndex == 0)
        {
            switch (subTabIndex)
            {
                case 0:
                    return TabValidator.GetBoundFields(HeaderFormContext);
                case 1:
                    return TabValidator.GetBoundFields(GeneralParametersFormContext);
                case 2:
                    return TabValidator.GetBoundFields(EquationsFormContext);
            }
        }

        return new();
    }

    public AllergenSelectionTableSelectionValueViewModel<FormulaTemplateEditViewModel<RecipeTemplate, Recipe,
            ListRecipe>>
        AllergenSelectionTableSelectionValueViewModel
    {
        get => _allergenSelectionTableSelectionValueViewModel;
        set
        {
            // Assigning the same instance again returns early, so no redundant change notification
            // is raised.
            if (Equals(_allergenSelectionTableSelectionValueViewModel, value))
            {
                return;
            }

            _allergenSelectionTableSelectionValueViewModel = value;
            OnPropertyChanged();
        }
    }

    private void CreateAllergenSelectionTableGridContext()
    {
        // Built over this editor with its own grid key and the recipe domain type; the claim grid
        // below is built without a domain type.
        AllergenSelectionTableSelectionValueViewModel = AllergenSelectionTableSelectionValueViewModel<
            FormulaTemplateEditViewModel<RecipeTemplate, Recipe, ListRecipe>>.Build(this,
            UserSettingKey.RecipeTemplate_Edit_AllergenSelectionTableSelectionGrid,
            BestmixDomainType.Recipe);
    }

    public ClaimSelectionTableSelectionValueViewModel<FormulaTemplateEditViewModel<RecipeTemplate, Recipe, ListRecipe>>
        ClaimSelectionTableSelectionValueViewModel
    {
        get => _claimSelectionTableSelectionValueViewModel;
        set
        {
            if (Equals(_claimSelectionTableSelectionValueViewModel, value))
            {
                return;
            }

            _claimSelectionTableSelectionValueViewModel = value;
            // Raises the change so the bound claim grid picks up the newly built view model.
            OnPropertyChanged();
        }
    }

    private void CreateClaimSelectionTableGridContext()
    {
        ClaimSelectionTableSelectionValueViewModel =
            ClaimSelectionTableSelectionValueViewModel<
                FormulaTemplateEditViewModel<RecipeTemplate, Recipe, ListRecipe>>.Build(this,
            UserSettingKey.RecipeTemplate_Edit_ClaimSelectionTableSelectionGrid);
    }
}
