/*
 * Shows a dialog in which the user picks one product version from a fixed set of product ids that
 * belong to one product master. The constructor checks its inputs and sets up a new, unsaved
 * ProductionOrder entity, the dialog title and the window size setting. OnInitialized first loads
 * the list objects for those ids from the cache into ProductsFromMaster and then builds the form.
 * The form has a read-only master field and a version selection field whose callback writes
 * SelectedProductId. Product and CanConfirm are both derived from SelectedProductId, so Product
 * can only resolve once ProductsFromMaster has been loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision
{
    public class ProductionOrderAssignProductManuallyViewModel :
        DialogViewModelBase,
        IHasEntity<ProductionOrder>,
        ICanConfirm,
        ICanCancel,
        IHasVersionLinkedToProduct,
        IHasIncludedProductionOrders
    {
        /// <summary>
        /// The product ids the dialog is limited to; they are fixed at construction and read only
        /// by CacheProducts.
        /// </summary>
        private readonly List<int> _productIds;

        private NorrorelFormContext2<ProductionOrderAssignProductManuallyViewModel> _formContext;
        private List<ListProduct> _productsFromMaster;
        private List<ProductionOrder> _includedProductionOrders;
        private int? _selectedProductId;
        private ListProductMaster _selectedProductMaster;
        private bool _isNewlyCreatedEntity;

        public ProductionOrderAssignProductManuallyViewModel(
            List<int> productIds,
            ListProductMaster productMaster,
            Double defaultWidth = 850,
            Double defaultHeight = 250)
        {
            // Precondition: at least one product id must be given, because an empty set would
            // leave nothing to choose from.
            Ensure.That(productIds != null && productIds.Any(), $"Cannot assign product when there are no products");
            _productIds = productIds;
            Ensure.That(productMaster != null, $"Cannot assign product when there is no product master");
            SelectedProductMaster = productMaster;
            // Entity is a new, unsaved ProductionOrder, and IsNewlyCreatedEntity marks it as such
            // for consumers of the entity.
            Entity = new ProductionOrder();
            IsNewlyCreatedEntity = true;
            DisplayToken = BestmixToken.UILabel_AssignProductVersion;
            // The window size comes from a per-user setting under this dialog's key; defaultWidth
            // and defaultHeight (850 by 250 unless given) are passed along for that setting.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                UserSettingKey.ProductionOrder_AssignProductVersion_Dialog, 
                defaultWidth, 
                defaultHeight);
            UseModernStyle = false;
            // The confirm button is labelled Save instead of the default confirm text.
            ConfirmOverrideToken = NorrorelTranslateToken.Button_Save;
        }

        public override NorrorelTranslateToken DisplayToken { get; }

        public override NorrorelImage Image => BestmixImage.ProductionOrder;

        public NorrorelFormContext2<ProductionOrderAssignProductManuallyViewModel> FormContext
        {
            get => _formContext;
            set
            {
                if (Equals(_formContext, value))
                {
                    return;
                }

                _formContext = value;
                OnPropertyChanged(() => FormContext);
            }
        }

        public List<ListProduct> ProductsFromMaster
        {
            get => _productsFromMaster;
            set
            {
                if (Equals(_productsFromMaster, value))
                {
                    return;
                }

                _productsFromMaster = value;
                // Product is looked up in this list, so replacing the list can change Product even
                // when SelectedProductId stays the same.
                OnPropertyChanged(() => Product);
                OnPropertyChanged(() => ProductsFromMaster);
            }
        }

        /// <summary>
        /// Resolves the selected id against the loaded list. Example: with loaded ids 4 and 7, a
        /// selected id of 7 gives product 7, while 9 or null gives null; before OnInitialized the
        /// list is null and so is the result.
        /// </summary>
        public ListProduct Product => ProductsFromMaster?
            .FirstOrDefault(p => p.Id == SelectedProductId);

        public List<ProductionOrder> IncludedProductionOrders
        {
            get => _includedProductionOrders;
            set
            {
                if (Equals(_includedProductionOrders, value))
                {
                    return;
                }

                _includedProductionOrders = value;
                OnPropertyChanged(() => IncludedProductionOrders);
            }
        }

        /// <summary>
        /// A new filter is built on each read, matching products whose ProductMasterId equals the
        /// current master's Id; the SelectedProductMaster setter therefore raises a change for this
        /// property.
        /// </summary>
        public NorrorelFilter<ListProduct> ProductsFilter =>
            new(x => x.ProductMasterId, NorrorelFilterOperator.Equal, SelectedProductMaster.Id);

        public void NotifyEntityProductMasterUpdated(bool a) {}

        /// <summary>
        /// Raises the change notification by the string name of Product, so the name must stay in
        /// step with the property.
        /// </summary>
        public void NotifyEntityProductVersionUpdated() => NotifyOfPropertyChange("Product");

        public bool IsVersionSelectionReadOnly => false;

        public IDisposable CreateButtonBarDisabler() => null;

        public int? SelectedProductId
        {
            get => _selectedProductId;
            set
            {
                if (Equals(_selectedProductId, value))
                {
                    return;
                }

                _selectedProductId = value;
                // Product and CanConfirm are both computed from the selected id, so they are
                // notified along with it.
                OnPropertyChanged(() => Product);
                OnPropertyChanged(() => CanConfirm);
                OnPropertyChanged(() => SelectedProductId);
            }
        }

        public ListProductMaster SelectedProductMaster
        {
            get => _selectedProductMaster;
            set
            {
                if (Equals(_selectedProductMaster, value))
                {
                    return;
                }

                _selectedProductMaster = value;
                OnPropertyChanged(() => ProductsFilter);
                OnPropertyChanged(() => SelectedProductMaster);
            }
        }

        public override Task OnInitialized()
        {
            // Products must be loaded before the form is built, so that selections made through
            // the form can resolve Product.
            ProductsFromMaster = CacheProducts();
            FormContext = BuildFormContext();
            return Task.CompletedTask;
        }

        private List<ListProduct> CacheProducts()
        {
            // Fetches the list objects for exactly the ids given to the constructor, then copies
            // them into a List.
            var products = ApiClient.ListObjectCache.Get<ListProduct>(_productIds);
            return products.ToList();
        }

        private NorrorelFormContext2<ProductionOrderAssignProductManuallyViewModel> BuildFormContext()
        {
            var formContext = new NorrorelFormContext2<ProductionOrderAssignProductManuallyViewModel>(this);
            
            // Read-only text field, labelled with the Product field token, that shows the selected
            // product master.
            formContext.AddFieldText(
                    ((NorrorelFormFieldKey)FormFieldKeys.ProductionOrderFormFieldKey.Product).TranslateToken,
                    x => x.SelectedProductMaster,
                    displayWidth: DisplayWidth.Width600)
                .WithIsReadOnly(true);
            
            // Version selection field bound to this view model; each selection is passed to
            // OnProductSelected.
            formContext.AddProductVersionSelectionField<ProductionOrderAssignProductManuallyViewModel, ProductionOrder>(
                this,
                OnProductSelected);
            return formContext;
        }

        private Task OnProductSelected(ListProduct product)
        {
            // A null product clears the selection, and that in turn disables confirm.
            SelectedProductId = product?.Id;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Confirm is only enabled once a product id has been selected.
        /// </summary>
        public override bool CanConfirm => SelectedProductId.HasValue;

        public ProductionOrder Entity { get; }

        IDomainObject IHasEntity.Entity => Entity;

        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                // Skips the notification when the value is unchanged.
                if (_isNewlyCreatedEntity == value)
                    return;
                
                _isNewlyCreatedEntity = value;
                OnPropertyChanged(() => IsNewlyCreatedEntity);
            }
        }
    }
}
