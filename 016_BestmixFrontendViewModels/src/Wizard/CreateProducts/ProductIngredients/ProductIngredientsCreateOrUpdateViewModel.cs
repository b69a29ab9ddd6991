/*
 * Lets a wizard step switch between three ways of saving a processed intermediate as an
 * ingredient: updating an existing ingredient, creating a new one, or creating a customer-specific
 * one. The constructor sets up a working data set and reads the create permissions, using the
 * shared wizard state for the customer check. OnInitialized then builds a toolbar whose three
 * buttons each call SetProductIngredientViewModel with their mode. That method checks customer
 * permission, records the mode in the shared state, optionally discards pending ingredient edits,
 * and lazily builds or resets the matching child view model before selecting it.
 * GetSaveAsIngredientHelper reaches the helper of whichever child is selected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.ProductIngredients
{
    public class ProductIngredientsCreateOrUpdateViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Created once per instance and handed to every child view model, so all three modes work
        /// on the same data set; its CustomerId is the customer filter consulted when switching to
        /// customer-specific mode.
        /// </summary>
        private readonly WorkingDataSet _wds;

        /// <summary>
        /// Wizard state shared with the child view models; it receives the existing-ingredient flag
        /// and the discard request, and its Entity supplies the customer checked at construction.
        /// </summary>
        private readonly ICommonCreateProductIngredients _sharedState;
        
        private string _productDomainkey;
        /// <summary>
        /// Holds the enum's zero value until SetProductIngredientViewModel assigns a mode.
        /// </summary>
        private EProcessToIngredient _saveAsIngredientType;
        private bool _hasAccessCreate;
        private bool _hasAccessCreateCustomerSpecific;
        private ProductIngredientsUpdateViewModel _productIngredientsUpdateViewModel;
        private ProductIngredientsCreateViewModel _productIngredientsNewViewModel;
        private ProductIngredientsCreateViewModel _productIngredientsCustomerSpecificViewModel;
        /// <summary>
        /// Within this class it is only assigned one of the three child view models;
        /// GetSaveAsIngredientHelper throws if it holds anything else.
        /// </summary>
        private ViewModelBase _selectedProductIngredientsViewModel;
        private NorrorelMenuItemCollection _buttons;

        #endregion

        #region Properties

        /// <summary>
        /// Indicates if postprocess intermediate should be saved as: x
        /// </summary>
        public EProcessToIngredient SaveAsIngredientType
        {
            get => _saveAsIngredientType;

            set
            {
                // Returning early on an equal value keeps the four change notifications from
                // firing when the mode does not change.
                if (_saveAsIngredientType == value)
                    return;
                _saveAsIngredientType = value;
                // The three Is... properties are computed from this field, so each needs its own
                // notification; the toolbar's mode predicates read them.
                OnPropertyChanged(nameof(IsExistingIngredient));
                OnPropertyChanged(nameof(IsNewIngredient));
                OnPropertyChanged(nameof(IsCustomerSpecificIngredient));
                OnPropertyChanged(nameof(SaveAsIngredientType));
            }
        }

        /// <summary>
        /// Indicates wether or not post process intermediate should be saved as an existing ingredient
        /// </summary>
        public bool IsExistingIngredient => SaveAsIngredientType == EProcessToIngredient.Existing;

        /// <summary>
        /// Indicates wether or not post process intermediate should be saved as a new ingredient
        /// </summary>
        public bool IsNewIngredient => SaveAsIngredientType == EProcessToIngredient.New;

        /// <summary>
        /// Indicates wether or not post process intermediate should be saved as a customer specific ingredient
        /// </summary>
        public bool IsCustomerSpecificIngredient => SaveAsIngredientType == EProcessToIngredient.CustomerSpecific;

        // User has access to create button
        public bool HasAccessCreate
        {
            get => _hasAccessCreate;

            set
            {
                if (_hasAccessCreate == value)
                    return;
                _hasAccessCreate = value;
                OnPropertyChanged(nameof(HasAccessCreate));
            }
        }

        // User has permission for create Customer specific
        public bool HasAccessCreateCustomerSpecific
        {
            get => _hasAccessCreateCustomerSpecific;

            set
            {
                if (_hasAccessCreateCustomerSpecific == value)
                    return;
                _hasAccessCreateCustomerSpecific = value;
                OnPropertyChanged(nameof(HasAccessCreateCustomerSpecific));
            }
        }

        // the viewmodel for updating an insrediend
        public ProductIngredientsUpdateViewModel ProductIngredientsUpdateViewModel
        {
            get => _productIngredientsUpdateViewModel;

            set
            {
                if (Equals(_productIngredientsUpdateViewModel, value))
                    return;
                _productIngredientsUpdateViewModel = value;
                OnPropertyChanged(nameof(ProductIngredientsUpdateViewModel));
            }
        }

        // Viewmodel for the new standard ingredent
        public ProductIngredientsCreateViewModel ProductIngredientsNewViewModel
        {
            get => _productIngredientsNewViewModel;

            set
            {
                if (Equals(_productIngredientsNewViewModel, value))
                    return;
                _productIngredientsNewViewModel = value;
                OnPropertyChanged(nameof(ProductIngredientsNewViewModel));
            }
        }


        public ProductIngredientsCreateViewModel ProductIngredientsCustomerSpecificViewModel
        {
            get => _productIngredientsCustomerSpecificViewModel;

            set
            {
                if (Equals(_productIngredientsCustomerSpecificViewModel, value))
                    return;
                _productIngredientsCustomerSpecificViewModel = value;
                OnPropertyChanged(nameof(ProductIngredientsCustomerSpecificViewModel));
            }
        }

        // Selected viewmodel, one of the other viewmodels
        public ViewModelBase SelectedProductIngredientsViewModel
        {
            get => _selectedProductIngredientsViewModel;

            set
            {
                if (Equals(_selectedProductIngredientsViewModel, value))
                    return;
                _selectedProductIngredientsViewModel = value;
                OnPropertyChanged(nameof(SelectedProductIngredientsViewModel));
            }
        }

        // Buttons displayed above in toolbar
        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;

            set
            {
                if (Equals(_buttons, value))
                    return;
                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }
        #endregion

        /// <summary>
        /// While true, SetProductIngredientViewModel runs even when the requested mode equals the
        /// current one, and the child view models are not reset before Initialize.
        /// </summary>
        private bool _isInitialViewModelCreation = true;

        /// <summary>
        /// Constructor
        /// </summary>       
        public ProductIngredientsCreateOrUpdateViewModel(string productDomainkey, ICommonCreateProductIngredients sharedState)
        {
            // ClientContext comes from the base class; the data set must exist before any child
            // view model is built from it.
            _wds = new WorkingDataSet(ClientContext);
            _sharedState = sharedState;
            _productDomainkey = productDomainkey;

            // Must follow the assignment of _sharedState, because the customer check dereferences
            // _sharedState.Entity; the two access flags are computed once here and not refreshed
            // later in this class.
            CheckUserPermissions();            
        }

        public override Task OnInitialized()
        {
            Buttons = CreateButtonBar();
            return Task.CompletedTask;
        }

        private void CheckUserPermissions()
        {
            // General create permission for ingredients, limited to the general
            // customer-permission version; it gates the create-new button.
            HasAccessCreate = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient,
                EntityPermission.Create, false,
                new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.General.Name });
            // Customer-specific creation needs the customer permission version and, when the
            // shared entity names a customer, data permission on that customer. For example
            // CustomerId -1 skips the data check, while CustomerId 7 checks it against the key
            // "7".
            HasAccessCreateCustomerSpecific = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient,
                                                  EntityPermission.Create, false,
                                                  new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.Customer.Name }) 
                                              && (_sharedState.Entity.CustomerId == -1 // no customer selection
                                                  || Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(_sharedState.Entity.Customer, BestmixDomainType.Ingredient, "CustomerId", _sharedState.Entity.CustomerId.ToString(), EntityPermission.Create, false, false,
                                                  new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.Customer.Name }));
        }

        /// <summary>
        /// Each button is added as its own one-item array, and all three share GroupIndex 1, with
        /// border highlighting marking the active mode.
        /// </summary>
        private NorrorelMenuItemCollection CreateButtonBar()
        {
            var buttons = new NorrorelMenuItemCollection();

            // The command passes true for discardIngredient, so switching mode through the toolbar
            // also drops pending ingredient edits; this button's last predicate is constant and is
            // not tied to a permission flag.
            buttons.Add(new NorrorelMenuItem[] { new NorrorelMenuButton(
                 BestmixToken.Button_UpdateIngredient,
                BestmixImage.UpdateExisting,
                () => IsExistingIngredient,
                false,
                CommandBuilder.Create(async () => await SetProductIngredientViewModel(EProcessToIngredient.Existing, true)),
                 () => true)
            {
                GroupIndex = 1,
                UseBorderHighLighting = true,
                RightMargin = 100,
            }});
            // The mode predicate and the access predicate are lambdas, so they read
            // IsNewIngredient and HasAccessCreate when called rather than when the button is
            // built.
            buttons.Add(new NorrorelMenuItem[] { new NorrorelMenuButton(
            NorrorelTranslateToken.Button_CreateNew,
            NorrorelImage.CreateNew,
            () => IsNewIngredient,
            false,
            CommandBuilder.Create(async () => await SetProductIngredientViewModel(EProcessToIngredient.New, true)),
            () => HasAccessCreate)
            {
                GroupIndex = 1,
                UseBorderHighLighting = true,
                RightMargin = 100,
            }});

            // Gated by HasAccessCreateCustomerSpecific; even when usable,
            // SetProductIngredientViewModel repeats the customer check against the working data
            // set's filter.
            buttons.Add(new NorrorelMenuItem[] { new NorrorelMenuButton(
            BestmixToken.Button_CreateCustomerSpecificIngredient,
            BestmixImage.CreateCustomerSpecific,
            () => IsCustomerSpecificIngredient,
            false,
            CommandBuilder.Create(async () => await SetProductIngredientViewModel(EProcessToIngredient.CustomerSpecific, true)),
                () => HasAccessCreateCustomerSpecific)
            {
                GroupIndex = 1,
                UseBorderHighLighting = true,
            }});

            return buttons;
        }

        /// <summary>
        /// Method to set viewmodel for ingredient selection to update, create customer specific or create new
        /// </summary>
        public async Task SetProductIngredientViewModel(EProcessToIngredient type, bool discardIngredient)
        {         
            
            // Clicking the already active mode does nothing, except on the initial call, which
            // must build the first child view model even if the mode equals the field's current
            // value.
            if (SaveAsIngredientType == type && !_isInitialViewModelCreation)
                return;
            
            // The customer is fetched before the check because both the permission call and the
            // message box text use it; with CustomerId -1 the permission helper does not consult
            // it.
            var selectedListCustomerInFilter = ApiClient.ListObjectCache.Get<ListCustomer>(_wds.CustomerId, true);

            // Without permission for the filtered customer nothing is switched or discarded.
            if (type == EProcessToIngredient.CustomerSpecific && !CanUserCreateEntityWithSpecificCustomer(_wds.CustomerId, selectedListCustomerInFilter))
            {
                await Task.FromResult(DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_NoCreatePermissionsForSpecificCustomer.WithParams(selectedListCustomerInFilter.Code, selectedListCustomerInFilter.DescriptionOrNoDescription),
                    BestmixToken.MsgBox_NoPermissions));
                return;
            }

            // The mode is switched before the child view model is ready, so property notifications
            // and the toolbar highlight update first.
            SaveAsIngredientType = type;
            // Shared state learns only whether an existing ingredient is updated, not which of the
            // two create modes is active.
            _sharedState.IsExistingIngredient = IsExistingIngredient;

            // Discarding happens after the mode switch and before the child view model is built or
            // reset.
            if (discardIngredient)
                await _sharedState.DiscardIngredientChanges(_productDomainkey);

            // Check permission
            if (SaveAsIngredientType == EProcessToIngredient.CustomerSpecific  )
            {
                if (CanUserCreateEntityWithSpecificCustomer(_wds.CustomerId, selectedListCustomerInFilter))
                {                   

                    // The argument is true when the filter holds a customer: CustomerId 3 gives
                    // true, -1 gives false.
                    await SetCustomerSpecificIngredientViewModel(_wds.CustomerId > -1);
                }
                else
                {
                    // A failing check is already handled before any state is switched, so this
                    // branch is kept only as a fallback.
                    await Task.FromResult(DialogProvider.ShowMessageBox(this,
                        BestmixToken.MsgBox_NoCreatePermissionsForSpecificCustomer.WithParams(selectedListCustomerInFilter.Code, selectedListCustomerInFilter.DescriptionOrNoDescription), 
                        BestmixToken.MsgBox_NoPermissions));
                }

            }
            else if (SaveAsIngredientType == EProcessToIngredient.New )
            {
                await SetNewIngredientViewModel();
            }
            else if (SaveAsIngredientType == EProcessToIngredient.Existing)
            {
                await SetUpdateIngredientViewModel();
            }
            else
            {
                // Reached for any enum value other than the three handled modes; by then the mode
                // and the shared flag have already been changed.
                throw new NotImplementedException($"Type {SaveAsIngredientType} has not been implemented.");
            }

            // Cleared only after the mode branch has run, so a first call stopped by the early
            // permission check or by an exception still counts as initial next time.
            if (_isInitialViewModelCreation)
            {
                _isInitialViewModelCreation = false;
            }
        }

        /// <summary>
        /// For customerId 12 it checks create data permission on the foreign key CustomerId with
        /// value "12" under the customer permission version; any value below 0 returns true without
        /// a data check.
        /// </summary>
        private bool CanUserCreateEntityWithSpecificCustomer(int customerId, ListCustomer listCustomer)
        {
            if (customerId > -1)
                return Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(
                    listCustomer,
                    BestmixDomainType.Ingredient, 
                    "CustomerId", 
                    customerId.ToString(), 
                    EntityPermission.Create, 
                    false, 
                    false,
                    new HashSet<string>() { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });

            return true; // No customer is selected, use general permissions
        }

        /// <summary>
        /// Method to set viewmodel for ingredient selection
        /// </summary>
        private async Task SetNewIngredientViewModel()
        {
            // Built lazily on first use and kept afterwards, so returning to this mode reuses the
            // same instance; it differs from the customer-specific instance only in the last
            // constructor argument, false here and true there.
            if (ProductIngredientsNewViewModel is null)
            {
                ProductIngredientsNewViewModel = new ProductIngredientsCreateViewModel(_productDomainkey, _sharedState, _wds, false);
                // Post-processing ingredient properties are created once, right after
                // construction, and not again when the instance is reused.
                await ProductIngredientsNewViewModel.ProductIngredientsSettingsViewModel.CreatePostProcessingIngredientProperties();
            }

       

            // On later switches the previous form is cleared so the user starts from an empty
            // create form; on the first creation the freshly built instance is left as it is.
            if (!_isInitialViewModelCreation)
            {
                ProductIngredientsNewViewModel.IngredientToCreate = null;
                ProductIngredientsNewViewModel.ShowFormContext = false;
                ProductIngredientsNewViewModel.IntermediateParameterGridViewModel = null;
                ProductIngredientsNewViewModel.IsParametersVisible = false;
            }

            // Initialize runs on every switch, after any reset, and the view model is selected
            // only once it has finished.
            await ProductIngredientsNewViewModel.Initialize();
            SelectedProductIngredientsViewModel = ProductIngredientsNewViewModel;
        }

        /// <summary>
        /// Method to set viewmodel for customer specific creation
        /// </summary>
        private async Task SetCustomerSpecificIngredientViewModel(bool isCustomerSelectedInFilter  = false)
        {
            // Same lazy build and reuse as the new-ingredient path, with true as the last
            // constructor argument.
            if (ProductIngredientsCustomerSpecificViewModel is null)
            {
                ProductIngredientsCustomerSpecificViewModel = new ProductIngredientsCreateViewModel(_productDomainkey, _sharedState, _wds, true);
                await ProductIngredientsCustomerSpecificViewModel.ProductIngredientsSettingsViewModel.CreatePostProcessingIngredientProperties();
            }

            

            // The reset mirrors the new-ingredient path and is likewise skipped on the first
            // creation.
            if (!_isInitialViewModelCreation)
            {
                ProductIngredientsCustomerSpecificViewModel.IngredientToCreate = null;
                ProductIngredientsCustomerSpecificViewModel.ShowFormContext = false;
                ProductIngredientsCustomerSpecificViewModel.IntermediateParameterGridViewModel = null;
                ProductIngredientsCustomerSpecificViewModel.IsParametersVisible = false;               
            }

            await ProductIngredientsCustomerSpecificViewModel.Initialize();
            SelectedProductIngredientsViewModel = ProductIngredientsCustomerSpecificViewModel;
        }

        /// <summary>
        /// Method to set ingredient selection viewmodel
        /// </summary>
        private async Task SetUpdateIngredientViewModel()
        {
            // Built lazily and reused like the create view models; its constructor takes no extra
            // flag.
            if (ProductIngredientsUpdateViewModel is null)
            {
                ProductIngredientsUpdateViewModel = new ProductIngredientsUpdateViewModel(_productDomainkey, _sharedState, _wds);
                await ProductIngredientsUpdateViewModel.ProductIngredientsSettingsViewModel.CreatePostProcessingIngredientProperties();
            }


            if (!_isInitialViewModelCreation)
            {
                // Clearing both the selection and the ingredient to update makes the user pick
                // again after returning to this mode, and the analysis and price mode dropdown is
                // re-enabled as part of the same reset.
                ProductIngredientsUpdateViewModel.SelectedIngredient = null;
                ProductIngredientsUpdateViewModel.IngredientToUpdate = null;

                ProductIngredientsUpdateViewModel.ShowFormContexts = false;
                ProductIngredientsUpdateViewModel.ProductIngredientsSettingsViewModel.SaveAsIngredientHelper.EnableAnalysisAndPriceModeDropdown();
            }          

            // Initialize and then select, in the same order as the two create paths.
            await ProductIngredientsUpdateViewModel.Initialize();
            SelectedProductIngredientsViewModel = ProductIngredientsUpdateViewModel;
        }

        /// <summary>
        /// Compares the selection with each child field in turn and returns that child's
        /// save-as-ingredient helper; null means no mode has been shown yet.
        /// </summary>
        public SaveAsIngredientHelper GetSaveAsIngredientHelper()
        {
            if (SelectedProductIngredientsViewModel is null)
                return null;
            if (SelectedProductIngredientsViewModel == ProductIngredientsUpdateViewModel)
                return ProductIngredientsUpdateViewModel.ProductIngredientsSettingsViewModel.SaveAsIngredientHelper;
            if (SelectedProductIngredientsViewModel == ProductIngredientsNewViewModel)
                return ProductIngredientsNewViewModel.ProductIngredientsSettingsViewModel.SaveAsIngredientHelper;
            if (SelectedProductIngredientsViewModel == ProductIngredientsCustomerSpecificViewModel)
                return ProductIngredientsCustomerSpecificViewModel.ProductIngredientsSettingsViewModel.SaveAsIngredientHelper;
            // Reached only when the selection holds a view model other than the three children,
            // for example one assigned from outside through the public setter.
            throw  new NorrorelException(NorrorelExceptionCode.Enums, "Selected viewmodel is not compatible for post processing save as ingredient.");
        }
    }
}
