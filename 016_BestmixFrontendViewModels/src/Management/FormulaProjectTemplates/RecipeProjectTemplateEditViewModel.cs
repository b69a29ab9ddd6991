/*
 * Provides the edit screen for recipe project templates. It decides which tabs and form fields
 * appear from function permissions, licensed features, the domain subtype name given to the
 * constructor and the entity's project type name. OnInitialized creates the application settings
 * and working data set helpers and picks the opening tab. OnAfterEntityOpened builds the equation
 * form, the validator and the general settings form, and that form reads both helpers, so
 * OnInitialized must have run first. Boolean mirror properties hold entity flags, and checkbox
 * callbacks update them so that indented dependent fields show or hide.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Management.Common;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.ApiFunctions;
using System;
using System.Collections.Generic;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.Attributes;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Interfaces;
using System.Linq;
using System.Linq.Expressions;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Management.FormulaProjectTemplates;

/// <summary>
/// Specialises the generic formula project template edit view model for RecipeProjectTemplate.
/// Multiblend behaviour is keyed mostly on _domainSubTypeName, and the finer choices on
/// Entity.ProjectTypeName.
/// </summary>
public class RecipeProjectTemplateEditViewModel : FormulaProjectTemplateEditViewModel<RecipeProjectTemplate>
{
	#region #Fields

	/// <summary>
	/// Set only by the string constructor. The parameterless constructor leaves it null, so every
	/// check that compares it with MultiblendProject.Name is false and only the non-multiblend
	/// fields are built.
	/// </summary>
	private readonly string _domainSubTypeName;
	/// <summary>
	/// Created in OnInitialized. The general settings form reads its UseDimensions flag before it
	/// offers the dimension list-source and dimension fields.
	/// </summary>
	private ApplicationSettings _appSettings;
	/// <summary>
	/// Created in OnInitialized. It supplies the consumption weight unit and the composition unit
	/// used as field postfixes, and the SwingEnabled check.
	/// </summary>
	private WorkingDataSet _workingDataSet;
    
    #endregion
    #region #Properties

    /// <summary>
    /// Reads the subtype from the entity itself, not from _domainSubTypeName, and needs both the
    /// multiblend subtype and a batch project type. GetRuntimeOverrides uses it; Entity is not
    /// null-checked here.
    /// </summary>
    private bool IsMultiblendBatch => this.Entity.DomainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name && Bestmix.Domain.NorrorelEnums.BestmixFormulaProjectSpecificType.IsBatchProjectType(this.Entity.ProjectTypeName);

    /// <summary>
    /// When Entity is null, a null type name is passed on to IsMultiDimensionType.
    /// </summary>
    private bool IsMultiDimensionType => BestmixFormulaProjectSpecificType.IsMultiDimensionType(Entity?.ProjectTypeName);

    protected override NorrorelDomainType FormulaProjectType => BestmixDomainType.RecipeProject;

    public override bool IsScreenSettingsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectTemplateEdit_Tab_ScreenSettings);

    public override bool IsNutrientSelectionsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectTemplateEdit_Tab_NutrientSelections);

    /// <summary>
    /// Example: with the tab permission and a non-multiblend subtype, this is true for any project
    /// type. With the multiblend subtype it is true only for MultiblendProjectBatch, so
    /// MultiblendProjectSingleSite gives false. Without the permission it is always false.
    /// </summary>
    public override bool IsParametersVisible
    {
        get
        {
            if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectTemplateEdit_Tab_Parameters))
            {
                if (_domainSubTypeName != BestmixFormulaProjectType.MultiblendProject.Name)
                {
                    return true;
                }

                return Entity?.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectBatch.Name;
            }

            return false;
        }
    }

    /// <summary>
    /// Needs both the tab permission and AllowReportDefinitions, so a multiblend subtype with a
    /// project type outside the three listed multiblend types never shows reports.
    /// </summary>
    public override bool IsReportsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectTemplateEdit_Tab_Reports) && AllowReportDefinitions;

    /// <summary>
    /// This property and the next one split the reports tab by subtype. When IsReportsVisible is
    /// true exactly one of them is true.
    /// </summary>
    public bool IsMultiblendReportsVisible => IsReportsVisible && IsMultiblend;

    public bool IsNotMultiblendReportsVisible => IsReportsVisible && !IsMultiblend;

    /// <summary>
    /// Gives true for the batch, single-site and multi-site multiblend project types. For any other
    /// type it gives true only when the subtype is not multiblend. Example: multiblend subtype with
    /// MultiblendProjectMultiDimension gives false.
    /// </summary>
    private bool AllowReportDefinitions
    {
        get
        {
            if (Entity?.ProjectTypeName != BestmixFormulaProjectSpecificType.MultiblendProjectBatch.Name
                && Entity?.ProjectTypeName != BestmixFormulaProjectSpecificType.MultiblendProjectSingleSite.Name
                && Entity?.ProjectTypeName != BestmixFormulaProjectSpecificType.MultiblendProjectMultiSite.Name)
            {
                return _domainSubTypeName != BestmixFormulaProjectType.MultiblendProject.Name;
            }

            return true;
        }
    }

    private bool IsMultiblend => _domainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name;

    public override bool IsExtraInformationOnTopVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectTemplateEdit_Tab_ExtraInformationOnTop);

    protected override NorrorelUserSettingKey FieldConfigurationsGridUserSettingKey => UserSettingKey.RecipeProjectTemplate_Edit_FieldConfigurationsGrid;

    protected override NorrorelUserSettingKey TabsGridUserSettingKey => UserSettingKey.RecipeProjectTemplate_Edit_TabsGrid;

    protected override NorrorelUserSettingKey CompositionColumnsGridUserSettingKey => UserSettingKey.RecipeProjectTemplate_Edit_CompositionColumnsGrid;

    protected override NorrorelUserSettingKey AnalysisColumnsGridUserSettingKey => UserSettingKey.RecipeProjectTemplate_Edit_AnalysisColumnsGrid;

    #endregion
    #region #Constructors

    /// <summary>
    /// Leaves _domainSubTypeName null, so the screen behaves as non-multiblend in every check that
    /// reads that field.
    /// </summary>
    public RecipeProjectTemplateEditViewModel()
    {
    }

    /// <summary>
    /// True when the template takes its lists from a dimension. Pricelist, forecast list and stock
    /// list lookups use it as their dynamic read-only condition, and it is re-notified after the
    /// list-source lookup changes.
    /// </summary>
    public bool AreListsReadOnly => Entity?.ListsSourceName == BestmixMultiblendListsSource.Dimension.Name;

    /// <summary>
    /// Drives the visibility of the batch weight field under the multiblend subtype; the batch
    /// weight source lookup re-notifies it.
    /// </summary>
    public bool IsBatchWeightSourceMultiblend => Entity?.BatchWeightSourceName == BestmixBatchWeightSource.Multiblend.Name;

    /// <summary>
    /// The subtype name passed here controls nearly all multiblend branching in this class.
    /// </summary>
    public RecipeProjectTemplateEditViewModel(string domainSubTypeName)
    {
        _domainSubTypeName = domainSubTypeName;
    }

    #endregion
    #region #EntityChangeMethods

    /// <summary>
    /// Some fields are shown or hidden based on if a minimum forecast has been set
    /// </summary>
    public bool HasMinimumForecast
    {
        get;
        // The setter returns early on an unchanged value, so re-assigning the entity's value when
        // the form is rebuilt raises no change notification.
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;

            NotifyOfPropertyChange(() => HasMinimumForecast);
        }
    }

    /// <summary>
    /// Mirrors the entity's CompareWithProduction flag and controls the visibility of the indented
    /// compare-analysis checkbox.
    /// </summary>
    public bool CompareWithProduction
    {
        get;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;

            NotifyOfPropertyChange(() => CompareWithProduction);
        }
    }

    /// <summary>
    /// Mirrors the entity's ApplyTransfer flag and controls the visibility of the transfer
    /// pricelist lookup in multi-dimension projects.
    /// </summary>
    public bool ApplyTransfer
    {
        get;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;

            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Mirrors the entity's ApplyStock flag. For multi-site projects it shows the stock list and
    /// stock pricelist lookups; in the multi-dimension branch no dependent fields hang on it.
    /// </summary>
    public bool ApplyStock
    {
        get;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;

            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Mirrors the entity's ApplyContractStock flag and shows the contract stock list and contract
    /// stock pricelist lookups for multi-site projects.
    /// </summary>
    public bool ApplyContractStock
    {
        get;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;

            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Mirrors the entity's SaveAveragePrices flag and shows the average price list lookup.
    /// </summary>
    public bool SaveAveragePrice
    {
        get;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;

            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Mirrors the entity's ApplyBinAllocation flag. It makes the minimum bin allocation amount
    /// visible and required and shows the alternative solutions checkbox.
    /// </summary>
    public bool UseBinAllocation
    {
        get;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;

            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Narrows the base feature check: multi-dimension project types never use equations.
    /// OnAfterEntityOpened reads this before it builds the equation form.
    /// </summary>
    public override bool HasUseEquationsFeature
    {
        get
        {
            if (!base.HasUseEquationsFeature)
            {
                return false;
            }

            return !BestmixFormulaProjectSpecificType.IsMultiDimensionType(Entity?.ProjectTypeName);
        }
    }

    #endregion
    #region #OnEntityChangeMethods

    /// <summary>
    /// The base initialisation runs first, and the two helpers must exist before the general
    /// settings form is built when the entity opens.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        this._appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        this._workingDataSet = new WorkingDataSet(ApplicationServices.ClientContext);

        // A newly created entity opens on tab 0. An existing one opens on tab 1 for the multiblend
        // subtype and on tab 3 otherwise.
        this.SelectedTabIndex = IsNewlyCreatedEntity
            ? 0
            : _domainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name ? 1 : 3;
    }

    public override Task CustomizeHeaderFormContext(NorrorelFormContext<RecipeProjectTemplate> formContext)
    {
        // A read-only display of the translated project type. It dereferences ProjectType and
        // TranslateToken without null checks.
        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, t => t.ProjectType.TranslateToken.TokenTranslatedValue, DisplayWidth.Long)
            .WithIsReadOnly(true);

        // A 100-pixel-high text field for solver options, shown only for the multiblend subtype,
        // with an information dialog.
        formContext.AddFieldText(BestmixToken.Field_OptimizationSolverOptions, t => t.OptimizationSolverOptions, DisplayWidth.ExtraLong)
            .WithDisplayHeightInPixels(100)
            .WithIsVisible(IsMultiblend)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.RecipeProjectTemplate, BestmixToken.Field_OptimizationSolverOptionsInfoTitle, BestmixToken.Field_OptimizationSolverOptionsInfo, this));

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns null, meaning no runtime overrides, unless the entity is a multiblend batch. In that
    /// case the forecast list field is made mandatory and visible both when creating and when
    /// editing.
    /// </summary>
    protected override IRuntimeFormFieldSettingOverrideProvider GetRuntimeOverrides()
    {
        if (!IsMultiblendBatch)
        {
            return null;
        }

        return new RuntimeFormFieldOverrideProvider(
            new[] { new RuntimeFieldOverrideDefinition(
                FormulaProjectFormFieldKey.ForecastList,
                mandatory: MandatorySetting.Enabled,
                visibleNew: AvailabilitySetting.Enabled,
                visibleEdit: AvailabilitySetting.Enabled) }
        );
    }

    /// <summary>
    /// The order matters. The equation form is built first, then the validator, then the minimum
    /// forecast and bin allocation shared functions, and only then the general settings form, which
    /// binds the visual values.
    /// </summary>
    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();

        // Needs the equations feature, which already excludes multi-dimension types, and the
        // multiblend subtype on the entity.
        if (this.HasUseEquationsFeature && this.Entity.DomainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name)
        {
            await this.CreateMultiblendRecipeEquationFormContext();
        }
        var parameters = await ApiClient.GetListObjects<ListParameter>();
        // The validator receives this view model and the full parameter list that was just
        // fetched.
        Validator = new RecipeProjectTemplateValidator(this, parameters);
        await this.ExecuteSharedFunction(SharedFunction.VisualizeMinimumForecast);

        // These are the same conditions under which the bin allocation fields are added later:
        // MultiblendSilver, the multiblend subtype and a non-batch project type.
        if (Permissions.HasFeature(BestmixFeature.MultiblendSilver) && this._domainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name
            && !BestmixFormulaProjectSpecificType.IsBatchProjectType(this.Entity.ProjectTypeName))
        {
            await this.ExecuteSharedFunction(SharedFunction.VisualizeMinimumBinAllocation);
        }

        await this.CreateGeneralSettingsFormContextForRecipeProjectTemplate();

        // Null counts as false. When the stored flag is set, the dimension row in the field
        // configuration grid is locked at open time; unlike the checkbox callback, this is done
        // for every project type.
        if (Entity.OnlySaveDimensionChanges ?? false)
        {
            DisableDimensionFieldConfiguration();
        }
    }

    /// <summary>
    /// Builds a new form context, adding fields in display order, and assigns it to
    /// GeneralSettingsFormContext only at the end, after every field has been added.
    /// </summary>
    public async Task CreateGeneralSettingsFormContextForRecipeProjectTemplate()
    {
        var ctx = new NorrorelFormContext<RecipeProjectTemplate>(this);

        //List fields.
        var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();
        // The animal type lookup is added for every subtype and project type.
        ctx.AddFieldForeignKeyLookup(
            this,
            this,
            BestmixToken.UILabel_UseNutrientSelectionOfAnimalType,
            x => x.AnimalType,
            animalTypes);
        // Multi-dimension types only show the list source name, read-only and bound one way, with
        // no way to choose it here.
        if (IsMultiDimensionType)
        {
            ctx.AddFieldText(BestmixToken.Field_UseListsFrom, x => x.MultiDimensionListSorceName)
                .WithIsOneWayBinding(true)
                .WithIsReadOnly(true)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                    BestmixImage.RecipeProjectTemplate,
                    BestmixToken.Tooltip_UseListsFrom,
                    BestmixToken.Field_MultiDimensionUseListsFromInfo,
                    this));
        }
        else if ((this._domainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name) && this.Permissions.HasFeature(BestmixFeature.Dimension) && this._appSettings.UseDimensions
            && (this.Permissions.HasFeature(BestmixFeature.MultiblendSilver) || this.Permissions.HasFeature(BestmixFeature.MultiblendGold) || this.Permissions.HasFeature(BestmixFeature.MultiblendPlatinum)))
        {
            // Reached for the multiblend subtype with the Dimension feature, the UseDimensions
            // setting and at least one of the Silver, Gold or Platinum features. Picking a value
            // calls the API function and then re-notifies AreListsReadOnly, so the list lookups
            // re-evaluate their read-only state.
            ctx.AddFieldEnumLookup(
                this,
                BestmixToken.Field_UseListsFrom,
                t => t.ListsSourceName,
                NorrorelEnum.GetAll<BestmixMultiblendListsSource>(),
                ApiFunction.SetListsSourceForRecipeProjectTemplate,
                _ =>
                {
                    NotifyOfPropertyChange(() => AreListsReadOnly);
                    return Task.CompletedTask;
                })
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                    BestmixImage.RecipeProjectTemplate,
                    BestmixToken.Tooltip_UseListsFromDimension,
                    BestmixToken.Field_UseListsFromInfo,
                    this));

            // The dimension lookup appears only under the same conditions as the list-source
            // lookup above.
            var dimensions = await ApiClient.GetListObjects<ListDimension>();
            ctx.AddFieldForeignKeyLookup(
                this,
                this,
                BestmixToken.Field_Dimension,
                x => x.Dimension,
                dimensions);
        }

        // Uses the same feature and setting conditions as the list-source lookup, plus any
        // multi-dimension type. The callback locks or restores the dimension field configuration.
        if (this.IsMultiDimensionType || (this._domainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name && this.Permissions.HasFeature(BestmixFeature.Dimension)
            && this._appSettings.UseDimensions && (this.Permissions.HasFeature(BestmixFeature.MultiblendSilver) || this.Permissions.HasFeature(BestmixFeature.MultiblendGold) || this.Permissions.HasFeature(BestmixFeature.MultiblendPlatinum))))
        {

            ctx.AddFieldCheckBox(BestmixToken.Field_OnlySaveDimensionChanges,
                t => t.OnlySaveDimensionChanges,
                this.OnOnlySaveDimensionChangesChanged).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                BestmixImage.RecipeProjectTemplate,
                BestmixToken.Tooltip_FieldInformation
                    .WithParams(BestmixToken.Field_OnlySaveDimensionChanges), 
                BestmixToken.Field_OnlySaveDimensionChangesInfo,
                this));
        }

        // Fetched once and reused for the main, transfer, stock, contract stock and average price
        // pricelist lookups.
        var pricelists = await ApiClient.GetListObjects<ListIngredientPricelist>();

        // Multi-dimension types get no main pricelist lookup.
        if (!IsMultiDimensionType)
        {
            ctx.AddFieldForeignKeyLookup(
                this,
                this,
                BestmixToken.Field_Pricelist,
                x => x.IngredientPricelist,
                pricelists).WithDisplayWidth(DisplayWidth.ExtraLong).WithDynamicIsReadOnly(() => AreListsReadOnly);
        }

        // Null when the working data set has no consumption weight unit. It becomes the postfix of
        // the minimum forecast and minimum bin allocation fields.
        var unit = _workingDataSet.ConsumptionWeightUnit?.DescriptionOrNoDescription;

        // Only UnitSystem is null-propagated; CompositionUnit itself is dereferenced directly. The
        // result is the postfix of the batch weight field.
        var compositionUnit = this._workingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;

        // Everything from here to the end of this block is added only for the multiblend subtype.
        if (_domainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name)
        {
            if (!IsMultiDimensionType)
            {
                // The API filter asks only for forecast lists the user has read permission on.
                var forecastLists =
                    await ApiClient.GetListObjects<ListForecastList>(
                        new ApiFilter { { "HasReadPermission", "True" } });
                ctx.AddFieldForeignKeyLookup(
                    this,
                    this,
                    BestmixToken.Field_ForecastList,
                    x => x.ForecastList,
                    forecastLists).WithDisplayWidth(DisplayWidth.ExtraLong).WithDynamicIsReadOnly(() => AreListsReadOnly);
            }
            


            // Bound to the visual value. Edits go through SetMinimumForecast, which updates
            // HasMinimumForecast and clamps negative input.
            var minForecast = ctx.AddFieldNumeric(
                BestmixToken.Field_MinimumForecast,
                x => x.VisualMinimumForecast,
                DisplayWidth.Normal,
                SetMinimumForecast,
                null)
                .WithActivateEditorOnLoad(true);
            minForecast.PostfixToken = NorrorelTranslateToken.FromText(unit);
            minForecast.NumberOfDecimals = 4;
            // Seeded from the stored MinimumForecast, not the visual value, so the action lookup
            // starts out visible exactly when a minimum is saved.
            this.HasMinimumForecast = Entity.MinimumForecast != null;

            // The choices depend on the project type, null input is refused, and the lookup is
            // visible only while a minimum forecast is set.
            ctx.AddFieldEnumLookup(
                    BestmixToken.Field_MinimumForecastAction,
                    t => t.MinimumForecastAction.Name,
                    BestmixMinimumForecastActionType.GetForProjectType(this.Entity?.ProjectTypeName),
                    SetMinimumForecastActionName,
                    displayWidth: DisplayWidth.Long,
                    allowNullInput: false)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => HasMinimumForecast)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                    BestmixImage.RecipeProjectTemplate,
                    BestmixToken.Tooltip_FieldInformation
                        .WithParams(BestmixToken.Field_MinimumForecastAction),
                    BestmixToken.Field_MinimumForecastActionInfo,
                    this));

            // Transfer settings exist only for multi-dimension projects inside the multiblend
            // subtype.
            if (IsMultiDimensionType)
            {
                ctx.AddFieldCheckBox(
                        BestmixToken.Field_ApplyTransfer,
                        t => t.ApplyTransfer,
                        this.ApplyTransferChanged);

                // The mirror flag is seeded from the entity after the checkbox is added; null
                // counts as false.
                ApplyTransfer = Entity.ApplyTransfer ?? false;

                ctx.AddFieldForeignKeyLookup(
                this,
                this,
                BestmixToken.Field_TransferPricelist,
                x => x.TransferPricelist,
                pricelists)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => ApplyTransfer)
                .WithDisplayWidth(DisplayWidth.ExtraLong);
            }
            
            // Fetched whenever the subtype is multiblend, even when the following branch adds no
            // stock fields.
            var stocklists = await ApiClient.GetListObjects<ListStocklist>();
            // Stock and contract stock lookups with their pricelists need MultiblendGold and the
            // multi-site project type.
            if (this.Permissions.HasFeature(BestmixFeature.MultiblendGold) && Entity.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectMultiSite.Name)
            {
                ctx.AddFieldCheckBox(
                    BestmixToken.Field_ApplyStock,
                    t => t.ApplyStock,
                    this.ApplyStockChanged);

                ApplyStock = Entity.ApplyStock ?? false;

                ctx.AddFieldForeignKeyLookup(
                    this,
                    this,
                    BestmixToken.Field_StockList,
                    x => x.Stocklist,
                    stocklists)
                    .WithIndentation(25)
                    .WithDynamicIsVisible(() => ApplyStock)
                    .WithDisplayWidth(DisplayWidth.ExtraLong)
                    .WithDynamicIsReadOnly(() => AreListsReadOnly);

                ctx.AddFieldForeignKeyLookup(
                    this,
                    this,
                    BestmixToken.Field_StockPricelist,
                    x => x.StockPricelist,
                    pricelists)
                    .WithIndentation(25)
                    .WithDynamicIsVisible(() => ApplyStock)
                    .WithDisplayWidth(DisplayWidth.ExtraLong)
                    .WithDynamicIsReadOnly(() => AreListsReadOnly);

                // Contract
                ctx.AddFieldCheckBox(
                    BestmixToken.Field_ApplyContractStock,
                    t => t.ApplyContractStock,
                    this.ApplyContractStockChanged);

                ApplyContractStock = Entity.ApplyContractStock ?? false;

                ctx.AddFieldForeignKeyLookup(
                        this,
                        this,
                        BestmixToken.Field_ContractStockList,
                        x => x.ContractStocklist,
                        stocklists)
                    .WithIndentation(25)
                    .WithDynamicIsVisible(() => ApplyContractStock)
                    .WithDisplayWidth(DisplayWidth.ExtraLong)
                    .WithDynamicIsReadOnly(() => AreListsReadOnly);

                ctx.AddFieldForeignKeyLookup(
                        this,
                        this,
                        BestmixToken.Field_ContractStockPricelist,
                        x => x.ContractStockPricelist,
                        pricelists)
                    .WithIndentation(25)
                    .WithDynamicIsVisible(() => ApplyContractStock)
                    .WithDisplayWidth(DisplayWidth.ExtraLong)
                    .WithDynamicIsReadOnly(() => AreListsReadOnly);
            }

            // Contract, priority rule and average price settings apply only to multi-site and
            // single-site projects; each needs its own feature level.
            if (Entity.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectMultiSite.Name || Entity.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectSingleSite.Name)
            {
                if (Permissions.HasFeature(BestmixFeature.MultiblendSilver))
                {
                    ctx.AddFieldCheckBox(
                        BestmixToken.Field_ApplyContract,
                        t => t.ApplyContract);
                }
                if (this.Permissions.HasFeature(BestmixFeature.MultiblendGold))
                {
                    ctx.AddFieldCheckBox(
                        BestmixToken.Field_UsePriorityRule,
                        t => t.UsePriorityRule)
                        .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                    BestmixImage.RecipeProjectTemplate,
                    BestmixToken.Tooltip_FieldInformation
                        .WithParams(BestmixToken.Field_UsePriorityRule),
                    BestmixToken.Field_UsePriorityRuleInfo,
                    this));

                    ctx.AddFieldCheckBox(
                        BestmixToken.Field_SaveAveragePrices,
                        t => t.SaveAveragePrices,
                        this.SaveAveragePriceChanged);

                    // SaveAveragePrices is read without a null fallback, unlike the other flags
                    // seeded above.
                    this.SaveAveragePrice = Entity.SaveAveragePrices;

                    ctx.AddFieldForeignKeyLookup(
                        this,
                        this,
                        BestmixToken.Field_Pricelist,
                        x => x.AveragePriceList,
                        pricelists)
                        .WithIndentation(25)
                        .WithDynamicIsVisible(() => SaveAveragePrice)
                        .WithDisplayWidth(DisplayWidth.ExtraLong)
                        .WithDynamicIsReadOnly(() => AreListsReadOnly);
                }
            }

            // Properties only from gold
            if (this.Permissions.HasFeature(BestmixFeature.MultiblendGold) && Entity.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name)
            {
                // The Gold multi-dimension branch adds only the checkboxes, with no stock or
                // pricelist lookups beneath them.
                ctx.AddFieldCheckBox(
                    BestmixToken.Field_ApplyStock,
                    t => t.ApplyStock,
                    this.ApplyStockChanged);

                ApplyStock = Entity.ApplyStock ?? false;

                ctx.AddFieldCheckBox(
                    BestmixToken.Field_ApplyContractStock,
                    t => t.ApplyContractStock,
                    this.ApplyContractStockChanged);

                ApplyContractStock = Entity.ApplyContractStock ?? false;

                ctx.AddFieldCheckBox(
                        BestmixToken.Field_UsePriorityRule,
                        t => t.UsePriorityRule)
                    .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                        BestmixImage.RecipeProjectTemplate,
                        BestmixToken.Tooltip_FieldInformation
                            .WithParams(BestmixToken.Field_UsePriorityRule),
                        BestmixToken.Field_UsePriorityRuleInfo,
                        this));
            }

            // After the API function sets the source, IsBatchWeightSourceMultiblend is re-notified
            // so that the batch weight field shows or hides.
            ctx.AddFieldEnumLookup(
                this,
                BestmixToken.Field_UseBatchWeightFrom,
                t => t.BatchWeightSourceName,
                Domain.NorrorelEnums.BestmixBatchWeightSource.GetAll(),
                Domain.ApiFunctions.ApiFunction.SetBatchWeightSourceForRecipeProjectTemplate,
                _ =>
                {
                    NotifyOfPropertyChange(() => IsBatchWeightSourceMultiblend);
                    return Task.CompletedTask;
                });
        }

        // The batch weight field is added for every subtype, with the composition unit as postfix
        // and two decimals.
        var batchWeight = ctx.AddFieldNumeric(BestmixToken.Field_BatchWeight,
                x => x.VisualBatchWeight,
                DisplayWidth.Normal,
                SetBatchWeight);
        batchWeight.PostfixToken = NorrorelTranslateToken.FromText(compositionUnit);
        batchWeight.NumberOfDecimals = 2;

        // Under the multiblend subtype the batch weight field is indented and shown only when the
        // weight source is Multiblend.
        if (_domainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name)
        {
            batchWeight.Indentation = 25;
            batchWeight.DynamicIsVisible = () => IsBatchWeightSourceMultiblend;
            if (HasUseProductsFeature)
            {
                // The mirror flag is set before the checkbox and its dependent compare-analysis
                // field are added, so the field's first visibility check sees the stored value.
                this.CompareWithProduction = Entity.CompareWithProduction ?? false;
                ctx.AddFieldCheckBox(
                    BestmixToken.Field_CompareWithProduction,
                    t => t.CompareWithProduction,
                    this.OnCompareWithProductionChanged);


                ctx.AddFieldCheckBox(BestmixToken.Field_CompareAnalysis,
                        t => t.CompareAnalysis).WithIndentation(25)
                    .WithDynamicIsVisible(() => CompareWithProduction)
                    .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                        BestmixImage.RecipeProjectTemplate,
                        BestmixToken.Tooltip_FieldInformation
                            .WithParams(BestmixToken.Field_CompareAnalysis),
                        BestmixToken.Field_CompareAnalysisInfo,
                        this));
            }

            // The local integer and local lower/upper limit checkboxes appear for every multiblend
            // project type.
            ctx.AddFieldCheckBox(BestmixToken.Field_UseLocalIntegerRestrictions,
                t => t.UseLocalIntegerRestrictions);
            ctx.AddFieldCheckBox(BestmixToken.Field_UseLocalLowerUpperLimits,
                t => t.UseLocalLowerUpperLimits);


            
            // Batch projects get neither the single-blend optimisation checkbox nor the
            // sensitivity checkbox.
            if (Entity.ProjectTypeName != BestmixFormulaProjectSpecificType.MultiblendProjectBatch.Name)
            {
                ctx.AddFieldCheckBox(BestmixToken.Field_ExecuteSingleblendOptimization,
                        t => t.ExecuteSingleBlendOptimization)
                    .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                        BestmixImage.RecipeProjectTemplate,
                        BestmixToken.Tooltip_FieldInformation
                            .WithParams(BestmixToken.Field_ExecuteSingleblendOptimization),
                        BestmixToken.Field_ExecuteSingleblendOptimizationInfo,
                        this));

                ctx.AddFieldCheckBox(BestmixToken.Field_CalculateSensitivity,
                        t => t.CalculateSensitivity)
                    .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                        BestmixImage.RecipeProjectTemplate,
                        BestmixToken.Tooltip_FieldInformation
                            .WithParams(BestmixToken.Field_CalculateSensitivity),
                        BestmixToken.Field_CalculateSensitivityInfo,
                        this));
            }

            // The information dialog title uses the PreviousSolution label, not the field's own
            // token.
            ctx.AddFieldCheckBox(BestmixToken.Field_CompareWithPreviousSolution,
                    t => t.CompareWithPreviousSolution)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                    BestmixImage.RecipeProjectTemplate,
                    BestmixToken.Tooltip_FieldInformation
                        .WithParams(BestmixToken.UILabel_PreviousSolution),
                    BestmixToken.Field_CompareWithPreviousSolutionInfo,
                    this));

            
            // Bin allocation, swing constraints and constraint auto-loading all need
            // MultiblendSilver.
            if (Permissions.HasFeature(BestmixFeature.MultiblendSilver))
            {
                // Bin allocation. We don't have this for the batches.
                if (!BestmixFormulaProjectSpecificType.IsBatchProjectType(Entity.ProjectTypeName))
                {
                    // Seeded from ApplyBinAllocation, with null counted as false, before the
                    // checkbox whose callback keeps it current.
                    UseBinAllocation = Entity.ApplyBinAllocation ?? false;

                    ctx.AddFieldCheckBox(BestmixToken.Field_ApplyBinAllocation,
                        t => t.ApplyBinAllocation,
                        UseBinAllocationChanged);
                
                    // Edits go through SetMinimumBinAllocation, which clamps negative values to
                    // zero. The field is visible and required only while bin allocation is on.
                    var minimumAmountForBinAllocation = ctx.AddFieldNumeric(BestmixToken.Field_MinimumAmountForBinAllocation,
                        t => t.VisualMinimumAmountForBinAllocation,
                        DisplayWidth.Normal,
                        SetMinimumBinAllocation)
                        .WithIndentation(25).WithDynamicIsVisible(() => UseBinAllocation).WithDynamicIsRequired(() => UseBinAllocation);
                    minimumAmountForBinAllocation.PostfixToken = NorrorelTranslateToken.FromText(unit);
                    minimumAmountForBinAllocation.NumberOfDecimals = 2;

                    ctx.AddFieldCheckBox(BestmixToken.Field_ShowAlternativeSolutions,
                            t => t.ShowAlternativeSolutions)
                        .WithIndentation(25).WithDynamicIsVisible(() => UseBinAllocation)
                        .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                            BestmixImage.RecipeProjectTemplate,
                            BestmixToken.Tooltip_FieldInformation
                                .WithParams(BestmixToken.Field_ShowAlternativeSolutions),
                            BestmixToken.Field_ShowAlternativeSolutionsInfo,
                            this));
                }
                // The swing constraints setting is offered only when the working data set reports
                // swing as enabled.
                if (_workingDataSet.SwingEnabled())
                {
                    ctx.AddFieldEnumLookup(
                        this,
                        BestmixToken.Field_ApplySwingConstraints,
                        t => t.ApplySwingConstraintsSettingName,
                        BestmixApplySwingConstraintsSetting.GetAll(),
                        ApiFunction.SetApplySwingConstraintsSettingForRecipeProjectTemplate);
                }
                
                // Only for types that are neither batch nor multi-dimension. WithKey ties the
                // checkbox to its form field key.
                if (!BestmixFormulaProjectSpecificType.IsBatchProjectType(Entity.ProjectTypeName) && !BestmixFormulaProjectSpecificType.IsMultiDimensionType(Entity.ProjectTypeName))
                {
                    ctx.AddFieldCheckBox(BestmixToken.Field_AutoLoadConstraintsBeforeOptimization,
                        t => t.AutoLoadConstraintsBeforeOptimization).WithKey(FormulaProjectFormFieldKey.AutoLoadConstraintsBeforeOptimization);
                }
            }

            // Every multiblend type except multi-dimension gets this checkbox, also under a form
            // field key.
            if (!BestmixFormulaProjectSpecificType.IsMultiDimensionType(Entity.ProjectTypeName))
            {
                ctx.AddFieldCheckBox(BestmixToken.Field_EnforceSavingBeforePostProcessing,
                    t => t.EnforceSavingBeforePostProcessing).WithKey(FormulaProjectFormFieldKey.EnforceSavingBeforePostProcessing);
            }
        }


        // The lambda reads Entity each time it runs, so the context follows whatever entity the
        // view model currently holds.
        ctx.DynamicEntity = () => Entity;
        GeneralSettingsFormContext = ctx;
    }

    /// <summary>
    /// Sets nothing when report definitions are not allowed. Otherwise multiblend builds the recipe
    /// item selection and every other subtype builds the project item selection, both under the
    /// same grid user setting key.
    /// </summary>
    public override void CreateReportDefinitionSelections()
    {
        if (AllowReportDefinitions)
        {
            if (IsMultiblend)
            {
                RecipeItemReportDefinitionSelection = RecipeItemReportDefinitionSelectionValueViewModel<FormulaProjectTemplateEditViewModel<RecipeProjectTemplate>>.Build(this, UserSettingKey.FormulaProjectTemplate_Edit_ReportDefinitionSelectionGrid);
            }
            else
            {
                ProjectItemReportDefinitionSelection = ReportDefinitionSelectionValueViewModel<FormulaProjectTemplateEditViewModel<RecipeProjectTemplate>>.Build(this, UserSettingKey.FormulaProjectTemplate_Edit_ReportDefinitionSelectionGrid);
            }
        }
    }

    /// <summary>
    /// Multi-dimension projects return before touching any configuration. When the box is checked,
    /// the intermediate screen setting for the Dimension field becomes mandatory and visible for
    /// new and edit, and the configuration row is then locked. Unchecking restores the row's base
    /// values.
    /// </summary>
    private Task OnOnlySaveDimensionChangesChanged(bool dimensionOnly)
    {
        if (Entity.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name)
        {
            return Task.CompletedTask;
        }

        if (dimensionOnly)
        {
            // The domain key is built from the Dimension form field key name; the result is used
            // without a null check.
            var setting = Entity.TemplateSettings.IntermediateScreenSettings
                .GetByDomainKey(OverwritableObject.CreateDomainKey(FormulaProjectFormFieldKey.Dimension.Name));

            setting.IsUserMandatory = true;
            setting.IsVisibleEdit = true;
            setting.IsVisibleNew = true;
            DisableDimensionFieldConfiguration();
        }
        else
        {
            RestoreDimensionFieldConfiguration();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing when the grid has no Dimension row. Otherwise it forces availability for new
    /// and edit and the mandatory setting to Disabled, then notifies IsMandatoryReadonly so the row
    /// redraws its mandatory state.
    /// </summary>
    private void DisableDimensionFieldConfiguration()
    {
        var formPropertySetting = GetScreenSettingForFormField(FormulaProjectFormFieldKey.Dimension);
        if (formPropertySetting != null)
        {
            // The cast assumes the row's key setting is an overridable attribute; any other type
            // would throw here.
            var keySetting = (OverridableFormFieldSettingAttribute)formPropertySetting.KeySetting;

            keySetting.OverrideAvailabilityForNew = AvailabilitySetting.Disabled;
            keySetting.OverrideAvailabilityForEdit = AvailabilitySetting.Disabled;
            keySetting.OverrideMandatory = MandatorySetting.Disabled;
            formPropertySetting.NotifyOfPropertyChange(
                nameof(FormPropertySettingRow.IsMandatoryReadonly));
        }
    }

    /// <summary>
    /// Reverses DisableDimensionFieldConfiguration by restoring the attribute's base values, with
    /// the same notification. It does nothing when the row is missing.
    /// </summary>
    private void RestoreDimensionFieldConfiguration()
    {
        var setting = GetScreenSettingForFormField(FormulaProjectFormFieldKey.Dimension);
        if (setting != null)
        {
            ((OverridableFormFieldSettingAttribute)setting.KeySetting).RestoreBaseValues();

            setting.NotifyOfPropertyChange(
                nameof(FormPropertySettingRow.IsMandatoryReadonly));
        }
    }

    /// <summary>
    /// Matches on key name and returns the first match, or null when the grid has no row for the
    /// key.
    /// </summary>
    private FormPropertySettingRow GetScreenSettingForFormField(FormulaProjectFormFieldKey formFieldKey)
    {
        return FieldConfigurationScreenSettingsGridContext.Items
            .FirstOrDefault(x => x.Key.Name == formFieldKey.Name);
    }
    #endregion

    #region #Get/SetMethods

    /// <summary>
    /// HasMinimumForecast follows the raw input, so -5 still counts as set. The value sent is
    /// clamped: -5 becomes 0, 12.5 stays 12.5, and null passes through as null.
    /// </summary>
    private async Task SetMinimumForecast(double? arg)
    {
        this.HasMinimumForecast = arg is not null;

        await this.ExecuteFunction(
            ApiFunction.SetMinimumForecast,
            this.Entity,
            new FunctionArgument().WithDouble(arg is < 0 ? 0 : arg));
    }

    /// <summary>
    /// Stores the raw name on the entity and returns the enum value looked up by that name, for the
    /// lookup to display.
    /// </summary>
    private Task<BestmixMinimumForecastActionType> SetMinimumForecastActionName(string arg)
    {
        this.Entity.MinimumForecastActionName = arg;
        return Task.FromResult(BestmixMinimumForecastActionType.GetByName(arg));
    }

    /// <summary>
    /// Unchecking also writes false to CompareAnalysis, whose field is hidden while production
    /// comparison is off, so no hidden true value stays stored.
    /// </summary>
    private Task OnCompareWithProductionChanged(bool compareWithProduction)
    {
        CompareWithProduction = compareWithProduction;

        if (!compareWithProduction)
        {
            Entity.CompareAnalysis = false;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// This callback and the next three only copy the checkbox value into the mirror property,
    /// which toggles the dependent fields.
    /// </summary>
    private Task ApplyTransferChanged(bool applyTransfer)
    {
        ApplyTransfer = applyTransfer;
        return Task.CompletedTask;
    }

    private Task ApplyStockChanged(bool applyStock)
    {
        ApplyStock = applyStock;
        return Task.CompletedTask;
    }

    private Task ApplyContractStockChanged(bool applyContractStock)
    {
        ApplyContractStock = applyContractStock;
        return Task.CompletedTask;
    }

    private Task SaveAveragePriceChanged(bool saveAveragePrice)
    {
        SaveAveragePrice = saveAveragePrice;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Turning bin allocation off clears both the stored and the visual minimum amount and turns
    /// off alternative solutions. Turning it on runs the shared function that sets a default
    /// minimum on the entity.
    /// </summary>
    private async Task UseBinAllocationChanged(bool useBinAllocation)
    {
        UseBinAllocation = useBinAllocation;

        if (!useBinAllocation)
        {
            Entity.MinimumAmountForBinAllocation = null;
            Entity.VisualMinimumAmountForBinAllocation = null;
            Entity.ShowAlternativeSolutions = false;
        }
        else
        {
            await ExecuteSharedFunction(SharedFunction.SetDefaultMinimumBinAllocation, Entity);
        }
    }

    private async Task SetMinimumBinAllocation(double? arg)
    {
        // Negative input is sent as 0; null and non-negative values pass unchanged.
        await ExecuteSharedFunction(Domain.SharedFunctions.SharedFunction.SetMinimumBinAllocation, Entity, new FunctionArgument().WithDouble(arg is < 0
            ? 0 : arg));
    }

    /// <summary>
    /// Builds a separate form context holding one lookup for the multiblend recipe equation, and
    /// assigns it to EquationsFormContext.
    /// </summary>
    public async Task CreateMultiblendRecipeEquationFormContext()
    {
        var ctx = new NorrorelFormContext<RecipeProjectTemplate>(this);

        var equations = await ApiClient.GetListObjects<ListEquation>();
        // The filter limits the lookup to equations of the RecipeInMultiblend type, even though
        // all equations are fetched.
        var equationLookupFilter = new NorrorelFilter<ListEquation>(x => x.EquationType.Name, BestmixEquationType.RecipeInMultiblend.Name);

        ctx.AddFieldForeignKeyLookup(
            this,
            this,
            BestmixToken.Field_Equation,
            x => x.MultiblendRecipeEquation,
            equations,
            equationLookupFilter);
        ctx.DynamicEntity = () => Entity;

        EquationsFormContext = ctx;
    }

#endregion
}
