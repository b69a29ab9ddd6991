/*
 * Backs one axis page (X, Y or Z) of the parametrics evaluation wizard and edits that axis's
 * settings on a Parametrics entity held in shared state. OnInitialized reads the axis-specific
 * values from the entity and builds seven form contexts for that axis: ingredient, parameter,
 * nutrient, analysis base, and the from, till and step numbers. Edits made in these forms call
 * server functions on the shared entity. They then set ParametricsNeedsRefresh, and usually
 * HasPendingChanges, on the shared state for other pages to react to. EvaluatePage waits for any
 * pending from/till/step update before it runs the entity's validity check for the axis.
 */
#nullable enable
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Evaluation;

/// <summary>
/// One instance serves one axis, chosen by Axis; every per-axis branch compares axis names rather
/// than instances.
/// </summary>
public class ParametricsAxisViewModel : WizardPageViewModelBase, IHasEntity<Domain.DomainObjects.Parametrics>
{
    /// <summary>
    /// Supplies the Parametrics entity and template, and carries the refresh and pending-changes
    /// flags read elsewhere.
    /// </summary>
    private readonly ISharedEvaluationParametrics _sharedState;
    /// <summary>
    /// When non-null and non-empty, limits the ingredient lookup to these ids; null or empty shows
    /// every ingredient.
    /// </summary>
    private readonly IEnumerable<int>? _ingredientIds;
    /// <summary>
    /// Holds the last from/till/step server call so that EvaluatePage can wait for it before
    /// validating.
    /// </summary>
    private Task? _setFromTillValueTask;
    /// <summary>
    /// Built in CreateIngredientFormContextForAxis; it is both the lookup's item source and the
    /// list OnAfterForeignKeySet searches to resolve a chosen ingredient.
    /// </summary>
    private List<IngredientWithCustomerOverlay> _ingredientsWithCustomerOverlays;


    /// <summary>
    /// customerId defaults to -1, which, like null, skips the customer overlay lookup. A null
    /// sharedState throws at once.
    /// </summary>
    public ParametricsAxisViewModel(ISharedEvaluationParametrics sharedState, BestmixParametricsAxis axis,
        IEnumerable<int>? ingredientIds, bool hasFunctionShowPrices, int? customerId = -1)
    {
        _ingredientIds = ingredientIds;
        _sharedState = sharedState ?? throw new ArgumentNullException();
        HasFunctionShowPrices = hasFunctionShowPrices;
        Axis = axis;
        CustomerId = customerId;
    }

    /// <summary>
    /// Must run before the form contexts are used, since they are only assigned here. For an axis
    /// name outside X, Y and Z no context is built and Header stays unset.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Reads the general user setting for price decimals as JSON; when it is absent the entity
        // gets 2, and a stored value of 3 gives 3.
        var parametricsPriceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
        Entity.PriceValuesDecimals = parametricsPriceValuesDecimals?.FromJson<int>() ?? 2;;

        // Without the show-prices function, the axis is switched to ingredient-by-nutrient.
        // ParametricsIngredientByChanged returns early if the entity already has Nutrient for this
        // axis.
        if (!HasFunctionShowPrices)
        {
            await ParametricsIngredientByChanged(BestmixParametricsIngredientBy.Nutrient, Axis);
        }

        if (Axis.Name == BestmixParametricsAxis.Xaxis.Name)
        {
            Header = BestmixToken.UiLabel_ParametricsXaxisTitle;

            ParametricsByDomainType = Entity.ParametricsByDomainTypeXaxis;
            ParametricsIngredientBy = Entity.ParametricsIngredientByXaxis;

            // Third argument: read-only while the axis is set to show by parameter. Fourth:
            // required, which is constant false here. Fifth: unit/price postfix. X and Z pass
            // false for required, while Y derives it from ShowParametricsByIngredientYaxis.
            IngredientFormContext = await CreateIngredientFormContextForAxis(x => x.IngredientWithCustomerOverlayXaxis, Axis,
                () => Entity.ShowParametricsByParameterXaxis, () => false, () => Entity.IngredientPricePostfixXaxis);
            ParameterFormContext = await CreateParameterFormContextForAxis(x => x.ParameterXaxis, Axis,
                () => Entity.ShowParametricsByIngredientXaxis, () => false, () => Entity.ParameterUnitPostfixXaxis);
            // The nutrient field's read-only state follows whether the axis has no ingredient, and
            // its required rule comes from the entity.
            NutrientFormContext = await CreateNutrientFormContextForAxis(x => x.NutrientXaxis, Axis,
                () => Entity.IngredientXaxisIsEmpty, () => Entity.NutrientXaxisIsRequired, () => Entity.NutrientUnitPostfixXaxis);

            AnalysisBaseFormContext = CreateAnalysisBaseFormContextForAxis(x => x.AnalysisBaseNameXaxis, Axis,
                () => Entity.IngredientXaxisIsEmpty);

            // From, till and step share the same read-only, second-flag and decimals expressions,
            // so they are locked or unlocked together.
            FromFormContext = CreateFromFormContextsForAxis(Axis, x => x.VisualFromXaxis, 
                () => Entity.FromTillStepXaxisIsReadOnly, 
                () => Entity.FromTillStepXaxisIsEditable,
                () => Entity.FromTillStepXaxisNrOfDecimals);

            TillFormContext = CreateTillFormContextsForAxis(Axis, x => x.VisualTillXaxis, 
                () => Entity.FromTillStepXaxisIsReadOnly, 
                () => Entity.FromTillStepXaxisIsEditable,
                () => Entity.FromTillStepXaxisNrOfDecimals);

            StepFormContext = CreateStepFormContextsForAxis(Axis, x => x.VisualStepXaxis, 
                () => Entity.FromTillStepXaxisIsReadOnly, 
                () => Entity.FromTillStepXaxisIsEditable,
                () => Entity.FromTillStepXaxisNrOfDecimals);

        }
        else if (Axis.Name == BestmixParametricsAxis.Yaxis.Name)
        {
            Header = BestmixToken.UiLabel_ParametricsYaxisTitle;

            ParametricsByDomainType = Entity.ParametricsByDomainTypeYaxis;
            ParametricsIngredientBy = Entity.ParametricsIngredientByYaxis;

            // Unlike X and Z, the Y ingredient field is required whenever the axis shows by
            // ingredient, and the Y parameter field is required whenever it shows by parameter.
            IngredientFormContext = await CreateIngredientFormContextForAxis(x => x.IngredientWithCustomerOverlayYaxis, Axis,
                () => Entity.ShowParametricsByParameterYaxis, () => Entity.ShowParametricsByIngredientYaxis, () => Entity.IngredientPricePostfixYaxis);
            ParameterFormContext = await CreateParameterFormContextForAxis(x => x.ParameterYaxis, Axis,
                () => Entity.ShowParametricsByIngredientYaxis, () => Entity.ShowParametricsByParameterYaxis, () => Entity.ParameterUnitPostfixYaxis);
            NutrientFormContext = await CreateNutrientFormContextForAxis(x => x.NutrientYaxis, Axis,
                () => Entity.IngredientYaxisIsEmpty, () => Entity.NutrientYaxisIsRequired, () => Entity.NutrientUnitPostfixYaxis);

            AnalysisBaseFormContext = CreateAnalysisBaseFormContextForAxis(x => x.AnalysisBaseNameYaxis, Axis,
                () => Entity.IngredientYaxisIsEmpty);

            FromFormContext = CreateFromFormContextsForAxis(Axis, x => x.VisualFromYaxis,
                () => Entity.FromTillStepYaxisIsReadOnly, 
                () => Entity.FromTillStepYaxisIsEditable,
                () => Entity.FromTillStepYaxisNrOfDecimals);

            TillFormContext = CreateTillFormContextsForAxis(Axis, x => x.VisualTillYaxis, 
                () => Entity.FromTillStepYaxisIsReadOnly, 
                () => Entity.FromTillStepYaxisIsEditable,
                () => Entity.FromTillStepYaxisNrOfDecimals);

            StepFormContext = CreateStepFormContextsForAxis(Axis, x => x.VisualStepYaxis, 
                () => Entity.FromTillStepYaxisIsReadOnly, 
                () => Entity.FromTillStepYaxisIsEditable,
                () => Entity.FromTillStepYaxisNrOfDecimals);

        }
        else if (Axis.Name == BestmixParametricsAxis.Zaxis.Name)
        {
            Header = BestmixToken.UiLabel_ParametricsZaxisTitle;

            ParametricsByDomainType = Entity.ParametricsByDomainTypeZaxis;
            ParametricsIngredientBy = Entity.ParametricsIngredientByZaxis;

            IngredientFormContext = await CreateIngredientFormContextForAxis(x => x.IngredientWithCustomerOverlayZaxis, Axis,
                () => Entity.ShowParametricsByParameterZaxis, () => false, () => Entity.IngredientPricePostfixZaxis);
            ParameterFormContext = await CreateParameterFormContextForAxis(x => x.ParameterZaxis, Axis,
                () => Entity.ShowParametricsByIngredientZaxis, () => false, () => Entity.ParameterUnitPostfixZaxis);
            NutrientFormContext = await CreateNutrientFormContextForAxis(x => x.NutrientZaxis, Axis,
                () => Entity.IngredientZaxisIsEmpty, () => Entity.NutrientZaxisIsRequired, () => Entity.NutrientUnitPostfixZaxis);

            AnalysisBaseFormContext = CreateAnalysisBaseFormContextForAxis(x => x.AnalysisBaseNameZaxis, Axis,
                () => Entity.IngredientZaxisIsEmpty);

            FromFormContext = CreateFromFormContextsForAxis(Axis, x => x.VisualFromZaxis,
                () => Entity.FromTillStepZaxisIsReadOnly, 
                () => Entity.FromTillStepZaxisIsEditable,
                () => Entity.FromTillStepZaxisNrOfDecimals);

            TillFormContext = CreateTillFormContextsForAxis(Axis, x => x.VisualTillZaxis, 
                () => Entity.FromTillStepZaxisIsReadOnly, 
                () => Entity.FromTillStepZaxisIsEditable,
                () => Entity.FromTillStepZaxisNrOfDecimals);

            StepFormContext = CreateStepFormContextsForAxis(Axis, x => x.VisualStepZaxis, 
                () => Entity.FromTillStepZaxisIsReadOnly, 
                () => Entity.FromTillStepZaxisIsEditable,
                () => Entity.FromTillStepZaxisNrOfDecimals);

        }
    }


    /// <summary>
    /// Loads all ingredients, optionally narrows them to _ingredientIds, and pairs each with a
    /// customer-specific description. The result is then offered as a foreign-key lookup bound to
    /// the given entity property.
    /// </summary>
    public async Task<NorrorelFormContext<Domain.DomainObjects.Parametrics>> CreateIngredientFormContextForAxis(
        System.Linq.Expressions.Expression<Func<Domain.DomainObjects.Parametrics, IngredientWithCustomerOverlay?>> ingredientPropertyExpression, 
        BestmixParametricsAxis axis, 
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsReadOnlyExpression,
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsRequiredExpression,
        System.Linq.Expressions.Expression<Func<NorrorelTranslateToken>>? dynamicPostfixToken)
    {
        var ctx = new NorrorelFormContext<Domain.DomainObjects.Parametrics>();

        var ingredients = await ApiClient.GetListObjects<ListIngredient>();
        // Join keeps the order of the loaded list; ids [1,2,3] with _ingredientIds [3,1] give 1
        // then 3. An id that is listed twice yields that ingredient twice.
        if (_ingredientIds != null && _ingredientIds.Any())
        {
            //Filter only relevant ingredients
            ingredients = ingredients
                .Join(_ingredientIds, ingredient => ingredient.Id, ingredientId => ingredientId, (ingredient, _) => ingredient)
                .ToList();
        }

        var overlayDictionary = new Dictionary<int, string?>();
        // -1 and null both leave overlayDictionary empty; only a real customer id triggers the
        // server call.
        if (CustomerId != -1)
        {
            if (CustomerId != null)
            {
                // The function returns a JSON map of ingredient id to description. Entries with a
                // null description are dropped, so for {5:"text",7:null} only 5 gets an overlay.
                var descriptionsDictionary = await ExecuteFunction(ApiFunction.GetIngredientOverlayDescriptionsForCustomer, new Ingredient(), new FunctionArgument().WithInt(CustomerId));
                foreach (var kvp in descriptionsDictionary.Result.Json.FromJson<Dictionary<int, string?>>()!)
                {
                    if (kvp.Value != null)
                        overlayDictionary.Add(kvp.Key, kvp.Value);
                }
            }
        }

        // Rebuilds the cached list on every call, replacing any earlier one; each item keeps the
        // ingredient id plus the overlay found for it.
        _ingredientsWithCustomerOverlays = (ingredients.Select(x => new IngredientWithCustomerOverlay(x.Id, overlayDictionary.GetValueForKey(x.Id)))).ToList();
        // ApiFunction.Nothing is passed, so the entity is updated through the callback. On a clear
        // (null or id 0), the axis overlay and id are reset first, and then OnAfterForeignKeySet
        // runs.
        ctx.AddFieldForeignKeyLookup(null, this, NorrorelTranslateToken.Empty, ingredientPropertyExpression, 
                () => _ingredientsWithCustomerOverlays, null, 
                ApiFunction.Nothing, 
                async (o) =>
                {
                    if (o == null || o.Id == 0)
                        SetCustomerOverlayAxis(axis, null);
                    await OnAfterForeignKeySet(o, axis);
                }, false)
            .WithDynamicIsReadOnly(dynamicIsReadOnlyExpression)
            .WithDynamicHideClear(dynamicIsReadOnlyExpression)
            .WithDynamicIsRequired(dynamicIsRequiredExpression)
            .WithDynamicPostfixToken(dynamicPostfixToken)
            .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.Extended);
        // Labels are hidden. DynamicEntity is a lambda, so the form always reads the current
        // shared Parametrics rather than a copy taken at build time.
        ctx.ShowLabels = false;
        ctx.DynamicEntity = () => Entity;
        return ctx;
    }
    /// <summary>
    /// Shared by the ingredient and parameter lookups. A cleared selection resets from/till/step
    /// for the axis through the server with resetFields true. Any change flags a refresh, but only
    /// an IngredientWithCustomerOverlay is written back to the entity. A ListParameter fails the
    /// type check and only causes the refresh.
    /// </summary>
    private async Task OnAfterForeignKeySet(IListObject? listObject, BestmixParametricsAxis axis)
    {
        if (listObject == null || listObject.Id == 0)
        {
            // A null field name with resetFields true resets the axis's from/till/step values, not
            // one named field.
            await this.SetFromTillStepValue((double?)null, null, axis, true);
        }

        _sharedState.ParametricsNeedsRefresh = true;
        if (listObject is IngredientWithCustomerOverlay chosenIngredient)
        {
            // The chosen object is matched by id against the cached list, so the instance stored
            // on the entity is the one built with its overlay. If no match is found, the entity is
            // left unchanged.
            var ingredientWithCustomerOverlay = _ingredientsWithCustomerOverlays.FirstOrDefault(i => i.Id == listObject.Id);
            if (ingredientWithCustomerOverlay != null)
            {
                SetCustomerOverlayAxis(axis, ingredientWithCustomerOverlay);
            }
        }
    }

    /// <summary>
    /// Writes both the overlay object and its id for the axis, and null clears both. An
    /// unrecognised axis name changes nothing.
    /// </summary>
    private void SetCustomerOverlayAxis(BestmixParametricsAxis axis, IngredientWithCustomerOverlay? selectedIngredient)
    {
        if (axis.Name == BestmixParametricsAxis.Xaxis.Name)
        {
            Entity.IngredientWithCustomerOverlayXaxis = selectedIngredient;
            Entity.IngredientIdXaxis = selectedIngredient?.Id;
        }
        else if (axis.Name == BestmixParametricsAxis.Yaxis.Name)
        {
            Entity.IngredientWithCustomerOverlayYaxis = selectedIngredient;
            Entity.IngredientIdYaxis = selectedIngredient?.Id;
        }
        else if (axis.Name == BestmixParametricsAxis.Zaxis.Name)
        {
            Entity.IngredientWithCustomerOverlayZaxis = selectedIngredient;
            Entity.IngredientIdZaxis = selectedIngredient?.Id;
        }
    }

    /// <summary>
    /// The lookup offers only parameters that the template marks as input by user and whose data
    /// type is Numeric or Price. Selection goes through ApiFunction.ParametricsSetParameter,
    /// followed by OnAfterForeignKeySet.
    /// </summary>
    public async Task<NorrorelFormContext<Domain.DomainObjects.Parametrics>> CreateParameterFormContextForAxis(
        System.Linq.Expressions.Expression<Func<Domain.DomainObjects.Parametrics, ListParameter?>> parameterPropertyExpression, 
        BestmixParametricsAxis axis, 
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsReadOnlyExpression,
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsRequiredExpression, 
        System.Linq.Expressions.Expression<Func<NorrorelTranslateToken>>? dynamicPostfixToken)
    {
        var ctx = new NorrorelFormContext<Domain.DomainObjects.Parametrics>();

        var parameters = await ApiClient.GetListObjects<ListParameter>();

        // Reads _sharedState.Template at build time, so later template changes only apply after
        // the context is rebuilt.
        var parameterIds = _sharedState.Template.ParameterSelections
            .Where(x => x.InputByUser)
            .Select(x => x.Parameter)
            .Where(x => x.DataTypeName == NorrorelDataType.Numeric.Name || x.DataTypeName == NorrorelDataType.Price.Name)
            .Select(p => p.Id)
            .ToList();

        var filter = new NorrorelFilter<ListParameter>(x => x.Id, parameterIds, true);
        ctx.AddFieldForeignKeyLookup(this, this, NorrorelTranslateToken.Empty, parameterPropertyExpression, 
                () => parameters, () => filter, 
                ApiFunction.ParametricsSetParameter, 
                async (o) => await OnAfterForeignKeySet(o, axis), false)
            .WithDynamicIsReadOnly(dynamicIsReadOnlyExpression)
            .WithDynamicHideClear(dynamicIsReadOnlyExpression)
            .WithDynamicIsRequired(dynamicIsRequiredExpression)
            .WithDynamicPostfixToken(dynamicPostfixToken);
        ctx.ShowLabels = false;
        ctx.DynamicEntity = () => Entity;
        return ctx;
    }

    public async Task<NorrorelFormContext<Domain.DomainObjects.Parametrics>> CreateNutrientFormContextForAxis(
        System.Linq.Expressions.Expression<Func<Domain.DomainObjects.Parametrics, ListNutrient? >> nutrientPropertyExpression, 
        BestmixParametricsAxis axis, 
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsReadOnlyExpression,
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsRequiredExpression,
        System.Linq.Expressions.Expression<Func<NorrorelTranslateToken>>? dynamicPostfixToken)
    {
        var ctx = new NorrorelFormContext<Domain.DomainObjects.Parametrics>();

        var nutrients = await ApiClient.GetListObjects<ListNutrient>();

        // The nutrient filter combines three conditions in this order: subtype RatioNutrient, And
        // HasExpression equal true, Or subtype QuantitativeNutrient.
        var filter = new NorrorelFilter<ListNutrient>(x => x.DomainSubTypeName, BestmixNutrientType.RatioNutrient);
        filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasExpression, NorrorelFilterOperator.Equal, true);
        filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixNutrientType.QuantitativeNutrient);
        // No API function is given and the callback only flags a refresh. Unlike the other
        // setters, it does not set HasPendingChanges.
        ctx.AddFieldForeignKeyLookup(this, this, NorrorelTranslateToken.Empty, nutrientPropertyExpression, 
                () => nutrients, () => filter, 
                null, 
                o =>
                    {
                        _sharedState.ParametricsNeedsRefresh = true;
                        return Task.FromResult(true);
                    }, false)
            .WithDynamicIsReadOnly(dynamicIsReadOnlyExpression)
            .WithDynamicHideClear(dynamicIsReadOnlyExpression)
            .WithDynamicIsRequired(dynamicIsRequiredExpression)
            .WithDynamicPostfixToken(dynamicPostfixToken);

        ctx.ShowLabels = false;
        ctx.DynamicEntity = () => Entity;
        return ctx;
    }

    /// <summary>
    /// Offers every BestmixAnalysisBase value. A choice is sent through SetAnalysisBaseName with
    /// this page's axis, and read-only follows the caller's expression.
    /// </summary>
    public NorrorelFormContext<Domain.DomainObjects.Parametrics> CreateAnalysisBaseFormContextForAxis(
        System.Linq.Expressions.Expression<Func<Domain.DomainObjects.Parametrics, string?>> analysisBaseNamePropertyExpression, 
        BestmixParametricsAxis axis,  
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsReadOnlyExpression)
    {
        var ctx = new NorrorelFormContext<Domain.DomainObjects.Parametrics>();

        var enums = BestmixAnalysisBase.GetAll();
        ctx.AddFieldEnumLookup(this, NorrorelTranslateToken.Empty, analysisBaseNamePropertyExpression, 
                () => enums, 
                null, 
                o => SetAnalysisBaseName(o, axis), null)
            .WithDynamicIsReadOnly(dynamicIsReadOnlyExpression)
            .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.Normal);
        ctx.ShowLabels = false;
        ctx.DynamicEntity = () => Entity;
        return ctx;
    }

    /// <summary>
    /// Each numeric edit is sent to the server with the field name taken from nameof on the token,
    /// here "Field_From", so the server can tell from, till and step apart. The failure indicator
    /// is turned off and labels are 75 wide.
    /// </summary>
    public NorrorelFormContext<Domain.DomainObjects.Parametrics> CreateFromFormContextsForAxis(BestmixParametricsAxis axis,
        System.Linq.Expressions.Expression<Func<Domain.DomainObjects.Parametrics, object>> fromPropertyExpression,
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsReadOnlyExpression, 
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsRequiredExpression,
        System.Linq.Expressions.Expression<Func<int?>>? dynamicNrOfDecimalsExpression)
    {
        var ctx = new NorrorelFormContext<Domain.DomainObjects.Parametrics>();

        ctx.AddFieldNumeric(BestmixToken.Field_From, fromPropertyExpression, 
                Norrorel.Framework.Enums.DisplayWidth.Normal, 
                async (o) => await SetFromTillStepValue(o, nameof(BestmixToken.Field_From), axis))
            .WithDynamicIsReadOnly(dynamicIsReadOnlyExpression)
            .WithDynamicIsRequired(dynamicIsRequiredExpression)
            .WithDynamicNumberOfDecimals(dynamicNrOfDecimalsExpression)
            .WithShowFailureIndicator(false);
        ctx.LabelWidth = 75;
        ctx.DynamicEntity = () => Entity;

        return ctx;
    }

    /// <summary>
    /// Same layout as the from field; edits are sent with the field name "Field_Till".
    /// </summary>
    public NorrorelFormContext<Domain.DomainObjects.Parametrics> CreateTillFormContextsForAxis(BestmixParametricsAxis axis,
        System.Linq.Expressions.Expression<Func<Domain.DomainObjects.Parametrics, object>> tillPropertyExpression,
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsReadOnlyExpression, 
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsRequiredExpression,
        System.Linq.Expressions.Expression<Func<int?>>? dynamicNrOfDecimalsExpression)
    {
        var ctx = new NorrorelFormContext<Domain.DomainObjects.Parametrics>();

        ctx.AddFieldNumeric(BestmixToken.Field_Till, tillPropertyExpression,  
                Norrorel.Framework.Enums.DisplayWidth.Normal, 
                async (o) => await SetFromTillStepValue(o, nameof(BestmixToken.Field_Till), axis))
            .WithDynamicIsReadOnly(dynamicIsReadOnlyExpression)
            .WithDynamicIsRequired(dynamicIsRequiredExpression)
            .WithDynamicNumberOfDecimals(dynamicNrOfDecimalsExpression)
            .WithShowFailureIndicator(false);

        ctx.LabelWidth = 75;
        ctx.DynamicEntity = () => Entity;
        return ctx;
    }

    /// <summary>
    /// Same layout as the from field; edits are sent with the field name "Field_Step".
    /// </summary>
    public NorrorelFormContext<Domain.DomainObjects.Parametrics> CreateStepFormContextsForAxis(BestmixParametricsAxis axis,
        System.Linq.Expressions.Expression<Func<Domain.DomainObjects.Parametrics, object>> stepPropertyExpression,
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsReadOnlyExpression, 
        System.Linq.Expressions.Expression<Func<bool>>? dynamicIsRequiredExpression,
        System.Linq.Expressions.Expression<Func<int?>>? dynamicNrOfDecimalsExpression)
    {
        var ctx = new NorrorelFormContext<Domain.DomainObjects.Parametrics>();

        ctx.AddFieldNumeric(BestmixToken.Field_Step, stepPropertyExpression,  
                Norrorel.Framework.Enums.DisplayWidth.Normal, 
                async (o) => await SetFromTillStepValue(o, nameof(BestmixToken.Field_Step), axis))
            .WithDynamicIsReadOnly(dynamicIsReadOnlyExpression)
            .WithDynamicIsRequired(dynamicIsRequiredExpression)
            .WithDynamicNumberOfDecimals(dynamicNrOfDecimalsExpression)
            .WithShowFailureIndicator(false);

        ctx.LabelWidth = 75;
        ctx.DynamicEntity = () => Entity;
        return ctx;
    }

    /// <summary>
    /// Switches the axis between domain types. The server function changes the entity first, then
    /// the local overlay object is cleared, and the bound property is updated, which refreshes
    /// ShowParametricsByIngredient and IsPriceEnabled.
    /// </summary>
    public async Task ParametricsByChanged(NorrorelDomainType domainType, BestmixParametricsAxis axis)
    {
        #region Return if nothing changed

        // Returns early when the axis already has this domain type name. For an unrecognised axis
        // nothing matches, so the server call still runs before ClearIngredientWithCustomerOverlay
        // throws.
        if (axis.Name == BestmixParametricsAxis.Yaxis.Name && domainType.Name == Entity.ParametricsByDomainTypeNameYaxis ||
            axis.Name == BestmixParametricsAxis.Xaxis.Name && domainType.Name == Entity.ParametricsByDomainTypeNameXaxis ||
            axis.Name == BestmixParametricsAxis.Zaxis.Name && domainType.Name == Entity.ParametricsByDomainTypeNameZaxis)
        {
            return;
        }

        #endregion

        await ExecuteFunction(ApiFunction.ParametricsSetParametricsByDomainType, Entity,
            new FunctionArgument().WithEnum(domainType).WithString(axis.Name));
        ClearIngredientWithCustomerOverlay(axis.Name);
            
        ParametricsByDomainType = domainType;

        _sharedState.ParametricsNeedsRefresh = true;
        _sharedState.HasPendingChanges = true;
    }

    /// <summary>
    /// Nulls only the overlay object for the axis; the ingredient id is left as it is, unlike in
    /// SetCustomerOverlayAxis. Any name other than the three axes throws a NorrorelException.
    /// </summary>
    public void ClearIngredientWithCustomerOverlay(string axis)
    {
        if (axis == BestmixParametricsAxis.Xaxis.Name)
        {
            Entity.IngredientWithCustomerOverlayXaxis = null;
        }
        else if (axis == BestmixParametricsAxis.Yaxis.Name)
        {
            Entity.IngredientWithCustomerOverlayYaxis = null;
        }
        else if (axis == BestmixParametricsAxis.Zaxis.Name)
        {
            Entity.IngredientWithCustomerOverlayZaxis = null;
        }
        else
        {
            throw new NorrorelException(NorrorelExceptionCode.Enums, $"'{axis}' is not a valid axis");
        }
    }

    /// <summary>
    /// Same early-return pattern as ParametricsByChanged. It changes price-versus-nutrient mode on
    /// the server and locally, and leaves the selected ingredient alone.
    /// </summary>
    public async Task ParametricsIngredientByChanged(BestmixParametricsIngredientBy parametricsIngredientBy, BestmixParametricsAxis axis)
    {
        #region Return if nothing changed

        if (axis.Name == BestmixParametricsAxis.Yaxis.Name && parametricsIngredientBy.Name == Entity.ParametricsIngredientByNameYaxis ||
            axis.Name == BestmixParametricsAxis.Xaxis.Name && parametricsIngredientBy.Name == Entity.ParametricsIngredientByNameXaxis ||
            axis.Name == BestmixParametricsAxis.Zaxis.Name && parametricsIngredientBy.Name == Entity.ParametricsIngredientByNameZaxis)
        {
            return;
        }

        #endregion

        await ExecuteFunction(ApiFunction.ParametricsSetParametricsIngredientBy, Entity, 
            new FunctionArgument().WithEnum(parametricsIngredientBy).WithString(axis.Name));
        ParametricsIngredientBy = parametricsIngredientBy;

        _sharedState.ParametricsNeedsRefresh = true;
        _sharedState.HasPendingChanges = true;
    }

    /// <summary>
    /// Called from the analysis base lookup; it sends the chosen value and the axis name, then
    /// flags refresh and pending changes.
    /// </summary>
    private async Task SetAnalysisBaseName(BestmixAnalysisBase analysisBase, BestmixParametricsAxis axis)
    {
        await ExecuteFunction(ApiFunction.ParametricsSetAnalysisBase, Entity,
            new FunctionArgument().WithEnum(analysisBase).WithString(axis.Name));

        _sharedState.ParametricsNeedsRefresh = true;
        _sharedState.HasPendingChanges = true;
    }

    /// <summary>
    /// Stores the call in _setFromTillValueTask before awaiting it, so EvaluatePage can wait on an
    /// update that is still running. The flags are set only after the server call completes.
    /// </summary>
    private async Task SetFromTillStepValue(double? visualValue, string? fieldName, BestmixParametricsAxis axis, bool resetFields = false)
    {
        _setFromTillValueTask = ExecuteFunction(ApiFunction.ParametricsSetFromTillStepValue, Entity,
            new FunctionArgument().WithEnum(axis).WithString(fieldName).WithDouble(visualValue).WithBool(resetFields));
        await _setFromTillValueTask;
        _sharedState.ParametricsNeedsRefresh = true;
        _sharedState.HasPendingChanges = true;
    }

    /// <summary>
    /// Clears earlier errors and waits for a pending from/till/step update, so validation sees the
    /// latest values. It then asks the entity to check this axis. A null message means valid;
    /// otherwise the message is added to Errors and false is returned.
    /// </summary>
    public override async Task<bool> EvaluatePage()
    {
        base.Errors.Clear();

        // Only the most recent update is tracked; an earlier call replaced by a newer one is not
        // awaited here.
        if (_setFromTillValueTask != null && !_setFromTillValueTask.IsCompleted)
        {
            await _setFromTillValueTask;
        }

        NorrorelTranslateToken? pageValidationMessage = null;
        if (Axis.Name == BestmixParametricsAxis.Xaxis.Name)
        {
            pageValidationMessage = Entity.CheckXaxisValidity();
        }
        else if (Axis.Name == BestmixParametricsAxis.Yaxis.Name)
        {
            pageValidationMessage = Entity.CheckYaxisValidity();
        }
        else if (Axis.Name == BestmixParametricsAxis.Zaxis.Name)
        {
            pageValidationMessage = Entity.CheckZaxisValidity();
        }
        
        if (pageValidationMessage != null)
        {
            Errors.Add(pageValidationMessage);
            return false;
        }
        await Task.CompletedTask;
        return true;
    }


    public override object? GetView(object? context = null)
    {
        return null;
    }

    /// <summary>
    /// Read through on each access from shared state, so every axis page edits the same Parametrics
    /// object.
    /// </summary>
    public Domain.DomainObjects.Parametrics Entity => _sharedState.Parametrics;
    IDomainObject? IHasEntity.Entity => Entity;

    /// <summary>
    /// Also raises IsPriceEnabled, which depends on this flag.
    /// </summary>
    public bool HasFunctionShowPrices
    {
        get
        {
            return field;
        }
        set
        {
            if (field == value)
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(IsPriceEnabled));
            OnPropertyChanged(nameof(HasFunctionShowPrices));
        }
    }

    public bool IsNewlyCreatedEntity
    {
        get
        {
            return field;
        }
        set
        {
            if (field == value)
            {
                return;
            }
            field=value;
            OnPropertyChanged(nameof(IsNewlyCreatedEntity));
        }
    }

    /// <summary>
    /// The page title token comes from the axis, which is why the Axis setter also raises
    /// DisplayToken.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => Axis.TranslateToken;

    public INorrorelFormContext? IngredientFormContext
    {
        get
        {
            return field;
        }
        set
        {
            if (object.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(IngredientFormContext));
        }
    }

    public INorrorelFormContext? ParameterFormContext
    {
        get
        {
            return field;
        }
        set
        {
            if (object.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(ParameterFormContext));
        }
    }

    public INorrorelFormContext? NutrientFormContext
    {
        get
        {
            return field;
        }
        set
        {
            if (object.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(NutrientFormContext));
        }
    }

    public INorrorelFormContext? AnalysisBaseFormContext
    {
        get
        {
            return field;
        }
        set
        {
            if (object.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(AnalysisBaseFormContext));
        }
    }

    public INorrorelFormContext? FromFormContext
    {
        get
        {
            return field;
        }
        set
        {
            if (object.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(FromFormContext));
        }
    }

    public INorrorelFormContext? TillFormContext
    {
        get
        {
            return field;
        }
        set
        {
            if (object.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(TillFormContext));
        }
    }

    public INorrorelFormContext? StepFormContext
    {
        get
        {
            return field;
        }
        set
        {
            if (object.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(StepFormContext));
        }
    }




    /// <summary>
    /// Translated labels for the by-ingredient and by-parameter choices, resolved on each read.
    /// </summary>
    public string ParametricsByIngredient => BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue;
    public string ParametricsByParameter => BestmixDomainType.Parameter.TranslateToken.TokenTranslatedValue;
    /// <summary>
    /// Translated labels for the price and nutrient ingredient-by choices.
    /// </summary>
    public string ParametricsIngredientByPrice => BestmixParametricsIngredientBy.Price.TranslateToken.TokenTranslatedValue;
    public string ParametricsIngredientByNutrient => BestmixParametricsIngredientBy.Nutrient.TranslateToken.TokenTranslatedValue;

    public BestmixParametricsAxis Axis
    {
        get
        {
            return field;
        }
        set
        {
            if (object.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(DisplayToken));
            OnPropertyChanged(nameof(Axis));
        }
    }

    /// <summary>
    /// Raises ShowParametricsByIngredient and IsPriceEnabled as well, because both are derived from
    /// this value.
    /// </summary>
    public NorrorelDomainType ParametricsByDomainType
    {
        get
        {
            return field;
        }
        set
        {
            if (object.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(ShowParametricsByIngredient));
            OnPropertyChanged(nameof(IsPriceEnabled));
            OnPropertyChanged(nameof(ParametricsByDomainType));
        }
    }
    public BestmixParametricsIngredientBy ParametricsIngredientBy
    {
        get
        {
            return field;
        }
        set
        {
            if (object.Equals(field, value))
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(ParametricsIngredientBy));
        }
    }

    /// <summary>
    /// True only when the domain type name equals Ingredient's. A null domain type gives false.
    /// </summary>
    public bool ShowParametricsByIngredient => ParametricsByDomainType?.Name == BestmixDomainType.Ingredient.Name;
    /// <summary>
    /// Example: with the show-prices function and domain type Ingredient, this is true; with
    /// Parameter it is false whatever the function flag is.
    /// </summary>
    public bool IsPriceEnabled => ShowParametricsByIngredient && HasFunctionShowPrices;

    /// <summary>
    /// -1 (the constructor default) and null both mean no customer overlay lookup. A change here
    /// only takes effect on the next CreateIngredientFormContextForAxis call.
    /// </summary>
    public int? CustomerId
    {
        get
        {
            return field;
        }
        set
        {
            if (field == value)
            {
                return;
            }
            field = value;
            OnPropertyChanged(nameof(CustomerId));
        }
    }
}
