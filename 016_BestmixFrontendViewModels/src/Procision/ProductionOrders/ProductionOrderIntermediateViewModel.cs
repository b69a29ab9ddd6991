/*
 * Edits a production order in a separate intermediate form, working from an entity and form origin
 * passed in rather than a shared state helper. The constructor prepares empty lists and a working
 * data set. Initialize must run before Validate or cleanup, because it loads the template, builds
 * the form (which first loads pricelists, product masters and production lines), creates the
 * parameter grid, records the production date and subscribes the validator. The view model passes
 * itself to the form helpers as the source of production lines and other lists. Pricelist, batch
 * count and version changes are copied onto each included order, and a rejected production date is
 * put back from the stored previous value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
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

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders
{
    public sealed class ProductionOrderIntermediateViewModel : ViewModelBase
                                                             , IHasEntity<ProductionOrder>
                                                             , IHasEntity
                                                             , IHasProcisionParameterFormContext
                                                             , IHasPricelists
                                                             , IHasProductMasters
                                                             , IHasProductionLines
                                                             , IHasVersionLinkedToProduct
                                                             , IHasIncludedProductionOrders
                                                             , IHasVersionLinkedToProductionDate
                                                             , IHasFieldErrors
                                                             , IHasAllowedDeviation
    {
        /// <summary>
        /// Created from the client context; its DataLanguageId is handed to the validator.
        /// </summary>
        private readonly WorkingDataSet                                _wds;
        /// <summary>
        /// Remains null until Initialize creates it; OnCleanup disposes it.
        /// </summary>
        private          ProductionOrderValidator                      _validator;
        private          bool                                          _isNewlyCreatedEntity;
        private          NorrorelFormContext2<ProductionOrderIntermediateViewModel> _formContext;
        private          IntermediateParameterGridViewModel<ProductionOrder> _intermediateParameterGridViewModel;
        private          ProductionOrderTemplate                       _template;
        private          List<ListProductMaster>                       _productMasters;
        private          List<ListProduct>                             _productsFromMaster;
        private          List<ListIngredientPricelist>                 _pricelists;
        private          List<ListProductionLine>                      _productionLines;
        private          ProductionOrderHeaderFormOrigin               _formOrigin;
        /// <summary>
        /// The last accepted production date, used to put the entity back when a date change is
        /// rejected.
        /// </summary>
        private          DateTime?                                     _previousProductionDateLocal;

        public ProductionOrder Entity { get; }

        IDomainObject IHasEntity.Entity => Entity;

        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value)
                {
                    return;
                }

                _isNewlyCreatedEntity = value;
                OnPropertyChanged();
            }
        }

        #region Pricelists and Quantities & Batches
        public void PricelistChanged()
        {
            // Gives every included order the same pricelist id as the main order.
            foreach (var productionOrder in IncludedProductionOrders)
            {
                productionOrder.IngredientPricelistId = Entity.IngredientPricelistId;
            }
        }

        public Task QuantitiesAndBatchesChanged()
        {
            // Finishes at once and does nothing.
            return Task.CompletedTask;
        }

        public void NumberOfBatchesChanged()
        {
            // Null, zero and negative batch counts become 1 before copying. For example, -3
            // becomes 1 on the main order and on every included order.
            if (Entity.NrOfBatches is null or <= 0)
            {
                Entity.NrOfBatches = 1;
            }

            foreach (var productionOrder in IncludedProductionOrders)
            {
                productionOrder.NrOfBatches = Entity.NrOfBatches;
            }
        }

        public event EventHandler PricelistEdited;
        public event EventHandler QuantitiesAndBatchesEdited;
        #endregion

        public NorrorelFormContext2<ProductionOrderIntermediateViewModel> FormContext
        {
            get => _formContext;
            set
            {
                if (Equals(_formContext, value))
                {
                    return;
                }

                _formContext = value;
                OnPropertyChanged();
            }
        }

        public IntermediateParameterGridViewModel<ProductionOrder> IntermediateParameterGridViewModel
        {
            get => _intermediateParameterGridViewModel;
            set
            {
                if (Equals(_intermediateParameterGridViewModel, value))
                {
                    return;
                }

                _intermediateParameterGridViewModel = value;
                OnPropertyChanged();
            }
        }

        public ProductionOrderTemplate Template
        {
            get => _template;
            private set
            {
                if (Equals(_template, value))
                {
                    return;
                }

                _template = value;
                OnPropertyChanged();
            }
        }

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
            get => _productsFromMaster;
            set
            {
                if (Equals(_productsFromMaster, value))
                {
                    return;
                }

                // Product and IsVersionSelectionReadOnly are both computed from this list, so
                // their notifications are raised along with its own.
                _productsFromMaster = value;
                OnPropertyChanged(nameof(Product));
                OnPropertyChanged(nameof(IsVersionSelectionReadOnly));
                OnPropertyChanged(nameof(ProductsFromMaster));
            }
        }

        /// <summary>
        /// Created empty in the constructor and never replaced, only its contents can change.
        /// </summary>
        public List<ProductionOrder> IncludedProductionOrders { get; }

        public List<ListIngredientPricelist> Pricelists
        {
            get => _pricelists;
            set
            {
                if (Equals(_pricelists, value))
                {
                    return;
                }

                _pricelists = value;
                OnPropertyChanged();
            }
        }

        public List<ListProductionLine> ProductionLines
        {
            get => _productionLines;
            set
            {
                if (Equals(_productionLines, value))
                {
                    return;
                }

                _productionLines = value;
                OnPropertyChanged();
            }
        }

        public ProductionOrderHeaderFormOrigin FormOrigin
        {
            get => _formOrigin;
            set
            {
                if (_formOrigin == value)
                {
                    return;
                }

                _formOrigin = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null when no product in the list has the entity's ProductId.
        /// </summary>
        public ListProduct Product => ProductsFromMaster?.FirstOrDefault(p => p.Id == Entity.ProductId);

        public DateTime? PreviousProductionDateLocal
        {
            get => _previousProductionDateLocal;
            private set
            {
                if (Equals(_previousProductionDateLocal, value))
                {
                    return;
                }

                _previousProductionDateLocal = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Locked when no master is chosen (null or 0) or when the master has no products to choose
        /// from.
        /// </summary>
        public bool IsVersionSelectionReadOnly => Entity?.ProductMasterId is null || Entity.ProductMasterId == 0 || ProductsFromMaster.IsNullOrEmpty();

        public NorrorelFilter<ListProduct> ProductsFilter => new NorrorelFilter<ListProduct>(x => x.ProductMasterId, NorrorelFilterOperator.Equals, Entity.ProductMasterId);

        public NorrorelFieldErrors FieldErrors => Entity.FieldErrors;
        #region Constructor and initialization
        public ProductionOrderIntermediateViewModel(ProductionOrder entity, ProductionOrderHeaderFormOrigin formOrigin)
        {
            Entity                       = entity;
            // Records whether the entity was new at construction time; later saves do not update
            // this value.
            IsNewlyCreatedEntity         = Entity.IsNew;
            FormOrigin                   = formOrigin;
            // Starts with an empty list so Product and IsVersionSelectionReadOnly have a list to
            // read before anything is loaded.
            ProductsFromMaster           = new List<ListProduct>();
            IncludedProductionOrders     = new List<ProductionOrder>();
            _wds                         = new WorkingDataSet(ClientContext);
        }

        public async Task Initialize()
        {
            // The template has to come first, because the form, the parameter grid and the
            // validator all read Template.
            await LoadTemplate();

            FormContext = await CreateFormContext();

            IntermediateParameterGridViewModel = new IntermediateParameterGridViewModel<ProductionOrder>(Entity, Template, UserSettingKey.UserSettingsProductionOrder_Intermediate_InputParametersGrid);

            // Sets the starting value for the production date revert logic.
            PreviousProductionDateLocal = Entity.ProductionDateLocal;

            // The validator receives this view model, the template and the data language, and it
            // is subscribed to the entity in Strict mode until OnCleanup disposes it.
            _validator = new ProductionOrderValidator(this, Template, _wds.DataLanguageId);
            _validator.Subscribe(Entity, SubscriptionMode.Strict);
        }

        public void NotifyEntityProductMasterUpdated(bool restorePrevious)
        {
            if (restorePrevious)
            {
                // Instead of changing the master id, this raises a ProductMaster change on the
                // entity so bindings read the current master again.
                Entity.NotifyOfPropertyChange(nameof(ProductionOrder.ProductMaster));
            }

            NotifyOfPropertyChange(nameof(IsVersionSelectionReadOnly));
            NotifyOfPropertyChange(nameof(ProductsFilter));
            NotifyOfPropertyChange(nameof(Product));
            NotifyOfPropertyChange(nameof(ProductionOrder.ReferenceNutrientUnitDescription));
            NotifyOfPropertyChange(nameof(ProductionOrder.ReferenceNutrientNumberOfDecimals));
        }

        public void NotifyEntityProductVersionUpdated()
        {
            foreach (var productionOrder in IncludedProductionOrders)
            {
                productionOrder.ProductEvaporationFactor = Entity.ProductEvaporationFactor;
            }
                    

            NotifyOfPropertyChange(nameof(Product));
            NotifyOfPropertyChange(nameof(ProductionOrder.ReferenceNutrientUnitDescription));
            NotifyOfPropertyChange(nameof(ProductionOrder.ReferenceNutrientNumberOfDecimals));
        }

        public void NotifyEntityProductionDateUpdated(bool restorePrevious)
        {
            // Raised whether or not the change is accepted, because the matching product can
            // depend on the date.
            NotifyOfPropertyChange(nameof(Product));

            //Negative value, tell the combobox to revert to the previous value and done
            if (restorePrevious)
            {
                // When rejected, the entity returns to the stored date and the stored value stays
                // the same. For example, with A stored and B picked, a rejection sets the entity
                // back to A, while an acceptance stores B.
                Entity.ProductionDateLocal = PreviousProductionDateLocal;
                return;
            }

            PreviousProductionDateLocal = Entity.ProductionDateLocal;
        }

        /// <summary>
        /// Returns an IDisposable to disable the button bar and disposes of it when ended (so it can be used with using(...))
        /// </summary>
        /// <returns></returns>
        public IDisposable CreateButtonBarDisabler()
        {
            // There is no button bar to disable here. A using statement accepts a null resource
            // and simply skips Dispose.
            return null;
        }

        #endregion

        private async Task<NorrorelFormContext2<ProductionOrderIntermediateViewModel>> CreateFormContext()
        {
            NorrorelFormContext2<ProductionOrderIntermediateViewModel> context =
                await ProductionOrderViewModelHelper.CreateHeaderForm<ProductionOrderIntermediateViewModel, ProductionOrder>(this);

            // The pricelists, masters and lines are loaded and assigned before the form is
            // extended, because this view model is passed as their source.
            var pricelists = (await ApiClient.GetListObjects<ListIngredientPricelist>(null)).ToList();
            Pricelists = pricelists;

            var productMasters = await ProductionOrderViewModelHelper.GetAllowedProductMasters(this, Template);
            ProductMasters = productMasters;

            // The lines are filtered by the site of the entity's product; the site id is null when
            // the entity has no product.
            var productionLines = await ProductionOrderViewModelHelper.GetListProductionLinesForSite(this, Entity.Product?.SiteId);
            ProductionLines = productionLines;

            // This view model is passed as the IHasProductionLines argument, so the helper reads
            // the ProductionLines assigned just above.
            await ProductionOrderViewModelHelper.ExtendEntityHeaderFormContext(context, this, FormOrigin, this, Template.UseProductCompositionAsConstraints);
            // Adds the parameter fields, using the template's constraint flag and leading weight
            // name.
            ProductionOrderViewModelHelper.ExtendEntityParameterFormContext(context, this, FormOrigin, Template.UseProductCompositionAsConstraints, Template.LeadingWeightName);

            // Uses the settings for a new order, narrowed by the entity's domain subtype.
            var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForNew<ProductionOrderFormFieldKey>(Template.TemplateSettings.FormPropertyScreenSettings, BestmixDomainType.ProductionOrder, Entity.DomainSubType);
            context.ApplyTemplateSettings(templateSettings);

            return context;
        }

        #region Save and Validate
        public Task Validate()
        {
            // Relies on the validator created in Initialize.
            return _validator.Validate(Entity);
        }
        #endregion

        private async Task LoadTemplate()
        {
            Template = await Bestmix.Frontend.ViewModels.Helpers.ProductionOrderHelper.GetProductionOrderTemplate(this, Entity);
        }

        #region Overrides / events
        protected override Task OnCleanup()
        {
            // The validator's subscription ends before the base cleanup runs.
            _validator.Dispose();
            return base.OnCleanup();
        }
        #endregion

        /// <summary>
        /// True only when the entity's optimization type is Target; a null entity gives false.
        /// </summary>
        public bool ShowAllowedDeviation => Entity?.OptimizationTypeName == BestmixFormulaOptimizationType.Target.Name;
    }
}
