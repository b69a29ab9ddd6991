/*
 * Holds one product-composition condition of a query definition: a material type, a chosen
 * ingredient or product master, a version mode and version for product masters, and a composition
 * value option whose sub view model holds the rest of the input. The selection setters raise
 * change notifications, clear the error flags and reset the settings that depend on them, so
 * changing an earlier choice discards the later ones. SelectMaterialCommand opens a list dialog
 * for the current material type; for a product master it then loads the linked products over the
 * API and picks a default version mode. Validate sets the per-field error flags, and HasErrors
 * combines them with the sub view model's state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.ViewModels.Validation;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.ApiInterfaces;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition.Enums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Products
{
    /// <summary>
    /// Also implements IOperatorAndValueViewModel; all state sits in properties whose setters chain
    /// into each other, so the order of assignments inside setters and reset methods decides the
    /// final state.
    /// </summary>
    public class ProductCompositionOperatorAndValueViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
    {
        private readonly IDialogProvider _dialogProvider;
        private readonly IListObjectCache _listObjectCache;
        private readonly IProductCompositionSubViewModelFactory _productCompositionSubViewModelFactory;
        private readonly INorrorelApiClient _apiClient;
        /// <summary>
        /// The two fixed lists of offered version modes: both modes when the product master has
        /// linked products, only AnyVersion when it has none.
        /// SetDefaultValueAfterSelectingProductMaster swaps ProductVersionSelectionTypes between
        /// these two instances.
        /// </summary>
        private readonly IReadOnlyCollection<NorrorelEnum> _productCompositionProductVersionSelectionTypeAllTypes = new List<NorrorelEnum>
        {
            ProductCompositionProductVersionSelectionType.Version,
            ProductCompositionProductVersionSelectionType.AnyVersion
        };

        private readonly IReadOnlyCollection<NorrorelEnum> _productCompositionProductVersionSelectionTypeAnyVersion = new List<NorrorelEnum>
        {
            ProductCompositionProductVersionSelectionType.AnyVersion
        };

        private ProductCompositionMaterialType _materialType;
        private ProductCompositionMaterialValueViewModel _material;
        private NorrorelEnum _productVersionSelectionType;
        private int? _selectedProductVersion;
        private NorrorelEnum _materialFilterOption;
        /// <summary>
        /// Filled only by SetLinkedProductsForSelectedProductMaster, sorted by version; switching
        /// to Version mode reads it to pick the default version and the offered versions.
        /// </summary>
        private IReadOnlyCollection<ListProduct> _productsLinkedToProductMaster;
        private readonly SiteChangedHelper _siteChangedHelper;
        private readonly IGridContextBuilder _gridContextBuilder;

        public ProductCompositionOperatorAndValueViewModel(IDialogProvider dialogProvider, IListObjectCache listObjectCache, IProductCompositionSubViewModelFactory productCompositionSubViewModelFactory, INorrorelApiClient apiClient, IGridContextBuilder gridContextBuilder, bool buildFiltersForCompendium = false)
        {
            _dialogProvider = dialogProvider;
            _listObjectCache = listObjectCache;
            _productCompositionSubViewModelFactory = productCompositionSubViewModelFactory;
            _apiClient = apiClient;
            _gridContextBuilder = gridContextBuilder;

            // buildFiltersForCompendium decides which material types are offered.
            MaterialTypes = ProductCompositionMaterialType.GetProductCompositionMaterialTypes(buildFiltersForCompendium);
            // Assigning through the property runs its setter, which builds an empty Material, so
            // Material is non-null before any getter that dereferences it is read.
            MaterialType = ProductCompositionMaterialType.Ingredient;

            ProductVersionSelectionTypes = _productCompositionProductVersionSelectionTypeAllTypes;
            MaterialFilterOptions = FormulaCompositionValueType.GetAllStandard().ToReadOnlyCollection();
            SelectMaterialCommand = new RelayCommand(SelectMaterial, canExecute: null, Key.None, ModifierKeys.None);

            // The first callback replaces the material with an empty one; the second returns the
            // cached ListIngredient for the current material id, or null while nothing is chosen.
            // The event aggregator may be null when no application services exist.
            _siteChangedHelper = new SiteChangedHelper(ViewModelBase.ApplicationServices?.EventAggregator, () => CreateAndSetMaterial(null), () => Material.MaterialId.HasValue ? _listObjectCache.Get<ListIngredient>(Material.MaterialId.Value) : null);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public RelayCommand SelectMaterialCommand { get; }

        public IReadOnlyCollection<ProductCompositionMaterialType> MaterialTypes { get; }

        public ProductCompositionMaterialType MaterialType
        {
            get => _materialType;
            set
            {
                if (Equals(_materialType, value))
                {
                    return;
                }

                // The field must be updated before CreateAndSetMaterial, because the new material
                // view model is built with _materialType.
                _materialType = value;

                RaisePropertyChanged("ShowProductVersionSelectionType");
                RaisePropertyChanged(nameof(ShowMaterialFilterOption));
                RaisePropertyChanged();
                // Nulling is intended
                // ReSharper disable once ExpressionIsAlwaysNull
                if (_materialType != null)
                {
                    CreateAndSetMaterial(null);
                }
                // Runs even when no new material is created, so the dependent version and filter
                // state is cleared in every case.
                ResetStateAfterChangingMaterialTypeOrMaterial();
                ClearErrors();
            }
        }

        /// <summary>
        /// Error flags are set by Validate and cleared by ClearErrors; each change also raises
        /// HasErrors.
        /// </summary>
        public bool MaterialTypeHasErrors
        {
            get => field;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;

                RaisePropertyChanged(nameof(HasErrors));
                RaisePropertyChanged();
            }
        }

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

                RaisePropertyChanged("ShowProductVersionSelectionType");
                RaisePropertyChanged(nameof(ShowMaterialFilterOption));
                RaisePropertyChanged();
                // A different material invalidates the version mode, the version and the
                // composition option chosen for the previous one.
                ResetStateAfterChangingMaterialTypeOrMaterial();
                ClearErrors();
            }
        }

        public bool MaterialHasErrors
        {
            get => field;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;

                RaisePropertyChanged(nameof(HasErrors));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Equals here compares list instances, so swapping between the two fixed lists raises a
        /// notification and reassigning the same list does not.
        /// </summary>
        public IReadOnlyCollection<NorrorelEnum> ProductVersionSelectionTypes
        {
            get => field;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;

                RaisePropertyChanged();
            }
        }

        public NorrorelEnum ProductVersionSelectionType
        {
            get => _productVersionSelectionType;
            set
            {
                if (Equals(_productVersionSelectionType, value))
                {
                    return;
                }

                _productVersionSelectionType = value;

                RaisePropertyChanged(nameof(ShowSelectedProductVersion));
                RaisePropertyChanged(nameof(ShowMaterialFilterOption));
                RaisePropertyChanged();
                // The reset reads the new value, so it has to follow the field assignment.
                ResetStateAfterChangingProductVersionSelectionType();
                ClearErrors();
            }
        }

        public bool ProductVersionHasErrors
        {
            get => field;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;

                RaisePropertyChanged(nameof(HasErrors));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Compares by Name rather than by instance.
        /// </summary>
        public bool ShowSelectedProductVersion => ProductVersionSelectionType?.Name == ProductCompositionProductVersionSelectionType.Version.Name;

        public IEnumerable<int> SelectedProductVersions
        {
            get => field;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;

                RaisePropertyChanged();
            }
        }

        public int? SelectedProductVersion
        {
            get => _selectedProductVersion;
            set
            {
                if (_selectedProductVersion == value)
                {
                    return;
                }

                _selectedProductVersion = value;

                RaisePropertyChanged(nameof(ShowMaterialFilterOption));
                RaisePropertyChanged();
                // Setting the option to null still calls the factory with null, so the next line
                // sets SubViewModel to null to discard whatever the factory returns for that.
                MaterialFilterOption = null;
                SubViewModel = null;
                ClearErrors();
            }
        }

        public IReadOnlyCollection<NorrorelEnum> MaterialFilterOptions { get; }

        public NorrorelEnum MaterialFilterOption
        {
            get => _materialFilterOption;
            set
            {
                if (Equals(_materialFilterOption, value))
                {
                    return;
                }

                _materialFilterOption = value;

                RaisePropertyChanged();
                ClearErrors();
                // Each change, including to null, replaces SubViewModel with the factory's result
                // for the new option.
                SubViewModel = _productCompositionSubViewModelFactory.CreateProductCompositionSubViewModel(value);
            }
        }

        public bool MaterialFilterOptionHasErrors
        {
            get => field;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;

                RaisePropertyChanged(nameof(HasErrors));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// With no material chosen this is false. An ingredient, or a product in AnyVersion mode,
        /// shows it at once; a product in Version mode, or with no mode yet, shows it only once a
        /// version number is set. For example, a product master in Version mode with
        /// SelectedProductVersion null gives false.
        /// </summary>
        public bool ShowMaterialFilterOption
        {
            get
            {
                if (Material.MaterialId.HasValue)
                {
                    return MaterialType != ProductCompositionMaterialType.Ingredient &&
                        ProductVersionSelectionType != ProductCompositionProductVersionSelectionType.AnyVersion
                        ? SelectedProductVersion.HasValue
                        : true;
                }

                return false;
            }
        }

        public IProductCompositionSubViewModel SubViewModel
        {
            get => field;
            set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;

                RaisePropertyChanged(nameof(HasErrors));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A null SubViewModel counts as an error, so the condition is never error-free until a
        /// composition option is chosen, even before Validate runs.
        /// </summary>
        public bool HasErrors => MaterialTypeHasErrors ||
            MaterialHasErrors ||
            MaterialFilterOptionHasErrors ||
            ProductVersionHasErrors ||
            SubViewModel == null ||
            SubViewModel.HasErrors;

        /// <summary>
        /// Sets each flag from the current state and then lets the sub view model validate itself;
        /// HasErrors reads the result.
        /// </summary>
        public void Validate()
        {
            MaterialTypeHasErrors = MaterialType == null;
            MaterialHasErrors = !Material.MaterialId.HasValue;
            MaterialFilterOptionHasErrors = MaterialFilterOption == null;
            // Only a product master needs version data: an error when no mode is chosen, or when
            // the mode is Version and no number is set. A product in AnyVersion mode, or any
            // ingredient, passes.
            ProductVersionHasErrors = MaterialType?.Name == ProductCompositionMaterialType.Product.Name &&
                (ProductVersionSelectionType == null || (ProductVersionSelectionType.Name == ProductCompositionProductVersionSelectionType.Version.Name && !SelectedProductVersion.HasValue));
            SubViewModel?.Validate();
        }

        public void CreateAndSetMaterial(int? id)
        {
            // An id of null gives an empty selection; the assignment goes through the Material
            // setter, which resets the dependent state.
            Material = new ProductCompositionMaterialValueViewModel(id, _listObjectCache, _materialType);
        }

        /// <summary>
        /// The linked products must be loaded first, because setting the default mode to Version
        /// reads that list.
        /// </summary>
        public async Task SetLinkedProductsForSelectedOrPreloadedProductMaster()
        {
            await SetLinkedProductsForSelectedProductMaster();

            SetDefaultValueAfterSelectingProductMaster();
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ClearErrors()
        {
            MaterialTypeHasErrors = false;
            MaterialHasErrors = false;
            ProductVersionHasErrors = false;
            MaterialFilterOptionHasErrors = false;
        }

        private async Task SelectMaterial(object commandParameter)
        {
            // Kept to detect whether a dialog produced a new material; a cancelled dialog leaves
            // _material as the same instance.
            var previousMaterial = _material;

            if (_materialType == ProductCompositionMaterialType.Ingredient)
            {
                await SelectIngredient();
            }
            else if (_materialType == ProductCompositionMaterialType.Product)
            {
                if (await SelectEntityFromListDialog<ListProductMaster>())
                {
                    // The version defaults set here feed ShowMaterialFilterOption, which the check
                    // below reads.
                    await SetLinkedProductsForSelectedOrPreloadedProductMaster();
                }
            }
            else
            {
                // Only Ingredient and Product are handled; any other material type throws.
                throw new ArgumentException();
            }

            // After a new material is chosen, IngoingWeight becomes the default composition
            // option, but only when the option is visible.
            if (!ReferenceEquals(previousMaterial, _material) && ShowMaterialFilterOption)
            {
                MaterialFilterOption = FormulaCompositionValueType.IngoingWeight;
            }
        }

        private async Task SelectIngredient()
        {
            var domainType = NorrorelDomainType.GetByType<ListIngredient>();
            Func<int, Task<IEnumerable<int>>> queryExecutor = new QueryDefinitionSelectionHelper(_apiClient).QueryExecutor;

            // Only selections and query definitions for ingredients that the user may read are
            // offered in the dialog.
            var selections = (await _apiClient.GetListObjects<ListSelection>())
                .Where(x => x.DomainType == domainType && x.HasReadPermission)
                .ToList();
            var queryDefinitions = (await _apiClient.GetListObjects<ListQueryDefinition>())
                .Where(x => x.DomainType == domainType && x.HasReadPermission)
                .ToList();

            // An empty result is passed to the dialog as null instead of an empty list.
            if (selections.IsNullOrEmpty())
            {
                selections = null;
            }

            if (queryDefinitions.IsNullOrEmpty())
            {
                queryDefinitions = null;
            }

            var dialog = new SelectFromListDialogViewModel<ListIngredient>(false, FilterHelper.GetIngredientSiteFilters<ListIngredient>(), null, null, selections, queryDefinitions, queryExecutor,
                null, null, false, false, null, null, true);

            if (await _dialogProvider.ShowDialog(dialog))
            {
                // The dialog's selected item is read only after the dialog returns true.
                CreateAndSetMaterial(dialog.SelectedItem.Id);
            }
        }

        private async Task<bool> SelectEntityFromListDialog<T>() where T : class, IListObject
        {
            var context = new SelectFromListContext<T>
            {
                HideFolderNavigationPane = false,
                HideSelectedItemsPane = true
            };
            var dialog = new QueryDefinitionSelectEntityFromListDialogViewModel<T>(null, context, false, null, null, null, false, null, null, false);

            if (await _dialogProvider.ShowDialog(dialog))
            {
                // Returns true so the caller knows to load the linked products for the new product
                // master.
                CreateAndSetMaterial(dialog.SelectedItem.Id);
                return true;
            }

            return false;
        }

        private void ResetStateAfterChangingMaterialTypeOrMaterial()
        {
            // The composition option is cleared before SubViewModel, so the factory result for the
            // null option is discarded by the last line.
            MaterialFilterOption = null;
            ProductVersionSelectionType = null;
            SelectedProductVersions = null;
            SelectedProductVersion = null;
            SubViewModel = null;
        }

        private void ResetStateAfterChangingProductVersionSelectionType()
        {
            // AnyVersion drops the version number; a null mode matches neither branch and leaves
            // the version fields as they are.
            if (ProductVersionSelectionType == ProductCompositionProductVersionSelectionType.AnyVersion)
            {
                SelectedProductVersion = null;
            }
            else if (ProductVersionSelectionType == ProductCompositionProductVersionSelectionType.Version)
            {
                // Picks the active version, or null when no linked product is active. For linked
                // versions 1, 2 and 3 with version 2 active, SelectedProductVersion becomes 2 and
                // the offered versions are 1, 2 and 3.
                SelectedProductVersion = _productsLinkedToProductMaster.FirstOrDefault(p => p.ActiveVersion)?.Version;
                SelectedProductVersions = _productsLinkedToProductMaster.Select(p => p.Version);
            }

            // Cleared last, after the version changes above, which also clear it.
            MaterialFilterOption = null;
        }

        private async Task SetLinkedProductsForSelectedProductMaster()
        {
            // With no product master chosen, the list is set empty, so the default mode becomes
            // AnyVersion.
            if (!Material.MaterialId.HasValue)
            {
                _productsLinkedToProductMaster = new List<ListProduct>();
                return;
            }

            // Asks the API for the products linked to the chosen product master, passing its id as
            // an int argument.
            var result = await _apiClient.ExecuteFunction(
                ApiFunction.GetProductsLinkedToMaster,
                new Product(),
                new FunctionArgument().WithInt(Material.MaterialId));

            // The returned JSON is read as a product list and sorted by ascending version, which
            // is the order shown in the version choice.
            var productsLinkedToProductMaster = result.Result.Json
                .FromJson<List<ListProduct>>()
                .OrderBy(p => p.Version)
                .ToList();

            _productsLinkedToProductMaster = productsLinkedToProductMaster;

        }

        private void SetDefaultValueAfterSelectingProductMaster()
        {
            // With linked products, Version mode becomes the default and both modes are offered;
            // without them, only AnyVersion is set and offered. Setting the mode first triggers
            // the version defaults from the list loaded just before.
            if (_productsLinkedToProductMaster.Any())
            {
                ProductVersionSelectionType = ProductCompositionProductVersionSelectionType.Version;
                ProductVersionSelectionTypes = _productCompositionProductVersionSelectionTypeAllTypes;
            }
            else
            {
                ProductVersionSelectionType = ProductCompositionProductVersionSelectionType.AnyVersion;
                ProductVersionSelectionTypes = _productCompositionProductVersionSelectionTypeAnyVersion;
            }
        }
    }
}
