/*
 * Edits one product-composition condition on a consolidated ingredient. The user picks an
 * ingredient through a list dialog and then a filter option, and the factory supplies a sub view
 * model that holds the rest of the condition for that option. A new material resets the option and
 * the sub view model, and a new option replaces the sub view model, so each later piece is rebuilt
 * when an earlier one changes. Constraint options are offered for every query type except the
 * compliance framework one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Helpers;
using JetBrains.Annotations;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Products;

[AddINotifyPropertyChangedInterface]
public class ProductConsolidatedCompositionOperatorAndValueViewModel : IOperatorAndValueViewModel
{
    private ProductCompositionMaterialValueViewModel _material;
    private NorrorelEnum _materialFilterOption;
    private readonly IDialogProvider _dialogProvider;
    private readonly IListObjectCache _listObjectCache;
    private readonly INorrorelApiClient _apiClient;
    private readonly IProductCompositionSubViewModelFactory _productCompositionSubViewModelFactory;
    private readonly IGridContextBuilder _gridContextBuilder;

    public ProductConsolidatedCompositionOperatorAndValueViewModel([NotNull] IDialogProvider dialogProvider,
        [NotNull] IListObjectCache listObjectCache,
        [NotNull] IProductCompositionSubViewModelFactory productCompositionSubViewModelFactory,
        BestmixQueryDefinitionType queryType,
        IGridContextBuilder gridContextBuilder,
        INorrorelApiClient apiClient)
    {
        _dialogProvider = dialogProvider;
        _listObjectCache = listObjectCache;
        _productCompositionSubViewModelFactory = productCompositionSubViewModelFactory;
        _gridContextBuilder = gridContextBuilder;
        _apiClient = apiClient;

        // Gives Material a value whose MaterialId ShowMaterialFilterOption and Validate can read.
        CreateAndSetMaterial(null); //Initialize empty ingredient. Important to do before MaterialFilterOptions are set.

        var includeConstraints = queryType.Name != nameof(BestmixQueryDefinitionType.ComplianceFrameworkQueryDefinition);

        // The standard composition value types come first; the constraint enum values are appended
        // only when includeConstraints is true.
        IEnumerable<NorrorelEnum> materialFilterOptions = FormulaCompositionValueType.GetAllStandard().ToReadOnlyCollection();
        
        if (includeConstraints)
        {
            materialFilterOptions = materialFilterOptions.Concat(NorrorelEnum.GetAll<FormulaCompositionConstraint>());
        }

        MaterialFilterOptions = materialFilterOptions.ToReadOnlyCollection();
        
        SelectMaterialCommand = new RelayCommand(SelectMaterial);
    }

    #region Properties

    public RelayCommand SelectMaterialCommand { get; }
   
    public ProductCompositionMaterialValueViewModel Material
    {
        get => _material;
        set
        {
            if (Equals(_material, value))
            {
                return;
            }

            _material = value;
            
            // The option and sub view model chosen for the previous material are dropped whenever
            // the material changes.
            ResetStateAfterChangingMaterialTypeOrMaterial();
            ClearErrors();
        }
    }

    public bool MaterialHasErrors { get; set; }

    public IReadOnlyCollection<NorrorelEnum> MaterialFilterOptions { get; }
    
    public NorrorelEnum MaterialFilterOption
    {
        get => _materialFilterOption;
        set
        {
            if(Equals(_materialFilterOption, value))
            {
                return;
            }

            _materialFilterOption = value;
            ClearErrors();

            // Runs on each change of option, including a change to null, so the sub view model
            // tracks the current option.
            SubViewModel = _productCompositionSubViewModelFactory.CreateProductCompositionSubViewModel(value);
        }
    }

    public bool MaterialFilterOptionHasErrors { get; set; }

    /// <summary>
    /// The option picker appears only once a real ingredient id is set, not for the empty
    /// placeholder material.
    /// </summary>
    public bool ShowMaterialFilterOption => Material.MaterialId != null;

    public IProductCompositionSubViewModel SubViewModel { get; set; }
    /// <summary>
    /// A missing sub view model counts as an error even before Validate runs, so a condition
    /// without an option is never complete.
    /// </summary>
    public bool HasErrors => MaterialHasErrors || MaterialFilterOptionHasErrors || SubViewModel is null || SubViewModel.HasErrors;

    #endregion

    public void Validate()
    {
        // The sub view model's flags are set by its own Validate, and ClearErrors here leaves them
        // untouched.
        MaterialHasErrors = Material.MaterialId is null;
        MaterialFilterOptionHasErrors = MaterialFilterOption is null;
        SubViewModel?.Validate();
    }
    
    public void CreateAndSetMaterial(int? id)
    {
        Material = new ProductCompositionMaterialValueViewModel(id, _listObjectCache, ProductCompositionMaterialType.Ingredient);
    }

    #region Helpers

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
        // Both lists keep only the entries for the ingredient domain type that the user may read.
        var selections = (await _apiClient.GetListObjects<ListSelection>())
            .Where(x => x.DomainType == domainType && x.HasReadPermission)
            .ToList();
        var queryDefinitions = (await _apiClient.GetListObjects<ListQueryDefinition>())
            .Where(x => x.DomainType == domainType && x.HasReadPermission)
            .ToList();
            
        // Empty lists are passed to the dialog as null rather than as empty collections.
        if(selections.IsNullOrEmpty())
        {
            selections = null;
        }
            
        if(queryDefinitions.IsNullOrEmpty())
        {
            queryDefinitions = null;
        }
            
        var queryDefinitionSelectionHelper = new QueryDefinitionSelectionHelper(_apiClient);
            
        var dialog = new SelectFromListDialogViewModel<ListIngredient> (false,
            FilterHelper.GetIngredientSiteFilters<ListIngredient>(),
            null,
            null, 
            selections, 
            queryDefinitions,
            queryDefinitionSelectionHelper.QueryExecutor);
        
        if (await _dialogProvider.ShowDialog(dialog))
        {
            // Replacing the material resets the option and the sub view model. The option then
            // defaults to IngoingWeight, which makes the factory build a matching sub view model.
            CreateAndSetMaterial(dialog.SelectedItem.Id);

            if (ShowMaterialFilterOption)
            {
                MaterialFilterOption = FormulaCompositionValueType.IngoingWeight;
            }
        }
    }
    
    private void ResetStateAfterChangingMaterialTypeOrMaterial()
    {
        // The option is cleared first because clearing it calls the factory; setting SubViewModel
        // afterwards ensures it ends up null.
        MaterialFilterOption = null;
        SubViewModel = null;
    }

    #endregion
}
