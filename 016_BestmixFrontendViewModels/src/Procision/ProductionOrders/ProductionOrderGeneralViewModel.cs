/*
 * Provides the General part of a production order edit screen. On the first open, through
 * OnInitialized or OnAfterEntityOpen, it asks the API for the products linked to the entity's
 * product master and, when the settings require it, keeps only those valid on the production date.
 * It writes them into the state helper's product list, loads the allowed product masters and
 * builds the header form. Closing the entity disposes that form and clears the initialization
 * flag, so the next open rebuilds everything. Changes to the product master or version raise
 * property notifications and the matching event, and a version change also copies the evaporation
 * factor to the included orders.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders
{
    public class ProductionOrderGeneralViewModel : EditViewModelPartBase<ProductionOrder>
                                                 , IHasProductMasters
                                                 , IHasVersionLinkedToProduct
                                                 , IHasIncludedProductionOrders
                                                 , ICanHaveMultipleViews
                                                 , IHasFieldErrors
    {
        /// <summary>
        /// The product list, included orders, template and button bar disabler all come from this
        /// helper, not from fields of this class.
        /// </summary>
        private readonly IProductionOrderStateHelper                _viewModelStateHelper;
        private readonly IHasProductionLines                        _hasProductionLines;
        private readonly ApplicationSettings                        _applicationSettings;
        /// <summary>
        /// Set at the start of InitializeFormContext and cleared in OnBeforeEntityClose, so
        /// initialization runs once per opened entity.
        /// </summary>
        private          bool                                       _isInitialized;
        private          NorrorelFormContext2<ProductionOrderGeneralViewModel> _headerFormContext;
        private          List<ListProductMaster>                           _productMasters;
        private          string                                            _currentView;

        #region Constructor and initialization
        public ProductionOrderGeneralViewModel(IProductionOrderStateHelper viewModelStateHelper
                                             , IHasProductionLines         hasProductionLines)
        {
            _viewModelStateHelper = viewModelStateHelper ?? throw new ArgumentNullException(nameof(viewModelStateHelper));
            _hasProductionLines   = hasProductionLines   ?? throw new ArgumentNullException(nameof(hasProductionLines));
            // Built once from the client context; InitializeFormContext reads the product version
            // settings from it.
            _applicationSettings  = new ApplicationSettings(ClientContext);
        }

        public override async Task OnInitialized()
        {
            // Either hook may run first, and the flag keeps the other one from building the form a
            // second time.
            if (!_isInitialized)
            {
                await InitializeFormContext();
            }
        }

        protected override async Task OnAfterEntityOpen()
        {
            if (!_isInitialized)
            {
                await InitializeFormContext();
            }
        }

        protected override async Task OnBeforeEntityClose()
        {
            await base.OnBeforeEntityClose();

            // Null-conditional because the entity can close before any header form was created;
            // the flag is reset afterwards so a reopen initializes again.
            HeaderFormContext?.Dispose();
            _isInitialized = false;
        }

        private async Task InitializeFormContext()
        {
            // Set before the first await, so a hook that fires while the API calls are pending
            // does not start a second initialization.
            _isInitialized = true;

            // Sends the entity's product master id as an int argument; the reply's JSON is read as
            // a list of ListProduct.
            var result = (await ExecuteFunction(ApiFunction.GetProductsLinkedToMaster,
                                         new Product(),
                                         new FunctionArgument().WithInt(Entity.ProductMasterId))).Result;

            var applicableProducts = result.Json.FromJson<List<ListProduct>>().AsEnumerable();

            // Both conditions must hold. If the default version setting is anything other than
            // UseValidityDates, every linked product is kept, including ones not valid on the
            // production date.
            if (_applicationSettings.DefaultProductVersionForProductionOrderName == BestmixDefaultProductVersion.UseValidityDates.Name &&
                _applicationSettings.ProcisionOnlyAllowValidProductVersions)
            {
                applicableProducts = applicableProducts.Where(x => x.IsValidOnDate(Entity.ProductionDate));
            }
            
            // The ProductsFromMaster setter ignores assigned values, so the helper's list is
            // refilled in place instead of being replaced.
            ProductsFromMaster.ReplaceAll(applicableProducts);

            // Assigning through the property raises PropertyChanged only when the returned list is
            // a different object.
            ProductMasters = await ProductionOrderViewModelHelper.GetAllowedProductMasters(this, _viewModelStateHelper.Template);

            // Built last, after the product and master lists have been filled.
            HeaderFormContext = await CreateHeaderFormContext();
        }
        #endregion

        #region full command implementation
        public override void NotifyValidation()
        {
            Refresh();
        }

        /// <summary>
        /// A missing entity counts as having errors, because null is not equal to true.
        /// </summary>
        public override bool HasValidationErrors => Entity?.IsValid != true;

        public override NorrorelFieldErrors ValidationErrors => Entity?.FieldErrors;

        public List<ListProductMaster> ProductMasters
        {
            get => _productMasters;
            private set
            {
                if (Equals(_productMasters, value))
                {
                    return;
                }

                _productMasters = value;
                OnPropertyChanged();
            }
        }

        public List<ListProduct> ProductsFromMaster
        {
            get => _viewModelStateHelper.ProductsFromMaster;
            set
            {
            }
        }

        /// <summary>
        /// Null when the list has no product whose Id matches the entity's ProductId.
        /// </summary>
        public ListProduct Product => ProductsFromMaster?.FirstOrDefault(p => p.Id == Entity?.ProductId);

        public List<ProductionOrder> IncludedProductionOrders => _viewModelStateHelper.IncludedProductionOrders;

        /// <summary>
        /// Version selection is locked for include orders and whenever no master is chosen, which
        /// means an id of null or 0.
        /// </summary>
        public bool IsVersionSelectionReadOnly => Entity.IsInclude || Entity?.ProductMasterId is null or 0;

        /// <summary>
        /// Limits the product pick list to products of the entity's current master; a new filter is
        /// built on every read.
        /// </summary>
        public NorrorelFilter<ListProduct> ProductsFilter => new NorrorelFilter<ListProduct>(x => x.ProductMasterId, NorrorelFilterOperator.Equals, Entity.ProductMasterId);


        public void NotifyEntityProductMasterUpdated(bool restorePrevious)
        {
            if (restorePrevious)
            {
                // To restore, the master id is set to 0 and then back to the saved value, so the
                // property changes twice and anything reacting to it sees the earlier master
                // again.
                var productMasterId = Entity.ProductMasterId;

                Entity.ProductMasterId = 0;

                Entity.ProductMasterId = productMasterId;
            }

            NotifyOfPropertyChange(nameof(IsVersionSelectionReadOnly));
            NotifyOfPropertyChange(nameof(ProductsFilter));
            NotifyOfPropertyChange(nameof(Product));
            // These names are ProductionOrder members, but the notifications are raised on this
            // view model.
            NotifyOfPropertyChange(nameof(ProductionOrder.ReferenceNutrientUnitDescription));
            NotifyOfPropertyChange(nameof(ProductionOrder.ReferenceNutrientNumberOfDecimals));

            // Raised only after all the notifications, so handlers read the refreshed values.
            ProductMasterEdited?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyEntityProductVersionUpdated()
        {
            // Keeps every included order's evaporation factor equal to that of the main order's
            // new version.
            foreach (var productionOrder in IncludedProductionOrders)
            {
                productionOrder.ProductEvaporationFactor = Entity.ProductEvaporationFactor;
            }


            NotifyOfPropertyChange(nameof(Product));
            NotifyOfPropertyChange(nameof(ProductionOrder.ReferenceNutrientUnitDescription));
            NotifyOfPropertyChange(nameof(ProductionOrder.ReferenceNutrientNumberOfDecimals));

            LinkedProductVersionEdited?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Returns an IDisposable to disable the button bar and disposes of it when ended (so it can be used with using(...))
        /// </summary>
        /// <returns></returns>
        public IDisposable CreateButtonBarDisabler()
        {
            return _viewModelStateHelper.CreateButtonBarDisabler();
        }

        public event EventHandler ProductMasterEdited;
        public event EventHandler LinkedProductVersionEdited;

        public string CurrentView
        {
            get => _currentView;
            set
            {
                // Ordinal comparison, so names that differ only in case count as different views.
                if (string.Equals(_currentView, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Explicit implementation that exposes the base class's view dictionary through
        /// ICanHaveMultipleViews.
        /// </summary>
        IDictionary<object, object> ICanHaveMultipleViews.Views => base.Views;
        #endregion

        #region user interface overrides
        public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.General;

        /// <summary>
        /// Creates the header FormContext to be used inside the back view of the ButtonBar
        /// </summary>
        /// <returns></returns>
        private async Task<NorrorelFormContext2<ProductionOrderGeneralViewModel>> CreateHeaderFormContext()
        {
            // The form is created, then extended with the General view fields, and template
            // settings are applied last so they also reach the added fields.
            var headerFormContext =
                await ProductionOrderViewModelHelper.CreateHeaderForm<ProductionOrderGeneralViewModel, ProductionOrder>(this);

            await ProductionOrderViewModelHelper.ExtendEntityHeaderFormContext(headerFormContext, 
                                                                               this, 
                                                                               ProductionOrderHeaderFormOrigin.EditGeneralView,
                                                                               _hasProductionLines,
                                                                               _viewModelStateHelper.Template.UseProductCompositionAsConstraints);

            // Uses the edit variant with a null subtype, so the settings do not depend on the
            // order's subtype.
            var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForEdit<ProductionOrderFormFieldKey>(_viewModelStateHelper.Template.TemplateSettings.FormPropertyScreenSettings, BestmixDomainType.ProductionOrder, null);

            headerFormContext.ApplyTemplateSettings(templateSettings);

            return headerFormContext;
        }
        #endregion

        #region properties
        public NorrorelFormContext2<ProductionOrderGeneralViewModel> HeaderFormContext
        {
            get => _headerFormContext;
            set
            {
                if (Equals(_headerFormContext, value))
                {
                    return;
                }

                _headerFormContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// In view mode an empty error set is returned, so no field shows an error.
        /// </summary>
        public NorrorelFieldErrors FieldErrors => IsViewMode ? new NorrorelFieldErrors() : Entity?.FieldErrors;
        #endregion
    }
}
