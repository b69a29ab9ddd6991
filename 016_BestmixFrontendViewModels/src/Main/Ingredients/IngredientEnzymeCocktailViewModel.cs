/*
 * Edits an ingredient's enzyme inclusion-rate percentage and shows, in two grids (percentual and
 * absolute), how much each chosen nutrient is raised for each chosen ingredient. OnInitialized
 * loads the dock user setting, then builds the inclusion-rate form, then the plus-button menu and
 * both grids, in that order. Adding nutrients or ingredients through the plus-button flyouts,
 * editing a grid cell and removing nutrients through the context menu each call an API function
 * through ExecuteFunction with the current Entity. Grid columns are fixed when a grid is built, so
 * both grids are rebuilt after ingredients are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Core;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.EnzymeModels;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

/// <summary>
/// The cocktail part on the enzyme tab - the that display the inclusion-rate with an eye to the raise a nutrient is weighting while at it.
/// Lets the user select which nutrients and which ingredients to include in the calculation
/// </summary>
public class IngredientEnzymeCocktailViewModel
        : EditViewModelPartBase<Ingredient>, IIngredientEnzymeCocktailViewModel
{
    #region Props

    /// <summary>
    /// The parent edit view model of the ingredient.
    /// </summary>
    public IngredientEditViewModel IngredientEditViewModel => ParentViewModel as IngredientEditViewModel;

    /// <summary>
    /// Backing field for the dock layout setting; it is assigned once, in OnInitialized, from a key
    /// obtained through the parent edit view model.
    /// </summary>
    private IControlUserSetting _selectionsDockUserSettings;

    /// <summary>
    /// Make sure to use a different user setting.
    /// </summary>
    public IControlUserSetting SelectionsDockUserSettings
    {
        get => _selectionsDockUserSettings;
        private set
        {
            // Raises PropertyChanged only when the new value differs, so assigning the same
            // setting again does not notify bindings.
            if (Equals(_selectionsDockUserSettings, value))
                return;

            _selectionsDockUserSettings = value;
            OnPropertyChanged(nameof(SelectionsDockUserSettings));
        }
    }

    /// <summary>
    /// Assigned by CreateInclusionRateFormContext; the form it holds reads the entity lazily
    /// through DynamicEntity.
    /// </summary>
    private NorrorelFormContext<Ingredient> _inclusionRateFormContext;
    /// <summary>
    /// The edit-form-context holding the inclusion-rate.
    /// </summary>
    public NorrorelFormContext<Ingredient> InclusionRateFormContext
    {
        get => _inclusionRateFormContext;
        set
        {
            if (Equals(_inclusionRateFormContext, value))
                return;

            _inclusionRateFormContext = value;
            OnPropertyChanged(nameof(InclusionRateFormContext));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_EnzymeInformation;

    /// <summary>
    /// Built only on the first CreateContentContext call because of the ??= there, so later
    /// rebuilds keep the same plus-button and its two flyout view models with their handlers.
    /// </summary>
    private NorrorelMenuItemCollection _enzymeInfoLookupButtons;
    public NorrorelMenuItemCollection EnzymeInfoLookupButtons
    {
        get => _enzymeInfoLookupButtons;
        set
        {
            if (Equals(_enzymeInfoLookupButtons, value))
                return;

            _enzymeInfoLookupButtons = value;
            OnPropertyChanged(nameof(EnzymeInfoLookupButtons));
        }
    }

    /// <summary>
    /// Built by CreatePerIngredientContentContext with isAbsolute false and replaced with a new
    /// context every time CreateContentContext runs.
    /// </summary>
    private NorrorelGridContext<EnzymeInclusionRateNutritionalRaise> _contentPercentualContext;
    /// <summary>
    /// The grid-context holding percentual nutrient-raises.
    /// </summary>
    public NorrorelGridContext<EnzymeInclusionRateNutritionalRaise> ContentPercentualContext
    {
        get => _contentPercentualContext;
        set
        {
            if (Equals(_contentPercentualContext, value))
                return;

            _contentPercentualContext = value;
            OnPropertyChanged(nameof(ContentPercentualContext));
        }
    }

    /// <summary>
    /// Same construction as the percentual grid but with isAbsolute true, so its cells bind to
    /// absolute raises.
    /// </summary>
    private NorrorelGridContext<EnzymeInclusionRateNutritionalRaise> _contentAbsoluteContext;
    /// <summary>
    /// The grid-context holding absolute nutrient-raises.
    /// </summary>
    public NorrorelGridContext<EnzymeInclusionRateNutritionalRaise> ContentAbsoluteContext
    {
        get => _contentAbsoluteContext;
        set
        {
            if (Equals(_contentAbsoluteContext, value))
                return;

            _contentAbsoluteContext = value;
            OnPropertyChanged(nameof(ContentAbsoluteContext));
        }
    }
    /// <summary>
    /// Filter out "placeholders"
    /// </summary>
    protected NorrorelFilter<ListIngredient> FilterBaseIngredients => new(x => x.CustomerId, new[] { -1 });

    #endregion
    #region De-/Constructors

    /// <summary>
    /// Does no setup; the contexts and settings are created in OnInitialized.
    /// </summary>
    public IngredientEnzymeCocktailViewModel() { }

    #endregion
    #region Core

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Requires the parent to be an IngredientEditViewModel, because the as-cast in
        // IngredientEditViewModel yields null for any other parent.
        SelectionsDockUserSettings =
            UserSettingsService.Controls
                .GetOrCreateUserSetting(IngredientEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Cocktail_Edit_DockUserSettings));

        // The form and the grids are awaited one after the other, so the form exists before either
        // grid is requested.
        await CreateInclusionRateFormContext();
        await CreateContentContext();
    }

    #endregion
    #region Create the inclusion-rate edit bits of UI

    public async Task CreateInclusionRateFormContext()
    {
        await Task.CompletedTask;

        var context = new NorrorelFormContext<Ingredient>(this);

        // Binds a numeric field to EnzymeInclusionRatePercent and routes edits to
        // SetInclusionRate.
        var inclusionRateField = context
                        .AddFieldNumeric(
                            BestmixToken.UiLabel_InclusionRate,
                                   x => x.EnzymeInclusionRatePercent,
                                        DisplayWidth.Medium,
                                        SetInclusionRate);
        inclusionRateField.TriggersOnPropertyChanged = false;
        inclusionRateField.PostfixToken = BestmixToken.UiLabel_Percent;
        // Four decimals allow a rate such as 0.0125 % to show without rounding.
        inclusionRateField.NumberOfDecimals = 4;
        inclusionRateField.DisplayWidth = DisplayWidth.Medium;

        // A lambda rather than the instance, so the form always reads whatever Entity is current
        // when it evaluates.
        context.DynamicEntity = () => Entity;

        InclusionRateFormContext = context;
    }

    /// <summary>
    /// Edits the inclusion-rate - nothing more, nothing less.
    /// </summary>
    private async Task SetInclusionRate(double? arg)
    {
        // Only sets the property on the local entity; unlike the grid edits, no API function is
        // called here. A null argument clears the rate.
        Entity.EnzymeInclusionRatePercent = arg;
        await Task.FromResult(true);
    }

    /// <summary>
    /// The button(s?) in the top of the per-ingredient content grid.
    /// </summary>
    private async Task CreateContentContext()
    {
        // Keeps an existing collection, so only the first call creates the plus-button.
        EnzymeInfoLookupButtons ??= new NorrorelMenuItemCollection
                                     {
                                         CreatePlusButton(),
                                     };

        // Both grids come from the same builder, and each build fetches the ingredient list from
        // the API again.
        ContentPercentualContext = await CreatePerIngredientContentContext(isAbsolute: false);
        ContentAbsoluteContext   = await CreatePerIngredientContentContext(isAbsolute: true);
    }

    /// <summary>
    /// The plus-button - the one allowing us to selctions from a selectiblel "flyout" of nutrients to weigh.
    /// </summary>
    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        // The plus-button offers two flyouts: one to pick nutrients, one to pick ingredients.
        return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddNutrient_Ingredient,
                                             CreateSelectNutrientsViewModel(),
                                             CreateSelectIngredientsViewModel());
    }

    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectNutrientsViewModel()
    {
        var selectNutrients = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListNutrient>();
        // Only quantitative nutrients are offered, as only those can be raised by an amount.
        selectNutrients.Filter = new NorrorelFilter<ListNutrient>(x => x.IsQuantitative, NorrorelFilterOperator.Equal, true);

        // Sends the selected nutrient ids as an int list to EnzymeAddNutrientsToNutrientContent.
        // The grids are not rebuilt here; columns depend only on ingredients, and rows are read
        // through DynamicItems.
        selectNutrients.EntitiesSelected += async (sender, args) =>
                                            {
                                                await
                                                        ExecuteFunction(ApiFunction.EnzymeAddNutrientsToNutrientContent,
                                                                        Entity,
                                                                        new FunctionArgument()
                                                                                .WithIntList(
                                                                                        args.Entities
                                                                                            .Select(
                                                                                                    x => x.Id)));
                                            };

        return selectNutrients;
    }

    private ISelectModelsFromSearchableFlyoutViewModel CreateSelectIngredientsViewModel()
    {
        var selectIngredients = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();
        
        // The ingredient named "Enzyme" is a "place-holder" only - so we can't have the user selecting it...
        // We can only improves on our enzyme-list and so the user must select enzymes...!
        selectIngredients.Filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And,
                                                                   new INorrorelFilter[]
                                                                   {
                                                                           FilterBaseIngredients, // Only actual ingredients
                                                                           FilterHelper.GetIngredientSiteFilters<ListIngredient>() // only include ingredients of the allowed sites.
                                                                   });

        selectIngredients.ActOnAsyncNotification = true;

        // Sends the selected ingredient ids to EnzymeAddIngredientsToNutrientContent, then
        // rebuilds both grids, since ingredient columns are created only when a grid is built.
        selectIngredients.EntitiesSelected += async (sender, args) =>
                                              {
                                                  await
                                                          ExecuteFunction(ApiFunction.EnzymeAddIngredientsToNutrientContent,
                                                                          Entity,
                                                                          new FunctionArgument()
                                                                                  .WithIntList(args.Entities
                                                                                          .Select(x => x.Id)));

                                                  await CreateContentContext();
                                              };

        return selectIngredients;
    }

    /// <summary>
    /// Ingredients with added to raised nutrients due to enzyme activity.
    /// </summary>
    private async Task<NorrorelGridContext<EnzymeInclusionRateNutritionalRaise>> CreatePerIngredientContentContext(bool isAbsolute)
    {
        // Each grid has a row per raised nutrient, with nutrient lookup and unit columns followed
        // by one numeric column per ingredient.
        var perIngredientInnerContext = new NorrorelGridContext<EnzymeInclusionRateNutritionalRaise>();

        // Need to know the name of the to-be raised nutrient
        perIngredientInnerContext.AddSubEntityLookupEditFields(inclRate => inclRate.Nutrient);
        // We need the base weighting-unit for the nutrient
        perIngredientInnerContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);

        // Every row of this list becomes a grid row through DynamicItems below.
        var raises = Entity.EnzymeInclusionRateNutritionalRaises;

        // Edits the ingredientId-filter
        var ingredientIds = new HashSet<int>(raises.Any()
                                                 ? raises.First().IngredientNutritionalRaises.Select(x => x.IngredientId)
                                                 : new List<int>());
        // Loads all ingredient list objects and keeps those whose ids are in the set, keyed by Id
        // for the header lookup; ToDictionary throws if the list holds the same Id twice.
        var ingredients = await ApiClient.GetListObjects<ListIngredient>();
        var filteredIngredients = ingredients.Where(x => ingredientIds.Contains(x.Id)).ToDictionary(x => x.Id);

        // The same first row the ids came from; null when there are no raises, leaving only the
        // nutrient and unit columns.
        var inclRate = raises.FirstOrDefault();

        if (inclRate != null)
        {
            foreach (var item in inclRate.IngredientNutritionalRaises)
            {
                var id = item.IngredientId;
                // The dictionary indexer throws if an ingredient id from the raise is not among
                // the fetched ingredients.
                var ingredient = filteredIngredients[id];
                // Header text is code, dash, description: code "W01" with description "Wheat"
                // gives "W01 - Wheat".
                var headerToken = NorrorelTranslateToken.FromText(ingredient.Code + " - " + ingredient.DescriptionText);

                // Absolute columns bind VisualAbsoluteRaise with decimals taken per row from the
                // nutrient's display formatter; percentual columns bind VisualPercentRaise with a
                // fixed four decimals. Both send edits to PerIngredientRaiseEdit with the column's
                // ingredient id, and neither can be sorted.
                if (isAbsolute)
                    perIngredientInnerContext
                            .AddFieldNumeric(headerToken,
                                             x => x.IngredientNutritionalRaises[id].VisualAbsoluteRaise,
                                             true,
                                             x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                                             rowcell => PerIngredientRaiseEdit(rowcell, id, isAbsolute))
                            .IsSortable = false;
                else
                    perIngredientInnerContext
                            .AddFieldNumeric(headerToken,
                                             x => x.IngredientNutritionalRaises[id].VisualPercentRaise,
                                             true,
                                             4,
                                             rowcell => PerIngredientRaiseEdit(rowcell, id, isAbsolute))
                            .IsSortable = false;
            }
        }

        // Each grid gets its own Remove nutrients menu item, bound to the Delete key and enabled
        // by HasAccessUpdate; it passes that grid's selected rows.
        perIngredientInnerContext.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients,
                                                                                                     NorrorelImage.Delete,
                                                                                                     CommandBuilder
                                                                                                             .CreateAsync(async o => await PerIngredientRemoveNutrients(perIngredientInnerContext.SelectedItems),
                                                                                                                          null,
                                                                                                                          Key.Delete,
                                                                                                                          ModifierKeys.None,
                                                                                                                          true),
                                                                                                     () => HasAccessUpdate,
                                                                                                     noHintInTooltip: false));

        // Both grids request the same user-setting key, so their layout settings are stored under
        // one key.
        perIngredientInnerContext.UserSettings = UserSettingsService.Controls
                .GetOrCreateUserSetting(IngredientEditViewModel
                                                .GetOrCreateUserTemplateKey(UserSettingKey.EnzymeModel_Edit_NutrientContent));

        // Read through a lambda so the grid shows the current entity's raises after API calls
        // change them.
        perIngredientInnerContext.DynamicItems = () => Entity.EnzymeInclusionRateNutritionalRaises;

        // Manage our empts states...
        var hasPermissionForEmptyButton = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Nutrient, EntityPermission.Create);

        // The empty-state button is shown only to users allowed to create Nutrient objects.
        perIngredientInnerContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(hasPermissionForEmptyButton));
        
        await Task.FromResult(true);

        return perIngredientInnerContext;
    }

    /// <summary>
    /// Overwritting a raise-percentage or -volumn is done here...
    /// </summary>
    private async Task PerIngredientRaiseEdit(RowCellValue rowcell, int ingredientId, bool isAbsolute)
    {
        // The cell value is read as double? and holds either a percentage or an absolute amount,
        // depending on isAbsolute.
        var raisePercentValue  = (double?)rowcell.CellValue;
        var ingredientNutrient = (EnzymeInclusionRateNutritionalRaise)rowcell.CurrentRow;

        // Identifies the edited cell by the row's nutrient id and the column's ingredient id,
        // together with the inclusion-rate step, the value kind and the new value.
        var setEnzymeInclusionRateNutritionalRaiseArg =
                new SetEnzymeInclusionRateNutritionalRaiseArg(ingredientNutrient.NutrientId,
                                                              Ingredient.InclusionRateStepId,
                                                              ingredientId,
                                                              isAbsolute,
                                                              raisePercentValue);

        // The grid is not rebuilt after this call; the edited value is read again through
        // DynamicItems.
        await
                ExecuteFunction(ApiFunction.SetEnzymePerIngredientInclusionRateNutritionalRaise,
                                Entity,
                                setEnzymeInclusionRateNutritionalRaiseArg);
    }

    /// <summary>
    /// REMOVE nutrients as weighted for the effect of an enzyme.
    /// </summary>
    private async Task PerIngredientRemoveNutrients(NorrorelObservableCollection<EnzymeInclusionRateNutritionalRaise>? nutrientsToRemove)
    {
        // A null or empty selection returns without showing the confirmation dialog.
        if (nutrientsToRemove == null || !nutrientsToRemove.Any())
            return;

        // Collects the nutrient id of each selected row; the function removes by nutrient, not by
        // row object.
        var nutrientIds = nutrientsToRemove.Select(x => x.NutrientId).ToList();

        // Selections are cleared in both grids, not just the one the command came from, because
        // both grids show the same nutrients; nothing is cleared when the user cancels.
        if (await RemoveNutrients(nutrientIds))
        {
            ContentPercentualContext.SelectedItems.Clear();
            ContentAbsoluteContext.SelectedItems.Clear();
        }
    }

    /// <summary>
    /// Aks the user about what he is doing - then do it...
    /// </summary>
    private async Task<bool> RemoveNutrients(List<int> nutrientIds)
    {
        // ShowMessageBox returns a nullable bool, and ?? false treats a null result the same as
        // Cancel.
        if (DialogProvider.ShowMessageBox(this,
                                         BestmixToken.MsgBox_RemoveSelectedNutrients,
                                         BestmixToken.MsgBox_RemoveSelectedNutrientsTitle,
                                         MsgBoxButton.OkCancel,
                                         MsgBoxImage.InfoGreen) ?? false)
        {
            await
                    ExecuteFunction(ApiFunction.EnzymeRemoveNutrientsFromNutrientContent,
                                    Entity,
                                    new FunctionArgument()
                                            .WithIntList(nutrientIds));
            // Returns true once the function call has completed, which tells the caller to clear
            // the grid selections.
            return true;
        }

        return false;
    }

    #endregion
}
