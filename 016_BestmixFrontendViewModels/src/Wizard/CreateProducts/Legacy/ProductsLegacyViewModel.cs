/*
 * Holds the bindable state of a wizard page for creating products: a products grid, the selected
 * product with its detail tabs, grid layout settings, post-processing price lists, parameter and
 * composition sub-view-models, compendium rules and per-tab error flags. Nearly every settable
 * property follows one pattern: compare the new value with its backing field, return early when
 * equal, otherwise store it and raise a change notification. Computed properties are kept current
 * by the setters of the values they read. SharedState changes DisplayToken and AddRecipeLinks,
 * SelectedProduct changes SelectedProductDetailHeader and AddRecipeLinks, and
 * HasParametersSettingsErrors changes HasParametersErrors. SharedState must be assigned before
 * DisplayToken or AddRecipeLinks are read, because both use it without a null check.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers.Exess;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Products;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    [UseViewFrom(typeof(ProductsViewModel))]
    public partial class ProductsLegacyViewModel
        : WizardExPageViewModelBase
            , IFormulaCompositionViewModelConductor<Product>
            , ICanHaveMultipleViews
            , IHasFieldErrors
    {
        #region Public Variables

        /// <summary>
        /// SharedState
        /// </summary>
        public ISharedCreateLegacyProducts SharedState
        {
            // Only this class can replace the shared state, since the setter is private; readers
            // outside get the instance shared across the wizard.
            get { return _sharedState; }
            private set
            {
                // The static Equals treats two nulls as equal and otherwise calls Equals on the
                // current value, so assigning the same instance again raises no notifications.
                if (Equals(_sharedState, value))
                {
                    return;
                }

                _sharedState = value;
                // DisplayToken and AddRecipeLinks both read SharedState, so bindings on them are
                // told to re-read whenever the shared state instance is swapped, not only
                // SharedState itself.
                OnPropertyChanged(() => DisplayToken);
                OnPropertyChanged(() => AddRecipeLinks);
                OnPropertyChanged(() => SharedState);
            }
        }


        /// <summary>
        ///  The 'display' token is used for activating the user, and also show it on the Windows-title. 
        /// </summary>
        public override NorrorelTranslateToken DisplayToken
        {
            // Reads SharedState.IsRecipePostProcessing directly, so this getter needs SharedState
            // to be assigned before the title is bound.
            get
            {
                //for style-reasons, the token will be based on if we are post processing a single product
                if (!SharedState.IsRecipePostProcessing)
                {
                    return BestmixToken.UiLabel_Product;
                }

                // Reached only when recipe post processing is active, which gives the plural
                // label.
                return BestmixToken.UILabel_Products;
            }
        }

        /// <summary>
        /// Two distinct setting keys, one per page layout, so the grid layout with the products
        /// grid and the one without it are stored apart and do not overwrite each other.
        /// </summary>
        public NorrorelUserSettingKey GridLayoutWithProductsGridUserSettingKey
        {
            get { return UserSettingKey.CP_ProductsStep_GridLayoutWithProductsGrid; }
        }
        public NorrorelUserSettingKey GridLayoutWithoutProductsGridUserSettingKey
        {
            get { return UserSettingKey.CP_ProductsStep_GridLayoutWithoutProductsGrid; }
        }

        /// <summary>
        /// Holds the loaded user setting for the layout keyed by
        /// GridLayoutWithProductsGridUserSettingKey; the equality check keeps rebinding the same
        /// instance from firing a notification.
        /// </summary>
        public IControlUserSetting GridLayoutWithProductsGridUserSetting
        {
            get { return _gridLayoutWithProductsGridUserSetting; }
            set
            {
                if (Equals(_gridLayoutWithProductsGridUserSetting, value))
                {
                    return;
                }

                _gridLayoutWithProductsGridUserSetting = value;
                OnPropertyChanged(() => GridLayoutWithProductsGridUserSetting);
            }
        }

        /// <summary>
        /// Counterpart for the layout keyed by GridLayoutWithoutProductsGridUserSettingKey, with
        /// the same skip-on-equal rule.
        /// </summary>
        public IControlUserSetting GridLayoutWithoutProductsGridUserSetting
        {
            get { return _gridLayoutWithoutProductsGridUserSetting; }
            set
            {
                if (Equals(_gridLayoutWithoutProductsGridUserSetting, value))
                {
                    return;
                }

                _gridLayoutWithoutProductsGridUserSetting = value;
                OnPropertyChanged(() => GridLayoutWithoutProductsGridUserSetting);
            }
        }

        /// <summary>
        ///     Bindable property: Gridcontext of tab grids
        /// </summary>
        public NorrorelGridContext<Product> ProductsGridContext
        {
            get { return _productsGridContext; }
            set
            {
                if (Equals(_productsGridContext, value))
                {
                    return;
                }

                _productsGridContext = value;
                OnPropertyChanged(() => ProductsGridContext);
            }
        }

        /// <summary>
        /// The form context is typed on this view model itself, so its fields bind to this class's
        /// own properties rather than to a single Product.
        /// </summary>
        public NorrorelFormContext<ProductsLegacyViewModel> OverviewContext
        {
            get { return _overviewContext; }
            set
            {
                if (Equals(_overviewContext, value))
                {
                    return;
                }

                _overviewContext = value;
                OnPropertyChanged(() => OverviewContext);
            }
        }

        /// <summary>
        /// This property is true when the step is posting (only the processed recipes are shown and stored in FormulaGridContext)
        /// </summary>
        public bool ShowSelectPriceList
        {
            // Starts as true from the field initializer, so the price list selector shows until
            // something sets it false.
            get { return _showSelectPriceList; }
            set
            {
                if (_showSelectPriceList == value)
                {
                    return;
                }

                _showSelectPriceList = value;
                OnPropertyChanged(() => ShowSelectPriceList);
            }
        }

        public bool ShowTags
        {
            // Read-only and passed straight through from the application settings; with no setter
            // and no notification, a later change to UseProductTags is not announced by this
            // class.
            get { return _applicationSettings.UseProductTags; }
        }
        /// <summary>
        /// The four mandatory flags are private but still raise change notifications through the
        /// same pattern as the public properties.
        /// </summary>
        private bool VersionInfoMandatory
        {
            get { return _versionInfoMandatory; }
            set
            {
                if (_versionInfoMandatory == value)
                {
                    return;
                }

                _versionInfoMandatory = value;
                OnPropertyChanged(() => VersionInfoMandatory);
            }
        }
        private bool ValidFromMandatory
        {
            get { return _validFromMandatory; }
            set
            {
                if (_validFromMandatory == value)
                {
                    return;
                }

                _validFromMandatory = value;
                OnPropertyChanged(() => ValidFromMandatory);
            }
        }
        private bool ValidTillMandatory
        {
            get { return _validTillMandatory; }
            set
            {
                if (_validTillMandatory == value)
                {
                    return;
                }

                _validTillMandatory = value;
                OnPropertyChanged(() => ValidTillMandatory);
            }
        }

        private bool TagsMandatory
        {
            get { return _tagsMandatory; }
            set
            {
                if (_tagsMandatory == value)
                {
                    return;
                }

                _tagsMandatory = value;
                OnPropertyChanged(() => TagsMandatory);
            }
        }

        /// <summary>
        /// Defaults to true from its field initializer, so the detail area shows unless turned off.
        /// </summary>
        public bool ShowProductDetail
        {
            get { return _showProductDetail; }
            set
            {
                if (_showProductDetail == value)
                {
                    return;
                }

                _showProductDetail = value;
                OnPropertyChanged(() => ShowProductDetail);
            }
        }

        /// <summary>
        /// Defaults to true as well; when equal to the current value nothing is raised.
        /// </summary>
        public bool ShowProductsGrid
        {
            get { return _showProductsGrid; }
            set
            {
                if (_showProductsGrid == value)
                {
                    return;
                }

                _showProductsGrid = value;
                OnPropertyChanged(() => ShowProductsGrid);
            }
        }

        #endregion

        #region ProductDetail

        /// <summary>
        /// Form context for the general fields of a Product; replacing it with an equal instance is
        /// ignored.
        /// </summary>
        public NorrorelFormContext<Product> GeneralProductFormContext
        {
            get { return _generalProductFormContext; }
            set
            {
                if (Equals(_generalProductFormContext, value))
                {
                    return;
                }

                _generalProductFormContext = value;
                OnPropertyChanged(() => GeneralProductFormContext);
            }
        }

        /// <summary>
        /// Setting the selected product also affects the detail header and the per-product recipe
        /// link flag, since both are computed from it.
        /// </summary>
        public Product SelectedProduct
        {
            get { return _selectedProduct; }
            set
            {
                if (Equals(_selectedProduct, value))
                {
                    return;
                }

                _selectedProduct = value;
                // Raised before SelectedProduct itself so both derived bindings see the new
                // product when they re-read.
                OnPropertyChanged(() => SelectedProductDetailHeader);
                OnPropertyChanged(() => AddRecipeLinks);
                OnPropertyChanged(() => SelectedProduct);
            }
        }

        /// <summary>
        ///     Returns the detail-header
        /// </summary>
        public NorrorelTranslateToken SelectedProductDetailHeader
        {
            // With no product selected the title is filled with NorrorelTranslateToken.Empty;
            // otherwise the product's own display token is passed as the parameter, e.g. a product
            // selected → title label with that product's name token.
            get { return BestmixToken.UiLabel_ProductTitle.WithParams(SelectedProduct?.DisplayToken ?? NorrorelTranslateToken.Empty); }
        }

        /// <summary>
        /// Private setter, so only this class changes the template; consumers bind read-only.
        /// </summary>
        public ProductMasterTemplate ProductMasterTemplate
        {
            get { return _productMasterTemplate; }
            private set
            {
                if (Equals(_productMasterTemplate, value))
                {
                    return;
                }

                _productMasterTemplate = value;
                OnPropertyChanged(() => ProductMasterTemplate);
            }
        }
        #endregion
        #region Post processing
   
        /// <summary>
        /// This property stores the original formula price list (only in Post processing of recipes)
        /// </summary>
        public ListRecipePricelist PostProcessingRecipePricelist
        {
            // Stores and notifies on change; equal instances, including two nulls, are ignored.
            get { return _postProcessingRecipePricelist; }
            set
            {
                if (Equals(_postProcessingRecipePricelist, value))
                {
                    return;
                }

                _postProcessingRecipePricelist = value;
                OnPropertyChanged(() => PostProcessingRecipePricelist);
            }
        }
        #endregion

        #region SelectedProductTabs

        /// <summary>
        /// Values line up with the SelectedProductTab constants, 0 General through 4 Links; the
        /// setter does not check the range, so any int is stored.
        /// </summary>
        public int SelectedProductSelectedTabIndex
        {
            get { return _selectedProductSelectedTabIndex; }
            set
            {
                if (_selectedProductSelectedTabIndex == value)
                {
                    return;
                }

                _selectedProductSelectedTabIndex = value;
                OnPropertyChanged(() => SelectedProductSelectedTabIndex);
            }
        }

        /// <summary>
        /// Each tab visibility flag is independent; setting one does not change the others or the
        /// selected tab index.
        /// </summary>
        public bool IsGeneralTabVisible
        {
            get { return _isGeneralTabVisible; }
            set
            {
                if (_isGeneralTabVisible == value)
                {
                    return;
                }

                _isGeneralTabVisible = value;
                OnPropertyChanged(() => IsGeneralTabVisible);
            }
        }

        /// <summary>
        /// Same skip-on-equal pattern as the other tab flags.
        /// </summary>
        public bool IsParametersTabVisible
        {
            get { return _isParametersTabVisible; }
            set
            {
                if (_isParametersTabVisible == value)
                {
                    return;
                }

                _isParametersTabVisible = value;
                OnPropertyChanged(() => IsParametersTabVisible);
            }
        }

        /// <summary>
        /// Same pattern; raises only its own notification.
        /// </summary>
        public bool IsCompositionTabVisible
        {
            get { return _isCompositionTabVisible; }
            set
            {
                if (_isCompositionTabVisible == value)
                {
                    return;
                }

                _isCompositionTabVisible = value;
                OnPropertyChanged(() => IsCompositionTabVisible);
            }
        }

        /// <summary>
        /// Same pattern; raises only its own notification.
        /// </summary>
        public bool IsDeclarationTabVisible
        {
            get { return _isDeclarationTabVisible; }
            set
            {
                if (_isDeclarationTabVisible == value)
                {
                    return;
                }

                _isDeclarationTabVisible = value;
                OnPropertyChanged(() => IsDeclarationTabVisible);
            }
        }

        /// <summary>
        /// Same pattern; raises only its own notification.
        /// </summary>
        public bool IsLinksTabVisible
        {
            get { return _isLinksTabVisible; }
            set
            {
                if (_isLinksTabVisible == value)
                {
                    return;
                }

                _isLinksTabVisible = value;
                OnPropertyChanged(() => IsLinksTabVisible);
            }
        }
        #endregion

        #region Tab Parameters

        /// <summary>
        /// Private setter, so the parameter settings sub-view-model is only swapped from inside
        /// this class.
        /// </summary>
        public ProductParameterSettingsViewModel ProductParameterSettingsViewModel
        {
            get { return _productParameterSettingsViewModel; }
            private set
            {
                if (Equals(_productParameterSettingsViewModel, value))
                {
                    return;
                }

                _productParameterSettingsViewModel = value;
                OnPropertyChanged(() => ProductParameterSettingsViewModel);
            }
        }

        /// <summary>
        /// Private setter; the grid of LinkValue rows is replaced only here, and bindings are told
        /// when the instance changes.
        /// </summary>
        public NorrorelGridContext<LinkValue> LinkValuesGridContext
        {
            get { return _linkValuesGridContext; }
            private set
            {
                if (Equals(_linkValuesGridContext, value))
                {
                    return;
                }

                _linkValuesGridContext = value;
                OnPropertyChanged(() => LinkValuesGridContext);
            }
        }

        /// <summary>
        /// Menu items for the link values grid; a new collection instance triggers a notification,
        /// while changes inside the same collection do not pass through this setter.
        /// </summary>
        public NorrorelMenuItemCollection LinkValuesButtons
        {
            get { return _linkValuesButtons; }
            set
            {
                if (Equals(_linkValuesButtons, value))
                {
                    return;
                }

                _linkValuesButtons = value;
                OnPropertyChanged(() => LinkValuesButtons);
            }
        }

        /// <summary>
        /// The flag is not stored on this class but in SharedState.AddRecipeLinksPerProduct keyed
        /// by the selected product's DomainKey, so each product keeps its own choice across
        /// selection changes.
        /// </summary>
        public bool AddRecipeLinks
        {
            get
            {
                bool addRecipeLinks;
                // False when no product is selected, when the product has no dictionary entry, or
                // when its entry is false. Example: product with key K absent from the dictionary
                // → TryGetValue fails → false.
                return SelectedProduct != null && SharedState.AddRecipeLinksPerProduct.TryGetValue(SelectedProduct.DomainKey, out addRecipeLinks) && addRecipeLinks;
            }
            set
            {
                // Compares against the computed getter, so setting false on a product with no
                // entry is already equal and nothing is written or raised.
                if (AddRecipeLinks == value)
                {
                    return;
                }
                // With no selected product the value has nowhere to go and is dropped, but the
                // notification below still fires, so the binding re-reads the getter and falls
                // back to false.
                if (SelectedProduct != null)
                {
                    // The indexer adds the entry on first use and overwrites it afterwards, so a
                    // product gains a dictionary entry the first time its flag differs from the
                    // computed value.
                    SharedState.AddRecipeLinksPerProduct[SelectedProduct.DomainKey] = value;
                    // Called only after the dictionary holds the new value, so the handler reads
                    // the updated flag.
                    OnAddRecipeLinksChanged();
                }

                OnPropertyChanged(() => AddRecipeLinks);
            }
        }
        #endregion

        #region Tab Errors

        /// <summary>
        /// Error flag for the general tab; raises only its own notification.
        /// </summary>
        public bool HasGeneralErrors
        {
            get { return _hasGeneralErrors; }
            set
            {
                if (_hasGeneralErrors == value)
                {
                    return;
                }

                _hasGeneralErrors = value;
                OnPropertyChanged(() => HasGeneralErrors);
            }
        }

        /// <summary>
        /// HasParametersErrors is computed from this flag, so it is notified first and the tab's
        /// error marker updates together with the settings flag.
        /// </summary>
        public bool HasParametersSettingsErrors
        {
            get { return _hasParametersSettingsErrors; }
            set
            {
                if (_hasParametersSettingsErrors == value)
                {
                    return;
                }

                _hasParametersSettingsErrors = value;
                OnPropertyChanged(() => HasParametersErrors);
                OnPropertyChanged(() => HasParametersSettingsErrors);
            }
        }

        public bool HasParametersErrors
        {
            // Currently mirrors HasParametersSettingsErrors alone, which is why it has no backing
            // field and no setter.
            get { return HasParametersSettingsErrors; }
        }
        #endregion

        #region Buttons

        /// <summary>
        /// List of recipe price lists; a new list instance is announced, edits inside the same list
        /// are not.
        /// </summary>
        public IList<ListRecipePricelist> RecipePriceLists
        {
            get { return _recipePriceLists; }
            set
            {
                if (Equals(_recipePriceLists, value))
                {
                    return;
                }

                _recipePriceLists = value;
                OnPropertyChanged(() => RecipePriceLists);
            }
        }



        /// <summary>
        /// Button bar menu items for the page; replaced and announced as a whole collection.
        /// </summary>
        public NorrorelMenuItemCollection Buttons
        {
            get { return _buttons; }
            set
            {
                if (Equals(_buttons, value))
                {
                    return;
                }

                _buttons = value;
                OnPropertyChanged(() => Buttons);
            }
        }

        public NorrorelButtonBarStyle ButtonBarStyle
        {
            // Fixed value; the bar is always the large style.
            get { return NorrorelButtonBarStyle.Large; }
        }
        #endregion

        /// <summary>
        /// Extra information sub-view-model typed on Product; stored and announced on change.
        /// </summary>
        public FormulaExtraInformationViewModel<Product> ExtraInformationViewModel
        {
            get { return _extraInformationViewModel; }
            set
            {
                if (Equals(_extraInformationViewModel, value))
                {
                    return;
                }

                _extraInformationViewModel = value;
                OnPropertyChanged(() => ExtraInformationViewModel);
            }
        }

        /// <summary>
        /// Composition sub-view-model; public setter with the same skip-on-equal rule.
        /// </summary>
        public ProductCompositionViewModel ProductCompositionViewModel
        {
            get { return _productCompositionViewModel; }
            set
            {
                if (Equals(_productCompositionViewModel, value))
                {
                    return;
                }

                _productCompositionViewModel = value;
                OnPropertyChanged(() => ProductCompositionViewModel);
            }
        }

        /// <summary>
        /// Private setter; only this class replaces the input and result parameters sub-view-model.
        /// </summary>
        public InputResultParametersViewModel<Product> InputResultParametersViewModel
        {
            get { return _inputResultParametersViewModel; }
            private set
            {
                if (Equals(_inputResultParametersViewModel, value))
                {
                    return;
                }

                _inputResultParametersViewModel = value;
                OnPropertyChanged(() => InputResultParametersViewModel);
            }
        }

        #region Compendium Rules
        /// <summary>
        /// Access flag for the compendium rules area; equal values are ignored.
        /// </summary>
        public bool HasAccessCompendiumRules
        {
            get { return _hasAccessCompendiumRules; }
            set
            {
                if (_hasAccessCompendiumRules == value)
                {
                    return;
                }

                _hasAccessCompendiumRules = value;
                OnPropertyChanged(() => HasAccessCompendiumRules);
            }
        }

        public NorrorelTranslateToken CompendiumRulesToken
        {
            // Computed on every read from the domain type's plural token, so it never raises a
            // notification of its own.
            get { return BestmixDomainType.CompendiumRule.TranslateTokenPlural; }
        }

        /// <summary>
        /// Held through the non-generic grid context interface; private setter, so replaced only
        /// inside this class.
        /// </summary>
        public INorrorelGridContext CompendiumRulesContext
        {
            get { return _compendiumRulesContext; }
            private set
            {
                if (Equals(_compendiumRulesContext, value))
                {
                    return;
                }

                _compendiumRulesContext = value;
                OnPropertyChanged(() => CompendiumRulesContext);
            }
        }

        /// <summary>
        /// Starts as an empty collection from the field initializer, so it is non-null until a
        /// caller assigns null, which the setter accepts.
        /// </summary>
        public NorrorelObservableCollection<ProductMasterCompendiumRuleRow> ProductCompendiumRules
        {
            get { return _productCompendiumRules; }
            set
            {
                if (Equals(_productCompendiumRules, value))
                {
                    return;
                }

                _productCompendiumRules = value;
                OnPropertyChanged(() => ProductCompendiumRules);
            }
        }

        /// <summary>
        /// Filter over the compendium rule rows; private setter, announced when the instance
        /// changes.
        /// </summary>
        public NorrorelFilter<ProductMasterCompendiumRuleRow> ProductCompendiumRulesFilter
        {
            get { return _productCompendiumRulesFilter; }
            private set
            {
                if (Equals(_productCompendiumRulesFilter, value))
                {
                    return;
                }

                _productCompendiumRulesFilter = value;
                OnPropertyChanged(() => ProductCompendiumRulesFilter);
            }
        }
        #endregion

        #region Declaration
        /// <summary>
        /// Kept apart from HasSelectedProductDeclarationErrors; each of the two declaration flags
        /// raises only its own notification, so one can be true while the other is false.
        /// </summary>
        public bool HasDeclarationErrors
        {
            get { return _hasDeclarationErrors; }
            set
            {
                if (_hasDeclarationErrors == value)
                {
                    return;
                }

                _hasDeclarationErrors = value;
                OnPropertyChanged(() => HasDeclarationErrors);
            }
        }


        /// <summary>
        /// Same skip-on-equal pattern; does not affect HasDeclarationErrors.
        /// </summary>
        public bool HasSelectedProductDeclarationErrors
        {
            get { return _hasSelectedProductDeclarationErrors; }
            set
            {
                if (_hasSelectedProductDeclarationErrors == value)
                {
                    return;
                }

                _hasSelectedProductDeclarationErrors = value;
                OnPropertyChanged(() => HasSelectedProductDeclarationErrors);
            }
        }
        #endregion

        #region security

        /// <summary>
        /// Every permission property calls Permissions.HasFunctionPermission on each read with
        /// false as the second argument; nothing is cached, so a changed permission shows up on the
        /// next read.
        /// </summary>
        private bool HasFunctionManageResultParameterValues
        {
            get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterValues, false); }
        }

        /// <summary>
        /// Checked fresh on each access like the other permission properties.
        /// </summary>
        private bool HasFunctionManageResultParameterTargets
        {
            get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterTargets, false); }
        }

        /// <summary>
        /// Checked fresh on each access like the other permission properties.
        /// </summary>
        private bool HasFunctionManageResultParameterMinMax
        {
            get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ManageResultParameterMinMax, false); }
        }
        /// <summary>
        /// Permission checks for post processing actions follow the same uncached pattern.
        /// </summary>
        private bool HasFunctionPostProcessingCalculate
        {
            get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.PostProcessing_Calculate, false); }
        }

        /// <summary>
        /// Checked fresh on each access.
        /// </summary>
        private bool HasFunctionPostProcessingAdjustToBatch
        {
            get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.PostProcessing_AdjustToBatch, false); }
        }

        /// <summary>
        /// Checked fresh on each access.
        /// </summary>
        private bool HasFunctionPostProcessingRoundAgain
        {
            get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.PostProcessing_RoundAgain, false); }
        }
        #endregion

        #region Product Parameters

        /// <summary>
        /// Values line up with the SelectedProductParametersTab constants, 0 Input, 1 Result, 2
        /// Settings; the setter stores any int without a range check.
        /// </summary>
        public int SelectedProductParametersSelectedTabIndex
        {
            get { return _selectedProductParametersSelectedTabIndex; }
            set
            {
                if (_selectedProductParametersSelectedTabIndex == value)
                {
                    return;
                }

                _selectedProductParametersSelectedTabIndex = value;
                OnPropertyChanged(() => SelectedProductParametersSelectedTabIndex);
            }
        }
        #endregion Product Parameters

        #region Private Variables

        /// <summary>
        /// Backing field for SharedState; compared with the static Equals in its setter.
        /// </summary>
        private ISharedCreateLegacyProducts _sharedState;

        /// <summary>
        /// Named with its full namespace, so this field is fixed to the Bestmix.Domain.Helpers type
        /// whatever other WorkingDataSet types the using directives bring in.
        /// </summary>
        private Bestmix.Domain.Helpers.WorkingDataSet _wds;
        private ApplicationSettings _applicationSettings;
        private IValidator<Product> _validatorForSelectedProduct;

        private bool _alreadyTriedFinishingFastError;

        private WizardExPageDirection _pageDirection;

        private IControlUserSetting _gridLayoutWithProductsGridUserSetting;
        private IControlUserSetting _gridLayoutWithoutProductsGridUserSetting;

        // Tab grid
        private NorrorelGridContext<Product> _productsGridContext;
        private NorrorelFormContext<ProductsLegacyViewModel> _overviewContext;

        private NorrorelFormContext<Product> _generalProductFormContext;
        private Product _selectedProduct;
        // this masterTemplate is used for respecting the ValidFrom and ValidTill override settings
        private ProductMasterTemplate _productMasterTemplate;

        /// <summary>
        /// This property stores the original formula price list (only in Post processing of recipes)
        /// </summary>
        private ListRecipePricelist _postProcessingRecipePricelist;

        /// <summary>
        /// Indexes of the product detail tabs as used by SelectedProductSelectedTabIndex: General
        /// 0, Parameters 1, Composition 2, Declaration 3, Links 4.
        /// </summary>
        private const int SelectedProductTabGeneral = 0;
        private const int SelectedProductTabParameters = 1;
        private const int SelectedProductTabComposition = 2;
        private const int SelectedProductTabDeclaration = 3;
        private const int SelectedProductTabLinks = 4;


        //tabstate of the product detail view
        private bool _isGeneralTabVisible;
        private bool _isParametersTabVisible;
        private bool _isCompositionTabVisible;
        private bool _isDeclarationTabVisible;
        private bool _isLinksTabVisible;

        private int _selectedProductSelectedTabIndex;
        /// <summary>
        /// The three display flags start true, so the price list selector, product detail and
        /// products grid are all shown by default.
        /// </summary>
        private bool _showSelectPriceList = true;
        private bool _showProductDetail = true;
        private bool _showProductsGrid = true;
        /// <summary>
        /// Target-typed new builds the empty collection when the instance is created.
        /// </summary>
        private NorrorelObservableCollection<ProductMasterCompendiumRuleRow> _productCompendiumRules = new();

        // local variables for displaying errors
        // related to collected faults for each tab in the product detail tab control.
        //  - general product settings
        private bool _hasGeneralErrors;
        //  - result parameters
        private bool _hasParametersSettingsErrors;

        // state variable for controlling valid-from, valid-till and versionInfo mandatory state
        private bool _versionInfoMandatory;
        private bool _validFromMandatory;
        private bool _validTillMandatory;
        private bool _tagsMandatory;


        private InputResultParametersViewModel<Product> _inputResultParametersViewModel;
        private ProductParameterSettingsViewModel _productParameterSettingsViewModel;
        /// <summary>
        /// Readonly, so these two flags can only be set here or in a constructor and stay fixed for
        /// the life of the instance.
        /// </summary>
        private readonly bool _automaticRunEvaluationEquation;
        private readonly bool _automaticRunFinancialEquation;

        private NorrorelGridContext<LinkValue> _linkValuesGridContext;
        private NorrorelMenuItemCollection _linkValuesButtons;

        private CreateProductsLegacyWizardController _controller;

        private IList<ListRecipePricelist> _recipePriceLists;
        private NorrorelMenuItemCollection _buttons;

        private FormulaExtraInformationViewModel<Product> _extraInformationViewModel;
        private ProductCompositionViewModel _productCompositionViewModel;

        private bool _hasAccessCompendiumRules;
        private INorrorelGridContext _compendiumRulesContext;
        private NorrorelFilter<ProductMasterCompendiumRuleRow> _productCompendiumRulesFilter;

        //declaration
        private bool _hasDeclarationErrors;
        private bool _hasSelectedProductDeclarationErrors;


        #endregion

        #region product-parameter settings temp var


        /// <summary>
        /// Indexes of the nested parameter tabs as used by
        /// SelectedProductParametersSelectedTabIndex: Input 0, Result 1, Settings 2.
        /// </summary>
        private const int SelectedProductParametersTabInput = 0;
        private const int SelectedProductParametersTabResult = 1;
        private const int SelectedProductParametersTabSettings = 2;

        private FormulaClassifier _formulaClassifier;

        private int _selectedProductParametersSelectedTabIndex;
        /// <summary>
        /// Plain fields without change notification, so the view is not told when they change.
        /// </summary>
        private bool _isInitializing;
        private bool _productsInitialized;
        #endregion product-parameter settings temp var
    }
}
