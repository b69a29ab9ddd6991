/*
 * Holds the state and bindable properties of a wizard page that lists the products being created
 * and shows the selected product in tabs: general, parameters, composition, declaration and links.
 * The constructor builds its own working data set, application settings and formula classifier
 * from the client context, and reads two equation options from user settings once. Most properties
 * store a backing field through SetProperty, which raises a change notification. The selected
 * product drives derived values such as the detail header and the per-product recipe-link flag.
 * That flag is kept in the injected shared state object rather than on this page, and is keyed by
 * the product's domain key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers.BatchProcessing;
using Bestmix.Business.Helpers.Exess;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Products;
using AutoMapper;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts
{
    public partial class ProductsViewModel : WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
    {
        #region backing fields

        private bool _isInitializing;
        private readonly WorkingDataSet _wds;
        private readonly ApplicationSettings _applicationSettings;
        private List<ComplianceFramework> _activeComplianceFrameworks;
        private List<CompendiumRule> _compendiumRulesWithConditions;
        private Dictionary<int, ProductMaster> _productMasterById;
        private Dictionary<int, ProductMasterTemplate> _productMasterTemplateById;
        private bool _productsInitialized;
        private NorrorelFormContext<Product> _generalProductFormContext;
        private NorrorelFormContext<ProductsViewModel> _overviewContext;
        private readonly FormulaClassifier _formulaClassifier;
        private Product _selectedProduct;
        private ProductMasterTemplate _productMasterTemplate;
        private ListRecipePricelist _postProcessingRecipePricelist;
        private BatchPostProcessingIngredientPricelistData _ingredientPricelistData;
        /// <summary>
        /// These working sets start empty, not null, so code can add to them or enumerate them
        /// without a null check.
        /// </summary>
        private HashSet<int> _recipeIdsToClassify = new();
        private HashSet<int> _productIdsForComplianceCheck = new();
        private List<DomainKeyWithClassifyErrors> _ghsErrors = new();
        /// <summary>
        /// Maps each product-version key to a set of integer ids; a HashSet keeps each id at most
        /// once per key.
        /// </summary>
        private Dictionary<FormulaProductVersionsKey, HashSet<int>> _productVersions = new();
        private int _selectedProductSelectedTabIndex;
        /// <summary>
        /// Positions of the selected product's detail tabs, from General at 0 to Links at 4.
        /// </summary>
        private const int SelectedProductTabGeneral = 0;
        private const int SelectedProductTabParameters = 1;
        private const int SelectedProductTabComposition = 2;
        private const int SelectedProductTabDeclaration = 3;
        private const int SelectedProductTabLinks = 4;
        private bool _isGeneralTabVisible;
        private bool _isParametersTabVisible;
        private bool _isCompositionTabVisible;
        private bool _isDeclarationTabVisible;
        private bool _isLinksTabVisible;
        private bool _versionInfoMandatory;
        private bool _validFromMandatory;
        private bool _validTillMandatory;
        private bool _tagsMandatory;
        /// <summary>
        /// The price-list selector is shown by default until something sets this to false.
        /// </summary>
        private bool _showSelectPriceList = true;
        /// <summary>
        /// Keyed by typed id; the value is a nullable double, so a stored null is distinct from a
        /// key that has no entry.
        /// </summary>
        private Dictionary<NorrorelTypedId, double?> _originalVisualBatchWeightByTypedId = new Dictionary<NorrorelTypedId, double?>();
        /// <summary>
        /// Both the product detail and the products grid start visible.
        /// </summary>
        private bool _showProductDetail = true;
        private bool _showProductsGrid = true;
        private InputResultParametersViewModel<Product> _inputResultParametersViewModel;
        private ProductParameterSettingsViewModel _productParameterSettingsViewModel;
        private NorrorelGridContext<LinkValue> _linkValuesGridContext;
        private NorrorelMenuItemCollection _linkValuesButtons;
        private bool _hasGeneralErrors;
        private bool _hasParametersSettingsErrors;
        private IList<ListRecipePricelist> _recipePriceLists;
        private CreateProductsWizardController _controller;
        private NorrorelMenuItemCollection _buttons;
        private FormulaExtraInformationViewModel<Product> _extraInformationViewModel;
        private ProductCompositionViewModel _productCompositionViewModel;
        private bool _hasAccessCompendiumRules;
        private INorrorelGridContext _compendiumRulesContext;
        private NorrorelObservableCollection<ProductMasterCompendiumRuleRow> _productCompendiumRuleRows = new();
        private NorrorelFilter<ProductMasterCompendiumRuleRow> _productCompendiumRulesFilter;
        private bool _hasDeclarationErrors;
        private bool _hasSelectedProductDeclarationErrors;
        private int _selectedProductParametersSelectedTabIndex;
        /// <summary>
        /// Positions of the sub-tabs inside the Parameters tab: Input 0, Result 1, Settings 2.
        /// </summary>
        private const int SelectedProductParametersTabInput = 0;
        private const int SelectedProductParametersTabResult = 1;
        private const int SelectedProductParametersTabSettings = 2;
        /// <summary>
        /// Both are readonly and set only in the constructor, so changing the matching user setting
        /// later does not affect a page instance that already exists.
        /// </summary>
        private readonly bool _automaticRunEvaluationEquation;
        private readonly bool _automaticRunFinancialEquation;
        private IValidator<Product> _validatorForSelectedProduct;

        private bool _alreadyTriedFinishingFastError;
        private WizardExPageDirection _pageDirection;
        private IControlUserSetting _gridLayoutWithProductsGridUserSetting;
        private IControlUserSetting _gridLayoutWithoutProductsGridUserSetting;
        private NorrorelGridContext<Product> _productsGridContext;
        /// <summary>
        /// Holds the view mode as the enum's string name and starts in single view.
        /// </summary>
        private string _viewType = EProductsView.SingleView.ToString();

        #endregion

        /// <summary>
        /// Builds the page's helpers and reads the user options that decide whether equations run
        /// automatically.
        /// </summary>
        public ProductsViewModel(ISharedCreateProducts sharedState)
        {
            // ClientContext comes from the base class, so it is already usable here, before the
            // rest of the constructor runs.
            _wds = new WorkingDataSet(ClientContext);
            _applicationSettings = new ApplicationSettings(ClientContext);
            // A null shared state throws ArgumentNullException, which carries no parameter name.
            // This check runs after the working data set and settings have already been created.
            SharedState = sharedState ?? throw new ArgumentNullException();
            FieldErrors = new NorrorelFieldErrors();
            Header = BestmixToken.Product_Overview;
            // The classifier is given this page, which implements
            // IFormulaCompositionViewModelConductor<Product>, together with the client context.
            _formulaClassifier = new FormulaClassifier(this, ClientContext);
            // The stored value is JSON read as a nullable bool. When it comes back null, for
            // example when the key was never saved, automatic evaluation defaults to on. The next
            // line applies the same rule to the financial equation.
            _automaticRunEvaluationEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name).FromJson<bool?>() ?? true;
            _automaticRunFinancialEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name).FromJson<bool?>() ?? true;
            // The page starts on the assumption that it was entered moving forward.
            _pageDirection = WizardExPageDirection.Forward;
        }

        public ISharedCreateProducts SharedState { get; }

        public NorrorelFieldErrors FieldErrors { get; }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_Products;

        #region UserSettings

        /// <summary>
        /// The two keys let the grid layout be saved separately for when the products grid is shown
        /// and when it is hidden.
        /// </summary>
        public NorrorelUserSettingKey GridLayoutWithProductsGridUserSettingKey => UserSettingKey.CP_ProductsStep_GridLayoutWithProductsGrid;
        public NorrorelUserSettingKey GridLayoutWithoutProductsGridUserSettingKey => UserSettingKey.CP_ProductsStep_GridLayoutWithoutProductsGrid;
        public IControlUserSetting GridLayoutWithProductsGridUserSetting { get => _gridLayoutWithProductsGridUserSetting; set => SetProperty(ref _gridLayoutWithProductsGridUserSetting, value); }
        public IControlUserSetting GridLayoutWithoutProductsGridUserSetting { get => _gridLayoutWithoutProductsGridUserSetting; set => SetProperty(ref _gridLayoutWithoutProductsGridUserSetting, value); }

        #endregion

        #region DataBinding

        public NorrorelGridContext<Product> ProductsGridContext { get => _productsGridContext; set => SetProperty(ref _productsGridContext, value); }

        public NorrorelFormContext<ProductsViewModel> OverviewContext { get => _overviewContext; set => SetProperty(ref _overviewContext, value); }

        public bool ShowSelectPriceList { get => _showSelectPriceList; set => SetProperty(ref _showSelectPriceList, value); }

        /// <summary>
        /// This is read live from application settings; it has no backing field and raises no
        /// change notification of its own.
        /// </summary>
        public bool ShowTags => _applicationSettings.UseProductTags;

        public NorrorelFormContext<Product> GeneralProductFormContext { get => _generalProductFormContext; set => SetProperty(ref _generalProductFormContext, value); }

        public Product SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                // SetProperty returns true only when the value actually changed. The dependent
                // header and AddRecipeLinks are re-announced only in that case, because both are
                // computed from SelectedProduct.
                if (SetProperty(ref _selectedProduct, value))
                {
                    OnPropertyChanged(nameof(SelectedProductDetailHeader));
                    OnPropertyChanged(nameof(AddRecipeLinks));
                }
            }
        }

        /// <summary>
        /// When no product is selected, the title is formatted with an empty token instead of
        /// failing on null.
        /// </summary>
        public NorrorelTranslateToken SelectedProductDetailHeader => BestmixToken.UiLabel_ProductTitle.WithParams(SelectedProduct?.DisplayToken ?? NorrorelTranslateToken.Empty);

        public ProductMasterTemplate ProductMasterTemplate { get => _productMasterTemplate; private set => SetProperty(ref _productMasterTemplate, value); }

        public ListRecipePricelist PostProcessingRecipePricelist { get => _postProcessingRecipePricelist; set => SetProperty(ref _postProcessingRecipePricelist, value); }

        public int SelectedProductSelectedTabIndex { get => _selectedProductSelectedTabIndex; set => SetProperty(ref _selectedProductSelectedTabIndex, value); }

        public bool IsGeneralTabVisible { get => _isGeneralTabVisible; set => SetProperty(ref _isGeneralTabVisible, value); }

        public bool IsParametersTabVisible { get => _isParametersTabVisible; set => SetProperty(ref _isParametersTabVisible, value); }

        public bool IsCompositionTabVisible { get => _isCompositionTabVisible; set => SetProperty(ref _isCompositionTabVisible, value); }

        public bool IsDeclarationTabVisible { get => _isDeclarationTabVisible; set => SetProperty(ref _isDeclarationTabVisible, value); }

        public bool IsLinksTabVisible { get => _isLinksTabVisible; set => SetProperty(ref _isLinksTabVisible, value); }

        private bool VersionInfoMandatory { get => _versionInfoMandatory; set => SetProperty(ref _versionInfoMandatory, value); }

        private bool ValidFromMandatory { get => _validFromMandatory; set => SetProperty(ref _validFromMandatory, value); }

        private bool ValidTillMandatory { get => _validTillMandatory; set => SetProperty(ref _validTillMandatory, value); }

        private bool TagsMandatory { get => _tagsMandatory; set => SetProperty(ref _tagsMandatory, value); }

        public bool ShowProductDetail { get => _showProductDetail; set => SetProperty(ref _showProductDetail, value); }

        public bool ShowProductsGrid { get => _showProductsGrid; set => SetProperty(ref _showProductsGrid, value); }

        public InputResultParametersViewModel<Product> InputResultParametersViewModel { get => _inputResultParametersViewModel; private set => SetProperty(ref _inputResultParametersViewModel, value); }

        public ProductParameterSettingsViewModel ProductParameterSettingsViewModel { get => _productParameterSettingsViewModel; private set => SetProperty(ref _productParameterSettingsViewModel, value); }

        public NorrorelGridContext<LinkValue> LinkValuesGridContext { get => _linkValuesGridContext; private set => SetProperty(ref _linkValuesGridContext, value); }

        public NorrorelMenuItemCollection LinkValuesButtons { get => _linkValuesButtons; set => SetProperty(ref _linkValuesButtons, value); }

        /// <summary>
        /// A per-product flag stored in SharedState.AddRecipeLinksPerProduct, keyed by the selected
        /// product's domain key.
        /// </summary>
        public bool AddRecipeLinks
        {
            // Returns false when no product is selected or when the dictionary has no entry for
            // it. TryGetValue avoids a missing-key exception, so a product that was never toggled
            // reads as false.
            get => SelectedProduct != null && SharedState.AddRecipeLinksPerProduct.TryGetValue(SelectedProduct.DomainKey, out bool val) && val;
            set
            {
                // Setting the value it already has does nothing: no dictionary write, no change
                // hook and no notification.
                if (AddRecipeLinks == value)
                {
                    return;
                }

                // With no selected product the value is not stored, yet the notification below
                // still fires. The binding then re-reads false, so a checkbox toggled with nothing
                // selected snaps back.
                if (SelectedProduct != null)
                {
                    SharedState.AddRecipeLinksPerProduct[SelectedProduct.DomainKey] = value;
                    // The change hook runs only after the new value is in the dictionary, so it
                    // sees the updated flag.
                    OnAddRecipeLinksChanged();
                }
                // The notification is raised explicitly because this property has no backing field
                // for SetProperty to compare.
                OnPropertyChanged(nameof(AddRecipeLinks));
            }
        }

        public bool HasGeneralErrors
        {
            get => _hasGeneralErrors;
            set => SetProperty(ref _hasGeneralErrors, value);
        }

        public bool HasParametersSettingsErrors
        {
            get => _hasParametersSettingsErrors;
            set
            {
                // HasParametersErrors is computed from this flag, so it is re-announced whenever
                // this flag changes.
                if (SetProperty(ref _hasParametersSettingsErrors, value))
                {
                    OnPropertyChanged(nameof(HasParametersErrors));
                }
            }
        }

        /// <summary>
        /// Right now the Parameters tab error state consists only of the settings errors.
        /// </summary>
        public bool HasParametersErrors => HasParametersSettingsErrors;

        public IList<ListRecipePricelist> RecipePriceLists { get => _recipePriceLists; set => SetProperty(ref _recipePriceLists, value); }

        public NorrorelMenuItemCollection Buttons { get => _buttons; set => SetProperty(ref _buttons, value); }

        /// <summary>
        /// A fixed style, so the button bar always renders large on this page.
        /// </summary>
        public NorrorelButtonBarStyle ButtonBarStyle => NorrorelButtonBarStyle.Large;

        public FormulaExtraInformationViewModel<Product> ExtraInformationViewModel { get => _extraInformationViewModel; set => SetProperty(ref _extraInformationViewModel, value); }

        public ProductCompositionViewModel ProductCompositionViewModel { get => _productCompositionViewModel; set => SetProperty(ref _productCompositionViewModel, value); }

        public bool HasAccessCompendiumRules { get => _hasAccessCompendiumRules; set => SetProperty(ref _hasAccessCompendiumRules, value); }

        /// <summary>
        /// The label is the plural translate token of the compendium rule domain type.
        /// </summary>
        public NorrorelTranslateToken CompendiumRulesToken => BestmixDomainType.CompendiumRule.TranslateTokenPlural;

        /// <summary>
        /// Exposed through the grid-context interface rather than a typed context; only this class
        /// can replace it.
        /// </summary>
        public INorrorelGridContext CompendiumRulesContext { get => _compendiumRulesContext; private set => SetProperty(ref _compendiumRulesContext, value); }

        /// <summary>
        /// Starts as an empty collection, so bindings never see null before any rows are loaded.
        /// </summary>
        public NorrorelObservableCollection<ProductMasterCompendiumRuleRow> ProductCompendiumRuleRows { get => _productCompendiumRuleRows; set => SetProperty(ref _productCompendiumRuleRows, value); }

        public NorrorelFilter<ProductMasterCompendiumRuleRow> ProductCompendiumRulesFilter { get => _productCompendiumRulesFilter; private set => SetProperty(ref _productCompendiumRulesFilter, value); }

        public bool HasDeclarationErrors { get => _hasDeclarationErrors; set => SetProperty(ref _hasDeclarationErrors, value); }

        /// <summary>
        /// Error state for the selected product's declaration only; HasDeclarationErrors above is a
        /// separate flag with its own backing field.
        /// </summary>
        public bool HasSelectedProductDeclarationErrors
        {
            get => _hasSelectedProductDeclarationErrors;
            set => SetProperty(ref _hasSelectedProductDeclarationErrors, value);
        }

        /// <summary>
        /// Holds one of the parameter sub-tab positions, Input 0, Result 1 or Settings 2.
        /// </summary>
        public int SelectedProductParametersSelectedTabIndex { get => _selectedProductParametersSelectedTabIndex; set => SetProperty(ref _selectedProductParametersSelectedTabIndex, value); }

        #endregion
    }
}
