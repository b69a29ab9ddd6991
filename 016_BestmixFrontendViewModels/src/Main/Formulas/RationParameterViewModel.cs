/*
 * Builds the parameter screen of a ration: which sub-tabs are shown and which one opens first,
 * both read from the ration's template, plus the form fields that exist only for concentrate
 * rations and the save-as-ingredient lookup. Each field callback sends the edit to the server
 * through a shared function and then asks the owning edit view model to refresh the pricing,
 * composition, analysis or product master views. The template is captured once in the constructor
 * and is read by the tab visibility properties and the default tab choice. The four permission
 * overrides give the base class the ration-specific function permissions.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// view for parameters of a ration
/// </summary>
[UseViewFrom(typeof(FormulaParameterViewModel<>))]
public sealed class RationParameterViewModel : FormulaParameterViewModel<Ration>
{
    /// <summary>
    /// the template of the ration
    /// </summary>
    private readonly RationTemplate? _rationTemplate;

    /// <summary>
    /// Each of these four overrides answers the base class with the matching ration-specific
    /// function permission.
    /// </summary>
    protected override bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices);
    protected override bool HasFunctionManageResultParameterValues => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageResultParameterValues);
    protected override bool HasFunctionManageResultParameterTargets => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageResultParameterTargets);
    protected override bool HasFunctionManageResultParameterMinMax => Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageResultParameterMinMax);

    /// <summary>
    /// whether the ration is saved as an ingredient
    /// </summary>
    public bool ShowApplyIngredientPriceWhenIncluded => Entity?.SaveAsIngredient != null;

    /// <summary>
    /// Visibility comes from the template's sub-tab settings; if the template, its settings or its
    /// sub-tab settings are missing, the null chain ends in false and the tab is hidden.
    /// </summary>
    public override bool IsInputParameterTabVisible => _rationTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.InputParameters.Name) ?? false;
    public override bool IsResultParameterTabVisible => _rationTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.ResultParameters.Name) ?? false;
    public override bool IsSettingsTabVisible => _rationTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.ParameterSettings.Name) ?? false;

    #region constructor

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="formulaEditViewModel"></param>
    public RationParameterViewModel(FormulaEditController controller, RationEditViewModel formulaEditViewModel) : base(controller, formulaEditViewModel, true)
    {
        // Cached once, so if the edit view model later replaces its template object, this view
        // model keeps the old one.
        _rationTemplate = formulaEditViewModel.RationTemplate;
    }

    #endregion

    protected override void ActivateDefaultTab()
    {
        // The indices assume the sub-tabs are ordered input parameters, result parameters,
        // settings; for example a default name of "ResultParameters" selects index 1, and any
        // unknown name falls back to index 0.
        switch (_rationTemplate!.TemplateSettings!.SubTabSettings!.GetDefaultSubTabName(TabKeys.FormulaTabKey.Parameters.Name))
        {
            case "InputParameters":
                SelectedSubTabIndex = 0;
                break;

            case "ResultParameters":
                SelectedSubTabIndex = 1;
                break;

            case "ParameterSettings":
                SelectedSubTabIndex = 2;
                break;

            default:
                // DO NOT call default tab, as the order of the tabs is important 
                SelectedSubTabIndex = 0;
                break;
        }
    }

    /// <inheritdoc />
    internal override async Task SetGeneralParametersFormContextAfterPricelist(NorrorelFormContext<Ration> ctx)
    {
        // Only concentrate rations get a pricelist field here; for other rations nothing is added
        // to the form at this point.
        if (Entity.FormulateAsConcentrate)
        {
            // When the formula was opened from a project or is a product, the pricelist is shown
            // as read-only, one-way text; in every other case the editable lookup is added.
            if (FormulaEditViewModel.FormulaOpenedFrom == FormulaOpenedFrom.Project || IsProduct)
            {
                ctx.AddFieldText(BestmixToken.Field_ConcentrateIngredientPricelist, x => x.ConcentrateIngredientPricelist, DisplayWidth.IngredientFilter)
                   .WithIsReadOnly(true).WithIsOneWayBinding(true)
                   .WithKey(FormFieldKeys.FormulaFormFieldKey.ConcPricelist);
            }
            else
            {
                await AddConcentratePricelistToFormContext(ctx);
            }
        }
    }

    #region AddConcentratePricelistToFormContext

    /// <summary>
    /// Loads all ingredient pricelists, offers those that pass the base and customer filter for
    /// this ration, and wires a callback that pushes a new choice to the server.
    /// </summary>
    internal async Task AddConcentratePricelistToFormContext(NorrorelFormContext<Ration> ctx)
    {
        var concPricelists =
            await ApiClient.GetListObjects<ListIngredientPricelist>();

        ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_ConcentrateIngredientPricelist,
                x => x.ConcentrateIngredientPricelist, concPricelists,
                CommonFilters.CreateBaseAndSpecificCustomerFilter<ListIngredientPricelist>(Entity), NorrorelApiFunction.Nothing,
                async key =>
                {
                    // Selecting the pricelist that is already set returns early, so no shared
                    // function runs and nothing is refreshed.
                    if (Entity.ConcentrateIngredientPricelistId == key?.Id) return;

                    // The argument carries the new pricelist id, null when the field is cleared,
                    // followed by the AutomaticRunFinancialEquation flag.
                    var arg = new FunctionArgument().WithInt(key?.Id).WithBool(AutomaticRunFinancialEquation);

                    await ExecuteSharedFunction(SharedFunction.RationSetConcentrateIngredientPricelist, Entity, arg);

                    // Runs only after the shared function has finished, so the edit view model
                    // refreshes against the updated entity.
                    await FormulaEditViewModel.OnAfterPricelistEdited();
                }).WithDisplayWidth(DisplayWidth.IngredientFilter).WithKey(FormFieldKeys.FormulaFormFieldKey.ConcPricelist);

        // This refresh happens once, when the field is built, not each time a pricelist is picked.
        FormulaEditViewModel.FormulaCompositionViewModel.RefreshComposition();
    }

    #endregion

    /// <inheritdoc />
    internal override async Task SetGeneralParametersFormContextAfterOptimizeMinPricePerRefNutr(NorrorelFormContext<Ration> ctx)
    {
        // The optimization target and concentrate recipe fields exist only for concentrate
        // rations, while the save-as-ingredient field further down is added for every ration.
        if (Entity.FormulateAsConcentrate)
        {
            ctx.AddFieldEnumLookup(this, BestmixToken.Field_OptimizationOn, x => x.OptimizationOnName,
                    BestmixFormulaOptimizationOn.GetAll(), NorrorelApiFunction.Nothing, OptimizationOnChanged)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.OptimizationOn);

            // Declared before it is assigned so the callback can capture it and clear the field
            // when setting the recipe fails.
            NorrorelFormField<ListRecipe>? concentrateRecipe = null;

            concentrateRecipe = ctx
                .AddFieldForeignKeyLookup(this, BestmixToken.Field_ConcentrateRecipe, x => x.ConcentrateRecipe,
                    await ApiClient.GetListObjects<ListRecipe>(), FilterCompoundNonBlockedRecipes(Entity),
                    NorrorelApiFunction.Nothing, async key =>
                    {
                        // Clearing a selection that was already empty does nothing.
                        if (key == null && !Entity.ConcentrateRecipeId.HasValue) return;

                        // Without a material constraint marked as concentrate there is nothing to
                        // attach the recipe to, so the selection is ignored and the entity stays
                        // unchanged.
                        if (Entity.MaterialConstraints.FirstOrDefault(x => x.IsConcentrate) is not { } material) return;

                        var recipe = Entity.GetSubFormula(material.MaterialTypedId) as Recipe;

                        // A confirmation is needed when the chosen recipe has CustomerId -1 and
                        // the current concentrate recipe contains any material whose customer is
                        // not -1; material that does not implement IHasCustomer gives null, which
                        // also differs from -1 and so also triggers the question.
                        if (key is { CustomerId: -1 } && recipe != null && recipe.Composition.Any(x =>
                                (x.Material as IHasCustomer)?.CustomerId != -1))
                        {
                            if (DialogProvider.ShowMessageBox(this,
                                    BestmixToken.MsgBox_Ration_RecipeForConcentrate,
                                    BestmixToken.Field_ConcentrateRecipe) == true)
                            {
                                await SetConcentrateRecipe(key, concentrateRecipe);
                            }
                            else
                            {
                                // On refusal the entity keeps its old recipe; raising the change
                                // notification makes the bound field show that old value again
                                // instead of the rejected choice.
                                Entity.NotifyOfPropertyChange(nameof(Entity.ConcentrateRecipe));
                                return;
                            }
                        }
                        else
                        {
                            await SetConcentrateRecipe(key, concentrateRecipe);
                        }
                    }).WithKey(FormFieldKeys.FormulaFormFieldKey.ConcentrateRecipe).WithDisplayWidth(DisplayWidth.IngredientFilter);
        }

        // The save-as-ingredient lookup offers only ingredients that pass all four ANDed
        // conditions: the customer filter, read permission, either update permission or CustomerId
        // -1, and the ingredient site filters.
        var ingredients = await ApiClient.GetListObjects<ListIngredient>();
        var ingredientListsFilter = new NorrorelFilter<ListIngredient>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
        var customerFilter = CommonFilters.CreateCustomerFilter<ListIngredient>(Entity);
        var hasUpdatePermissionFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.Or, new NorrorelFilter<ListIngredient>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equal, true), new NorrorelFilter<ListIngredient>(x => x.CustomerId, NorrorelFilterOperator.Equal, -1));
        var ingredientSiteFilters = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
        var forbiddenIngredientFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, customerFilter, ingredientListsFilter, hasUpdatePermissionFilter, ingredientSiteFilters);


        ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_SaveRationAsIngredient,
                x => x.SaveAsIngredient, ingredients, forbiddenIngredientFilter, NorrorelApiFunction.Nothing,
                async arg => { await SaveAsIngredientChanged(arg); }).WithDisplayWidth(DisplayWidth.IngredientFilter)
            .WithKey(FormFieldKeys.FormulaFormFieldKey.SaveRationAsIngredient).WithCustomHandler(new SiteChangedHelper(EventAggregator, () =>
            {
                // The site-change handler gets this reset, which sets the id to 0 rather than
                // null, together with a getter for the current ingredient.
                Entity.SaveAsIngredientId = 0;
            }, () => Entity.SaveAsIngredient)).WithIsReadOnly(IsReadOnly);
    }

    /// <summary>
    /// Stores the chosen id (null when cleared) and raises a change for
    /// ShowApplyIngredientPriceWhenIncluded, which depends on SaveAsIngredient and lives on this
    /// view model, before the edit view model handles the rest.
    /// </summary>
    private async Task SaveAsIngredientChanged(ListIngredient? arg)
    {
        Entity.SaveAsIngredientId = arg?.Id;
        NotifyOfPropertyChange(nameof(ShowApplyIngredientPriceWhenIncluded));

        await FormulaEditViewModel.HandleSaveAsIngredientChanged(arg);
    }

    /// <summary>
    /// Sets the concentrate recipe on the server, clears the lookup field if that fails, then runs
    /// the three refreshes in order whether it succeeded or not.
    /// </summary>
    private async Task SetConcentrateRecipe(ListRecipe? key, NorrorelFormField<ListRecipe>? concentrateRecipe)
    {
        var functionResult = await ExecuteSharedFunction(SharedFunction.RationSetConcentrateRecipe, Entity, new FunctionArgument().WithInt(key?.Id));

        if (!functionResult!.Success)
        {
            concentrateRecipe!.Clear();
        }

        // The composition grid is not rebuilt here; only the information on top, the composition
        // and the analysis are refreshed.
        await FormulaEditViewModel.RefreshInformationOnTopCompositionAndAnalysis(rebuildCompositionGrid: false);
        await FormulaEditViewModel.OnAfterOptimizeMinPricePerRefNutrEdited();
        await FormulaEditViewModel.HandleActiveProductMasterChanged();
    }

    #region FilterCompoundNonBlockedRecipes

    /// <summary>
    /// Combines the base and customer filter with a filter that keeps only the percentual recipe
    /// subtype.
    /// </summary>
    private NorrorelFilter<ListRecipe> FilterCompoundNonBlockedRecipes(Formula recipe)
    {
        var commonFilters = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListRecipe>(recipe);
        var compoundFilter = new NorrorelFilter<Recipe>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal,
            BestmixRecipeSubType.PercentualRecipe.Name);
        var mainFilter =
            new NorrorelFilter<ListRecipe>(NorrorelBooleanOperator.And, commonFilters,
                compoundFilter);

        // Users holding the ignore-blocked permission also see blocked recipes; everyone else gets
        // an extra AND condition that BlockedRecipe is false.
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
        {
            mainFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.BlockedRecipe, NorrorelFilterOperator.Equal, false);
        }

        return mainFilter;
    }

    #endregion

    #region shared functions

    /// <summary>
    /// Sends the chosen optimization target to the server; no view refresh follows here.
    /// </summary>
    private async Task OptimizationOnChanged(BestmixFormulaOptimizationOn e)
    {
        await ExecuteSharedFunction(SharedFunction.SetOptimizationOn, Entity, new FunctionArgument().WithEnum(e));
    }

    #endregion
}
