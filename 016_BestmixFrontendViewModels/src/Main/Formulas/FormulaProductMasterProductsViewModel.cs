/*
 * Shows the products linked to a product master in a grid and opens a chosen product for editing,
 * either in a dialog or in a tab. The constructor stores the parent, the mode and the grid
 * settings key, and reads the price permission and the price decimals. OnInitialized then builds
 * the grid, whose rows come from LinkedProducts through a delegate. GetAndSetLinkedProducts fills
 * that list from an API function, keeping only readable products and, optionally, one recipe, and
 * computes each row's displayed price. Product notifications for a listed product reload the list
 * with the last recipe filter.
 */
using Bestmix.Business.Calculation;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.ProductMasters;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Tracking;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    /// <summary>
    /// Implements ICanEditEntity through EditEntity, which both the grid's edit actions and outside
    /// callers use.
    /// </summary>
    public class FormulaProductMasterProductsViewModel<TFormula> : FormulaEditViewModelPartBase<TFormula>, ICanEditEntity
where TFormula : Formula
    {
        #region Properties

        public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Product.TranslateTokenPlural;

        private NorrorelGridContext<ListProduct> productsGridContext;
        public NorrorelGridContext<ListProduct> ProductsGridContext
        {
            get { return productsGridContext; }
            set
            {
                // The setter skips the change notification when the new value equals the stored
                // one, so assigning the same value again raises no PropertyChanged.
                if (Equals(productsGridContext, value)) return;
                productsGridContext = value;
                OnPropertyChanged(() => ProductsGridContext);
            }
        }

        /// <summary>
        /// The whole list is replaced on each load; the grid reads it through the DynamicItems
        /// delegate rather than holding a copy.
        /// </summary>
        private List<ListProduct> linkedProducts;
        public List<ListProduct> LinkedProducts
        {
            get { return linkedProducts; }
            set
            {
                if (Equals(linkedProducts, value)) return;
                linkedProducts = value;
                OnPropertyChanged(() => LinkedProducts);
            }
        }
        
        /// <summary>
        /// The context menu's edit button casts this to IHasAccessProperties, so the parent must
        /// implement that interface.
        /// </summary>
        private INorrorelViewModel parentViewModel;
        public INorrorelViewModel _parentViewModel
        {
            get { return parentViewModel; }
            set
            {
                if (Equals(parentViewModel, value)) return;
                parentViewModel = value;
                OnPropertyChanged(() => _parentViewModel);
            }
        }

        /// <summary>
        /// Passed on to the dialog factory when a product is edited in a dialog.
        /// </summary>
        private bool parentIsViewMode;
        public bool _parentIsViewMode
        {
            get { return parentIsViewMode; }
            set
            {
                if (parentIsViewMode == value) return;
                parentIsViewMode = value;
                OnPropertyChanged(() => _parentIsViewMode);
            }
        }

        /// <summary>
        /// Chooses the EditEntity branch: false opens a dialog, true opens or reuses a tab.
        /// </summary>
        private bool editOpenInNewTab;
        public bool _editOpenInNewTab
        {
            get { return editOpenInNewTab; }
            set
            {
                if (editOpenInNewTab == value) return;
                editOpenInNewTab = value;
                OnPropertyChanged(() => _editOpenInNewTab);
            }
        }

        /// <summary>
        /// True only when prices are shown and the user has the show-prices function permission; it
        /// decides whether the grid gets a price column.
        /// </summary>
        private bool hasFunctionShowPrices;

        public bool _hasFunctionShowPrices
        {
            get { return hasFunctionShowPrices; }
            set
            {
                if (hasFunctionShowPrices == value) return;
                hasFunctionShowPrices = value;
                OnPropertyChanged(() => _hasFunctionShowPrices);
            }
        }

        /// <summary>
        /// Number of decimals used by the price column.
        /// </summary>
        private int priceValuesDecimals;
        public int _priceValuesDecimals
        {
            get { return priceValuesDecimals; }
            set
            {
                if (priceValuesDecimals == value) return;
                priceValuesDecimals = value;
                OnPropertyChanged(() => _priceValuesDecimals);
            }
        }
        
        /// <summary>
        /// Supplies the currency and price weight unit for the price column header and for the unit
        /// factor applied to prices.
        /// </summary>
        private WorkingDataSet wds;
        public WorkingDataSet _wds
        {
            get { return wds; }
            set
            {
                if (Equals(wds, value)) return;
                wds = value;
                OnPropertyChanged(() => _wds);
            }
        }

        private NorrorelUserSettingKey gridUserSettingsKey;
        public NorrorelUserSettingKey _gridUserSettingsKey
        {
            get { return gridUserSettingsKey; }
            set
            {
                if (Equals(gridUserSettingsKey, value)) return;
                gridUserSettingsKey = value;
                OnPropertyChanged(() => _gridUserSettingsKey);
            }
        }

        #endregion

        public FormulaProductMasterProductsViewModel(INorrorelViewModel parentViewModel, ITabManager tabManager, NorrorelUserSettingKey gridUserSettingKey, bool isViewMode, bool editOpenInNewTab = false)
        {
            _parentViewModel = parentViewModel;
            _parentIsViewMode = isViewMode;
            TabManager = tabManager;
            _editOpenInNewTab = editOpenInNewTab;

            _gridUserSettingsKey = gridUserSettingKey;

            _wds = new WorkingDataSet(ClientContext);
            // The price flag is set here so that it is known before OnInitialized builds the grid
            // columns.
            _hasFunctionShowPrices = ShowPrices && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices);

            // A missing setting yields null through ?. and falls back to 2 decimals; a stored JSON
            // value of 4 gives 4.
            _priceValuesDecimals = UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
        }
        
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The grid is built after the base initialization, using the settings the constructor
            // stored.
            CreateProductsGridContext();
        }

        private void CreateProductsGridContext()
        {
            var ctx = new NorrorelGridContext<ListProduct>();
            var appSettings = new ApplicationSettings(ClientContext);
            // Column layout and other grid settings are loaded or created under the key given to
            // the constructor.
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_gridUserSettingsKey);

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DescriptionText);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Version, x => x.Version);
            ctx.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.AnimalType.DescriptionOrNoDescription);
            // The status column exists only when statuses are in use, and starts hidden.
            if (appSettings.UseStatuses)
            {
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
            }
            ctx.AddFieldDate(NorrorelTranslateToken.Field_CreatedOn, x => x.CreatedOnLocalTime, false);
            ctx.AddFieldCheckBox(BestmixToken.Field_Active, x => x.ActiveVersion);
            ctx.AddFieldLabel(BestmixToken.Navigation_CommunicationStatus, x => x.CommunicationStatus.DisplayValue);

            if(_hasFunctionShowPrices)
            {
                // The header combines currency and weight unit as "currency / unit"; if there is
                // no price weight unit, ?. gives null, which interpolates as empty text. The
                // values come from VisualTotalPriceOnProduct, which GetAndSetLinkedProducts
                // computes.
                ctx.AddFieldNumeric(BestmixToken.Field_HistoricalPricePerWeightUnit.WithParams($"{_wds.Currency.DescriptionOrNoDescription} / {_wds.PriceWeightUnit?.DescriptionOrNoDescription}"), x => x.VisualTotalPriceOnProduct, false, numberOfDecimals: _priceValuesDecimals);
            }
            ctx.AddFieldDate(BestmixToken.Field_ValidFrom, x => x.ValidFromLocal);
            ctx.AddFieldDate(BestmixToken.Field_ValidTill, x => x.ValidTillLocal);

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, x => x.VersionInformationText);
            ctx.AddFieldLabel(BestmixToken.Navigation_ApprovalStatus, x => x.ApprovalStatus.DisplayValue);

            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ArticleCode, x => x.ArticleCode);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, x => x.ArticleDescription);

            ctx.ContextMenuItems = new NorrorelMenuItemCollection();
            // The Edit entry opens the selected row on Enter and is available only while the
            // parent reports read access.
            ctx.ContextMenuItems.Add(new NorrorelMenuButton(
                BestmixToken.Button_Edit_WithParams.WithParamsToLower(BestmixDomainType.Product.TranslateToken.TokenDefaultValue.ToLower()), NorrorelImage.Edit,
                CommandBuilder.CreateAsync(async () => { await EditLinkedProduct(ctx.SelectedItem); }, key: Key.Enter),
                () => ((IHasAccessProperties)_parentViewModel).HasAccessRead)
            {
                AutomationTokenParams = new List<NorrorelTranslateToken> { BestmixDomainType.Product.TranslateToken }
            });
            // Double-click goes through the same EditLinkedProduct path, so the blocked-recipe
            // check applies to it too.
            ctx.RowDoubleClicked = EditLinkedProduct;

            // A delegate is used so that the grid always reads the current LinkedProducts after
            // each reload.
            ctx.DynamicItems = () => LinkedProducts;

            // The grid's empty-state actions are enabled only when the user may create products.
            var shouldBeEnabled = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Product, EntityPermission.Create);
            ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(shouldBeEnabled));

            this.ProductsGridContext = ctx;
        }

        /// <summary>
        /// Holds the recipe filter of the last load so that reloads triggered by notifications keep
        /// it.
        /// </summary>
        private int? loadedRecipeId;

        /// <summary>
        /// Loads the products of the given master, keeps only those the user can read, optionally
        /// only those of one recipe, sorts them newest version first and converts their prices for
        /// display.
        /// </summary>
        public async Task GetAndSetLinkedProducts(int productMasterId, int? recipeId = null)
        {
            // The filter is stored first, so a notification arriving during the await already
            // reloads with it.
            loadedRecipeId = recipeId;
            var result = await ExecuteFunction(ApiFunction.GetProductsLinkedToMaster, new Product(), new FunctionArgument().WithInt(productMasterId));

            var listProducts = result.Result.Json.FromJson<List<ListProduct>>();

            // With no recipeId every readable product is kept; otherwise only those whose
            // Recipe.Id matches. Versions 1, 3 and 2 end up ordered 3, 2, 1.
            LinkedProducts = listProducts.Where(x => x.HasReadPermission && (recipeId.HasValue ? x.Recipe.Id == recipeId : true)).OrderByDescending(x => x.Version).ToList();
            
            var priceWeightUnitFactor = await GetPriceWeightUnitFactor();

            foreach (var product in LinkedProducts)
            {
                // The factor is nullable, so when it is null the displayed price is null too; a
                // factor of 1000 turns a price of 0.5 into 500.
                product.VisualTotalPriceOnProduct = product.TotalPriceOnProduct * priceWeightUnitFactor;
            }
        }

        private async Task EditLinkedProduct(ListProduct product)
        {
            // Nothing happens when no row is selected, for example when Enter is pressed on an
            // empty grid.
            if(product == null) { return; }

            // Products with a blocked recipe open only for users with the ignore-blocked-recipe
            // permission; others get an information message.
            if (product.BlockedRecipe && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CannotOpenBlockedProduct, BestmixToken.MsgBox_BlockedProductTitle, MsgBoxButton.OK, MsgBoxImage.Information, false, false, MsgBoxResult.OK);
                return;
            }

            await EditEntity(product);
        }

        /// <summary>
        /// Expects a ListProduct with a TemplateId, because the product master template is loaded
        /// from the cache by that id in both branches.
        /// </summary>
        public async Task EditEntity(IListObject listObject, string entityPassword = null)
        {
            if (!this._editOpenInNewTab)
            {
                var masterTemplate = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<ProductMasterTemplate>(((ListProduct)listObject).TemplateId.Value);

                var productEditViewModelFactory = new FormulaEditViewModelFactory();

                var formulaVm = productEditViewModelFactory.CreateEditLinkedProductDialogViewModel(masterTemplate, productId: listObject.Id, _parentIsViewMode, TabManager);

                await DialogProvider.ShowWindow(formulaVm, true, this);
            }
            else
            {
                var id = listObject.Id;

                var type = BestmixDomainType.Product.DomainObjectType;

                // An id of 0 skips the lookup of an existing edit tab.
                IEditViewModel vm = id != 0
                    ? (IEditViewModel)this.TabManager.GetEditTab(type, id)
                    : null;

                if (vm != null)
                {
                    await this.TabManager.OpenTab(vm);
                    return;
                }

                // When no docked tab exists, a popped-out tab for the same product is activated
                // instead of opening another one.
                vm = this.TabManager.GetPoppedOutTab(type, id) as IEditViewModel;

                if (vm != null)
                {
                    await this.TabManager.ActivatePoppedOutTab(vm);
                    return;
                }

                var masterTemplate = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<ProductMasterTemplate>(((ListProduct)listObject).TemplateId.Value);

                var productEditViewModelFactory = new FormulaEditViewModelFactory();

                // A new edit view model is created and its tab opened before the entity is loaded
                // into it.
                vm = productEditViewModelFactory.CreateProductEditViewModelOpenedFromOverview(masterTemplate, this.TabManager);

                await this.TabManager.OpenTab(vm, BestmixDomainType.Product, id);

                try
                {
                    // Only security exceptions are handled: they are tracked, shown, and the new
                    // tab is closed; other exceptions propagate to the caller.
                    await ((IManagesEntity)vm).OpenEntity(id);
                }
                catch (NorrorelException ex) when (ex.Code == NorrorelExceptionCode.Security)
                {
                    NorrorelTracker.TrackException(ex);
                    DialogProvider.ShowMessageBox(vm, ex.DescriptionToken, ex.MessageToken, MsgBoxButton.OK, MsgBoxImage.Error, false, false, MsgBoxResult.OK);

                    await ((Caliburn.Micro.IClose)vm).TryCloseAsync();
                }
            }
        }

        public override async Task HandleAsync(EntityNotification message, CancellationToken cancellationToken)
        {
            await base.HandleAsync(message, cancellationToken);

            // Only notifications about products are handled here.
            if (message.DomainObjectType == typeof(Product).Name)
            {
                // The notification carries the entity as zipped JSON, which is unzipped and read
                // as a ListProduct.
                var linkedProduct = message.EntityJson.Unzip().FromJson<ListProduct>();

                // The list is reloaded only when the changed product is already shown; a null list
                // counts as not shown.
                if (LinkedProducts?.Any(x => x.Id == linkedProduct.Id) ?? false)
                {
                    // The reload passes the recipeId of the previous load, so any recipe filter
                    // is kept.
                    await GetAndSetLinkedProducts(linkedProduct.ProductMasterId, loadedRecipeId);
                }
            }
        }

        /// <summary>
        /// Returns the base-unit value of one price weight unit, by which the stored product prices
        /// are multiplied for display.
        /// </summary>
        private async Task<double?> GetPriceWeightUnitFactor()
        {
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(new BestmixSharedBusinessServices(this.SharedBusinessServices));

            var priceWeightUnitFactor = unitConverter.ConvertValueFromUnitToBase(1, _wds.PriceWeightUnitId);

            return priceWeightUnitFactor;
        }
    }
}
