/*
 * Builds a wizard page where the user chooses the composition materials to change across the items
 * in the shared configuration's first object collection, which the code handles as selected
 * recipes. The chosen rows, typed ids and consolidated rows live in the shared state object, so
 * other pages of the wizard see the same data. On initialization it sets the
 * change-constraints-for option, can load the materials found in the selected recipes, and then
 * builds the plus button with its ingredient search flyout, the optional ingredient-constraints
 * form and the composition grid. That order matters because each step reads what the step before
 * it set. Picking entities in the flyout adds rows, and the grid's delete command removes them.
 * EvaluatePage and OnActivated compare the current recipe selection with the last remembered one,
 * and clear or refresh the composition when it changed while changes were pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.Multiblend
{
    public class MultiblendSelectCompositionMaterialsToChangeViewModel : WizardPageViewModelBase
    {
        /// <summary>
        /// Shared with the rest of the wizard. It holds the composition rows, consolidated rows,
        /// material typed ids, the chosen option and the pending-changes flag that this page reads
        /// and writes.
        /// </summary>
        private readonly RecipeChangeCompositionSharedState _sharedState;
        private readonly RecipeMultiblendBatchProcessingWizardHelper _wizardHelper;
        /// <summary>
        /// Key under which the last chosen change-constraints-for option is saved in the user's
        /// data settings. It is read in OnInitialized and written whenever the option changes.
        /// </summary>
        private readonly NorrorelUserSettingKey _changeConstraintsForOptionKey;
        /// <summary>
        /// Typed ids of the materials found in the selected recipes. GetPossibleMaterialTypedIds
        /// replaces this set and splits it by domain type into the three id sequences below.
        /// </summary>
        private HashSet<NorrorelTypedId>? _materialTypedIdsFromRecipesComposition;
        private IEnumerable<int>? _ingredientMaterialIds;
        private IEnumerable<int>? _recipeMaterialIds;
        private IEnumerable<int>? _productMaterialIds;
        /// <summary>
        /// True when EvaluatePage found the recipe selection equal to the previously remembered
        /// one. While it is true, material reloading and composition clearing are skipped.
        /// </summary>
        private bool _isSelectedRecipesIdsNotChanged;
        private bool _getPossibleMaterialsFromRecipes;
        private bool _showUseConstraintsFromIngredient;
        /// <summary>
        /// True only when a processing manager was passed in. It decides whether the option form is
        /// shown and whether the saved option is used instead of always using Composition.
        /// </summary>
        private bool _showChangeConstraintsForForm;

        public MultiblendSelectCompositionMaterialsToChangeViewModel(
            RecipeMultiblendBatchProcessingWizardHelper wizardHelper, 
            RecipeChangeCompositionSharedState changeCompositionSharedState,
            bool getPossibleMaterialsFromRecipes,
            bool showUseConstraintsFromIngredient,
            MultiblendChangeConstraintsProcessingPageManager? processingManager = null
        )
        {
            // Only the shared state is checked for null. The wizard helper and the processing
            // manager may still be null here.
            if (changeCompositionSharedState == null) 
                throw new ArgumentNullException();
            
            _sharedState = changeCompositionSharedState;
            _wizardHelper = wizardHelper;
            Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixToken.UiLabel_Materials);
            _materialTypedIdsFromRecipesComposition = new HashSet<NorrorelTypedId>();
            _getPossibleMaterialsFromRecipes = getPossibleMaterialsFromRecipes;
            // A null processing manager means the option form is never built, so ProcessingManager
            // is only used behind this flag.
            _showChangeConstraintsForForm = processingManager != null;
            _showUseConstraintsFromIngredient = showUseConstraintsFromIngredient;
            // Starts as an empty list, so the first comparison in
            // SetFlagIsSelectedRecipesIdsNotChanged sees a change unless the configuration
            // selection is also empty.
            _selectedRecipeIds = new List<int>();
            _changeConstraintsForOptionKey = Domain.NorrorelEnums.UserSettingKey.BatchProcessingMultiblendRecipeCompositionChangeConstraintsForOption;
            ProcessingManager = processingManager;

        }
        /// <summary>
        /// The recipe ids remembered at the last evaluation. It is replaced by a fresh copy only
        /// when the selection differs.
        /// </summary>
        private List<int>? _selectedRecipeIds
        {
            get => field;
            set
            {
                if (!Equals(field, value))
                {
                    field = value;
                    OnPropertyChanged(nameof(_selectedRecipeIds));
                }
            }
        } = null;
        
        /// <summary>
        /// Reads the list in the shared state rather than keeping a copy. It is null until
        /// DeterminePossibleCustomerIds has run, and the same list object is placed into the
        /// customer filters.
        /// </summary>
        private List<int>? _possibleCustomerIds => _sharedState.CustomerIdsFromSelectedFormula;
        
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Composition;

        public MultiblendChangeConstraintsProcessingPageManager ProcessingManager
        {
            get => field;
            set
            {
                if (!Equals(field, value))
                {
                    field = value;
                    OnPropertyChanged(nameof(ProcessingManager));
                }
            }
        }

        
        /// <summary>
        /// Evaluates to true only when the composition row list exists and is empty. A null state
        /// or null row list yields false, so the option can be switched only before any material
        /// has been added.
        /// </summary>
        public bool IsChangeConstraintsForOptionEnabled => _sharedState?.CompositionRows?.Count == 0;

        public NorrorelMenuItemCollection? CompositionMaterialPlusButton
        {
            get => field;
            private set
            {
                if (!Equals(field, value))
                {
                    field = value;
                    OnPropertyChanged(nameof(CompositionMaterialPlusButton));
                }
            }
        } = null;

        public NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>? CompositionContext
        {
            get;
            set
            {
                if (!Equals(field, value))
                {
                    field = value;
                    OnPropertyChanged(nameof(CompositionContext));
                }
            }
        }

        /// <summary>
        /// Form with the single change-constraints-for lookup. It is bound to the shared state and
        /// exists only when a processing manager was supplied.
        /// </summary>
        public NorrorelFormContext<RecipeChangeCompositionSharedState>? ChangeConstraintsForFormContext
        {
            get;
            private set
            {
                if (!Equals(field, value))
                {
                    field = value;
                    OnPropertyChanged(nameof(ChangeConstraintsForFormContext));
                }
            }
        }

        /// <summary>
        /// Form for choosing an ingredient whose constraints are to be used. It is built only when
        /// the constructor flag asks for it.
        /// </summary>
        public NorrorelFormContext<RecipeChangeCompositionSharedState>? IngredientForConstraintFormContext
        {
            get;
            private set
            {
                if (!Equals(field, value))
                {
                    field = value;
                    OnPropertyChanged(nameof(IngredientForConstraintFormContext));
                }
            }
        }
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            if (_showChangeConstraintsForForm)
            {    
                // Falls back to the Composition option when no value has been saved under the user
                // setting key. The finisher is switched only after the value is stored, because
                // SwitchActiveFinisher receives it.
                _sharedState.ChangeConstraintsFor = UserSettingsService.Data.GetValueForKey(_changeConstraintsForOptionKey.Name)??BestmixChangeConstraintsForOption.Composition.Name;
                ChangeConstraintsForFormContext = CreateChangeConstraintsForFormContext();
                await ProcessingManager.SwitchActiveFinisher(_sharedState.ChangeConstraintsFor, Wizard);
            }
            else
                _sharedState.ChangeConstraintsFor = BestmixChangeConstraintsForOption.Composition.Name;
            
            // Runs after the option is set, because GetPossibleMaterialTypedIds loads consolidated
            // or plain materials depending on ChangeConstraintsFor.
            if (_getPossibleMaterialsFromRecipes)
                await GetPossibleMaterialTypedIds();

            
            // Built after the materials are loaded, because the flyout filter is assembled from
            // the ingredient ids gathered above.
            var plusButton = CreatePlusButton();
            // A null button gives an empty menu collection, so the view always binds to a non-null
            // collection.
            CompositionMaterialPlusButton = plusButton == null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };
            
            if (_showUseConstraintsFromIngredient)
                await CreateIngredientForConstraintFormContext();
            
            CompositionContext = CreateCompositionGridContext();
        }

        /// <summary>
        /// Haal de lijste met Materialen van het geselecteerde facet op
        /// </summary>
        private async Task GetPossibleMaterialTypedIds()
        {
            // Skips the reload when the recipe selection is known to be unchanged. Callers that
            // must reload anyway clear this flag first, as ChangeConstraintsForOptionChanged does.
            if (!_isSelectedRecipesIdsNotChanged)
            {
                if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.ConsolidatedComposition.Name)
                    _materialTypedIdsFromRecipesComposition = await _wizardHelper
                        .GetConsolidatedMaterialsForCurrentDimension(_sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList());
                else
                    _materialTypedIdsFromRecipesComposition = _wizardHelper
                        .GetMaterialsForCurrentDimension(_sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList());

                // These three sequences are deferred LINQ queries over the set just fetched. They
                // are evaluated only when a filter built from them is enumerated.
                _ingredientMaterialIds = _materialTypedIdsFromRecipesComposition
                    .Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name)
                    .Select(x => x.Id);
                _recipeMaterialIds = _materialTypedIdsFromRecipesComposition
                    .Where(x => x.DomainTypeName == BestmixDomainType.Recipe.Name)
                    .Select(x => x.Id);
                _productMaterialIds = _materialTypedIdsFromRecipesComposition
                    .Where(x => x.DomainTypeName == BestmixDomainType.ProductMaster.Name)
                    .Select(x => x.Id);
            }
        }

        /// <summary>
        /// Bepaal of het geselecteerd facet ongewijzigd ten opzichte van voorgaande selecties.
        /// </summary>
        private void SetFlagIsSelectedRecipesIdsNotChanged()
        {
            // Compares without regard to order. For example, a remembered [1, 2, 3] against a new
            // [3, 1, 2] has equal counts and an empty Except, so the selection counts as
            // unchanged.
            var newlySelectedRecipeIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds;
            _isSelectedRecipesIdsNotChanged = (
                newlySelectedRecipeIds.Count == _selectedRecipeIds.Count &&
                !newlySelectedRecipeIds.Except(_selectedRecipeIds).Any()
            );
            // On a change, a copy of the current ids is remembered, so later edits to the
            // configuration's collection do not change the baseline.
            if (!_isSelectedRecipesIdsNotChanged)
                _selectedRecipeIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList();
        }
        
        /// <summary>
        /// Create the grid to add / remove composition materials
        /// </summary>
        private NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> CreateCompositionGridContext()
        {
            // Four columns are added, and the extended description column starts hidden.
            var ctx = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();

            ctx
                .AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
                .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator)
                ;

            ctx
                .AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription)
                ;

            ctx
                .AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
                .WithIsVisible(false)
                ;

            ctx
                .AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription)
                ;

            // The grid reads the shared row list through a delegate, so it shows rows added or
            // removed later without the context being rebuilt. This holds as long as the list
            // object itself is not replaced.
            ctx.DynamicItems = () => _sharedState.CompositionRows;
            
            // The remove command is also bound to the Delete key. It reads CompositionContext's
            // current selection when it runs, not when the menu is built.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection()
            {
                new NorrorelMenuButton(
                    BestmixToken.Button_RemoveMaterials,
                    NorrorelImage.Delete,
                    CommandBuilder.Create(o => RemoveMaterials(CompositionContext?.SelectedItems), null, Key.Delete, ModifierKeys.None, true), 
                    () => true
                )
            };
            
            // Grid column layout is kept per user under a fixed setting key.
            ctx
                .UserSettings = (Norrorel.Framework.UserSettings.Controls.IControlUserSetting) UserSettingsService.Controls.GetOrCreateUserSetting(Domain.NorrorelEnums.UserSettingKey.Recipe_BatchProssingCompositionGrid);

            return ctx;
        }
        
        /// <summary>
        /// The lookup offers every BestmixChangeConstraintsForOption value. It is enabled only
        /// while IsChangeConstraintsForOptionEnabled is true, that is, while the composition is
        /// empty.
        /// </summary>
        private NorrorelFormContext<RecipeChangeCompositionSharedState> CreateChangeConstraintsForFormContext()
        {
            var ctx = new NorrorelFormContext<RecipeChangeCompositionSharedState>();
            ctx.AddFieldEnumLookup(BestmixToken.Field_ChangeConstraintsFor
                    , x => x.ChangeConstraintsFor
                    , Domain.NorrorelEnums.BestmixChangeConstraintsForOption.GetAll()
                    , ChangeConstraintsForOptionChanged
                    , DisplayWidth.W300)
                .WithDynamicIsEnabled(() => IsChangeConstraintsForOptionEnabled);

            ctx.Entity = _sharedState;
            return ctx;
        }
        
        /// <summary>
        /// Stores and persists the chosen option, and then switches the processing manager's
        /// finisher for it.
        /// </summary>
        private async Task ChangeConstraintsForOptionChanged(string arg)
        {
            _sharedState.ChangeConstraintsFor = arg;
            UserSettingsService.Data.SetValueForKey(_changeConstraintsForOptionKey.Name, arg);
            
            await ProcessingManager.SwitchActiveFinisher(arg, Wizard);
            // Forces a material reload for the new option by clearing the unchanged flag for the
            // duration of GetPossibleMaterialTypedIds. The earlier value is then restored so page
            // evaluation still sees the real selection state.
            var isSelectedRecipesIdsNotChanged = _isSelectedRecipesIdsNotChanged;
            _isSelectedRecipesIdsNotChanged = false;
            if (_getPossibleMaterialsFromRecipes)
                await GetPossibleMaterialTypedIds();
            _isSelectedRecipesIdsNotChanged = isSelectedRecipesIdsNotChanged;
            
            // The plus button and the grid are rebuilt because the ingredient filter depends on
            // the reloaded material ids.
            var plusButton = CreatePlusButton();
            CompositionMaterialPlusButton = plusButton == null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };
            CompositionContext = CreateCompositionGridContext();
        }

        protected async Task CreateIngredientForConstraintFormContext()
        {
            var ctx = new NorrorelFormContext<RecipeChangeCompositionSharedState>();
                    
            // Loads the full ingredient list once. The filter below narrows it inside the lookup.
            var listIngredient = await ApiClient.GetListObjects<ListIngredient>();
            var filter = new List<INorrorelFilter>();
            filter.Add(new NorrorelFilter<ListIngredient>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true));
            // Ingredient must have no enzyme type or be a phytase.
            filter.Add(new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.OrElse, 
                new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName, NorrorelFilterOperator.IsNull, null),
                new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName, NorrorelFilterOperator.Equal,BestmixEnzymeType.Phytase.Name))
            );
            FilterHelper.AddWorkingDataSetCustomerFilter(new WorkingDataSet(ClientContext), filter);
            filter.Add(FilterHelper.GetIngredientSiteFilters<ListIngredient>());

            // All conditions are joined with AndAlso. An ingredient is offered only when it is
            // readable, has the allowed enzyme type, and passes the working-data-set customer
            // filter and the site filters.
            var mainFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.AndAlso, filter.ToArray());
            
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_UseConstraintsOfIngredient,
                    (x) => x.UseConstraintsOfIngredient,
                    listIngredient,
                    mainFilter,
                    (NorrorelApiFunction)null,
                    o => SetUseContraintsOfIngredient(o), true)
                .WithDisplayWidth(DisplayWidth.W600);

            ctx.Entity = _sharedState;
            IngredientForConstraintFormContext = ctx;
        }

        /// <summary>
        /// A null ingredient clears both the id and the object in the shared state.
        /// </summary>
        private async Task SetUseContraintsOfIngredient(ListIngredient? ingredient)
        {
            _sharedState.UseConstraintsOfIngredientId = ingredient?.Id;
            _sharedState.UseConstraintsOfIngredient = ingredient;
            // Marks both this page and the shared state as changed, which lets OnActivated and
            // EvaluatePage react to it.
            _sharedState.HasPendingChanges = HasPendingChanges = true;
            
            await Task.CompletedTask;
        }
        
        /// <summary>
        /// Customize the Preview of the composition.
        /// Add Image when it is not null.
        /// </summary>
        private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
        {
            var cellDecoration = new NorrorelGridCellDecoration();
            var item = compositionRow.CurrentRow;
            // A code cell gets an icon only when its row has an image. Otherwise the decoration
            // stays empty.
            if (item.Image != null)
                cellDecoration.Icons.Add(new NorrorelGridIcon(item.Image));
            return cellDecoration;
        }

        private void RemoveMaterials(NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selection)
        {
            // Does nothing for an empty selection or when the user does not answer Yes. The
            // dialog's default button is Yes.
            if (selection.Any())
            {
                if (DialogProvider
                    .ShowMessageBox(this, BestmixToken.MsgBox_RemoveMaterialsInBatchProcessing,
                        BestmixToken.MsgBox_RemoveMaterialsTitle, MsgBoxButton.YesNo , MsgBoxImage.Question, false, false, MsgBoxResult.Yes) == true)
                {
                    // The matching consolidated rows are gathered into a list first and then
                    // removed, so the collection is not changed while the query enumerates it.
                    var removeConsolidatedMaterials = _sharedState.ConsolidatedCompositionRows
                        .Where(x => selection.Any(s => s.MaterialTypedId == x.MaterialTypedId)).ToList();
                    _sharedState.ConsolidatedCompositionRows.RemoveRange(removeConsolidatedMaterials);

                    RemoveFromMaterialTypedIds(selection);
                    
                    _sharedState.CompositionRows.RemoveRange(selection);
                    // The selection is cleared only after it has been used for all three removals,
                    // since those removals read from it.
                    CompositionContext?.SelectedItems.Clear();

                    _sharedState.HasPendingChanges = HasPendingChanges = true;
                    // Removing the last row empties the composition, so the option lookup may
                    // become enabled again.
                    NotifyOfPropertyChange(nameof(IsChangeConstraintsForOptionEnabled));
                }
            }
        }

        /// <summary>
        /// Remove from temp table for possible materials as references with customer counter.
        /// Product materialIds should be stored as ProductMaster, as ActiveProduct is implicit and can not be selected.
        /// </summary>
        private void RemoveFromMaterialTypedIds(NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selection)
        {
            foreach (var compMaterial in selection)
            {
                // Product rows were registered under their ProductMaster id when added. That id is
                // rebuilt here from the ListProduct so the same typed id is removed.
                if (compMaterial.MaterialType != BestmixDomainType.Product)
                {
                    _sharedState.MaterialTypedIds.Remove(compMaterial.MaterialTypedId);
                }
                else
                {
                    _sharedState.MaterialTypedIds.Remove(
                        NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, ((ListProduct) compMaterial.Material).ProductMasterId));        
                }
            }
        }
        
        /// <summary>
        /// Create the plus button to add composition materials, or null when there is nothing to select.
        /// </summary>
        private NorrorelMenuFlyoutButton? CreatePlusButton()
        {
            var flyouts = CreateSearchableMaterialsFlyoutViewModels();
            // Returns null when there is no flyout, which happens when the user lacks the
            // add-ingredient permission. The label depends on the UseProducts feature.
            return flyouts.Length == 0 ? null : NorrorelPlusButtonBuilder.Create(Permissions.HasFeature(BestmixFeature.UseProducts) ? BestmixToken.UiLabel_Add_Ingredient_Recipe_ActiveProduct: BestmixToken.UiLabel_Add_Ingredient_Recipe,
                flyouts);
        }

        /// <summary>
        /// Create the list with all Searchable Material flyouts for the plusbutton
        /// </summary>
        private ISelectModelsFromSearchableFlyoutViewModel[] CreateSearchableMaterialsFlyoutViewModels()
        {
            //Make possible customerIds list
            DeterminePossibleCustomerIds();
            
            // The list holds only the ingredient flyout, so the array has zero or one element.
            return new List<ISelectModelsFromSearchableFlyoutViewModel?>()
                {
                    CreateSelectIngredientsViewModel(),//Always
                }
                .Where(x => x != null)
                .ToArray();
        }
        
        /// <summary>
        /// Collects the distinct customer ids of the selected objects and adds -1 for generic
        /// materials. For example, customers 5, 5 and 7 give [5, 7, -1]. The cast requires every
        /// selected list object to implement IHasCustomerId.
        /// </summary>
        private void DeterminePossibleCustomerIds()
        {
            //Select list of all possible customerIds from Selected Formula.
            _sharedState.CustomerIdsFromSelectedFormula = _sharedState.Configuration.Selections.ObjectCollection1.ListObjects.Select(x => ((IHasCustomerId)x).CustomerId).Distinct().ToList();

            //Add customerId GenericMaterials (-1)
            if (!_sharedState.CustomerIdsFromSelectedFormula.Contains(-1))
                _sharedState.CustomerIdsFromSelectedFormula.Add(-1);
        }
        
        /// <summary>
        /// Create a SearchableFlyoutViewModel for Ingredients
        /// (only if user has SelectIngredient Tab access).
        /// </summary>
        private ISelectModelsFromSearchableFlyoutViewModel? CreateSelectIngredientsViewModel()
        {
            // Without this function permission no flyout is created, and the plus button
            // disappears.
            if (!Permissions.HasFunctionPermission(
                    Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeEdit_Tab_AddIngredient))
                return null;

            var ingredientFlyout =
                SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>((null));

            ingredientFlyout.Filter = GetEntityFilter();
            // ActOnAsyncNotification is set to true on the flyout.
            ingredientFlyout.ActOnAsyncNotification = true;
                
            // Selected ingredients are handed to PlusButtonEntitiesSelected with the Ingredient
            // type.
            ingredientFlyout.EntitiesSelected += async (sender, args) => await PlusButtonEntitiesSelected(args, BestmixDomainType.Ingredient);
            return ingredientFlyout;
        }

        private INorrorelFilter GetEntityFilter()
        {
            // Starts from the customer and material-id filter and then also requires the
            // ingredient site filters.
            INorrorelFilter filter = GetListFilter<ListIngredient>(_ingredientMaterialIds);
            filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.AndAlso, filter, FilterHelper.GetIngredientSiteFilters<ListIngredient>());
            
            // When the choice is not limited to materials found in the recipes, it requires no
            // enzyme type or a phytase instead, as the ingredient-constraints form does.
            if (!_getPossibleMaterialsFromRecipes)
            {
                var enzymIsNull = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName, NorrorelFilterOperator.IsNull, null);
                var enzymIsPhytase = new NorrorelFilter<ListIngredient>(x => x.EnzymeTypeName, NorrorelFilterOperator.Equal,BestmixEnzymeType.Phytase.Name);
                filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.AndAlso, filter,
                    new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.OrElse, enzymIsNull, enzymIsPhytase));
            }

            return filter;
        }

        /// <summary>
        /// Requires the customer id to be one of the possible customer ids. When materials come
        /// from the recipes, the item id must also be one of the given material ids; otherwise a
        /// filter with no condition takes the place of the id test.
        /// </summary>
        private NorrorelFilter<T> GetListFilter<T>(IEnumerable<int>? materialIds) where T :  IListObject, IHasCustomerId
        {
            //Customer from selected formula items or GenericMaterials (customerId = -1)
            var possibleCustomerIds = new NorrorelFilter<T>(x => x.CustomerId, NorrorelFilterOperator.Contains, _possibleCustomerIds);
            
            // Filter on material id's from selected facet
            var validMaterialIds = !_getPossibleMaterialsFromRecipes
                ? new NorrorelFilter<T>()
                : new NorrorelFilter<T>(x => x.Id, NorrorelFilterOperator.Contains, materialIds);

            return new NorrorelFilter<T>(NorrorelBooleanOperator.AndAlso, possibleCustomerIds, validMaterialIds);
        }
        
        private ISelectModelsFromSearchableFlyoutViewModel? CreateSelectRecipesViewModel()
        {
            // The flyout loads its items through GetListRecipe and uses the recipe ids found in
            // the selected recipes for its filter.
            var flyoutModel = 
                SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListRecipe>(
                async () => await GetListRecipe(), null, null, true);
                    
            var filter = GetListFilter<ListRecipe>(_recipeMaterialIds);
            flyoutModel.Filter = filter;

            flyoutModel.EntitiesSelected += async (sender, args) => await PlusButtonEntitiesSelected(args, BestmixDomainType.Recipe);
            return flyoutModel;
        }
        
        private ISelectModelsFromSearchableFlyoutViewModel? CreateSelectProductMastersFromFlyoutViewModel()
        {
            // A product-master flyout is created only when the UseProducts feature is on.
            // Otherwise this returns null.
            if (Permissions.HasFeature(BestmixFeature.UseProducts))
            {
                var flyoutModel = 
                    SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListProductMaster>(
                        async () => await GetListProductMaster(), BestmixDomainType.ActiveProduct.Image, 
                        BestmixDomainType.ActiveProduct.TranslateToken, true);

                var filter = GetListFilter<ListProductMaster>(_productMaterialIds);
                flyoutModel.Filter = filter;
                flyoutModel.EntitiesSelected += async (sender, args)
                    => await PlusButtonEntitiesSelected(args, BestmixDomainType.ProductMaster);
                return flyoutModel;
            }
            
            return null;
        }

        private async Task<List<ListRecipe>> GetListRecipe()
        {
            var listOfRecipes = await ApiClient.GetListObjects<ListRecipe>();
            
            // Sorting on a bool in descending order puts customer-specific items (CustomerId other
            // than -1) before generic ones. Ties are then ordered by site description and then by
            // code.
            return listOfRecipes
                .OrderByDescending(x=>x.CustomerId!=-1)
                .ThenBy(x=>x.Site.DescriptionOrNoDescription)
                .ThenBy(x=>x.Code)
                .ToList();
        }

        private async Task<List<ListProductMaster>> GetListProductMaster()
        {
            var listOfProductMaster = await ApiClient.GetListObjects<ListProductMaster>();
            
            return listOfProductMaster
                .OrderByDescending(x=>x.CustomerId!=-1)
                .ThenBy(x=>x.Site.DescriptionOrNoDescription)
                .ThenBy(x=>x.Code)
                .ToList();
        }
        
        private async Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args, NorrorelDomainType materialType)
        {
            // Ids of the entities picked in the flyout. For product masters they are replaced
            // below by the ids the server returns.
            var ids = args.Entities.Select(x => x.Id).ToList();
            if (materialType.Name == BestmixDomainType.ProductMaster.Name)
            {
                // Selected product masters are converted by a server function into the active
                // product ids to add. If it returns none, nothing is added at all.
                var functionArguments = new FunctionArgument().WithIntList(ids).WithString(materialType.Name);
                var functionResult = await  ExecuteFunction(ApiFunction.GetActiveProductIdsToAddToComposition, new Product(), functionArguments);
                var newIds = functionResult.Result.Json.FromJson <List<int>>();
                if(newIds.IsNullOrEmpty()) return;
                ids = newIds;
                    materialType = BestmixDomainType.Product;
            }

            // Typed ids keep the originally selected entity ids. For products they are stored
            // under the ProductMaster type, which matches how RemoveFromMaterialTypedIds rebuilds
            // them, while the composition rows use the converted product ids.
            AddMaterialsToMaterialTypedIds(args.Entities.Select(x => x.Id).ToList(), materialType.Name == BestmixDomainType.Product.Name
                ? BestmixDomainType.ProductMaster.Name
                : materialType.Name);
            AddMaterialsToCompositionRows(ids, materialType.Name);

            // Consolidated rows are maintained only when the consolidated option is active.
            if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.ConsolidatedComposition.Name)
                AddMaterialToConsolidatedCompositionRows(ids, materialType.Name);

            // Adding rows disables the option lookup, so its enabled state is re-evaluated here.
            NotifyOfPropertyChange(nameof(IsChangeConstraintsForOptionEnabled));
        }

        /// <summary>
        /// Add material (consolidated) to the List for MaterialTypedId where the dropdown should be based (MaterialTypedIds).
        /// </summary>
        private void AddMaterialsToMaterialTypedIds(List<int> materialIds, string materialTypeName)
        {
            foreach (var materialId in materialIds)
            {
                var materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);
                // Skips typed ids that are already present, so picking the same material twice
                // adds only one entry.
                if (!_sharedState.MaterialTypedIds.Any(x=>x == materialTypedId))
                    _sharedState.MaterialTypedIds.Add(materialTypedId);
            }
        }
        
        /// <summary>
        /// Create a BatchProcessingChangeConsolidatedCompositionMaterialRow for a (Consolidated) materialId.
        /// </summary>
        private void AddMaterialToConsolidatedCompositionRows(List<int> materialIds, string materialTypeName)
        {
            foreach (var materialId in materialIds)
            {
                var materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);
                // Rows are matched on their typed id. A material already present is not added
                // again, and a new row carries only its id and type name.
                if (!_sharedState.ConsolidatedCompositionRows.Any(x => x.MaterialTypedId == materialTypedId))
                {
                    _sharedState.ConsolidatedCompositionRows.Add(
                        new BatchProcessingChangeConsolidatedCompositionMaterialRow
                        {
                            MaterialId = materialId
                            , MaterialTypeName = materialTypeName
                        });
                }
            }
            // Pending changes are flagged even when every id was already present.
            _sharedState.HasPendingChanges = HasPendingChanges = true;
        }
        
        /// <summary>
        /// Create a BatchProcessingChangeCompositionMaterialRow for a materialId.
        /// </summary>
        private void AddMaterialsToCompositionRows(List<int> materialIds, string materialTypeName)
        {
            foreach (var materialId in materialIds)
            {
                var materialTypedId = NorrorelTypedId.Create(materialTypeName, materialId);
                // Duplicate typed ids are skipped, so the grid never shows the same material
                // twice.
                if (!_sharedState.CompositionRows.Any(x => x.MaterialTypedId == materialTypedId))
                {
                    _sharedState.CompositionRows.Add(
                        new BatchProcessingChangeCompositionMaterialRow
                        {
                            MaterialId = materialId
                            , MaterialTypeName = materialTypeName
                        });
                }
            }
            _sharedState.HasPendingChanges = HasPendingChanges = true;
        }

        /// <summary>
        /// Refreshes only when something is pending on this page or in the shared state and the
        /// recipe selection was not found unchanged.
        /// </summary>
        public override async Task OnActivated()
        {
            //Only when changes are pending
            if ((HasPendingChanges || _sharedState.HasPendingChanges) && !_isSelectedRecipesIdsNotChanged)
                await RefreshPlusButtonAndCompositionGridContext();
        }

        private async Task RefreshPlusButtonAndCompositionGridContext()
        {
            // Empties the shared customer id list. It is filled again when CreatePlusButton below
            // calls DeterminePossibleCustomerIds.
            _possibleCustomerIds.Clear();
            if (_getPossibleMaterialsFromRecipes)
                await GetPossibleMaterialTypedIds();

            // A changed recipe selection discards all rows and typed ids. The grid updates on its
            // own because its item delegate reads the cleared collection.
            if (!_isSelectedRecipesIdsNotChanged)
            {
                _sharedState.CompositionRows.Clear();
                _sharedState.ConsolidatedCompositionRows.Clear();
                _sharedState.MaterialTypedIds.Clear();
                NotifyOfPropertyChange(nameof(IsChangeConstraintsForOptionEnabled));
            }
            
            var plusButton = CreatePlusButton();
            CompositionMaterialPlusButton = plusButton == null ? new NorrorelMenuItemCollection() : new NorrorelMenuItemCollection { plusButton };
        }
        
        #region Page functions

        public override async Task<bool> EvaluatePage()
        {
            // Previous errors are removed first, so only this evaluation's result is shown.
            Errors.Clear();

            // The remembered selection is compared only after initialization, and this must happen
            // before the clearing check below, which reads the flag.
            if (IsInitialized)
                SetFlagIsSelectedRecipesIdsNotChanged();

            // Shared changes made elsewhere while this page has none of its own are dropped when
            // the recipe selection changed.
            if (_sharedState.HasPendingChanges && !HasPendingChanges && !_isSelectedRecipesIdsNotChanged)
            {
                _sharedState.CompositionRows.Clear();
                _sharedState.ConsolidatedCompositionRows.Clear();
                _sharedState.MaterialTypedIds.Clear();
            }
            
            // The page can continue only with at least one composition row. Otherwise it records a
            // needs-at-least-one-material error.
            var canContinue = _sharedState.CompositionRows.Any();
            
            if (!canContinue)
                Errors.Add(BestmixToken.UILabel_NeedsAtLeastOneMaterial);
        
            await Task.CompletedTask;
            return canContinue;
        }
        
        #endregion
    }
}
