/*
 * Holds the state of one recipe consolidated-composition condition: the ingredients or query
 * definition it targets, the value type to filter on, and a sub view model built for that value
 * type. The constructor picks the first allowed subquery type, starts with an empty ingredient
 * value and builds the filter option list. Each change of ValueVM, whether from the ingredient
 * dialog, a subquery type change or a picked query definition, clears the filter option, the sub
 * view model and the error flags. The filter option must therefore be set after the value.
 * Validate sets the flags that HasErrors combines with the sub view model's state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes
{
    public class RecipeConsolidatedCompositionOperatorAndValueViewModel : ILogicalOperatorAndValueViewModel
    {
        private readonly IDialogProvider _dialogProvider;
        private readonly IListObjectCache _listObjectCache;
        private readonly INorrorelApiClient _apiClient;
        private readonly IGridContextBuilder _gridContextBuilder;
        private readonly RecipeCompositionSubViewModelFactory _recipeCompositionSubViewModelFactory;

        private RecipeCompositionMaterialValueViewModel _valueVM;
        private NorrorelEnum _materialFilterOption;
        private SubqueryType _subqueryType;
        private ListQueryDefinition _selectedQueryDefinition;

        public RecipeConsolidatedCompositionOperatorAndValueViewModel(IDialogProvider dialogProvider,
            IListObjectCache listObjectCache,
            RecipeCompositionSubViewModelFactory recipeCompositionSubViewModelFactory,
            string queryTypeName,
            IGridContextBuilder gridContextBuilder,
            INorrorelApiClient apiClient)
        {
            _dialogProvider = dialogProvider;
            _listObjectCache = listObjectCache;
            _recipeCompositionSubViewModelFactory = recipeCompositionSubViewModelFactory;
            _gridContextBuilder = gridContextBuilder;
            _apiClient = apiClient;
            // Only types valid for the Ingredient composition property are offered, and
            // QueryDefinition is removed from that list.
            SubqueryTypes = SubqueryType.GetAllForQueryProperty<RecipeCompositionMaterialType>(RecipeCompositionMaterialType.Ingredient)
                .Where(x => x != SubqueryType.QueryDefinition).ToList(); // Plays poorly with sub viewmodel and validation
            SubqueryType = SubqueryTypes.FirstOrDefault();
            // This runs after the SubqueryType setter, so this value replaces anything
            // SubqueryTypeChanged created and becomes the starting value.
            ValueVM = RecipeCompositionMaterialValueViewModel.CreateSomeSelected(null, _listObjectCache, RecipeCompositionMaterialType.Ingredient, DialogLogicalOperator.And.Name);
            IEnumerable<NorrorelEnum> consolidatedCompositionValueTypes = FormulaCompositionValueType.GetAllStandard();
            // Formula composition constraints are appended after the standard value types only
            // when the query type name is "RecipeQueryDefinition".
            if (queryTypeName == "RecipeQueryDefinition")
            {
                consolidatedCompositionValueTypes = consolidatedCompositionValueTypes.Concat(NorrorelEnum.GetAll<FormulaCompositionConstraint>());
            }
            MaterialFilterOptions = consolidatedCompositionValueTypes.ToReadOnlyCollection();
            SelectMaterialCommand = new RelayCommand(SelectMaterial);
        }

        // Bindable
        public IReadOnlyCollection<SubqueryType> SubqueryTypes { get; private set; }
        public SubqueryType SubqueryType
        {
            get => _subqueryType;
            set
            {
                // Setting the same type returns early, so the current ValueVM is not rebuilt.
                if (_subqueryType == value) return;
                _subqueryType = value;
                SubqueryTypeChanged();
            }
        }

        public RelayCommand SelectMaterialCommand { get; }

        public RecipeCompositionMaterialValueViewModel ValueVM
        {
            get => _valueVM;
            set
            {
                // The reset runs only on a real change, so assigning an equal value keeps the
                // filter option and the sub view model.
                if (Equals(_valueVM, value)) return;
                _valueVM = value;
                ResetStateAfterChangingMaterialTypeOrMaterial();
                ClearErrors();
            }
        }

        public int? QueryDefinitionId => ValueVM.QueryDefinitionId;
        public string SelectedOperatorName => ValueVM.SelectedOperatorName;

        public ListQueryDefinition SelectedQueryDefinition
        {
            get =>
                _selectedQueryDefinition;
            set
            {
                // SetValueVM ignores null, so clearing the selection leaves the previous query
                // definition and ValueVM in place.
                if (Equals(_selectedQueryDefinition, value)) return;
                SetValueVM(value);
            }
        }

        public bool MaterialHasErrors { get; set; }
        public IReadOnlyCollection<NorrorelEnum> MaterialFilterOptions { get; }
        public NorrorelEnum MaterialFilterOption
        {
            get => _materialFilterOption;
            set
            {
                if (Equals(_materialFilterOption, value)) return;
                _materialFilterOption = value;
                ClearErrors();
                // Every change asks the factory for a new sub view model, which discards whatever
                // was entered in the previous one.
                SubViewModel = _recipeCompositionSubViewModelFactory.CreateRecipeConsolidatedCompositionSubViewModel(value);
            }
        }
        public bool MaterialFilterOptionHasErrors { get; set; }

        /// <summary>
        /// Null or empty MaterialIds hide the filter option.
        /// </summary>
        public bool ShowMaterialFilterOption => ValueVM.MaterialIds.IsNotNullOrEmpty();

        public IRecipeCompositionSubViewModel SubViewModel { get; set; }

        /// <summary>
        /// A missing sub view model counts as an error, so the condition stays invalid until a
        /// filter option has produced one.
        /// </summary>
        public bool HasErrors => MaterialHasErrors || MaterialFilterOptionHasErrors || SubViewModel == null || SubViewModel.HasErrors;

        public void Validate()
        {
            // The material part is valid if all items are selected, at least one id is set, or a
            // query definition id is set. A null ValueVM makes every test false, so it is flagged.
            MaterialHasErrors = !(ValueVM is {AllSelected: true} || ValueVM?.MaterialIds?.IsNotNullOrEmpty() == true || ValueVM?.QueryDefinitionId is not null);
            MaterialFilterOptionHasErrors = MaterialFilterOption == null;
            // A null sub view model is skipped here, but HasErrors still reports it.
            SubViewModel?.Validate();
        }

        int ILogicalOperatorAndValueViewModel.GetSelectedMaterialCount()
        {
            // Returns 0 when there is no value or no id list.
            return ValueVM?.MaterialIds?.Count ?? 0;
        }

        private void ClearErrors()
        {
            MaterialHasErrors = false;
            MaterialFilterOptionHasErrors = false;
        }

        private async Task SelectMaterial(object commandParameter)
        {
            await SelectIngredient();
        }

        private async Task SelectIngredient()
        {
            var domainType = NorrorelDomainType.GetByType<ListIngredient>();

            IEnumerable<int> preselectedIds;
            // In "All" mode every cached ingredient id is preselected, so the dialog opens with
            // the full set checked.
            if (ValueVM?.EntitiesSelectedQueryType == EntitiesSelectedQueryType.All)
            {
                preselectedIds = _listObjectCache.Get<ListIngredient>().Select(x => x.Id);
            }
            else
            {
                preselectedIds = ValueVM?.MaterialIds ?? [];
            }

            var allSelections = await _apiClient.GetListObjects<ListSelection>();
            // Only selections and query definitions for the ingredient domain type that the user
            // may read are offered.
            List<ListSelection> selections = allSelections.Where(x => x.DomainType == domainType && x.HasReadPermission).ToList();

            IList<ListQueryDefinition> allQueryDefinitions = await _apiClient.GetListObjects<ListQueryDefinition>();
            List<ListQueryDefinition> queryDefinitions = allQueryDefinitions.Where(x => x.DomainType == domainType && x.HasReadPermission).ToList();

            // Empty lists are passed on as null.
            if (selections.IsNullOrEmpty())
            {
                selections = null;
            }

            if (queryDefinitions.IsNullOrEmpty())
            {
                queryDefinitions = null;
            }

            var context = new SelectFromListContext<ListIngredient>
            {
                HideFolderNavigationPane = false,
                HideSelectedItemsPane = false,
            };

            var dialog = new QueryDefinitionSelectIngredientFromListDialogViewModel(FilterHelper.GetIngredientSiteFilters<ListIngredient>(), context,
                isLogicalOperatorVisible: true, preselectedIds, selections, queryDefinitions, true, SelectedOperatorName);

            var ok = await _dialogProvider.ShowDialog(dialog);
            // If the dialog is cancelled, the current value stays unchanged.
            if (ok)
            {
                var ids = dialog.SelectedItems.Select(r => r.Id).ToList();
                // Assigning through the setter clears the old filter option and sub view model
                // first. Example: picking ids 3 and 7 gives a value with ids, so IngoingWeight is
                // then chosen, and its setter builds the matching sub view model.
                ValueVM = RecipeCompositionMaterialValueViewModel.CreateSomeSelected(
                    ids,
                    _listObjectCache,
                    RecipeCompositionMaterialType.Ingredient,
                    dialog.SelectedDialogLogicalOperatorName);
                
                if (ShowMaterialFilterOption)
                {
                    MaterialFilterOption = FormulaCompositionValueType.IngoingWeight;
                }
            }
        }

        private void SubqueryTypeChanged()
        {
            // Clearing this lets a later pick of the same query definition count as new in
            // SetValueVM.
            _selectedQueryDefinition = null;
            // Subquery types other than QueryDefinition and Formula leave ValueVM as it was.
            if (SubqueryType == SubqueryType.QueryDefinition)
            {
                ValueVM = RecipeCompositionMaterialValueViewModel.CreateSubquery(null);
            }
            else if (SubqueryType == SubqueryType.Formula)
            {
                ValueVM = RecipeCompositionMaterialValueViewModel.CreateSomeSelected([], _listObjectCache, RecipeCompositionMaterialType.Ingredient, DialogLogicalOperator.And.Name);
            }

        }

        private void SetValueVM(ListQueryDefinition newQueryDefinition)
        {
            // A null or already selected definition changes nothing.
            if (newQueryDefinition != null && _selectedQueryDefinition != newQueryDefinition)
            {
                // The definition is stored before ValueVM is replaced, so the getter returns it
                // once the ValueVM setter's reset has run.
                _selectedQueryDefinition = newQueryDefinition;
                ValueVM = RecipeCompositionMaterialValueViewModel.CreateSubquery(newQueryDefinition.Id);
            }
        }


        private void ResetStateAfterChangingMaterialTypeOrMaterial()
        {
            // If a filter option was set, its setter runs here, clears errors and asks the factory
            // for a sub view model for null. The next line then discards that result.
            MaterialFilterOption = null;
            SubViewModel = null;
        }
    }
}
