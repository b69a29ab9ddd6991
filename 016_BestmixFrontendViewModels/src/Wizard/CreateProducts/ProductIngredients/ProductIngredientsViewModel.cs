/*
 * Lets the user choose, for each product in the wizard, whether it is saved as an existing, new or
 * customer-specific ingredient, and checks those choices before the wizard moves on. State is
 * shared with the other wizard pages through ICommonCreateProductIngredients. On first
 * initialization the page asks that shared state to generate default ingredients. It then builds
 * one create-or-update view model per product key and stores it in the shared dictionary. A
 * product grid, shown only when more than one product has an ingredient entry, picks which of
 * those view models fills the detail area. EvaluatePage walks every stored view model, collects
 * field and permission errors, and passes only once OnInitialized or OnBeforeTryFinishFast has
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.ProductIngredients;

public class ProductIngredientsViewModel : WizardExPageViewModelBase
{
    /// <summary>
    /// Shared with other pages and changed by this one: ProductsWithIngredients maps product domain
    /// keys to ingredients, whose values may be null, and ProductsWithIngredientToCreateOrUpdate
    /// holds the view models this page builds.
    /// </summary>
    private readonly ICommonCreateProductIngredients _sharedState;
    /// <summary>
    /// Makes default generation and view model creation run once across OnInitialized and
    /// OnBeforeTryFinishFast; while it is false, EvaluatePage returns false.
    /// </summary>
    private bool _productIngredientsInitialized;

    private bool showProductsGrid;
    /// <summary>
    /// Set on each initialization from the count of products with ingredient entries: three
    /// products give true, one product gives false.
    /// </summary>
    public bool ShowProductsGrid
    {
        get => showProductsGrid;
        set
        {
            if (showProductsGrid == value)
            {
                return;
            }

            showProductsGrid = value;
            OnPropertyChanged(nameof(ShowProductsGrid));
        }
    }

    IControlUserSetting layoutControlWithIngredientsGridUserSetting;
    /// <summary>
    /// Non-null only when the products grid is shown, so the single-product layout gets no stored
    /// layout setting.
    /// </summary>
    public IControlUserSetting LayoutControlWithIngredientsGridUserSetting
    {
        get => layoutControlWithIngredientsGridUserSetting;
        set
        {
            if (Equals(layoutControlWithIngredientsGridUserSetting, value))
            {
                return;
            }

            layoutControlWithIngredientsGridUserSetting = value;
            OnPropertyChanged(nameof(LayoutControlWithIngredientsGridUserSetting));
        }
    }

    private NorrorelGridContext<Product> productsGridContext;
    public NorrorelGridContext<Product> ProductsGridContext
    {
        get => productsGridContext;
        set
        {
            if (Equals(productsGridContext, value))
            {
                return;
            }

            productsGridContext = value;
            OnPropertyChanged(nameof(ProductsGridContext));
        }
    }

    private IEnumerable<Product> productsToIngredients;
    /// <summary>
    /// The products from the shared entity whose keys appear in ProductsWithIngredients; the grid
    /// reads this through its DynamicItems delegate.
    /// </summary>
    public IEnumerable<Product> ProductsToIngredients
    {
        get => productsToIngredients;
        set
        {
            if (Equals(productsToIngredients, value))
            {
                return;
            }

            productsToIngredients = value;
            OnPropertyChanged(nameof(ProductsToIngredients));
        }
    }

    private ProductIngredientsCreateOrUpdateViewModel selectedproductIngredientsCreateOrUpdateViewModel;
    public ProductIngredientsCreateOrUpdateViewModel SelectedProductIngredientsCreateOrUpdateViewModel
    {
        get => selectedproductIngredientsCreateOrUpdateViewModel;
        set
        {
            if (Equals(selectedproductIngredientsCreateOrUpdateViewModel, value))
            {
                return;
            }

            selectedproductIngredientsCreateOrUpdateViewModel = value;
            OnPropertyChanged(nameof(SelectedProductIngredientsCreateOrUpdateViewModel));
        }
    }

    private Product selectedProduct;
    /// <summary>
    /// Also raises a change for SelectedProductDetailHeader, because that header is computed from
    /// this property and has no setter of its own.
    /// </summary>
    public Product SelectedProduct
    {
        get => selectedProduct;
        set
        {
            if (Equals(selectedProduct, value))
            {
                return;
            }

            selectedProduct = value;
            OnPropertyChanged(nameof(SelectedProductDetailHeader));
            OnPropertyChanged(nameof(SelectedProduct));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Ingredients;
    /// <summary>
    /// Falls back to an empty token parameter when no product is selected.
    /// </summary>
    public NorrorelTranslateToken SelectedProductDetailHeader => BestmixToken
        .UiLabel_ProductTitle
        .WithParams(SelectedProduct?.DisplayToken ?? NorrorelTranslateToken.Empty);

    public ProductIngredientsViewModel(ICommonCreateProductIngredients sharedState)
    {
        _sharedState = sharedState;

        Header = BestmixToken.UiLabel_SaveAsIngredients;
    }

    /// <summary>
    /// Defaults must be generated before the view models are created, because
    /// CreateIngredientViewmodels reads ProductsWithIngredients. The grid flag, product list,
    /// layout setting and grid context are rebuilt on every call. Selection is prepared last
    /// because it reads both the product list and the view model dictionary.
    /// </summary>
    public override async Task OnInitialized()
    {
        if (!_productIngredientsInitialized)
        {
            await _sharedState.GenerateDefaultIngredients();
            await CreateIngredientViewmodels();
        }

        ShowProductsGrid = _sharedState.ProductsWithIngredients.Count > 1;
        // Keeps the order of Entity.Products and drops products that have no key in
        // ProductsWithIngredients.
        ProductsToIngredients = _sharedState.Entity.Products.Where(x =>
            _sharedState.ProductsWithIngredients.Keys.Contains(x.DomainKey));

        await base.OnInitialized();

        LayoutControlWithIngredientsGridUserSetting = ShowProductsGrid
            ? UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.CreateProducts, UserSettingKey.CP_ProductIngredients_LayoutControlWithMultiIngredientsGrid.Name))
            : null;

        CreateAndSetProductsGridContext();

        await PrepareGridAndSelection();

        _productIngredientsInitialized = true;
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
    }

    /// <summary>
    /// Replaces the shared dictionary on each call, so view models and edits from any earlier run
    /// are discarded.
    /// </summary>
    private async Task CreateIngredientViewmodels()
    {
        _sharedState.ProductsWithIngredientToCreateOrUpdate = new Dictionary<string, ProductIngredientsCreateOrUpdateViewModel>();

        foreach (var (productKey, ingredient) in _sharedState.ProductsWithIngredients)
        {
            var createOrUpdateViewModel = new ProductIngredientsCreateOrUpdateViewModel(productKey, _sharedState);
            _sharedState.ProductsWithIngredientToCreateOrUpdate.Add(productKey, createOrUpdateViewModel);

            // Id above zero means Existing; otherwise a CustomerId other than -1 means
            // CustomerSpecific; otherwise New. With Id 0 and CustomerId 5 the result is
            // CustomerSpecific, and with Id 0 and CustomerId -1 it is New. For a null ingredient
            // the lifted comparison with zero is false and null != -1 is true, so the result is
            // CustomerSpecific.
            var processType = ingredient?.Id > 0
                ? EProcessToIngredient.Existing
                : ingredient?.CustomerId != -1
                    ? EProcessToIngredient.CustomerSpecific
                    : EProcessToIngredient.New;

            // When the user lacks the create right for the chosen kind, the product falls back to
            // Existing instead of showing a page the user cannot save.
            if ((processType == EProcessToIngredient.CustomerSpecific && !createOrUpdateViewModel.HasAccessCreateCustomerSpecific) ||
                (processType == EProcessToIngredient.New && !createOrUpdateViewModel.HasAccessCreate))
            {
                await createOrUpdateViewModel.SetProductIngredientViewModel(EProcessToIngredient.Existing, false);
            }
            else
            {
                await createOrUpdateViewModel.SetProductIngredientViewModel(processType, false);
            }
        }
    }

    /// <summary>
    /// Builds a one-column, star-width grid with no header, filter row or grid lines, and an
    /// ingredient tooltip per row.
    /// </summary>
    private void CreateAndSetProductsGridContext()
    {
        var gridContext = new NorrorelGridContext<Product>();

        gridContext.AddFieldLabel(BestmixDomainType.Ingredient.TranslateTokenPlural, x => x.DisplayProductDetails)
            .WithWidthInStars(1)
            .WithDynamicTooltipBindingPath<Ingredient>(_ => _.DisplayValue);

        // Row clicks go through SelectedProductChanged, the same path used for the initial
        // selection.
        gridContext.SelectedItemChanged = SelectedProductChanged;
        gridContext.ShowAutoFilterRow = false;
        gridContext.ShowGridLines = false;
        gridContext.ShowColumnHeaders = false;

        ProductsGridContext = gridContext;
        // The delegate reads the property on each call, so a later reassignment of
        // ProductsToIngredients reaches the grid without a new context.
        ProductsGridContext.DynamicItems = () => ProductsToIngredients;
    }

    /// <summary>
    /// Selects the first listed product so the detail area is filled on entry; with no products,
    /// the current selection is left as it is.
    /// </summary>
    private Task PrepareGridAndSelection()
    {
        var initialSelectedProduct = ProductsToIngredients?.FirstOrDefault();

        if (initialSelectedProduct != null)
        {
            SelectedProductChanged(initialSelectedProduct);
        }

        return Task.CompletedTask;
    }

    private Task SelectedProductChanged(Product product)
    {
        // Reselecting the same product, or null over no selection, is ignored. A null product with
        // a current selection clears the selection and the detail view model.
        if (SelectedProduct?.DomainKey == product?.DomainKey)
        {
            return Task.CompletedTask;
        }

        SelectedProduct = product;
        // The indexer throws if the key is missing. Grid products are filtered by
        // ProductsWithIngredients keys, and the dictionary keys come from the same source when the
        // view models are built.
        SelectedProductIngredientsCreateOrUpdateViewModel = SelectedProduct == null
            ? null
            : _sharedState.ProductsWithIngredientToCreateOrUpdate[SelectedProduct.DomainKey];

        return Task.CompletedTask;
    }

    /// <summary>
    /// Finishing fast can skip OnInitialized, so this creates the view models that EvaluatePage
    /// needs. It always returns true and does no validation itself.
    /// </summary>
    public override async Task<bool> OnBeforeTryFinishFast()
    {
        if (!_productIngredientsInitialized)
        {
            await _sharedState.GenerateDefaultIngredients();
            await CreateIngredientViewmodels();
            _productIngredientsInitialized = true;
        }

        return true;
    }

    public override async Task<bool> EvaluatePage()
    {
        // Clearing first stops permission and combined errors from piling up across repeated
        // evaluations.
        Errors.Clear();

        // An uninitialized page fails without adding any error message.
        var canContinue = _productIngredientsInitialized;
        var errorsToDisplay = new List<NorrorelTranslateToken>();

        if (_productIngredientsInitialized)
        {
            // Either invalid selection or new deleted (since last visit)
            var hasAllIngredients = _sharedState.ProductsWithIngredients.Any(x => x.Value == null);
            // True when at least one product has a null ingredient entry, not when all have one.
            if (hasAllIngredients)
            {
                canContinue = false;
                errorsToDisplay.Add(BestmixToken.UILabel_FillInRequiredFields);
            }

            // Each product's view model is checked along one of two branches, chosen by its
            // current SaveAsIngredientType.
            foreach (var (_, viewmodel) in _sharedState.ProductsWithIngredientToCreateOrUpdate)
            {
                ProductIngredientsSettingsViewModel settingsViewModel;

                if (viewmodel.SaveAsIngredientType == EProcessToIngredient.Existing)
                {
                    var existingViewModel = viewmodel.ProductIngredientsUpdateViewModel;
                    settingsViewModel = existingViewModel.ProductIngredientsSettingsViewModel;

                    // The Contains check adds this message to Errors at most once, however many
                    // products hit it. This check does not change canContinue.
                    if (settingsViewModel.SaveAsIngredientHelper.SelectedPriceList?.HasUpdatePermission == false && !Errors.Contains(BestmixToken.UILabel_NoUpdateRightsOnIngredientPriceList))
                    {
                        Errors.Add(BestmixToken.UILabel_NoUpdateRightsOnIngredientPriceList);
                    }

                    // A missing ingredient choice marks the picker field as required and blocks
                    // continuing.
                    if (!existingViewModel.HasSelectedIngredient)
                    {
                        errorsToDisplay.Add(BestmixToken.UILabel_FillInRequiredFields);
                        canContinue = false;

                        var selectedIngredientFieldErrors = new NorrorelFieldErrors();
                        var fieldName = nameof(ProductIngredientsUpdateViewModel.SelectedIngredient);
                        selectedIngredientFieldErrors.AddError(existingViewModel, fieldName, NorrorelTranslateToken.RequiredValue);

                        existingViewModel.IngredientContext.ProcessFieldErrors(selectedIngredientFieldErrors, fieldName);

                        canContinue = false;
                    }
                    else
                    {
                        // Passing empty errors clears any required-field marker left on the picker
                        // by an earlier evaluation.
                        existingViewModel.IngredientContext.ProcessFieldErrors(new NorrorelFieldErrors(), null);

                        await existingViewModel.Validate();
                        // Remove empty error by ValidateParameters
                        existingViewModel.Entity.FieldErrors.RemoveError(nameof(Ingredient.ParameterValues));

                        if (existingViewModel.HasEntityErrors)
                        {
                            errorsToDisplay.AddRange(FieldErrorWizardHelper.GetSaveAsIngredientWizardErrorsToDisplay(existingViewModel.IngredientToUpdate));
                            canContinue = false;
                        }
                    }

                    // Settings are validated whether or not an ingredient was chosen, so both
                    // kinds of error can show at once.
                    settingsViewModel.Validate();

                    if (settingsViewModel.FieldErrors.Any())
                    {
                        errorsToDisplay.AddRange(FieldErrorWizardHelper.GetSaveAsIngredientWizardErrorsToDisplay(settingsViewModel));
                        canContinue = false;
                    }

                    // To show errors (this is the only way I found so far)
                    if (existingViewModel.IngredientToUpdate != null)
                    {
                        // Runs whenever an ingredient is chosen, even when other checks have
                        // already failed.
                        await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, existingViewModel.IngredientToUpdate);
                    }
                }
                else
                {
                    // New and customer-specific products use the same view model shape, so one
                    // branch handles both.
                    var newViewModel = viewmodel.SaveAsIngredientType == EProcessToIngredient.New
                        ? viewmodel.ProductIngredientsNewViewModel
                        : viewmodel.ProductIngredientsCustomerSpecificViewModel;

                    settingsViewModel = newViewModel.ProductIngredientsSettingsViewModel;

                    // Always check generic settings, even if not visible
                    var selectedSavePriceList = settingsViewModel.SaveAsIngredientHelper.SelectedPriceList;
                    var selectedPriceMode = settingsViewModel.SaveAsIngredientHelper.SelectedPriceModeName;
                    var savePrice = settingsViewModel.SaveAsIngredientHelper.SavePrice;

                    // The price-list right is checked only in the General price mode with
                    // SavePrice on.
                    if (selectedPriceMode == BestmixIngredientSaveAs.General.Name && savePrice && selectedSavePriceList?.HasUpdatePermission == false && !Errors.Contains(BestmixToken.UILabel_NoUpdateRightsOnIngredientPriceList))
                    {
                        Errors.Add(BestmixToken.UILabel_NoUpdateRightsOnIngredientPriceList);
                    }

                    if (!newViewModel.HasSelectedIngredientTemplate)
                    {
                        errorsToDisplay.Add(BestmixToken.UILabel_FillInRequiredFields);
                        canContinue = false;

                        var selectedTemplateFieldErrors = new NorrorelFieldErrors();
                        // Builds a dotted path, "IngredientToCreate.IngredientTemplate", so the
                        // error attaches to the nested template field.
                        var fieldName = $"{nameof(ProductIngredientsCreateViewModel.IngredientToCreate)}.{nameof(ProductIngredientsCreateViewModel.IngredientTemplate)}";
                        selectedTemplateFieldErrors.AddError(newViewModel, fieldName, NorrorelTranslateToken.RequiredValue);

                        newViewModel.IngredientTemplateContext.ProcessFieldErrors(selectedTemplateFieldErrors, fieldName);

                        canContinue = false;
                    }
                    else
                    {
                        // Empty errors clear a required-field marker left on the template picker
                        // by an earlier evaluation.
                        newViewModel.IngredientTemplateContext.ProcessFieldErrors(new NorrorelFieldErrors(), null);

                        // IngredientToCreate contains template, other business parameters and errors (if invalid)
                        await newViewModel.Validate();

                        if (newViewModel.HasEntityErrors)
                        {
                            errorsToDisplay.AddRange(FieldErrorWizardHelper.GetSaveAsIngredientWizardErrorsToDisplay(newViewModel.IngredientToCreate));
                            canContinue = false;
                        }
                    }

                    // Runs whether or not a template was chosen, matching the Existing branch.
                    settingsViewModel.Validate();

                    if (settingsViewModel.FieldErrors.Any())
                    {
                        errorsToDisplay.AddRange(FieldErrorWizardHelper.GetSaveAsIngredientWizardErrorsToDisplay(settingsViewModel));
                        canContinue = false;
                    }

                    // To show errors (this is the only way I found so far)
                    if (canContinue && newViewModel.IsParametersVisible)
                    {
                        // Unlike the Existing branch, this store runs only when every check so far
                        // has passed and the parameters are visible.
                        await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, newViewModel.IngredientToCreate);
                    }
                }
            }

            // Combine all errors - since we already did a store (UpdateWorkingCopy) having FieldErrors at step level is no longer used
            if (!canContinue && errorsToDisplay.Count > 0)
            {
                // Every collected token, including repeats, is merged into one entry; for example,
                // two products without a selection add the fill-in-required token twice before
                // merging.
                Errors.Add(FieldErrorWizardHelper.CombineSaveAsIngredientWizardErrors(errorsToDisplay));
            }
        }

        // True only when initialized and no check set it to false; permission messages alone never
        // make it false.
        return canContinue;
    }
}
