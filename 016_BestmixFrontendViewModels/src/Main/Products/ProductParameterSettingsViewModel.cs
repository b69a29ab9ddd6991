/*
 * Builds and shows the parameter-settings form for a formula product: pricelist, batch weights,
 * density, scrap, evaporation, reference nutrient, prices, production parameters, inclusion rate,
 * swing and product-master use options. The constructor stores the product, its product master
 * template and a set of async callbacks, and it reads the user's price-decimal setting.
 * OnInitialized builds the whole form context and then applies template settings, picking the
 * "new" or "edit" variant from IsNewlyCreatedEntity. That flag therefore has to be set before
 * initialization runs. Edits to the editable numeric fields and to the lookups are passed on to
 * the injected callbacks.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Linq.Expressions;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Frontend.ViewModels.Main.Products;

public class ProductParameterSettingsViewModel : ViewModelBase, IHasEntity<Domain.DomainObjects.Formulas.Product>
{
    /// <summary>
    /// Holds the form built by CreateAndSetSettingsFormContext; it stays null until OnInitialized
    /// has run.
    /// </summary>
    private NorrorelFormContext<Domain.DomainObjects.Formulas.Product> _settingsFormContext;
    private ProductMasterTemplate _productMasterTemplate;
    /// <summary>
    /// Number of decimals shown on the three price fields, taken from the user settings once at
    /// construction.
    /// </summary>
    private readonly int _priceValuesDecimals;
    /// <summary>
    /// Async handlers called when the user edits the matching field; each receives the new value,
    /// which can be null for the numeric ones.
    /// </summary>
    private Func<int?, Task> _setIngredientPricelist;
    private Func<double?, Task> _setBatchWeight;
    private Func<double?, Task> _setProductionCost;
    private Func<double?, Task> _setMargin;
    private Func<double?, Task> _setAddedCost;
    private Func<double?, Task> _setInclusionRate;
    private Func<BestmixFormulaEvaporationMethod, Task> _setEvaporationMethod;
    private Func<double?, Task> _setEvaporation;
    private Func<double?, Task> _setEvaporationTill;
    private readonly Func<double?, Task> _setScrap;
    /// <summary>
    /// Provides the unit system, currency, price weight unit and swing switches that decide field
    /// postfixes and which sections are built.
    /// </summary>
    private readonly WorkingDataSet _workingDataSet;

    /// <summary>
    /// Returns no view object at all, whatever context is passed.
    /// </summary>
    public override object? GetView(object? context = null) => null;

    public NorrorelFormContext<Domain.DomainObjects.Formulas.Product> SettingsFormContext
    {
        get => _settingsFormContext;
        set
        {
            // Skips the assignment and the notification when the same context is assigned again.
            if (Equals(_settingsFormContext, value)) return;
            _settingsFormContext = value;
            OnPropertyChanged(nameof(SettingsFormContext));
        }
    }

    public Domain.DomainObjects.Formulas.Product Entity { get; }
    
    /// <summary>
    /// Starts as true, so the form uses the "new" template settings unless the caller sets this to
    /// false before OnInitialized.
    /// </summary>
    private bool _isNewlyCreatedEntity = true;
    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            if (_isNewlyCreatedEntity == value) return;
            _isNewlyCreatedEntity = value;
            OnPropertyChanged(nameof(IsNewlyCreatedEntity));
        }
    }

    Domain.DomainObjects.Formulas.Product IHasEntity<Domain.DomainObjects.Formulas.Product>.Entity => Entity;

    IDomainObject IHasEntity.Entity => Entity;
    
    /// <summary>
    /// Gates both the pricelist lookup and the three price fields; it is evaluated each time it is
    /// read.
    /// </summary>
    public bool HasFunctionShowPrices => Permissions.HasFunctionPermission(
        BestmixFunctionPermission.ProductFunction_ShowPrices);

    /// <summary>
    /// Controls the swing period field through WithDynamicIsVisible; a null entity or a false/null
    /// flag hides it.
    /// </summary>
    public bool ShowSwingPeriod => Entity?.SwingUseConstraints == true;

    public ProductParameterSettingsViewModel(Domain.DomainObjects.Formulas.Product entity,
                                             ProductMasterTemplate productMasterTemplate,
                                             Func<int?, Task> setIngredientPricelist,
                                             Func<double?, Task> setBatchWeight,
                                             Func<double?, Task> setProductionCost,
                                             Func<double?, Task> setMargin,
                                             Func<double?, Task> setAddedCost,
                                             Func<double?, Task> setInclusionRate,
                                             Func<BestmixFormulaEvaporationMethod, Task> setEvaporationMethod,
                                             Func<double?, Task> setEvaporation,
                                             Func<double?, Task> setEvaporationTill,
                                             Func<double?, Task> setScrap)
    {
        this.Entity = entity;
        _productMasterTemplate = productMasterTemplate;
        _setIngredientPricelist = setIngredientPricelist;
        _setBatchWeight = setBatchWeight;
        _setProductionCost = setProductionCost;
        _setMargin = setMargin;
        _setAddedCost = setAddedCost;
        _setInclusionRate = setInclusionRate;
        _setEvaporationMethod = setEvaporationMethod;
        _setEvaporation = setEvaporation;
        _setEvaporationTill = setEvaporationTill;
        _setScrap = setScrap;
        
        // Reads the stored JSON value and falls back to 2 when the key is missing; for example, a
        // stored "4" gives four price decimals.
        _priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;

        _workingDataSet = new(ApplicationServices.ClientContext);
    }

    /// <summary>
    /// The order matters: the form context has to exist before ApplyTemplateSettings is called on
    /// it.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        await CreateAndSetSettingsFormContext();

        // Both branches read the same ProductIntermediateScreenSettings list and differ only in
        // the new/edit variant used.
        var templateSettings = IsNewlyCreatedEntity
                                   ? TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormulaFormFieldKey>(_productMasterTemplate.TemplateSettings.ProductIntermediateScreenSettings, BestmixDomainType.Product)
                                   : TemplateSettingsHelper.GetFormTemplateSettingsForEdit<FormulaFormFieldKey>(_productMasterTemplate.TemplateSettings.ProductIntermediateScreenSettings, BestmixDomainType.Product);
        
        SettingsFormContext.ApplyTemplateSettings(templateSettings);
    }
    
    /// <summary>
    /// Compares by enum name, so the evaporation percentage field is visible only while
    /// EvaporationMethodName equals Evaporation's name; a null entity gives false.
    /// </summary>
    public bool ShowEvaporation => Entity?.EvaporationMethodName == BestmixFormulaEvaporationMethod.Evaporation.Name;

    public bool ShowEvaporationTill => Entity?.EvaporationMethodName == BestmixFormulaEvaporationMethod.EvaporationTill.Name;

    /// <summary>
    /// Creates a fresh form context, adds fields section by section (some only under a permission,
    /// feature or swing setting), binds it to Entity and publishes it through SettingsFormContext.
    /// </summary>
    private async Task CreateAndSetSettingsFormContext()
    {
        var formContext = new NorrorelFormContext<Domain.DomainObjects.Formulas.Product>();

        #region Pricelist

        if (HasFunctionShowPrices)
        {
            // Fetches every ingredient pricelist; the lookup below offers this list and narrows it
            // with the customer filter.
            var allIngredientPricelists = await ApiClient.GetListObjects<ListIngredientPricelist>();

            // Restricts the selectable pricelists to the entity's own customer plus the base
            // customer.
            var customerPricelistFilter = Entity?.CreateBaseAndSpecificCustomerFilter<Domain.DomainObjects.IngredientPricelist>(includeBaseCustomer: true);

            // Entity is dereferenced with the null-forgiving operator here, so this section needs
            // a non-null entity.
            var currentPricelist =
                allIngredientPricelists.FirstOrDefault(x => x.Id == Entity!.IngredientPricelistId);

            var hasNoPricelist = Entity?.CustomerId == -1;
            
            // Example: CustomerId -1 with a current pricelist whose CustomerId is 5 gives true; a
            // missing current pricelist also gives true, because null differs from -1.
            var pricelistFieldIsNotVisible = hasNoPricelist && currentPricelist?.CustomerId != -1;
            var showPricelistField = true;
            if (pricelistFieldIsNotVisible)
            {
                var productMasterPricelistSetting = _productMasterTemplate.TemplateSettings.ProductIntermediateScreenSettings.FirstOrDefault(x => x.PropertyName == FormulaFormFieldKey.Pricelist.Name);
                // With no matching template setting the field stays visible; when it is shown, the
                // pricelist override on the entity is reset to its default.
                showPricelistField = productMasterPricelistSetting?.IsUserMandatory ?? true;
                if (showPricelistField)
                    Entity.IngredientPricelistIdOverride = default;
            }
            
            // The item list and the filter are captured by lambdas, so the lookup always uses the
            // values fetched above; a selection passes its Id, or null, to the pricelist callback.
            formContext
               .AddFieldForeignKeyLookup(this,
                                         this,
                                         label: BestmixToken.Field_Pricelist,
                                         foreignKeyObjectProperty: x => x.IngredientPricelist,
                                         lookupItemList: () => allIngredientPricelists,
                                         dynamicFilter: () => customerPricelistFilter,
                                         additionalOnSelectItemChanged: async key => await _setIngredientPricelist(key?.Id))
               .WithDisplayWidth(DisplayWidth.Full)
               .WithKey(FormulaFormFieldKey.Pricelist)
               .WithIsVisible(showPricelistField);
        }
        #endregion

        #region Batch weight

        // Null when the working data set has no unit system; the text is used as the postfix for
        // both batch weight fields.
        var unit = _workingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;

        var batchWeighField = 
        formContext
            .AddFieldNumeric(BestmixToken.Field_BatchWeight, x => x.VisualBatchWeight,
                             onFieldUserEdited: _setBatchWeight,
                             displayWidth: DisplayWidth.Small)
            .WithKey(FormulaFormFieldKey.BatchWeight);
        // Postfix and decimals are set on the returned field object after it is created, not
        // through the fluent With... calls.
        batchWeighField.PostfixToken = NorrorelTranslateToken.FromText(unit);
        batchWeighField.NumberOfDecimals = 2;

        #endregion
        
        #region NetBatch weight
        
        // Read-only counterpart of batch weight; it has no edit callback and only shows the
        // entity's value.
        var netBatchWeight =  
        formContext
            .AddFieldNumeric(BestmixToken.Field_NetBatchWeight, x => x.VisualNetBatchWeight,
                             displayWidth: DisplayWidth.Small)
            .WithIsReadOnly(true)
            .WithKey(FormulaFormFieldKey.NetBatchWeight);
        netBatchWeight.PostfixToken = NorrorelTranslateToken.FromText(unit);
        netBatchWeight.NumberOfDecimals = 2;
        #endregion
        #region Density
        
        // The density field is added only for liquid recipes, with the density unit as its
        // postfix; Entity is dereferenced directly here as well.
        if (Entity.LiquidRecipe)
        {
            var unitDensity = _workingDataSet.UnitSystem?.DensityUnit?.DescriptionOrNoDescription;
            
            var densityField =  formContext
                 .AddFieldNumeric(BestmixToken.Field_Density, x => x.VisualDensity,
                                  displayWidth: DisplayWidth.Small)
                 .WithIsReadOnly(true)
                 .WithKey(FormulaFormFieldKey.Density);
            densityField.PostfixToken = NorrorelTranslateToken.FromText(unitDensity);
            densityField.NumberOfDecimals = 2;
        }
        #endregion

        #region Scrap

        // Scrap is editable and shown as a percentage with two decimals; edits go to the scrap
        // callback.
        formContext
           .AddFieldNumeric(BestmixToken.Field_Scrap, x => x.VisualScrap,
                            onFieldUserEdited: _setScrap,
                            displayWidth: DisplayWidth.Small)
           .WithKey(FormulaFormFieldKey.Scrap)
           .WithNumberOfDecimals(2)
           .WithPostfixToken(NorrorelTranslateToken.FromText("%"));

        #endregion

        #region Evaporation

        // The whole evaporation block, including method, percentage and "till" fields, is built
        // only when the Evaporation feature is enabled.
        if (Permissions.HasFeature(BestmixFeature.Evaporation))
        {
            var evaporationMethods = BestmixFormulaEvaporationMethod.GetAllForDropdown();

            // After the method callback completes, the two visibility properties are re-announced
            // so the dynamic visibility of the dependent fields is evaluated again.
            formContext
               .AddFieldEnumLookup(this,
                                   BestmixToken.Field_EvaporationMethod,
                                   x => x.EvaporationMethodName,
                                   evaporationMethods,
                                   NorrorelApiFunction.Nothing,
                                   additionalOnSelectItemChanged: async key =>
                                                       {
                                                           await _setEvaporationMethod(key);
                                                           NotifyOfPropertyChange(nameof(ShowEvaporation));
                                                           NotifyOfPropertyChange(nameof(ShowEvaporationTill));
                                                       })
               .WithIsReadOnly(true)
               .WithKey(FormulaFormFieldKey.EvaporationMethod);
            
            #region Evaporation

            // Shown indented under the method and only while ShowEvaporation is true.
            formContext
               .AddFieldNumeric(BestmixToken.Field_Evaporation, x => x.VisualEvaporation,
                                onFieldUserEdited: _setEvaporation,
                                displayWidth: DisplayWidth.Small)
               .WithIndentation()
               .WithNumberOfDecimals(2)
               .WithDynamicIsVisible(() => ShowEvaporation)
               .WithPostfixToken(NorrorelTranslateToken.FromText("%"))
               .WithIsReadOnly(true)
               .WithKey(FormulaFormFieldKey.EvaporationMethod);
            #endregion
            #region Evaporation till

            // Shown only while ShowEvaporationTill is true, with a dry-matter percentage token as
            // its postfix instead of a plain "%".
            formContext
               .AddFieldNumeric(BestmixToken.Field_EvaporationTill, x => x.VisualEvaporationTill,
                                onFieldUserEdited: _setEvaporationTill,
                                displayWidth: DisplayWidth.Small)
               .WithIndentation()
               .WithNumberOfDecimals(2)
               .WithDynamicIsVisible(() => ShowEvaporationTill)
               .WithPostfixToken(BestmixToken.Field_PercentageDM)
               .WithIsReadOnly(true)
               .WithKey(FormulaFormFieldKey.EvaporationMethod);
        }
        #endregion

        #endregion

        #region Reference nutrient

        // The reference nutrient and its value are display-only: one-way bound and read-only.
        formContext
           .AddFieldText(BestmixToken.Field_ReferenceNutrient, x => x.ReferenceNutrient, displayWidth: DisplayWidth.Wide)
           .WithIsOneWayBinding(true)
           .WithIsReadOnly(true)
           .WithKey(FormulaFormFieldKey.ReferenceNutrient);
        
        // Shares its key with the text field above, so template settings keyed on
        // ReferenceNutrient match both fields.
        formContext
           .AddFieldNumeric(BestmixToken.Field_ReferenceNutrientValue, x => x.VisualReferenceNutrientValue, displayWidth: DisplayWidth.Small)
           .WithIsOneWayBinding(true)
           .WithIsReadOnly(true)
           .WithKey(FormulaFormFieldKey.ReferenceNutrient);

        #endregion

        #region Prices

        // Same permission check as the pricelist section; without it none of the price fields are
        // added.
        if (HasFunctionShowPrices)
        {
            // Currency over price weight unit, such as "EUR / kg"; a missing currency or unit
            // leaves that side empty, giving for example " / kg".
            string unitPrice = $"{_workingDataSet?.Currency?.DescriptionOrNoDescription} / {_workingDataSet?.PriceWeightUnit?.DescriptionOrNoDescription}";

            #region Production cost

            var productionCost = 
            formContext
                .AddFieldNumeric(BestmixToken.Field_ProductionCost, x => x.VisualProductionCost, 
                                 displayWidth: DisplayWidth.Auto, onFieldUserEdited: _setProductionCost)
                .WithKey(FormulaFormFieldKey.ProductionCost);
            productionCost.PostfixToken = NorrorelTranslateToken.FromText(unitPrice);
            // Uses the user's price decimals, unlike the fixed two decimals on the weight and
            // percentage fields.
            productionCost.NumberOfDecimals = _priceValuesDecimals;

            #endregion

            #region Margin

            var marginField = 
            formContext
                .AddFieldNumeric(BestmixToken.Field_Margin, x => x.VisualMargin, 
                                 displayWidth: DisplayWidth.Auto, onFieldUserEdited: _setMargin)
                .WithKey(FormulaFormFieldKey.Margin);
            marginField.PostfixToken = NorrorelTranslateToken.FromText(unitPrice);
            marginField.NumberOfDecimals = _priceValuesDecimals;

            #endregion

            #region Added cost

            var addedCost= 
            formContext
                .AddFieldNumeric(BestmixToken.Field_AddedCost, x => x.VisualAddedCost, 
                                 displayWidth: DisplayWidth.Auto, onFieldUserEdited: _setAddedCost)
                .WithKey(FormulaFormFieldKey.AddedCost);
            addedCost.PostfixToken = NorrorelTranslateToken.FromText(unitPrice);
            addedCost.NumberOfDecimals = _priceValuesDecimals;

            #endregion
        }
        
        #endregion

        #region Production parameters

        // Shown for information only; the checkbox is read-only.
        formContext
            .AddFieldCheckBox(BestmixToken.Field_ApplyProductionParameters, x => x.ApplyProductionParameters)
            .WithKey(FormulaFormFieldKey.ApplyProductionParameters)
            .WithIsReadOnly(true);

        #endregion

        #region Inclution rate

        // The inclusion rate is editable and routed to its callback; the dry-matter rate below is
        // read-only.
        formContext
            .AddFieldNumeric(BestmixToken.Field_InclusionRate, x => x.VisualInclusionRate, 
                             onFieldUserEdited: _setInclusionRate, 
                             displayWidth: DisplayWidth.Small)
            .WithPostfixToken(NorrorelTranslateToken.FromText("%"))
            .WithNumberOfDecimals(2)
            .WithKey(FormulaFormFieldKey.InclusionRate);

        formContext
            .AddFieldNumeric(BestmixToken.Field_InclusionRateDM, x => x.VisualInclusionRateDM,
                             displayWidth: DisplayWidth.Small)
            .WithPostfixToken(NorrorelTranslateToken.FromText("%"))
            .WithNumberOfDecimals(2)
            .WithIsReadOnly(true)
            .WithKey(FormulaFormFieldKey.InclusionRateDM);
        #endregion
        
        #region Dimension
        
        // Dimension, product master and recipe are all read-only, one-way text fields.
        formContext
            .AddFieldText(BestmixToken.Field_Dimension, x => x.Dimension, displayWidth: DisplayWidth.Wide)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true)
            .WithKey(FormulaFormFieldKey.Dimension);
        
        #endregion
        #region ProductMaster
        
        formContext
            .AddFieldText(BestmixToken.Field_ProductMaster, x => x.ProductMaster, displayWidth: DisplayWidth.Full)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true)
            .WithKey(FormulaFormFieldKey.ProductMaster);
        #endregion
        #region Recipe
        
        formContext
            .AddFieldText(BestmixToken.Field_Recipe, x => x.Recipe.DisplayValue, displayWidth: DisplayWidth.Full)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true)
            .WithKey(FormulaFormFieldKey.Recipe);
        
        #endregion
        
        #region Swing

        // The swing section is built only when swing is enabled in the working data set; the
        // period field also needs swing periods to be enabled.
        if (_workingDataSet.SwingEnabled())
        {
            #region Swing use constraints
            
            formContext
               .AddFieldCheckBox(BestmixToken.Field_UseSwingConstraints, x => x.SwingUseConstraints)
               .WithIsReadOnly(true)
               .WithKey(FormulaFormFieldKey.UseSwingConstraints);

            #endregion
            
            if (_workingDataSet.SwingPeriodEnabled())
            {
                #region Swing Period

                // Keyed like the use-constraints checkbox, indented under it, and visible only
                // while ShowSwingPeriod is true.
                formContext
                   .AddFieldNumericInt(BestmixToken.Field_SwingPeriod, x => x.SwingPeriod, width: DisplayWidth.Small)
                   .WithIndentation()
                   .WithIsReadOnly(true)
                   .WithKey(FormulaFormFieldKey.UseSwingConstraints)
                   .WithDynamicIsVisible(() => ShowSwingPeriod)
                   .WithPostfixToken(BestmixToken.UiLabel_Days_Suffix);

                #endregion
            }

            #region Swing Exclude

            // This is the only editable field in the swing section.
            formContext
               .AddFieldCheckBox(BestmixToken.Field_ExcludeFromSwing, x => x.ExcludeFromSwing)
               .WithKey(FormulaFormFieldKey.ExcludeFromSwing);

            #endregion
        }
            
        #endregion
        
        #region Other product master settings
        // Builds the product master "new" settings keyed by field name; ToDictionary throws if two
        // settings share a FieldKeyName.
        Dictionary<string, NorrorelFormTemplateSetting> templateSettingsForProductMaster = TemplateSettingsHelper
           .GetFormTemplateSettingsForNew<Domain.NorrorelEnums.FormFieldKeys.ProductMasterFormFieldKey>(_productMasterTemplate.TemplateSettings.ProductIntermediateScreenSettings, BestmixDomainType.ProductMaster)
           .ToDictionary(x => x.FieldKeyName);

        // The "when used as sub-product" heading is needed if either the price or the analysis use
        // option is available.
        var showTheseFields = templateSettingsForProductMaster.GetValueForKey(ProductMasterFormFieldKey.UsePriceOption.Name).IsAvailable ||
                              templateSettingsForProductMaster.GetValueForKey(ProductMasterFormFieldKey.UseAnalysisOption.Name).IsAvailable;
        
        // Only this label gets the computed visibility here; the two lookups below are read-only
        // enum fields with no selection handler.
        formContext.AddFieldLabel(BestmixToken.UILabel_WhenUsedAsSubProduct).WithIsVisible(showTheseFields);

        formContext
           .AddFieldEnumLookup(label: BestmixToken.Field_UsePrice, 
                               enumNameProperty: x => x.UsePriceOptionName,
                               enumList: () => BestmixProductMasterUseOption.GetAll(), selectedItemChanged: null,
                               displayWidth: DisplayWidth.Small)
           .WithIsReadOnly(true)
           .WithKey(FormulaFormFieldKey.UsePriceOption)
           .WithIndentation();
        
        formContext
           .AddFieldEnumLookup(label: BestmixToken.Field_UseAnalysis, 
                               enumNameProperty: x => x.UseAnalysisOptionName,
                               enumList: () => BestmixProductMasterUseOption.GetAll(), selectedItemChanged: null,
                               displayWidth: DisplayWidth.Small)
           .WithIsReadOnly(true)
           .WithKey(FormulaFormFieldKey.UseAnalysisOption)
           .WithIndentation();

        #endregion
         #region Dynamically set the entity
         
        // Binds the form to the entity through a lambda, so the fields read the current Entity
        // whenever they are evaluated.
        formContext.DynamicEntity = () => Entity;
        
        #endregion

        // Published only after every field has been added, so the single change notification
        // exposes the complete form.
        SettingsFormContext = formContext;

        // Runs last because it works on the context that has just been published; it formats the
        // reference nutrient value field using this view model and the entity.
        await new FormulaViewModelHelper<Domain.DomainObjects.Formulas.Product>(Entity, this)
           .SetReferenceNutrientValueFormatting(SettingsFormContext);
    }
}
