/*
 * Builds the general-data form for an Ingredient view model and gives the ingredient header form
 * fields their keys. CreateOrExtendGeneralFormContext adds fields in a fixed order. For each field
 * it chooses between an editable lookup and a read-only one-way text field, based on the
 * IngredientFormOrigin flags, customer-specific mode, application settings and feature
 * permissions. Lookup lists are fetched from the view model's API client while the fields are
 * added. Template settings are applied only after every field exists, and only then is the view
 * model's entity bound. The other public methods load the ingredient's template and set keys and
 * edit hooks on fields of an existing header form context.
 */
using System.Collections.Immutable;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class IngredientHelper
{
    /// <summary>
    /// Returns the given context with the general Ingredient fields appended, or a new one when
    /// none is passed. Each optional callback is run after its field's own selection handling, and
    /// a null callback becomes a completed task. With alwaysUpdateWorkingCopy set, the lock,
    /// split-source and memo fields first push the entity through UpdateWorkingCopy on change. The
    /// order of AddField calls is the order the fields are added; template settings applied at the
    /// end can still change their availability.
    /// </summary>
    public static async Task<NorrorelFormContext<Ingredient>> CreateOrExtendGeneralFormContext<TViewModel>(TViewModel viewmodel,
        IEnumerable<NorrorelFormTemplateSetting> templateSettings,
        IngredientFormOrigin formOrigin,
        Func<BestmixAnalysisBase, Task>? setAnalysisBase = null,
        Func<Task>? refreshCoefficientSet = null,
        Func<BestmixPriceBase, Task>? setPriceBase = null,
        Func<BestmixEnzymeType, Task>? changeEnzymeType = null,
        Func<Task>? setChangesAreDone = null,
        Func<Task>? changePushPullFramework = null,
        Func<bool, Task>? changeLockSiteAnalysis = null,
        Func<bool, Task>? changeLockCustomerAnalysis = null,
        NorrorelFilter<ListCustomer>? customerFilter = null,
        NorrorelFormContext<Ingredient>? formContext = null,
        bool isCustomerSpecific = false,
        bool isCustomerSelectedInFilter = false, bool alwaysUpdateWorkingCopy = false
    )
    where TViewModel : ViewModelBase, IHasEntity, IHasEntity<Ingredient>
    {
        // Reusing a passed context lets a caller extend a form that already holds fields, such as
        // header fields, instead of replacing it.
        formContext ??= new NorrorelFormContext<Ingredient>(viewmodel);

        var settings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);
        if (settings.UseStatuses)
        {
            // Statuses are restricted on the server to those for the Ingredient domain type and
            // shown in ascending Sequence order, so a status with Sequence 1 is listed before one
            // with Sequence 5.
            IOrderedEnumerable<ListStatus> statusCollection =
                (await viewmodel.ApiClient.GetListObjects<ListStatus>(
                    ApiFilter.ForField("ForDomainTypeName",
                        BestmixDomainType.Ingredient.Name))).OrderBy(x=> x.Sequence);

            formContext
                .AddFieldForeignKeyLookup(viewmodel,
                    viewmodel,
                    BestmixToken.Field_Status,
                    x => x.Status, statusCollection)
                .WithKey(FormFieldKeys.IngredientFormFieldKey.Status);
        }

        // The label comes from the formula ValidFrom key's token, while the field key is the
        // ingredient ValidFrom key that template settings match on.
        formContext
            .AddFieldDateTime(FormFieldKeys.FormulaFormFieldKey.ValidFrom.TranslateToken, x => x.ValidFromLocal,
                DisplayWidth._300)
            .WithKey(FormFieldKeys.IngredientFormFieldKey.ValidFrom);

        formContext
            .AddFieldDateTime(FormFieldKeys.FormulaFormFieldKey.ValidTill.TranslateToken, x => x.ValidTillLocal,
                DisplayWidth._300)
            .WithKey(FormFieldKeys.IngredientFormFieldKey.ValidTill);

        if (settings.UseArticles)
        {
            // The article list is fetched once and handed over as a delegate returning that same
            // captured list, unlike the other lookups, which take the list itself.
            var allArticles = await viewmodel.ApiClient.GetListObjects<ListArticle>();
            formContext
                .AddFieldForeignKeyLookup(viewmodel, viewmodel, label: BestmixToken.Field_Article, x => x.Article,
                    lookupItemList: () => allArticles)
                .WithKey(FormFieldKeys.IngredientFormFieldKey.Article)
                .WithDisplayWidth(DisplayWidth._600);
        }

        if (!isCustomerSpecific)
        {
            // The push-pull framework lookup exists only for non-customer-specific ingredients.
            // All frameworks are loaded, and the filter narrows the choice to those whose
            // DomainSubTypeName equals the Ingredients framework type.
            IList<ListPushPullFramework> allPushPullFrameworks = await viewmodel.ApiClient.GetListObjects<ListPushPullFramework>();
            var filter = new NorrorelFilter<ListPushPullFramework>(x => x.DomainSubTypeName,
                NorrorelFilterOperator.Equals, BestmixPushPullFrameworkType.Ingredients.Name);

            formContext
                .AddFieldForeignKeyLookup(viewmodel,
                    viewmodel,
                    label: BestmixToken.Field_PushPullFramework,
                    x => x.PushPullFramework,
                    lookupItemList: allPushPullFrameworks,
                    filter: filter,
                    additionalOnSelectItemChanged: async _ => await (changePushPullFramework?.Invoke() ?? Task.CompletedTask)
                )
                .WithKey(FormFieldKeys.IngredientFormFieldKey.PushPullFramework);
        }

        if (isCustomerSpecific)
        {
            // The customer cannot be changed while editing, during a sample processing update, or
            // once it has been chosen in the caller's filter. In those cases it appears as
            // read-only one-way text.
            if (formOrigin.HasFlag(IngredientFormOrigin.Edit) ||
                formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient) ||
                isCustomerSelectedInFilter)
            {
                formContext
                    .AddFieldText(BestmixToken.Field_Customer, x => x.Customer, DisplayWidth._300)
                    .WithIsReadOnly()
                    .WithIsOneWayBinding()
                    .WithKey(FormFieldKeys.IngredientFormFieldKey.Customer);
            }
            else
            {
                // Every customer is loaded here, and the list is narrowed below only for origins
                // that create a new customer-specific ingredient.
                IList<ListCustomer> allCustomers =
                    await viewmodel.ApiClient.GetListObjects<ListCustomer>();

                if (formOrigin.HasFlag(IngredientFormOrigin.Create) ||
                    formOrigin.HasFlag(IngredientFormOrigin.CopyToNewCustomerSpecific) ||
                    formOrigin.HasFlag(IngredientFormOrigin.SaveAsNew))
                {
                    // For create, copy-to-new-customer-specific and save-as-new, only customers
                    // for which the permissions allow Update on the Ingredient's CustomerId
                    // property are kept, with the permission taken from the list objects.
                    allCustomers = viewmodel.Permissions.FilterForGivenDomainTypeSecurityProperty(
                        allCustomers,
                        BestmixDomainType.Ingredient,
                        nameof(ListIngredient.CustomerId),
                        EntityPermission.Update,
                        [
                            PermissionVersions.HasCustomerPermissionVersion.Customer.Name
                        ], takePermissionFromList: true);
                }

                // customerFilter is passed through as given and may be null. WithHideClear(false)
                // keeps the clear option visible on this lookup.
                formContext
                    .AddFieldForeignKeyLookup(viewmodel,
                        viewmodel,
                        label: BestmixToken.Field_Customer, x => x.Customer,
                        lookupItemList: allCustomers,
                        filter: customerFilter)
                    .WithHideClear(false)
                    .WithKey(FormFieldKeys.IngredientFormFieldKey.Customer);
            }
        }

        formContext
            .AddFieldText(BestmixToken.Field_Template, x => x.IngredientTemplate, DisplayWidth._300)
            .WithIsOneWayBinding()
            .WithIsReadOnly()
            .WithKey(FormFieldKeys.IngredientFormFieldKey.Template);

        // In a sample processing update, Evaporate and Water become read-only and one-way bound,
        // so the form shows them without writing back to the entity.
        formContext
            .AddFieldCheckBox(BestmixToken.Field_Evaporate, x => x.Evaporate)
            .WithKey(FormFieldKeys.IngredientFormFieldKey.Evaporate)
            .WithIsReadOnly(formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient))
            .WithIsOneWayBinding(formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient));

        formContext
            .AddFieldCheckBox(BestmixToken.Field_Water, x => x.Water)
            .WithKey(FormFieldKeys.IngredientFormFieldKey.Water)
            .WithIsReadOnly(formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient))
            .WithIsOneWayBinding(formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient));

        // An ingredient copied to new, copied to a new customer-specific one, or updated from
        // sample processing keeps its analysis base, shown as read-only text. Otherwise it can be
        // picked from every BestmixAnalysisBase value, and the choice runs the SetAnalysisBase API
        // function.
        if (formOrigin.HasFlag(IngredientFormOrigin.CopyToNew) ||
            formOrigin.HasFlag(IngredientFormOrigin.CopyToNewCustomerSpecific) ||
            formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient))
        {
            formContext.AddFieldText(
                    BestmixToken.Field_AnalysisBase,
                    x => x.AnalysisBase.DisplayValue, DisplayWidth._300)
                .WithIsReadOnly()
                .WithIsOneWayBinding()
                .WithKey(FormFieldKeys.IngredientFormFieldKey.AnalysisBase);
        }
        else
        {
            formContext
                .AddFieldEnumLookup(viewmodel, BestmixToken.Field_AnalysisBase,
                    e => e.AnalysisBaseName,
                    BestmixAnalysisBase.GetAll(),
                    functionToExecute: ApiFunction.SetAnalysisBase,
                    additionalOnSelectItemChanged: async x =>
                        await (setAnalysisBase?.Invoke(x) ?? Task.CompletedTask))
                .WithKey(FormFieldKeys.IngredientFormFieldKey.AnalysisBase);
        }

        // The coefficient set is read-only only in a sample processing update. In every other
        // origin, the full list is loaded and picking a set triggers refreshCoefficientSet.
        if (formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient))
        {
            formContext.AddFieldText(
                    BestmixToken.Field_CoefficientSet, x => x.CoefficientSet.DisplayValue, DisplayWidth._300)
                .WithIsReadOnly()
                .WithIsOneWayBinding()
                .WithKey(FormFieldKeys.IngredientFormFieldKey.CoefficientSet);
        }
        else
        {
            IList<ListCoefficientSet> coefficientSets = await viewmodel.ApiClient.GetListObjects<ListCoefficientSet>();

            formContext
                .AddFieldForeignKeyLookup(viewmodel, viewmodel, BestmixToken.Field_CoefficientSet, x => x.CoefficientSet,
                    lookupItemList: coefficientSets,
                    additionalOnSelectItemChanged: async _ => await (refreshCoefficientSet?.Invoke() ?? Task.CompletedTask))
                .WithKey(FormFieldKeys.IngredientFormFieldKey.CoefficientSet);
        }

        // The price base uses the same three origins as the analysis base to decide between
        // read-only text and an enum lookup that runs SetIngredientPriceBase.
        if (formOrigin.HasFlag(IngredientFormOrigin.CopyToNew) ||
            formOrigin.HasFlag(IngredientFormOrigin.CopyToNewCustomerSpecific) ||
            formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient))
        {
            formContext.AddFieldText(
                    BestmixToken.Field_PriceBase, x => x.PriceBase.DisplayValue,
                    DisplayWidth._300)
                .WithIsReadOnly()
                .WithIsOneWayBinding()
                .WithKey(FormFieldKeys.IngredientFormFieldKey.PriceBase);
        }
        else
        {
            formContext
                .AddFieldEnumLookup(viewmodel, BestmixToken.Field_PriceBase, e => e.PriceBaseName,
                    BestmixPriceBase.GetAll(),
                    functionToExecute: ApiFunction.SetIngredientPriceBase,
                    additionalOnSelectItemChanged: async x => { await (setPriceBase?.Invoke(x) ?? Task.CompletedTask); })
                .WithKey(FormFieldKeys.IngredientFormFieldKey.PriceBase);
        }

        // The equation field appears only when the UseEquations feature is enabled.
        if (viewmodel.Permissions.HasFeature(BestmixFeature.UseEquations))
        {
            if (formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient))
            {
                formContext.AddFieldText(
                        BestmixToken.Field_Equation, x => x.Equation.DisplayValue, DisplayWidth._300)
                    .WithIsReadOnly()
                    .WithIsOneWayBinding()
                    .WithKey(FormFieldKeys.IngredientFormFieldKey.Equation);
            }
            else
            {
                IList<ListEquation> equations = await viewmodel.ApiClient.GetListObjects<ListEquation>();

                // Only equations whose ForDomainType name is the Ingredient domain type can be
                // selected. Picking one runs setChangesAreDone.
                var filter = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name,
                    BestmixDomainType.Ingredient.Name);
                formContext
                    .AddFieldForeignKeyLookup(viewmodel,
                        viewmodel,
                        BestmixToken.Field_Equation, x => x.Equation,
                        lookupItemList: equations,
                        filter: filter,
                        additionalOnSelectItemChanged: async _ => await (setChangesAreDone?.Invoke() ?? Task.CompletedTask))
                    .WithKey(FormFieldKeys.IngredientFormFieldKey.Equation);
            }
        }

        // The enzyme type and enzyme-use ingredient fields appear only when the Enzymes feature is
        // enabled. Both are read-only text in a sample processing update.
        if (viewmodel.Permissions.HasFeature(BestmixFeature.Enzymes))
        {
            if (formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient))
            {
                formContext.AddFieldText(
                        BestmixToken.Field_EnzymeType, x => x.EnzymeType.DisplayValue,
                        DisplayWidth._300)
                    .WithIsReadOnly()
                    .WithIsOneWayBinding()
                    .WithKey(FormFieldKeys.IngredientFormFieldKey.EnzymeType);
                // This field uses the wider 600 display width, matching the editable enzyme-use
                // ingredient lookup below.
                formContext.AddFieldText(BestmixToken.Field_EnzymeUseIngredient, x => x.EnzymeUseIngredient.DisplayValue,
                        DisplayWidth._600)
                    .WithIsReadOnly()
                    .WithIsOneWayBinding()
                    .WithKey(FormFieldKeys.IngredientFormFieldKey.EnzymeUseIngredient);
            }
            else
            {
                // Enzyme type changes go through SetIngredientEnzymeType.
                formContext
                    .AddFieldEnumLookup(viewmodel, BestmixToken.Field_EnzymeType, e => e.EnzymeTypeName,
                        BestmixEnzymeType.GetAll(),
                        functionToExecute: ApiFunction.SetIngredientEnzymeType,
                        additionalOnSelectItemChanged: async x =>
                            await (changeEnzymeType?.Invoke(x) ?? Task.CompletedTask))
                    .WithKey(FormFieldKeys.IngredientFormFieldKey.EnzymeType);

                // Every ingredient is loaded as a candidate for the enzyme-use ingredient.
                IList<ListIngredient> ingredients = await viewmodel.ApiClient.GetListObjects<ListIngredient>();

                // The combined filter keeps an ingredient when its CustomerId is in the list [-1]
                // or when it passes the ingredient site filters from FilterHelper, as the two are
                // joined with Or.
                var siteFilter = new NorrorelFilter<ListIngredient>(x => x.CustomerId, [-1]);
                var filterBySiteId = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
                var filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.Or, siteFilter, filterBySiteId);
                // The custom handler receives the view model's event aggregator, an action that
                // sets EnzymeUseIngredientId on the entity to 0, and a getter for the current
                // EnzymeUseIngredient, which returns null when Entity is null.
                formContext
                    .AddFieldForeignKeyLookup(viewmodel,
                        viewmodel,
                        BestmixToken.Field_EnzymeUseIngredient, x => x.EnzymeUseIngredient,
                        lookupItemList: ingredients, filter: filter)
                    .WithCustomHandler(new SiteChangedHelper(viewmodel.EventAggregator,
                        () => viewmodel.Entity.EnzymeUseIngredientId = 0,
                        () => viewmodel.Entity?.EnzymeUseIngredient))
                    .WithDisplayWidth(DisplayWidth._600)
                    .WithKey(FormFieldKeys.IngredientFormFieldKey.EnzymeUseIngredient);
            }
        }

        // Scrap binds to VisualScrap, shows two decimals and a literal "%" postfix, so a value of
        // 2.5 is displayed as 2.50 %.
        formContext
            .AddFieldNumeric(BestmixToken.Field_Scrap, x => x.VisualScrap, DisplayWidth._150)
            .WithKey(FormFieldKeys.IngredientFormFieldKey.Scrap)
            .WithNumberOfDecimals(2)
            .WithPostfixToken(NorrorelTranslateToken.FromText("%"));

        // Sequence is an integer field and is locked only in a sample processing update.
        formContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Sequence, x => x.Sequence, DisplayWidth._150)
            .WithKey(FormFieldKeys.IngredientFormFieldKey.Sequence)
            .WithIsReadOnly(formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient))
            .WithIsOneWayBinding(formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient));

        // The report customer is read-only text during a sample processing update. Otherwise it is
        // a lookup over every customer, with its clear option visible.
        if (formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient))
        {
            formContext.AddFieldText(
                    BestmixToken.Field_ReportCustomer, x => x.ReportCustomer.DisplayValue, DisplayWidth._300)
                .WithKey(FormFieldKeys.IngredientFormFieldKey.CustomerForReport)
                .WithIsReadOnly()
                .WithIsOneWayBinding();
        }
        else
        {
            IList<ListCustomer> allCustomers = await viewmodel.ApiClient.GetListObjects<ListCustomer>();

            formContext
                .AddFieldForeignKeyLookup(viewmodel, viewmodel,
                    BestmixToken.Field_ReportCustomer, x => x.ReportCustomer,
                    lookupItemList: allCustomers)
                .WithHideClear(false)
                .WithKey(FormFieldKeys.IngredientFormFieldKey.CustomerForReport);
        }

        // On change, any working-copy update finishes before changeLockSiteAnalysis runs. The
        // field is also read-only when the user lacks the ManageLockSiteAnalysis function
        // permission, not only in a sample processing update.
        formContext.AddFieldCheckBox(BestmixToken.Field_LockSiteAnalysis, x => x.LockSiteAnalysis,
                async (x) =>
                {
                    if (alwaysUpdateWorkingCopy)
                    {
                        await UpdateWorkingCopy(viewmodel);
                    }

                    await (changeLockSiteAnalysis?.Invoke(x) ?? Task.CompletedTask);
                })
            .WithKey(FormFieldKeys.IngredientFormFieldKey.LockSiteAnalysis)
            .WithIsReadOnly(formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient) ||
                            !viewmodel.Permissions.HasFunctionPermission(
                                BestmixFunctionPermission.IngredientFunction_ManageLockSiteAnalysis));

        // This field follows the same order and read-only rule as the site-analysis lock, but is
        // gated by the ManageLockCustomerAnalysis permission.
        formContext.AddFieldCheckBox(BestmixToken.Field_LockCustomerAnalysis, x => x.LockCustomerAnalysis,
                async (x) =>
                {
                    if (alwaysUpdateWorkingCopy)
                    {
                        await UpdateWorkingCopy(viewmodel);
                    }

                    await (changeLockCustomerAnalysis?.Invoke(x) ?? Task.CompletedTask);
                })
            .WithKey(FormFieldKeys.IngredientFormFieldKey.LockCustomerAnalysis)
            .WithIsReadOnly(formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient) ||
                            !viewmodel.Permissions.HasFunctionPermission(
                                BestmixFunctionPermission.IngredientFunction_ManageLockCustomerAnalysis));

        // SplitSource has no caller callback. Its change handler does nothing unless
        // alwaysUpdateWorkingCopy is set.
        formContext
            .AddFieldCheckBox(BestmixToken.Field_SplitSource, x => x.SplitSource,
                async (x) =>
                {
                    if (alwaysUpdateWorkingCopy)
                    {
                        await UpdateWorkingCopy(viewmodel);
                    }
                })
            .WithKey(FormFieldKeys.IngredientFormFieldKey.SplitSource);

        // The memo is a 300-pixel-high text field. Its change handler only updates the working
        // copy, and it is locked in a sample processing update.
        formContext
            .AddFieldText(BestmixToken.Field_Memo, x => x.Memo, DisplayWidth._600,
                async (x) =>
                {
                    if (alwaysUpdateWorkingCopy)
                    {
                        await UpdateWorkingCopy(viewmodel);
                    }
                })
            .WithDisplayHeightInPixels(300)
            .WithKey(FormFieldKeys.IngredientFormFieldKey.Memo)
            .WithIsReadOnly(formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient))
            .WithIsOneWayBinding(formOrigin.HasFlag(IngredientFormOrigin.SampleProcessingUpdateIngredient));

        // The customer setting must be made available and mandatory before ApplyTemplateSettings
        // reads the settings, otherwise the template could hide the customer field just added.
        if (isCustomerSpecific)
        {
            MakeCustomerFieldVisible(templateSettings);
        }

        // Template settings are applied only after every field exists, so each setting can find
        // its field by key.
        formContext.ApplyTemplateSettings(templateSettings);

        // The entity is bound after the form is built, and the CopyToExisting changes below act on
        // this bound entity.
        formContext.Entity = viewmodel.Entity;

        // When copying onto an existing ingredient, the push-pull framework link is removed and
        // its ingredient id list is emptied. The null-conditional skips the clear when that
        // collection is null.
        if (formOrigin.HasFlag(IngredientFormOrigin.CopyToExisting))
        {
            formContext.Entity.PushPullFrameworkId = null;
            formContext.Entity.PushPullFrameworkIngredients?.EntityIds.Clear();
        }

        return formContext;
    }

    /// <summary>
    /// Sends the view model's current entity to the API's UpdateWorkingCopy function. It is awaited
    /// so that callers can run their own callback afterwards.
    /// </summary>
    private static async Task UpdateWorkingCopy<TViewModel>(TViewModel viewmodel) where TViewModel : ViewModelBase, IHasEntity, IHasEntity<Ingredient>
    {
        await viewmodel.ApiClient.ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, viewmodel.Entity);
    }

    /// <summary>
    /// Sets both flags on the first setting whose FieldKeyName is the Customer key, changing that
    /// setting object in place. First throws InvalidOperationException when no such setting exists,
    /// and the search is run once for each flag.
    /// </summary>
    private static void MakeCustomerFieldVisible(IEnumerable<NorrorelFormTemplateSetting> templateSettings)
    {
        templateSettings.First(x => x.FieldKeyName == FormFieldKeys.IngredientFormFieldKey.Customer.Name)
            .IsAvailable = true;
        templateSettings.First(x => x.FieldKeyName == FormFieldKeys.IngredientFormFieldKey.Customer.Name)
            .IsMandatory = true;
    }

    /// <summary>
    /// Returns null without calling the API when the entity's template reference is blocked by
    /// security or lacks read permission. Otherwise it fetches the object through the entity's
    /// template typed id. The cast throws InvalidCastException if the fetched object is not an
    /// IngredientTemplate.
    /// </summary>
    public static async Task<IngredientTemplate?> GetIngredientTemplate<TViewModel>(TViewModel viewmodel,
        Ingredient entity)
        where TViewModel : ViewModelBase
    {
        if (entity.IngredientTemplate.BlockedBySecurity || !entity.IngredientTemplate.HasReadPermission)
        {
            return null;
        }

        // The typed id supplies both the domain object type and the id that the generic Get call
        // needs.
        NorrorelTypedId typedId = entity.GetTemplateTypedId();

        return (IngredientTemplate)await viewmodel.ApiClient
            .Get(typedId.DomainType.DomainObjectType, typedId.Id);
    }

    /// <summary>
    /// Sets the ingredient field keys on header fields that must already exist in the context, so
    /// template settings can target them. The work is synchronous, and a completed task is
    /// returned.
    /// </summary>
    public static Task
        AssignFormFieldKeysToHeaderFormContext(NorrorelFormContext<Ingredient> formContext, bool isNewlyCreatedEntity)
    {
        formContext.GetField(x => x.Code).Key = FormFieldKeys.IngredientFormFieldKey.Code;
        formContext.GetField(x => x.Description).Key = FormFieldKeys.IngredientFormFieldKey.Descr;
        formContext.GetField(x => x.ExtendedDescription).Key = FormFieldKeys.IngredientFormFieldKey.ExtDescr;

        // A new entity's folder field is bound to Folder itself, while an existing entity's is
        // bound to Folder.DisplayValue. The lookup must use the matching expression to find the
        // field.
        if (isNewlyCreatedEntity)
        {
            formContext.GetField(x => x.Folder).Key = FormFieldKeys.IngredientFormFieldKey.Folder;
        }
        else
        {
            formContext.GetField(x => x.Folder.DisplayValue).Key = FormFieldKeys.IngredientFormFieldKey.Folder;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Keys the Description and ExtendedDescription fields and makes any user edit of either one
    /// await onEdited.
    /// </summary>
    public static void AssignFormFieldKeysEditedToHeaderFormContext(
        NorrorelFormContext<Ingredient> formContext, Func<Task> onEdited)
    {
        // Each field is cast to NorrorelFormField<MultiLanguageText> to reach OnFieldUserEdited.
        // The explicit cast throws InvalidCastException if the field has another type, and
        // assigning the handler replaces any previous one.
        formContext.GetField(x => x.Description).Key = FormFieldKeys.IngredientFormFieldKey.Descr;
        ((NorrorelFormField<MultiLanguageText>)formContext.GetField(x => x.Description)).OnFieldUserEdited = async (_) =>
            await onEdited();

        formContext.GetField(x => x.ExtendedDescription).Key = FormFieldKeys.IngredientFormFieldKey.ExtDescr;
        ((NorrorelFormField<MultiLanguageText>)formContext.GetField(x => x.ExtendedDescription)).OnFieldUserEdited = async (_) =>
            await onEdited();
    }
}
