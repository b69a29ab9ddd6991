/*
 * Builds the header form for editing a formula, a recipe or a ration, and returns it ready to
 * show. It starts from the shared header form made by the view model's header builder, gives its
 * standard fields formula keys, then adds fields one by one. Which fields appear depends on the
 * entity's runtime type, application settings, features, permissions and the view model's flags.
 * Lookup lists are fetched in turn through the API client and awaited. Several filters are stored
 * in view-model properties that lambdas read later, and the last two steps apply
 * reference-nutrient formatting and the template once every field exists.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using static Bestmix.Domain.TranslateTokens.BestmixToken;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Business.SharedFunctionExecutors.HasDensity;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaIntermediateViewModel<TFormula> : ViewModelBase, IHasEntity<TFormula>, IHasEntity, IHasEntityWithPermissionVersion
    where TFormula : Formula
{
    /// <summary>
    /// Awaits each list fetch one after another, so the form is returned only after every lookup
    /// source it binds to has loaded. Casting context to Recipe or Ration contexts yields null
    /// unless the context object really is of that closed generic type.
    /// </summary>
    private async Task<NorrorelFormContext<TFormula>> ConfigureFormContext()
    {
        // Every field added below is added to this builder-made context, so the fields it already
        // holds (Code, Description, ExtendedDescription, Folder) are only re-keyed or adjusted
        // here, not created.
        var context = await ViewModel.HeaderFormContextBuilder.CreateHeaderForm(this);

        // A direct cast, so an InvalidCastException is thrown if the builder's Code field is not a
        // string field.
        var codeField = (NorrorelFormField<string>)context.GetField(x => x.Code);
        codeField.Key = FormFieldKeys.FormulaFormFieldKey.Code;
        // A delegate rather than a value, so read-only is re-evaluated from
        // IsCodeFolderAnimalTypeSiteReadOnly each time the form asks, not fixed at build time.
        codeField.DynamicIsReadOnly = () => IsCodeFolderAnimalTypeSiteReadOnly;
        ((NorrorelFormField<MultiLanguageText>)context.GetField(x => x.Description)).Key = FormFieldKeys.FormulaFormFieldKey.Descr;

        // When copying to a new version, the code normally carries over, so focus starts on
        // Description instead of the first field.
        if (IsCopyToNewVersion)
        {
            context?.SetDefaultFocus(x => x.Description);
        }

        ((NorrorelFormField<MultiLanguageText>)context.GetField(x => x.ExtendedDescription)).Key = FormFieldKeys.FormulaFormFieldKey.ExtDescr;

        // A new entity gets the Folder lookup field with dynamic read-only. An existing entity
        // keys the field bound to Folder.DisplayValue instead and sets no read-only rule here.
        // Both branches use the same Folder key.
        if (IsNewlyCreatedEntity)
        {
            var folderField = (NorrorelFormField<ListFolder>)context.GetField(x => x.Folder);
            folderField.Key = FormFieldKeys.FormulaFormFieldKey.Folder;
            folderField.DynamicIsReadOnly = () => IsCodeFolderAnimalTypeSiteReadOnly;
        }
        else
        {
            context.GetField(x => x.Folder.DisplayValue).Key = FormFieldKeys.FormulaFormFieldKey.Folder;
        }

        // The Article lookup exists only for recipes and only when articles are enabled. The list
        // is fetched once here and handed over through a lambda.
        if (Entity is Recipe && _appSettings.UseArticles)
        {
            var allArticles = await ApiClient.GetListObjects<ListArticle>();
            // Retyped to the Recipe context because Article is a Recipe member. The result is used
            // without a null check, so it relies on the context object being a
            // NorrorelFormContext<Recipe> whenever Entity is a Recipe.
            var rcp = context as NorrorelFormContext<Recipe>;
            // NorrorelApiFunction.SetForeignKey is passed here, unlike the other lookups in this
            // method, which pass Nothing.
            rcp.AddFieldForeignKeyLookup(this, this, Field_Article, x => x.Article, () => allArticles, null, NorrorelApiFunction.SetForeignKey)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.Article)
                .WithDisplayWidth(DisplayWidth.Width600);
        }

        // Shown read-only, so the version number is visible but cannot be edited in this form.
        if (_appSettings.UseRecipeVersions)
        {
            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version, width: DisplayWidth.Width150).WithIsReadOnly(true)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.Version);
        }

        // Both checkboxes bind to the same ActiveVersion property and differ only in label and
        // key. Products label it active version. Other formulas label it default version, and only
        // when recipe versions are on. Example: a recipe with UseRecipeVersions true gets the
        // DefaultVersion checkbox; a product gets ActiveVersion whatever that setting is.
        if (IsProduct)
        {
            context.AddFieldCheckBox(Field_ActiveVersion, x => x.ActiveVersion).WithIsReadOnly(true)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.ActiveVersion);
        }
        else if (_appSettings.UseRecipeVersions)
        {
            context.AddFieldCheckBox(Field_DefaultVersion, x => x.ActiveVersion).WithIsReadOnly(true)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.DefaultVersion);
        }

        // Version information is offered for products always and for recipes only with recipe
        // versions enabled. Whether it is mandatory is re-read from IsVersionInformationRequired
        // each time.
        if (IsProduct || (IsRecipe && _appSettings.UseRecipeVersions))
        {
            context.AddFieldMultiLanguage(NorrorelTranslateToken.Field_VersionInformation, x => x.VersionInformation, displayWidth: DisplayWidth.Width600)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.VersionInformation)
                .WithDynamicIsRequired(() => IsVersionInformationRequired
                );
        }

        // Keeps every site whose Id is at least -1. It is built once and the same instance is
        // returned by the filter lambda below.
        var siteFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.GreaterThanOrEqual, -1);

        // AllowedSites is read through a lambda, so the lookup sees the property's current list
        // when it evaluates, not a snapshot. SetSiteId is the selection handler, and read-only
        // follows the same flag as Code and Folder.
        context.AddFieldForeignKeyLookup(this, this, Field_Site, x => x.Site, () => AllowedSites, () => siteFilter, NorrorelApiFunction.Nothing, SetSiteId)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.Site)
            .WithDynamicIsReadOnly(() => IsCodeFolderAnimalTypeSiteReadOnly);

        // Fetched even when the formula is not customer-specific, because the report-customer
        // lookup further down also uses this list.
        var allCustomers = await ViewModel.ApiClient.GetListObjects<ListCustomer>();

        // Customer, Location and AnimalGroup fields exist only for customer-specific formulas.
        if (_isCustomerSpecific)
        {
            // A read-only customer, or a call from a project, shows the customer as plain one-way
            // text. Otherwise it shows an editable lookup over a permission-filtered customer
            // list.
            if (CustomerIsReadOnly || _isCalledFromProject)
            {
                context.AddFieldText(Field_Customer, x => x.Customer, displayWidth: DisplayWidth.Width300)
                    .WithIsReadOnly(true)
                    .WithIsOneWayBinding(true)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.Customer);
            }
            else
            {
                // Passes the full customer list with the domain type, the "CustomerId" property
                // name, the Create permission and a set holding the customer permission-version
                // name. Its result replaces allCustomers as the lookup source.
                var permissionFilteredCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty(allCustomers
                    , DomainType
                    , "CustomerId"
                    , EntityPermission.Create
                    , new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name }
                    , true);

                // Run is the selection handler. CustomerFilter is passed directly rather than
                // through a lambda, so the lookup gets the value it holds at this moment.
                context.AddFieldForeignKeyLookup(this, this, Field_Customer, x => x.Customer, permissionFilteredCustomers,
                        CustomerFilter, NorrorelApiFunction.Nothing, Run, false, false, null, false, false, null, true)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.Customer);
            }

            // Location depends on the Customer - a grid context is needed for the lookupedit

            var locationsGridContext = CommonGridContexts.CreateGridContextForCodeDescriptionBlob(() => Entity.Customer.Locations);

            // Grid column settings and the lookup window size are stored under their own
            // user-setting keys. The window key is created with 800 by 600 when no setting exists
            // yet.
            locationsGridContext.UserSettings = ViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.FormulaCreateDialog_LocationLookupGrid);
            locationsGridContext.UserSettingsForLookupEdit =
                ViewModel.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.FormulaCreateDialog_LocationLookup, 800d, 600d);

            // Computed once from the entity's model animal group name at build time. The variable
            // is never reassigned, so the dynamic filter below keeps returning this value. It is
            // null when the entity has no model animal group name, so then no such filter is
            // supplied.
            NorrorelFilter<CustomerAnimalGroupsValue> customerAnimalGroupModelFilter = (Entity.ModelAnimalGroupName != null)
                ? new NorrorelFilter<CustomerAnimalGroupsValue>(x => x.ModelAnimalGroupName, Entity.ModelAnimalGroupName)
                : null;

            // Animal groups are read lazily from the current customer, like locations, and
            // narrowed by the captured model-group filter.
            var animalGroupGridContext = CommonGridContexts.CreateGridContextForCodeDescriptionBlob(() => Entity.Customer.AnimalGroups, dynamicFilter: () => customerAnimalGroupModelFilter);
            animalGroupGridContext.UserSettings = ViewModel.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.FormulaCreateDialog_AnimalGroupLookupGrid);
            animalGroupGridContext.UserSettingsForLookupEdit =
                ViewModel.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.FormulaCreateDialog_AnimalGroupLookup, 800d, 600d);


            // Location is a lookup over the customer's locations that stores LocationCode.
            // LocationChanged runs when the user edits it.
            context.AddFieldLookupedit(
                    Field_Location,
                    x => x.LocationCode,
                    locationsGridContext,
                    DisplayWidth.Auto,
                    onFieldUserEdited: LocationChanged
                )
                .WithKey(FormFieldKeys.FormulaFormFieldKey.Location);

            // Animal group works the same way, storing AnimalGroupCode and calling
            // AnimalGroupChanged on user edits.
            context.AddFieldLookupedit(
                    Field_AnimalGroup,
                    x => x.AnimalGroupCode,
                    animalGroupGridContext,
                    DisplayWidth.Auto,
                    onFieldUserEdited: AnimalGroupChanged
                )
                .WithKey(FormFieldKeys.FormulaFormFieldKey.AnimalGroup);
        }

        // Type is always shown read-only as the translated subtype text, so it cannot change here.
        context.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue, displayWidth: DisplayWidth.Width300).WithIsReadOnly(true)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.Type);

        // Push-pull frameworks are offered only for recipes that are not customer-specific.
        if (IsRecipe && !_isCustomerSpecific)
        {
            // Production push - pull
            var formulaPushPullFrameworks = await ApiClient.GetListObjects<ListPushPullFramework>();

            // Narrows the frameworks to those whose DomainSubTypeName equals the Recipes framework
            // type name.
            var sourceDesignation = new NorrorelFilter<ListPushPullFramework>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equals,
                BestmixPushPullFrameworkType.Recipes.Name);

            // The list and the filter are passed as values, not lambdas, so they are fixed at
            // build time.
            context.AddFieldForeignKeyLookup(this, this, Field_PushPullFramework, x => x.PushPullFramework, formulaPushPullFrameworks, sourceDesignation)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.PushPullFramework);
        }

        // Template and model animal group are display-only: read-only with one-way binding, so the
        // form never writes them back.
        context.AddFieldText(Field_Template, x => x.FormulaTemplate, displayWidth: DisplayWidth.Width300)
            .WithIsOneWayBinding(true).WithIsReadOnly(true).WithKey(FormFieldKeys.FormulaFormFieldKey.Template);

        context.AddFieldText(Field_ModelAnimalGroup, x => x.ModelAnimalGroup.TranslateToken.TokenTranslatedValue, displayWidth: DisplayWidth.Width300)
            .WithIsOneWayBinding(true).WithIsReadOnly(true).WithKey(FormFieldKeys.FormulaFormFieldKey.ModelAnimalGroup);

        // AllowedAnimalTypes is read lazily through a lambda. AnimalTypeChanged runs on selection,
        // and read-only follows the same flag as Code, Folder and Site.
        context.AddFieldForeignKeyLookup(this, this, Field_AnimalType, x => x.AnimalType, () => AllowedAnimalTypes, null, NorrorelApiFunction.Nothing, AnimalTypeChanged)
            .WithDynamicIsReadOnly(() => IsCodeFolderAnimalTypeSiteReadOnly)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.AnimalType);

        // The status field is added by a shared async helper, checked against the Create
        // permission and the current permission version. The helper is told whether this form
        // comes from a copy.
        await Helpers.FormulaFormContextHelper.AddStatusField(context, _appSettings, this, EntityPermission.Create, false, false, PermissionVersionName, null, isCalledFromCopy: _isCalledFromCopy);

        // Null unless the context object is a Recipe context, which skips CopiedFrom and the
        // validity dates for other formula types.
        var recipeContext = context as NorrorelFormContext<Recipe>;
        if (recipeContext != null)
        {
            recipeContext.AddFieldText(Field_CopiedFrom, x => x.CopiedFromDisplayValue, displayWidth: DisplayWidth.Width600).WithIsReadOnly(true).WithIsOneWayBinding(true)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.CopiedFrom);

            // The label comes from the form field key's own translate token, reached by casting
            // the key to NorrorelFormFieldKey. Label and key therefore stay tied to each other.
            recipeContext.AddFieldDateTime(((NorrorelFormFieldKey) FormFieldKeys.FormulaFormFieldKey.ValidFrom).TranslateToken,
                    x => x.ValidFromLocal, displayWidth: DisplayWidth.Width300)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.ValidFrom);

            recipeContext.AddFieldDateTime(((NorrorelFormFieldKey) FormFieldKeys.FormulaFormFieldKey.ValidTill).TranslateToken,
                    x => x.ValidTillLocal, displayWidth: DisplayWidth.Width300)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.ValidTill);
        }

        // Livestock stage applies only to an absolute ration that is not formulated as a
        // concentrate, when the Feed feature is granted. A null subtype makes the name comparison
        // false. Example: AbsoluteRation with FormulateAsConcentrate true is not counted as a
        // ration here.
        var isRation = (Entity.DomainSubType?.Name == BestmixRationSubType.AbsoluteRation.Name) &&
                       Entity.FormulateAsConcentrate == false &&
                       Permissions.HasFeature(BestmixFeature.Feed);
        if (isRation)
        {
            // Awaited before the field is added, so AllowedLivestockStages is loaded by the time
            // the returned form reads it.
            await FetchAllowedLivestockStages();

            (context as NorrorelFormContext<Ration>).AddFieldForeignKeyLookup(this, this, Field_LivestockStage, x => x.LivestockStage, () => AllowedLivestockStages, null)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.LivestockStage);
        }

        // Sequence is always added and has no change handler.
        context.AddFieldNumericInt(NorrorelTranslateToken.Field_Sequence, x => x.Sequence, width: DisplayWidth.Width150).WithKey(FormFieldKeys.FormulaFormFieldKey.Sequence);
        // The report customer lookup uses the unfiltered customer list, unlike the customer field,
        // and calls SetFolderId on selection.
        context.AddFieldForeignKeyLookup(this, this, Field_ReportCustomer, x => x.ReportCustomer, allCustomers, null, NorrorelApiFunction.Nothing, SetFolderId, false, false, null, false, false, null, true)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.CustomerForReport);

        context.AddFieldText(Field_Memo, x => x.Memo, displayWidth: DisplayWidth.Width600).WithDisplayHeightInPixels(100)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.Memo);

        // The pricelist-source choice is a Recipe member, so both the context and this view model
        // are retyped to their Recipe forms. SetPriceListSource runs after each selection change.
        if (UsePricelistFrom)
        {
            (context as NorrorelFormContext<Recipe>).AddFieldEnumLookup((IHasEntity<Recipe>)this, Field_UsePricelistFrom, x => x.PricelistSourceName, NorrorelEnum.GetAll<BestmixPricelistSource>(), NorrorelApiFunction.Nothing, additionalOnSelectItemChanged: SetPriceListSource)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.UsePriceListFrom);
        }


        // Every price-related header field is created only when the show-prices function is
        // available.
        if (_hasFunctionShowPrices)
        {
            // Headerfields with prices
            var allIngredientPricelists = await ViewModel.ApiClient.GetListObjects<ListIngredientPricelist>();
            // Stored in a property that the lookup reads through a lambda, so reassigning
            // CustomerPricelistFilter later changes which pricelists the lookup offers.
            CustomerPricelistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<IngredientPricelist>(Entity, true);

            // Read-only is re-evaluated from IsPriceReadOnly. SetIngredientPricelist runs on
            // selection.
            context.AddFieldForeignKeyLookup(this, this, Field_Pricelist, x => x.IngredientPricelist, () => allIngredientPricelists, () => CustomerPricelistFilter, NorrorelApiFunction.Nothing, SetIngredientPricelist)
                .WithDisplayWidth(DisplayWidth.Width600)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.Pricelist).WithDynamicIsReadOnly(() => IsPriceReadOnly);

            // A packaging pricelist exists only for recipes with packaging enabled. Its filter is
            // likewise kept in a property that a lambda reads.
            if (Entity is Recipe && _appSettings.EnablePackaging)
            {
                // Define packaging pricelist
                var allMaterialPricelists = await ViewModel.ApiClient.GetListObjects<ListMaterialPriceList>();
                // Built for the material pricelist type but with the same arguments as the
                // ingredient pricelist filter.
                CustomerMaterialPricelistFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<MaterialPriceList>(Entity, true);

                (context as NorrorelFormContext<Recipe>).AddFieldForeignKeyLookup(this, this, Field_PackagingMaterialPricelist, x => x.MaterialPriceList,
                        () => allMaterialPricelists, () => CustomerMaterialPricelistFilter)
                    .WithDisplayWidth(DisplayWidth.Width600)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.MaterialPriceList);
            }

            // And at last Concentration price list
            if (Entity.FormulateAsConcentrate)
            {
                (context as NorrorelFormContext<Ration>).AddFieldForeignKeyLookup(this, this,
                        Field_ConcentrateIngredientPricelist, x => x.ConcentrateIngredientPricelist, allIngredientPricelists,
                        CommonFilters.CreateBaseAndSpecificCustomerFilter<ListIngredientPricelist>(Entity, true),
                        NorrorelApiFunction.Nothing, SetConcentrateIngredientPricelist)
                    .WithDisplayWidth(DisplayWidth.Width600)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.ConcPricelist);
            }
        }

        // The null-conditional operator short-circuits the whole chain, so unit is null when no
        // unit system is set, and that null flows into every unit postfix below.
        string unit = _wds.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;

        // All types may display Totalweight and Batchweight
        var totalWeight = context.AddFieldNumeric(Field_TotalWeight, x => x.VisualTotalWeight,
                displayWidth: DisplayWidth.Width150, onFieldUserEdited: SetTotalWeight)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.TotalWeight)
            .WithIsVisible(Entity is Ration && Entity.IsPercentual);
        // Total weight is visible only for percentual rations, and that visibility is decided once
        // here, not re-evaluated. Like the other weights, it shows the composition unit and 2
        // decimals.
        totalWeight.PostfixToken = NorrorelTranslateToken.FromText(unit);
        totalWeight.NumberOfDecimals = 2;

        // Batch weight is always visible. SetBatchWeight handles user edits.
        var batchWeight = context.AddFieldNumeric(Field_BatchWeight, x => x.VisualBatchWeight,
                displayWidth: DisplayWidth.Width150, onFieldUserEdited: SetBatchWeight)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.BatchWeight);
        batchWeight.PostfixToken = NorrorelTranslateToken.FromText(unit);
        batchWeight.NumberOfDecimals = 2;

        // Recipe may also display NetBatchWeight
        if (Entity is RecipeBase)
        {
            // Net batch weight is read-only and only for RecipeBase entities. It is bound through
            // a cast because the context's type argument need not be RecipeBase.
            var netBatchWeight = context.AddFieldNumeric(
                    Field_NetBatchWeight,
                    x => (x as RecipeBase).VisualNetBatchWeight,
                    displayWidth: DisplayWidth.Width150
                )
                .WithIsReadOnly(true)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.NetBatchWeight);
            netBatchWeight.PostfixToken = NorrorelTranslateToken.FromText(unit);
            netBatchWeight.NumberOfDecimals = 2;
        }


        // Null for non-Recipe entities. This branch tests the entity, while the CopiedFrom block
        // above tests the context type.
        var recipe = Entity as Recipe;

        if (recipe != null)
        {
            // recipe specific fields

            if (recipe.LiquidRecipe)
            {
                // Both the unit system and its density unit may be null, giving a null postfix
                // text.
                string density_unit = _wds.UnitSystem?.DensityUnit?.DescriptionOrNoDescription;
                // ApplyDensity is passed as the density field's handler. The field exists only for
                // liquid recipes.
                var density = context.AddFieldNumeric(Field_Density, x => x.VisualDensity, DisplayWidth.Width150, ApplyDensity)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.Density);
                density.PostfixToken = NorrorelTranslateToken.FromText(density_unit);
                density.NumberOfDecimals = 2;
            }

            // Scrap, the rehydration flag and manual analysis are bound through casts to Recipe,
            // which works because this branch only runs when Entity is a Recipe.
            context.AddFieldNumeric(Field_Scrap, x => (x as Recipe).VisualScrap
                    , displayWidth: DisplayWidth.Width150)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.Scrap)
                .WithNumberOfDecimals(2)
                .WithPostfixToken(NorrorelTranslateToken.FromText("%"));
            context.AddFieldCheckBox(Field_IgnoreIngredientRehydrationFactor, x => (x as Recipe).IgnoreIngredientRehydrationFactor)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.IgnoreIngredientRehydrationFactor);
            context.AddFieldCheckBox(Field_AllowManualAnalysis, x => (x as Recipe).AllowManualAnalysis)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.AllowManualAnalysis);

            // The evaporation fields exist only with the Evaporation feature.
            // ApplyEvaporationMethod runs when the method changes, and the two amount fields show
            // or hide through ShowEvaporation and ShowEvaporationTill.
            if (Permissions.HasFeature(BestmixFeature.Evaporation))
            {
                // Uses the dropdown variant of the method list rather than GetAll.
                var evaporationMethods = BestmixFormulaEvaporationMethod.GetAllForDropdown();

                context.AddFieldEnumLookup(this, Field_EvaporationMethod, x => x.EvaporationMethodName, evaporationMethods
                        , NorrorelApiFunction.Nothing, additionalOnSelectItemChanged: ApplyEvaporationMethod)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.EvaporationMethod);
                // Indented by 25 so it sits visually under the method dropdown. This field and the
                // one below carry the same key as the dropdown.
                context.AddFieldNumeric(Field_Evaporation, x => x.VisualEvaporation
                        , DisplayWidth.Width150
                        , SetEvaporation)
                    .WithIndentation(25)
                    .WithNumberOfDecimals(2)
                    .WithDynamicIsVisible(() => ShowEvaporation)
                    .WithPostfixToken(NorrorelTranslateToken.FromText("%"))
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.EvaporationMethod);

                // The postfix here is the Field_PercentageDM token rather than a plain "%" text.
                context.AddFieldNumeric(Field_EvaporationTill, x => x.VisualEvaporationTill
                        , DisplayWidth.Width150
                        , SetEvaporationTill)
                    .WithIndentation(25)
                    .WithNumberOfDecimals(2)
                    .WithDynamicIsVisible(() => ShowEvaporationTill)
                    .WithPostfixToken(Field_PercentageDM)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.EvaporationMethod);
            }

            // The watermark token shows when nothing is chosen. The information dialog opens the
            // Field_TypeWhenUsedInMultiblendInfo text, titled with the field name.
            context.AddFieldEnumLookup(this, Field_TypeWhenUsedInMultiblend, x => (x as Recipe).WhenUsedInMultiblendName,
                    BestmixMultiblendOptimizationType.GetAll(),
                    NorrorelApiFunction.Nothing, additionalOnSelectItemChanged: SetWhenUsedInMultiblend, watermarkToken: UiLabel_ManageInMultiblend).WithKey(FormFieldKeys.FormulaFormFieldKey
                    .WhenUsedInMultiblend)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(DomainType.Image
                    , Tooltip_FieldInformation.WithParams(Field_TypeWhenUsedInMultiblend)
                    , Field_TypeWhenUsedInMultiblendInfo, this));
        }

        // Reference nutrients are fetched for every formula type, not just recipes.
        var resultNutrients = await ViewModel.ApiClient.GetListObjects<ListNutrient>();

        // Offers only nutrients flagged CanBeReferenceNutrient. SetReferenceNutrientId runs on
        // selection.
        var resultingNutrientFilter = new NorrorelFilter<ListNutrient>(x => x.CanBeReferenceNutrient, NorrorelFilterOperator.Equals, true);

        context.AddFieldForeignKeyLookup(this, this, Field_ReferenceNutrient, x => x.ReferenceNutrient
                , resultNutrients, resultingNutrientFilter, NorrorelApiFunction.Nothing, SetReferenceNutrientId)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.ReferenceNutrient);

        // The value stays read-only while the entity reports an invalid reference nutrient,
        // re-checked each time through the lambda.
        context.AddFieldNumeric(Field_ReferenceNutrientValue, x => x.VisualReferenceNutrientValue
                , displayWidth: DisplayWidth.Width150, onFieldUserEdited: SetReferenceNutrientValue)
            .WithDynamicIsReadOnly(() => Entity.HasInvalidReferenceNutrient)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.ReferenceNutrient);

        // The chain ends by assigning the field's DynamicIsReadOnly, so the checkbox locks while
        // the reference nutrient and its value are invalid.
        context.AddFieldCheckBox(Field_OptimizeMinPricePerRefNutr, x => x.OptimizeMinPricePerRefNutr)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.OptimizePriceRefNutr)
            .DynamicIsReadOnly = () => Entity.HasInvalidReferenceNutrientAndValue;

        // Concentrate formulation uses Ration-only members, so the context is retyped to the
        // Ration context.
        if (Entity.FormulateAsConcentrate)
        {
            var rationContext = context as NorrorelFormContext<Ration>;
            // ApplyOptimizationOn runs after each change of the optimization target.
            rationContext.AddFieldEnumLookup((IHasEntity<Ration>)this, Field_OptimizationOn,
                    x => x.OptimizationOnName, BestmixFormulaOptimizationOn.GetAll(),
                    NorrorelApiFunction.Nothing, additionalOnSelectItemChanged: ApplyOptimizationOn)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.OptimizationOn);

            // All recipes are fetched, and FilterCompoundRecipes narrows them for this entity in
            // the lookup.
            var allConcentrateRecipies = await ApiClient.GetListObjects<ListRecipe>();

            // The handler gets the field itself, so it can clear it when the link is refused.
            NorrorelFormField<ListRecipe> concentrateRecipeField = null;
            // Declared as null first because a local cannot be read inside its own initializer.
            // The lambda captures the variable, so when the handler runs later it receives the
            // assigned field.
            concentrateRecipeField = rationContext.AddFieldForeignKeyLookup(this, this,
                    Field_ConcentrateRecipe, x => x.ConcentrateRecipe, allConcentrateRecipies, FilterCompoundRecipes(Entity),
                    NorrorelApiFunction.Nothing, recipe => ApplyConcentrateRecipe(concentrateRecipeField, recipe))
                .WithKey(FormFieldKeys.FormulaFormFieldKey.ConcentrateRecipe)
                .WithDisplayWidth(DisplayWidth.Width600);
        }

        // The ration's save-as-ingredient lookup fetches only ingredients the server returns for
        // the HasReadPermission filter.
        var ration = Entity as Ration;
        if (ration != null)
        {
            var allRationIngredients = await ApiClient.GetListObjects<ListIngredient>(new ApiFilter
            {
                { "HasReadPermission", "True" }
            });
            var customerIngredientFilter = CommonFilters.CreateCustomerFilter<ListIngredient>(Entity, true);
            // Either update permission or a CustomerId of -1 passes this part. Example: no update
            // permission with CustomerId -1 passes; no update permission with CustomerId 5 fails.
            var permissionIngredientFilter = new NorrorelFilter<ListIngredient>(
                                       NorrorelBooleanOperator.Or,
                                       new NorrorelFilter<ListIngredient>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equals, true),
                                       new NorrorelFilter<ListIngredient>(x => x.CustomerId, NorrorelFilterOperator.Equals, -1)
                                   );

            // Both parts must pass. The result is kept in SaveAsIngredientFilter, which the lookup
            // reads through a lambda.
            SaveAsIngredientFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, customerIngredientFilter, permissionIngredientFilter);

            // OnSelectionChangedRationIngredientPriceList runs when the save-as ingredient
            // changes.
            context.AddFieldForeignKeyLookup(this, this, Field_SaveRationAsIngredient, x => x.SaveAsIngredient,
                    () => allRationIngredients, () => SaveAsIngredientFilter, NorrorelApiFunction.Nothing, OnSelectionChangedRationIngredientPriceList)
                .WithDisplayWidth(DisplayWidth.Width600)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.SaveRationAsIngredient);
        }


        // Cost fields share one postfix built from currency and price weight unit.
        if (_hasFunctionShowPrices)
        {
            // A null currency or unit interpolates as empty text. Example: currency "EUR" and unit
            // "kg" give "EUR / kg", and a missing currency gives " / kg".
            string currency_and_weight = $"{_wds?.Currency?.DescriptionOrNoDescription} / {_wds?.PriceWeightUnit?.DescriptionOrNoDescription}";

            // Production cost, margin and added cost each have their own user-edit handler and
            // show 2 decimals.
            var productionCost = context.AddFieldNumeric(Field_ProductionCost, x => x.VisualProductionCost, DisplayWidth.Width150, SetProductionCost)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.ProductionCost);
            productionCost.PostfixToken = NorrorelTranslateToken.FromText(currency_and_weight);
            productionCost.NumberOfDecimals = 2;
            var margin = context.AddFieldNumeric(Field_Margin, x => x.VisualMargin, DisplayWidth.Width150, SetMargin)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.Margin);
            margin.PostfixToken = NorrorelTranslateToken.FromText(currency_and_weight);
            margin.NumberOfDecimals = 2;
            var addedCost = context.AddFieldNumeric(Field_AddedCost, x => x.VisualAddedCost, DisplayWidth.Width150, SetAddedCost)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.AddedCost);
            addedCost.PostfixToken = NorrorelTranslateToken.FromText(currency_and_weight);
            addedCost.NumberOfDecimals = 2;

            // The concentrate added-cost field is added only when formulating as a concentrate.
            if (Entity.FormulateAsConcentrate)
            {
                var addedCostConcentrate = context.AddFieldNumeric(Field_AddedCostConcentrate, x => x.VisualAddedCostConcentrate,
                        DisplayWidth.Width150, SetAddedCostConcentrate)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.AddedCostConcentrate);
                addedCostConcentrate.PostfixToken = NorrorelTranslateToken.FromText(currency_and_weight);
                addedCostConcentrate.NumberOfDecimals = 2;
            }
        }

        // Swing fields apply to every RecipeBase entity. Whether they show is decided dynamically
        // by ShowSwingUseConstraints and ShowSwingPeriod.
        var r = Entity as RecipeBase;
        if (r != null)
        {
            // NotifyChangedSwingPeriod runs on user edits, so the period field's visibility can
            // follow the checkbox.
            context.AddFieldCheckBox(Field_UseSwingConstraints, x => x.SwingUseConstraints,
                    onFieldUserEdited: NotifyChangedSwingPeriod)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.UseSwingConstraints)
                .WithDynamicIsVisible(() => ShowSwingUseConstraints);
            // The period is an integer shown indented under the checkbox, with a days suffix.
            context.AddFieldNumericInt(Field_SwingPeriod, x => r.VisualSwingPeriod
                    , width: DisplayWidth.Width150, onFieldUserEdited: SetSwingPeriod)
                .WithIndentation(25)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.UseSwingConstraints)
                .WithDynamicIsVisible(() => ShowSwingPeriod).WithPostfixToken(UiLabel_Days_Suffix);
        }

        // Composition state fields and the sub-recipe copy flag are Recipe-only. Each has an
        // information dialog.
        if (Entity is Recipe)
        {
            // The two lookups draw from different subsets of composition states, GetAllMain and
            // GetAllInc, with separate handlers.
            context.AddFieldEnumLookup(this, Field_CompositionState,
                    x => x.CompositionStateName, BestmixFormulaCompositionState.GetAllMain(), NorrorelApiFunction.Nothing, additionalOnSelectItemChanged: SetState)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(DomainType.Image
                    , Tooltip_FieldInformation.WithParams(Field_CompositionState)
                    , Field_CompositionStateInfo, this))
                .WithKey(FormFieldKeys.FormulaFormFieldKey.CompositionState);
            context.AddFieldEnumLookup(this, Field_CompositionStateInc,
                    x => x.CompositionStateIncName, BestmixFormulaCompositionState.GetAllInc(), NorrorelApiFunction.Nothing, additionalOnSelectItemChanged: SetCompositionStateInc)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(DomainType.Image
                    , Tooltip_FieldInformation.WithParams(Field_CompositionStateInc)
                    , Field_CompositionStateIncInfo, this))
                .WithKey(FormFieldKeys.FormulaFormFieldKey.CompositionStateInc);

            // The information text depends on recipe versions, while the checkbox label stays the
            // same either way.
            var allowUpdateAsSubRecipeWhenCopying = _appSettings.UseRecipeVersions
                ? Field_AllowUpdateAsSubRecipeWhenCopyingVersionInfo
                : Field_AllowUpdateAsSubRecipeWhenCopyingInfo;
            context.AddFieldCheckBox(Field_AllowUpdateAsSubRecipeWhenCopying, x => (x as Recipe).AllowUpdateAsSubDuringCopy)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.AllowUpdateAsSubDuringCopy)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(DomainType.Image
                    , Tooltip_FieldInformation.WithParams(Field_AllowUpdateAsSubRecipeWhenCopying)
                    , allowUpdateAsSubRecipeWhenCopying, this));
        }

        // Autocorrect of the highest amount is offered only for percentual formulas.
        // SetIsAutocorrectHighestAmount handles edits.
        if (Entity.IsPercentual)
        {
            context.AddFieldCheckBox(Field_AutocorrectHighestAmount, x => x.AutocorrectHighestAmount, SetIsAutocorrectHighestAmount)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(DomainType.Image
                    , Tooltip_FieldInformation.WithParams(Field_AutocorrectHighestAmount)
                    , Field_AutocorrectHighestAmountInfo, this))
                .WithKey(FormFieldKeys.FormulaFormFieldKey.AutocorrectHighestAmount);
        }

        // Null unless the context object is a Recipe context. Every field in this block relies on
        // that.
        var recipe0 = context as NorrorelFormContext<Recipe>;
        if (recipe0 != null)
        {
            context.AddFieldCheckBox(Field_ApplyProductionParameters, x => (x as RecipeBase).ApplyProductionParameters)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(DomainType.Image
                    , Tooltip_FieldInformation.WithParams(Field_ApplyProductionParameters)
                    , Field_ApplyProductionParametersInfo, this))
                .WithKey(FormFieldKeys.FormulaFormFieldKey.ApplyProductionParameters);
            // Whether the blocked flag is editable depends on a function permission, checked once
            // here rather than through a lambda.
            context.AddFieldCheckBox(Field_BlockedRecipe, x => x.BlockedRecipe)
                .WithIsReadOnly(!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageBlockedRecipe))
                .WithKey(FormFieldKeys.FormulaFormFieldKey.BlockedRecipe);

            // Inclusion rate is editable through SetInclusionRate, while its dry-matter form is
            // read-only, both as percentages with 2 decimals.
            context.AddFieldNumeric(Field_InclusionRate, x => x.VisualInclusionRate, DisplayWidth.Width150, SetInclusionRate)
                .WithPostfixToken(NorrorelTranslateToken.FromText("%"))
                .WithNumberOfDecimals(2)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.InclusionRate);
            context.AddFieldNumeric(Field_InclusionRateDM, x => x.VisualInclusionRateDM, displayWidth: DisplayWidth.Width150)
                .WithPostfixToken(NorrorelTranslateToken.FromText("%"))
                .WithNumberOfDecimals(2)
                .WithIsReadOnly(true)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.InclusionRateDM);

            // Feeding rates use 4 decimals and the composition unit as suffix, with separate
            // handlers for the as-is and dry-matter values.
            recipe0.AddFieldNumeric(Field_FeedingRate, x => x.VisualFeedingRate, DisplayWidth.Width150, SetVisualFeedingRateWeight)
                .WithNumberOfDecimals(4)
                .WithPostfixToken(unit.AsToken())
                .WithKey(FormFieldKeys.FormulaFormFieldKey.FeedingRate);

            recipe0.AddFieldNumeric(Field_FeedingRateDM, x => x.VisualFeedingRateDM, DisplayWidth.Width150, SetVisualFeedingRateDm)
                .WithNumberOfDecimals(4)
                .WithPostfixToken(unit.AsToken())
                .WithKey(FormFieldKeys.FormulaFormFieldKey.FeedingRateDM);

            // Same server-side read-permission filter as the ration branch.
            ApiFilter filter2 = new()
            {
                ["HasReadPermission"] = "True"
            };

            var ingredients2 = await ApiClient.GetListObjects<ListIngredient>(filter2);

            var customerIngredientFilter = CommonFilters.CreateCustomerFilter<ListIngredient>(Entity, true);
            var permissionIngredientFilter = new NorrorelFilter<ListIngredient>(
                NorrorelBooleanOperator.Or,
                new NorrorelFilter<ListIngredient>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equals, true),
                new NorrorelFilter<ListIngredient>(x => x.CustomerId, NorrorelFilterOperator.Equals, -1)
            );

            // Assigns SaveAsIngredientFilter again, built the same way as in the ration branch.
            // Its lambda reads whatever the property holds last.
            SaveAsIngredientFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, customerIngredientFilter, permissionIngredientFilter);

            // OnSelectionChangedRecipeIngredientPriceList runs when the recipe's save-as
            // ingredient changes.
            context.AddFieldForeignKeyLookup(this, this
                    , Field_SaveRecipeAsIngredient
                    , x => x.SaveAsIngredient
                    , () => ingredients2
                    , () => SaveAsIngredientFilter, NorrorelApiFunction.Nothing, OnSelectionChangedRecipeIngredientPriceList)
                .WithDisplayWidth(DisplayWidth.Width600)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.SaveRecipeAsIngredient);
            // Indented under save-as-ingredient. ShowApplyIngredientPriceWhenIncluded decides
            // visibility each time.
            context.AddFieldCheckBox(Field_ApplyIngredientPriceWhenIncluded, x => x.ApplyIngredientPriceWhenIncluded)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.ApplyIngredientPriceWhenIncluded)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => ShowApplyIngredientPriceWhenIncluded);

            // Unlike the ingredient fetches, recipes are fetched without a server filter. Read
            // permission is applied instead by the lookup's filter.
            var allRecipes = await ApiClient.GetListObjects<ListRecipe>();
            var recipesFilter = new NorrorelFilter<ListRecipe>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true);
            context.AddFieldForeignKeyLookup(this, this, Field_ReferenceRecipe, x => x.ReferenceRecipe, allRecipes, recipesFilter)
                .WithDisplayWidth(DisplayWidth.Width600)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.ReferenceRecipe);
        }

        // Extra formatting on refNutriantvalue - needs context
        SetReferenceNutrientValueFormatting(context);

        // Runs after every field above has been added, so the template is applied to the complete
        // field set.
        ApplyTemplateToFormContext(context);

        // Same context instance the builder returned, now holding every added field.
        return context;
    }
}
