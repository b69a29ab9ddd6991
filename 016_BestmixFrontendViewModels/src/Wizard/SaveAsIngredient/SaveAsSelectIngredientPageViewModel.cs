/*
 * Drives a wizard page where a concentrate is saved as an existing ingredient. The constructor
 * stores the overlay data and an optional preselected ingredient. OnInitialized opens that
 * ingredient and overlays the supplied allergens, claims and cocktail-enzyme values. Choosing
 * another ingredient in the lookup calls SaveSelectedEntity, which applies the same overlays
 * again. When the page evaluates successfully, EvaluatePage writes the entity and an edit flag to
 * the shared state used by the wizard.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient;

[UseViewFrom(typeof(SaveConcentrateSelectEntityPageViewModel<ListIngredient>))]
public class SaveAsSelectIngredientPageViewModel : SaveConcentrateSelectEntityPageViewModel<ListIngredient>
{
    /// <summary>
    /// Customer id -1 marks an ingredient not tied to any customer; it serves both as the lookup
    /// filter value and as the test in IsCustomerSpecific.
    /// </summary>
    private const int DefaultCustomerId = -1;

    private readonly ISharedIngredient _sharedState;
    private readonly int _customerId;
    private readonly AllergensCollection _allergens;
    private readonly ClaimsCollection _claims;
    private readonly MaterialConstraintCollection _materialConstraints;
    private readonly CompositionValueCollection _composition;
    private readonly double _evaporationFactor;
    private readonly double? _inclusionRate;

    protected override bool IsCustomerSpecific => Entity.CustomerId != DefaultCustomerId;

    /// <summary>
    /// When this is false, EvaluatePage tells the shared state that only overlay values may be
    /// edited.
    /// </summary>
    protected override bool AllowEdit => SelectedEntity.HasUpdatePermission;

    public SaveAsSelectIngredientPageViewModel(ISharedIngredient sharedState, ListIngredient saveAsIngredient, int customerId, AllergensCollection allergens = null, ClaimsCollection claims = null, MaterialConstraintCollection materialConstraints = null, CompositionValueCollection composition = null, double? evaporationFactor = null, double? inclusionRate = null)
        : base(BestmixDomainType.Ingredient.TranslateToken, BestmixToken.ErrMsg_YouNeedToSelectAnIngredient, IngredientFormOrigin.SaveAsExisting)
    {
        _sharedState = sharedState;
        _customerId = customerId;
        _allergens = allergens;
        _claims = claims;
        _materialConstraints = materialConstraints;
        _composition = composition;
        // A missing evaporation factor reaches the cocktail-enzyme helper as 0.
        _evaporationFactor = evaporationFactor ?? 0;
        _inclusionRate = inclusionRate;
        // Presetting the selection is what makes OnInitialized load and overlay the entity;
        // passing null leaves the choice to the user.
        SelectedEntity = saveAsIngredient;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Only required when an entity was passed to the constructor.
        if (SelectedEntity != null)
        {
            using (WaitCursor.CreateWaitCursor())
            {
                // The entity must be opened first, because the three overlay steps write onto
                // Entity; SetAllergens and SetClaims do nothing while it is null.
                await LoadEntity();
                SetAllergens();
                SetClaims();
                SetCocktailEnzyme();
                await LoadContexts();
            }
        }
    }

    private void SetAllergens()
    {
        if (Entity != null && _allergens != null)
        {
            // AllergenValues is rebuilt from the constructor's collection on every call, minus
            // empty entries, so applying it again after a new selection replaces the values rather
            // than adding to them.
            Entity.AllergenValues = new AllergensCollection(NorrorelCloner.Clone(_allergens.WithoutEmpty()));
            Entity.AllergenValues.ForEach(AllergenHelper.TransformStatusToPresentAndCC);
        }
    }

    private void SetClaims()
    {
        if (Entity != null && _claims != null)
        {
            Entity.ClaimValues = ClaimHelper.GetIngredientClaimValues(_claims);
        }
    }

    private void SetCocktailEnzyme()
    {
        SaveAsIngredientCocktailEnzymeHelper.UpdateCocktailEnzyme(_materialConstraints, _composition, _evaporationFactor, _inclusionRate, Entity);
    }

    protected override async Task<IList<ListIngredient>> GetAvailableListObjectsForEntitySelection()
    {
        // The server returns only list objects the user can read; the rules below are then applied
        // in memory.
        var filter = ApiFilter.ForField(nameof(ListObject.HasReadPermission), true);

        // An ingredient is kept if its template is readable and it is either updatable or a
        // default ingredient (customer -1), so a read-only customer ingredient is dropped.
        var ingredients = (await ApiClient.GetListObjects<ListIngredient>(filter))
            .Where(x => x.IngredientTemplate.HasReadPermission &&
                        (x.HasUpdatePermission || x.CustomerId == DefaultCustomerId)).ToList();

        // With customer 42, only ingredients of customer 42 or -1 remain; with -1, ingredients of
        // every customer pass.
        if (_customerId != DefaultCustomerId)
        {
            var customerIds = new List<int> { _customerId, DefaultCustomerId };
            ingredients = ingredients.Where(x => customerIds.Contains(x.CustomerId)).ToList();
        }

        return ingredients;
    }

    protected override Task<IngredientTemplate> GetIngredientTemplate()
    {
        return IngredientHelper.GetIngredientTemplate<SaveAsSelectIngredientPageViewModel>(this, Entity);
    }

    protected override async Task LoadEntity()
    {
        Entity = await ApiClient.Open<Ingredient>(SelectedEntity.Id);
    }

    public override async Task<bool> EvaluatePage()
    {
        var evaluated = await base.EvaluatePage();

        if (!evaluated)
        {
            // If base evaluation fails and Entity has a ParameterValues field error, that error is
            // removed and the page is counted as evaluated.
            if (Entity?.FieldErrors?.HasError(nameof(Ingredient.ParameterValues)) == true)
            {
                Entity.FieldErrors.RemoveError(nameof(Ingredient.ParameterValues));
                evaluated = true;
            }
        }

        if (evaluated)
        {
            // Later wizard pages read the chosen ingredient from the shared state;
            // OnlyEditOverlayValues is true when the user lacks update permission.
            _sharedState.Ingredient = Entity;
            _sharedState.OnlyEditOverlayValues = !AllowEdit;
        }

        return evaluated;
    }

    protected override async Task SaveSelectedEntity(ListIngredient selectedEntity)
    {
        // The overlays are applied after the base method handles the new selection, so the newly
        // chosen ingredient carries the same allergens, claims and enzyme data.
        await base.SaveSelectedEntity(selectedEntity);
        SetAllergens();
        SetClaims();
        SetCocktailEnzyme();
    }

    protected override async Task<INorrorelFormContext> BuildSelectEntityFormContext()
    {
        // The lookup offers the same filtered list used for selection, and combines the
        // working-data-set filter and the site filters with And.
        var availableIngredients = await GetAvailableListObjectsForEntitySelection();
        var filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, CreateWorkingDataSetFilter(),
            FilterHelper.GetIngredientSiteFilters<ListIngredient>());

        var context = new NorrorelFormContext<SaveConcentrateSelectEntityPageViewModel<ListIngredient>>((IHasValidity)null);

        context.AddFieldForeignKeyLookup<SaveConcentrateSelectEntityPageViewModel<ListIngredient>, ListIngredient>(
                null,
                this,
                BestmixDomainType.Ingredient.TranslateToken,
                x => x.SelectedEntity,
                availableIngredients,
                filter,
                null,
                SaveSelectedEntity,
                false,
                false,
                null,
                false,
                false,
                null,
                false)
            .WithIsRequired(true)
            .WithDisplayWidth(DisplayWidth.Medium)
            .WithCustomHandler(new SiteChangedHelper(EventAggregator, () => { SelectedEntity = null; }, () => SelectedEntity));

        // Binding the context to the page itself lets the lookup read and write SelectedEntity
        // here.
        context.Entity = this;
        return context;
    }
}
