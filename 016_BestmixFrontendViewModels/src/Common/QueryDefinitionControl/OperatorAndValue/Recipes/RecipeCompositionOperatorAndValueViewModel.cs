/*
 * Backs one query-definition row that filters recipes by composition: the user picks a material
 * type, a subquery type, the materials themselves (or a query definition) and a filter option, and
 * a sub view model built for that option holds the remaining inputs. The pieces form a chain:
 * changing the material type rebuilds the subquery types and the material value, and replacing the
 * material value clears the filter option and the sub view model. Material picking runs through a
 * list dialog chosen by material type, and a confirmed selection also picks a default filter
 * option. Validate sets the three error flags, and HasErrors combines them with the sub view
 * model's state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Helpers;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;

public class RecipeCompositionOperatorAndValueViewModel : ILogicalOperatorAndValueViewModel
{
    private readonly IDialogProvider _dialogProvider;
    private readonly IListObjectCache _listObjectCache;
    private readonly INorrorelApiClient _apiClient;
    private readonly IGridContextBuilder _gridContextBuilder;
    private readonly RecipeCompositionSubViewModelFactory _recipeCompositionSubViewModelFactory;
    private readonly string _queryTypeName;
    /// <summary>
    /// Only the name is stored; MaterialType resolves it against MaterialTypes, so the property
    /// always returns an instance from the translated list, or null when the name is not in it.
    /// </summary>
    private string _materialTypeName;

    public RecipeCompositionOperatorAndValueViewModel(
        IDialogProvider dialogProvider,
        IListObjectCache listObjectCache,
        PermissionSet permissions,
        RecipeCompositionSubViewModelFactory recipeCompositionSubViewModelFactory,
        string queryTypeName,
        IGridContextBuilder gridContextBuilder,
        INorrorelApiClient apiClient,
        RecipeCompositionMaterialType defaultMaterialType)
    {
        _queryTypeName = queryTypeName;
        _dialogProvider = dialogProvider;
        _listObjectCache = listObjectCache;
        _recipeCompositionSubViewModelFactory = recipeCompositionSubViewModelFactory;
        _gridContextBuilder = gridContextBuilder;
        _apiClient = apiClient;
        // Recipe queries get extra filter options (offered/not offered and the constraint options)
        // that other query types do not.
        bool isRecipeQuery = _queryTypeName == "RecipeQueryDefinition";

        // MaterialTypes must be filled before MaterialType is set, because the MaterialType getter
        // searches it by name.
        MaterialTypes = GetTranslatedMaterialTypes(permissions);
        // Running the setter here sets the name, builds SubqueryTypes and a first material value,
        // resets the filter option and sub view model, and clears errors. If the default's name is
        // not in MaterialTypes, MaterialType still reads as null afterwards.
        MaterialType = defaultMaterialType;
        SubqueryTypes = GetSubqueryTypes(defaultMaterialType);
        SubqueryType = SubqueryTypes.FirstOrDefault();

        // Order of the options shown for a recipe query: OfferedIn, NotOfferedIn, the standard
        // value types, all constraints, then IsPresentInTheSolution and IsNotPresentInTheSolution.
        // Other query types get only the standard value types and the two presence options.
        IEnumerable<NorrorelEnum> materialFilterOptions = new List<NorrorelEnum>();
        if (isRecipeQuery)
        {
            materialFilterOptions = materialFilterOptions.Append(FormulaCompositionUsage.OfferedIn);
            materialFilterOptions = materialFilterOptions.Append(FormulaCompositionUsage.NotOfferedIn);
        }

        materialFilterOptions = materialFilterOptions.Concat(FormulaCompositionValueType.GetAllStandard());
        if (isRecipeQuery)
        {
            materialFilterOptions = materialFilterOptions.Concat(NorrorelEnum.GetAll<FormulaCompositionConstraint>());
        }

        materialFilterOptions = materialFilterOptions.Append(FormulaCompositionUsage.IsPresentInTheSolution);
        materialFilterOptions = materialFilterOptions.Append(FormulaCompositionUsage.IsNotPresentInTheSolution);
        MaterialFilterOptions = materialFilterOptions.ToReadOnlyCollection();

        SelectMaterialCommand = new RelayCommand(SelectMaterial, null, Key.None, ModifierKeys.None, true);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public IReadOnlyCollection<SubqueryType> SubqueryTypes
    {
        get;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(SubqueryTypes));
        }
    }

    /// <summary>
    /// Takes the subquery types valid for the material type and drops QueryDefinition, so that
    /// entry cannot be offered in this list.
    /// </summary>
    private List<SubqueryType> GetSubqueryTypes(RecipeCompositionMaterialType materialType)
    {
        var subqueryTypes = SubqueryType.GetAllForQueryProperty<RecipeCompositionMaterialType>(materialType);
        // List.Remove deletes only the first matching element and does nothing if QueryDefinition
        // is absent.
        subqueryTypes.Remove(SubqueryType.QueryDefinition);
        return subqueryTypes;
    }

    private SubqueryType _subqueryType;

    public SubqueryType SubqueryType
    {
        get => _subqueryType;
        set
        {
            if (_subqueryType == value) return;
            _subqueryType = value;
            OnPropertyChanged(nameof(SubqueryType));
            // Runs after the notification, so bindings see the new subquery type before ValueVM is
            // replaced.
            SubqueryTypeChanged();
        }
    }

    [DoNotNotify]
    public RelayCommand SelectMaterialCommand { get; }

    [DoNotNotify]
    public IReadOnlyCollection<RecipeCompositionMaterialType> MaterialTypes { get; }

    public RecipeCompositionMaterialType MaterialType
    {
        // Each read is a linear search by name over MaterialTypes.
        get => MaterialTypes.FirstOrDefault(t => t.Name == _materialTypeName);
        set
        {
            // Comparing the resolved instance rather than the name means a value whose name is not
            // in MaterialTypes still counts as a change while the current value reads null.
            if (Equals(MaterialType, value)) return;
            _materialTypeName = value?.Name;
            // Setting null clears the name but keeps the current ValueVM and SubqueryTypes.
            if (_materialTypeName != null)
            {
                SubqueryTypes = GetSubqueryTypes(MaterialType);
                // Assigning ValueVM already resets the filter option and clears errors; the calls
                // below repeat that for the case where ValueVM stays unchanged or the name became
                // null.
                ValueVM = RecipeCompositionMaterialValueViewModel.CreateSomeSelected(null, _listObjectCache, MaterialType, DialogLogicalOperator.And.Name);
            }

            ResetStateAfterChangingMaterialTypeOrMaterial();
            ClearErrors();
            // ShowMaterialFilterOption depends on MaterialType but has no setter, so it is
            // announced here.
            OnPropertyChanged(nameof(ShowMaterialFilterOption));
            OnPropertyChanged(nameof(MaterialType));
        }
    }

    public bool MaterialTypeHasErrors
    {
        get;
        set
        {
            if (field == value) return;
            field = value;
            // HasErrors is computed from this flag, so it is announced together with it.
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(MaterialTypeHasErrors));
        }
    }

    private RecipeCompositionMaterialValueViewModel _valueVM;

    public RecipeCompositionMaterialValueViewModel ValueVM
    {
        get => _valueVM;
        set
        {
            if (Equals(_valueVM, value)) return;
            _valueVM = value;
            // These two properties are read through ValueVM and have no setters, so every ValueVM
            // replacement must announce them.
            OnPropertyChanged(nameof(QueryDefinitionId));
            OnPropertyChanged(nameof(SelectedOperatorName));
            OnPropertyChanged(nameof(ValueVM));
            // A new material value invalidates any chosen filter option and its sub view model.
            ResetStateAfterChangingMaterialTypeOrMaterial();
            ClearErrors();
        }
    }

    /// <summary>
    /// Reads ValueVM without a null check, so it may only be read once ValueVM has been set.
    /// </summary>
    public int? QueryDefinitionId => ValueVM.QueryDefinitionId;

    public string SelectedOperatorName => ValueVM.SelectedOperatorName;

    private ListQueryDefinition _selectedQueryDefinition;

    public ListQueryDefinition SelectedQueryDefinition
    {
        get => _selectedQueryDefinition;
        set
        {
            // A null value leaves the stored query definition and ValueVM untouched, but change
            // notification is still raised below.
            if (Equals(_selectedQueryDefinition, value)) return;
            SetValueVM(value);
            OnPropertyChanged(nameof(SelectedQueryDefinition));
        }
    }

    public bool MaterialHasErrors
    {
        get;
        set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(MaterialHasErrors));
        }
    }

    public IReadOnlyCollection<NorrorelEnum> MaterialFilterOptions { get; }

    private NorrorelEnum _materialFilterOption;

    public NorrorelEnum MaterialFilterOption
    {
        get => _materialFilterOption;
        set
        {
            if (Equals(_materialFilterOption, value)) return;
            _materialFilterOption = value;
            OnPropertyChanged(nameof(MaterialFilterOption));
            ClearErrors();
            // The factory is called even when value is null, for example during
            // ResetStateAfterChangingMaterialTypeOrMaterial, so it receives every reset.
            SubViewModel = _recipeCompositionSubViewModelFactory.CreateRecipeCompositionSubViewModel(value, MaterialType, _queryTypeName);
        }
    }

    public bool MaterialFilterOptionHasErrors
    {
        get;
        set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(MaterialFilterOptionHasErrors));
        }
    }

    [DoNotNotify]
    private IRecipeCompositionSubViewModel _subViewModel;

    public IRecipeCompositionSubViewModel SubViewModel
    {
        get => _subViewModel;
        set
        {
            if (Equals(_subViewModel, value)) return;
            _subViewModel = value;
            // HasErrors treats a missing sub view model as an error, so it changes with this
            // property.
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(SubViewModel));
        }
    }

    /// <summary>
    /// A fresh row reports errors until a filter option has produced a sub view model without
    /// errors, even before Validate runs.
    /// </summary>
    public bool HasErrors =>
        MaterialTypeHasErrors
        || MaterialHasErrors
        || MaterialFilterOptionHasErrors
        || SubViewModel == null
        || SubViewModel.HasErrors;

    public bool ShowMaterialFilterOption => MaterialType != null;

    public void Validate()
    {
        MaterialTypeHasErrors = MaterialType == null;
        // A material value is missing unless it covers all materials, lists at least one material
        // id, or points to a query definition.
        MaterialHasErrors = ValueVM == null || (!ValueVM.AllSelected && ValueVM.MaterialIds.IsNullOrEmpty() && !ValueVM.QueryDefinitionId.HasValue);
        MaterialFilterOptionHasErrors = MaterialFilterOption == null;
        // The sub view model keeps its own error state; this row's HasErrors reads it afterwards.
        SubViewModel?.Validate();
    }

    int ILogicalOperatorAndValueViewModel.GetSelectedMaterialCount()
    {
        // Yields 0 when no value exists or it holds no id list, for example with an unset ValueVM.
        return ValueVM?.MaterialIds?.Count ?? 0;
    }

    private List<RecipeCompositionMaterialType> GetTranslatedMaterialTypes(PermissionSet permissions)
    {
        return FormulaTranslatedEnumHelper.TranslateRecipeCompositionMaterialTypeEnums(permissions.HasFeature(BestmixFeature.UseProducts, false));
    }

    private void ClearErrors()
    {
        MaterialTypeHasErrors = false;
        MaterialHasErrors = false;
        MaterialFilterOptionHasErrors = false;
    }

    /// <summary>
    /// Picks the list type and domain type name from the stored material type name; any other name,
    /// including null, throws ArgumentException.
    /// </summary>
    private async Task SelectMaterial(object commandParameter)
    {
        if (_materialTypeName == RecipeCompositionMaterialType.Ingredient.Name)
        {
            await SelectMaterial<ListIngredient>(BestmixDomainType.Ingredient.Name);
            return;
        }

        if (_materialTypeName == RecipeCompositionMaterialType.Recipe.Name)
        {
            await SelectMaterial<ListRecipe>(BestmixDomainType.Recipe.Name);
            return;
        }

        if (_materialTypeName == RecipeCompositionMaterialType.ProductMaster.Name)
        {
            await SelectMaterial<ListProductMaster>(BestmixDomainType.ProductMaster.Name);
            return;
        }

        throw new ArgumentException();
    }

    private void SubqueryTypeChanged()
    {
        // The field is cleared directly, without raising SelectedQueryDefinition, so picking the
        // same query definition again is treated as a new choice by SetValueVM.
        _selectedQueryDefinition = null;
        if (SubqueryType == SubqueryType.QueryDefinition)
        {
            ValueVM = RecipeCompositionMaterialValueViewModel.CreateSubquery();
            return;
        }

        // Other subquery types leave ValueVM as it is.
        if (SubqueryType == SubqueryType.Formula)
        {
            ValueVM = RecipeCompositionMaterialValueViewModel.CreateSomeSelected(new List<int>(), _listObjectCache, MaterialType, DialogLogicalOperator.And.Name);
        }
    }

    private void SetValueVM(ListQueryDefinition newQueryDefinition)
    {
        // The reference check makes reselecting the same instance a no-op, so the material value
        // and filter option survive.
        if (newQueryDefinition == null || ReferenceEquals(_selectedQueryDefinition, newQueryDefinition))
        {
            return;
        }

        _selectedQueryDefinition = newQueryDefinition;
        ValueVM = RecipeCompositionMaterialValueViewModel.CreateSubquery(newQueryDefinition.Id);
    }

    private void ResetStateAfterChangingMaterialTypeOrMaterial()
    {
        MaterialFilterOption = null;
        SubViewModel = null;
    }

    private async Task SelectMaterial<T>(string domainTypeName) where T : class, IListObject
    {
        // When the current value covers all materials, every cached id of T is passed as
        // preselected. Otherwise the explicit ids are passed; a null ValueVM gives a null query
        // type, which is not All, and so an empty list.
        IEnumerable<int> selectedItemIds = ValueVM?.EntitiesSelectedQueryType != EntitiesSelectedQueryType.All ? (ValueVM?.MaterialIds ?? Enumerable.Empty<int>()) : _listObjectCache.Get<T>().Select(x => x.Id);
        var selectionListFolders = _listObjectCache.Get<ListSelection>().Where(x => x.DomainTypeName == domainTypeName && x.HasReadPermission).ToList();
        var queryDefinitionListFolders = _listObjectCache.Get<ListQueryDefinition>().Where(x => x.DomainTypeName == domainTypeName && x.HasReadPermission).ToList();
        // Empty folder lists are passed to the dialogs as null rather than as empty lists.
        if (selectionListFolders.IsNullOrEmpty())
        {
            selectionListFolders = null;
        }

        if (queryDefinitionListFolders.IsNullOrEmpty())
        {
            queryDefinitionListFolders = null;
        }

        if (domainTypeName == BestmixDomainType.Ingredient.Name)
        {
            SelectFromListContext<ListIngredient> selectFromListContext = new SelectFromListContext<ListIngredient>
            {
                HideFolderNavigationPane = false,
                HideSelectedItemsPane = false
            };
            // Only ingredients get the dedicated dialog with site filters; all other types use the
            // generic entity dialog below.
            var indgredientFilters = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
            QueryDefinitionSelectIngredientFromListDialogViewModel dialog = new QueryDefinitionSelectIngredientFromListDialogViewModel(
                indgredientFilters,
                selectFromListContext,
                true,
                selectedItemIds,
                selectionListFolders,
                queryDefinitionListFolders,
                true,
                ValueVM.SelectedOperatorName,
                true);
            // SetSelection runs only when the dialog returns true; cancelling keeps the current
            // material value.
            if (await _dialogProvider.ShowDialog(dialog))
            {
                var selectedItemIdsList = dialog.SelectedItems.Select(x => x.Id).ToList();
                SetSelection(selectedItemIdsList, dialog.SelectedDialogLogicalOperatorName);
            }
        }
        else
        {
            SelectFromListContext<T> selectFromListContext = new SelectFromListContext<T>
            {
                HideFolderNavigationPane = false,
                HideSelectedItemsPane = false
            };
            var dialog = new QueryDefinitionSelectEntityFromListDialogViewModel<T>(
                null,
                selectFromListContext,
                true,
                selectedItemIds,
                selectionListFolders,
                queryDefinitionListFolders,
                true,
                ValueVM.SelectedOperatorName,
                null,
                true);
            if (_materialTypeName == RecipeCompositionMaterialType.ProductMaster.Name)
            {
                // Product masters are checked on confirm, so one without an active product cannot
                // be confirmed.
                dialog.CanProceedFurtherOnConfirm = () => CanSelectProductMaster(dialog);
            }

            if (await _dialogProvider.ShowDialog(dialog))
            {
                var selectedItemIdsList = dialog.SelectedItems.Select(x => x.Id).ToList();
                SetSelection(selectedItemIdsList, dialog.SelectedDialogLogicalOperatorName);
            }
        }
    }

    private void SetSelection(List<int> selectedIds, string selectedOperatorName)
    {
        // Replacing ValueVM clears the filter option first, so the default set below always
        // replaces null.
        ValueVM = RecipeCompositionMaterialValueViewModel.CreateSomeSelected(selectedIds, _listObjectCache, MaterialType, selectedOperatorName);
        if (ShowMaterialFilterOption)
        {
            // Used-in-recipe queries default to a percentage value filter; all other query types
            // default to OfferedIn.
            MaterialFilterOption = _queryTypeName == "UsedInRecipeQueryDefinition" ? FormulaCompositionValueType.Percentage : FormulaCompositionUsage.OfferedIn;
        }
    }

    private bool CanSelectProductMaster<T>(QueryDefinitionSelectEntityFromListDialogViewModel<T> queryDefinitionSelectEntityFromListDialogViewModel) where T : class, IListObject
    {
        int productMasterId = queryDefinitionSelectEntityFromListDialogViewModel.SelectedItem.Id;
        // SingleOrDefault returns null when no active product matches, and throws
        // InvalidOperationException when more than one active product shares this master id.
        var activeProduct = _listObjectCache.Get<ListProduct>().SingleOrDefault(p => p.ProductMasterId == productMasterId && p.ActiveVersion);
        if (activeProduct == null)
        {
            // The message box is shown over the dialog itself, and returning false keeps the
            // dialog open.
            _dialogProvider.ShowMessageBox(queryDefinitionSelectEntityFromListDialogViewModel, BestmixToken.ErrMsg_ProductMasterWithoutActiveProduct, null, MsgBoxButton.Ok, MsgBoxImage.Information, false, false, MsgBoxResult.Ok);
            return false;
        }

        return true;
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
