/*
 * Lets the user view and edit a production order's parameters: header form fields, input and
 * result parameter grids, pricelists and production lines. Setup runs once per opened entity,
 * triggered by whichever of OnInitialized or OnAfterEntityOpen comes first. It builds the
 * parameter grids, loads pricelists and site production lines, remembers the production date and
 * then builds the form. Closing the entity disposes the form and clears the flag, so the next open
 * rebuilds everything. Pricelist and batch-count edits are copied onto the included orders held by
 * the shared state helper, and edits are announced through events.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using Caliburn.Micro;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders
{
    public sealed class ProductionOrderParameterViewModel : EditViewModelPartBase<ProductionOrder>, IHasVersionLinkedToProductionDate, IHasIncludedProductionOrders, IHasProcisionParameterFormContext, ICanHaveMultipleViews, IHasFieldErrors, IHasPricelists, IHasProductionLines, IHasAllowedDeviation
    {
        private readonly ApplicationSettings _applicationSettings;
        private readonly IProductionOrderStateHelper _viewModelStateHelper;
        /// <summary>
        /// Guards InitializeFormContext. It is set at the start of the first run and cleared again
        /// in OnBeforeEntityClose.
        /// </summary>
        private bool _isInitialized;
        private string _currentView;
        /// <summary>
        /// Fallback value written when a visual quantity is missing or not positive.
        /// </summary>
        private const int _defaultVisualQuantity = 100;
        private List<ListIngredientPricelist> _pricelists;
        private List<ListProductionLine> _productionLines;
        private NorrorelFormContext2<ProductionOrderParameterViewModel> _formContext;
        private InputResultParametersViewModel<ProductionOrder> _inputResultParametersViewModel;
        /// <summary>
        /// Last accepted production date, which NotifyEntityProductionDateUpdated either restores
        /// or advances.
        /// </summary>
        private DateTime? _previousProductionDateLocal;
        public event EventHandler PricelistEdited;
        public event EventHandler QuantitiesAndBatchesEdited;
        public ProductionOrderParameterViewModel(IProductionOrderStateHelper viewModelStateHelper)
        {
            // Only used when the form is extended for an included order.
            _applicationSettings = new ApplicationSettings(ClientContext);
            _viewModelStateHelper = viewModelStateHelper ?? throw new ArgumentNullException(nameof(viewModelStateHelper));
        }

        public string CurrentView
        {
            get => _currentView;
            set
            {
                // Ordinal comparison, so setting an identical view name raises no change
                // notification.
                if (string.Equals(_currentView, value, StringComparison.Ordinal)) return;
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }
        IDictionary<Object, Object> ICanHaveMultipleViews.Views => Views;
        public NorrorelFieldErrors FieldErrors => Entity?.FieldErrors;
        public override void NotifyValidation() => Refresh();
        /// <summary>
        /// A null Entity counts as having errors, because null is not equal to true.
        /// </summary>
        public override bool HasValidationErrors => Entity?.IsValid != true;
        public override NorrorelFieldErrors ValidationErrors => Entity?.FieldErrors;

        public void PricelistChanged()
        {
            // Includes are updated before the event fires, so handlers already see the copied
            // pricelist id on every include.
            foreach (var includeProductionOrder in IncludedProductionOrders)
                includeProductionOrder.IngredientPricelistId = Entity.IngredientPricelistId;
            PricelistEdited?.Invoke(this, EventArgs.Empty);
        }

        public async Task QuantitiesAndBatchesChanged()
        {
            // The template's leading weight decides which quantity is defaulted. With ingoing
            // weight, a null or non-positive visual quantity (e.g. -5) becomes 100 and the
            // net-quantity shared function runs with 100. Otherwise the visual basal quantity is
            // defaulted the same way and includes are updated through the state helper. A positive
            // value is left alone and only the event fires.
            if (_viewModelStateHelper.Template.LeadingWeightName == BestmixProductionOrderLeadingWeight.IngoingWeight.Name)
            {
                if (Entity.VisualQuantity == null || Entity.VisualQuantity <= 0.0)
                {
                    Entity.VisualQuantity = _defaultVisualQuantity;
                    await ExecuteSharedFunction(SharedFunction.ProductionOrderSetNetQuantity, Entity, new FunctionArgument().WithDouble(_defaultVisualQuantity));
                }
            }
            else
            {
                if (Entity.VisualBasalQuantity == null || Entity.VisualBasalQuantity <= 0.0)
                {
                    Entity.VisualBasalQuantity = _defaultVisualQuantity;
                    await _viewModelStateHelper.UpdateBasalQuantityForIncludes(Entity.ProductId, _defaultVisualQuantity);
                }
            }
            QuantitiesAndBatchesEdited?.Invoke(this, EventArgs.Empty);
        }

        public void NumberOfBatchesChanged()
        {
            // Null, zero or negative batch counts become 1. The value is then copied to every
            // include, so a count of 0 leaves main and includes at 1.
            if (Entity.NrOfBatches == null || Entity.NrOfBatches <= 0)
                Entity.NrOfBatches = 1;

            foreach (var pl in IncludedProductionOrders)
                pl.NrOfBatches = Entity.NrOfBatches;
        }

        public ProductionOrder MainProductionOrder => _viewModelStateHelper.MainProductionOrder;
        public List<ListIngredientPricelist> Pricelists
        {
            get => _pricelists;
            set
            {
                if (Equals(_pricelists, value)) return;
                _pricelists = value;
                OnPropertyChanged(nameof(Pricelists));
            }
        }
        public List<ListProductionLine> ProductionLines
        {
            get => _productionLines;
            set
            {
                if (Equals(_productionLines, value)) return;
                _productionLines = value;
                OnPropertyChanged(nameof(ProductionLines));
            }
        }

        public NorrorelFormContext2<ProductionOrderParameterViewModel> FormContext
        {
            get => _formContext;
            set
            {
                if (Equals(_formContext, value)) return;
                _formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }

        public InputResultParametersViewModel<ProductionOrder> InputResultParametersViewModel
        {
            get => _inputResultParametersViewModel;
            private set
            {
                if (Equals(_inputResultParametersViewModel, value)) return;
                _inputResultParametersViewModel = value;
                OnPropertyChanged(nameof(InputResultParametersViewModel));
            }
        }

        public ProductionOrderEditViewModel ProductionOrderEditViewModel => ParentViewModel as ProductionOrderEditViewModel;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Parameters;

        public bool ShowAllowedDeviation => Entity?.OptimizationTypeName == BestmixFormulaOptimizationType.Target.Name;
        public bool? IsMain => Entity?.IsMain;

        public List<ListProduct> ProductsFromMaster => _viewModelStateHelper.ProductsFromMaster;

        public List<ProductionOrder> IncludedProductionOrders => _viewModelStateHelper.IncludedProductionOrders;

        public DateTime? PreviousProductionDateLocal
        {
            get => _previousProductionDateLocal;
            private set
            {
                if (_previousProductionDateLocal == value) return;
                _previousProductionDateLocal = value;
                OnPropertyChanged(nameof(PreviousProductionDateLocal));
            }
        }

        public event EventHandler LinkedProductVersionChanged;

        public IDisposable CreateButtonBarDisabler() => _viewModelStateHelper.CreateButtonBarDisabler();
        /// <summary>
        /// Shares the initialization flag with OnAfterEntityOpen, so only the first of the two does
        /// the work.
        /// </summary>
        public override async Task OnInitialized()
        {
            if (_isInitialized == false) 
                await InitializeFormContext();
        }

        protected override async Task OnAfterEntityOpen()
        {
            if (_isInitialized == false) 
                await InitializeFormContext();
        }

        /// <summary>
        /// Disposing the form and clearing the flag makes the next entity open rebuild the grids,
        /// lists and form from scratch.
        /// </summary>
        protected override async Task OnBeforeEntityClose()
        {
            await base.OnBeforeEntityClose();

            FormContext?.Dispose();

            _isInitialized = false;
        }

        private async Task InitializeFormContext()
        {
            if (_isInitialized == false)
            {
                // The flag is set before any await, so a second entry point arriving during the
                // awaits skips setup instead of creating a second grids view model.
                _isInitialized = true;

                // The grids use the parent edit view model's template and per-template
                // user-setting keys. Parameter value edits are routed to the parent's
                // OnParameterValueEdited handler.
                InputResultParametersViewModel = new InputResultParametersViewModel<ProductionOrder>(Entity, ProductionOrderEditViewModel.Template,
                   GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Edit_InputParametersGrid),
                   GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Edit_ResultParametersGrid),
                   GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Edit_InputParameterValuesGrid),
                   GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Edit_ResultParameterValuesGrid),
                   ProductionOrderEditViewModel.OnParameterValueEdited, true);
            }
            else
            {
                InputResultParametersViewModel.RefreshTemplate(ProductionOrderEditViewModel.Template);
            }

            // The grids are built before the lookup lists and the form, so the form is created
            // last.
            await BuildInputResultParameters();
           
            var pricelists = await ApiClient.GetListObjects<ListIngredientPricelist>(null);
            Pricelists = pricelists.ToList();

            // Passes the product master's site id, or null when the order has no product master.
            var lines = await ProductionOrderViewModelHelper.GetListProductionLinesForSite(this, Entity.ProductMaster?.SiteId);
            ProductionLines = lines;

            // Snapshots the date before the form exists, so the first revert returns to the value
            // the entity was opened with.
            PreviousProductionDateLocal = Entity.ProductionDateLocal;
            FormContext = CreateParameterForm();

        }

        private async Task BuildInputResultParameters()
        {
            // View mode makes every parameter read-only in both grids; edit mode makes every one
            // editable.
            var editPermissions = IsViewMode ? ParametersFromTemplateViewModel.ParameterEditPermissions.NoForAll : ParametersFromTemplateViewModel.ParameterEditPermissions.YesForAll;
            await InputResultParametersViewModel.BuildInputResultParameters(false, false, editPermissions, editPermissions);

            // Set after building, so both value grids also list entities that security would
            // otherwise hide.
            InputResultParametersViewModel.InputParametersFromTemplateViewModel.ParameterValuesGridContext.HideEntitiesBlockedBySecurity = false;
            InputResultParametersViewModel.ResultParametersFromTemplateViewModel.ParameterValuesGridContext.HideEntitiesBlockedBySecurity = false;
        }

        private NorrorelFormContext2<ProductionOrderParameterViewModel> CreateParameterForm()
        {
            var formContext = new NorrorelFormContext2<ProductionOrderParameterViewModel>(this);

            // Included orders get the include-specific form. Main orders get a form shaped by the
            // template's composition-as-constraints flag and its leading weight.
            if (Entity.IsInclude)
            {
                ProductionOrderViewModelHelper.ExtendEntityParameterFormContextForInclude(formContext, this, _applicationSettings, _viewModelStateHelper);
            }
            else
            {
                ProductionOrderViewModelHelper.ExtendEntityParameterFormContext(formContext, this,
                    ProductionOrderHeaderFormOrigin.EditParameterView, _viewModelStateHelper.Template.UseProductCompositionAsConstraints,
                    _viewModelStateHelper.Template.LeadingWeightName);
            }

            // The template's screen settings for this domain subtype are applied after all fields
            // have been added, so they act on the complete form.
            var settings = TemplateSettingsHelper.GetFormTemplateSettingsForEdit<ProductionOrderFormFieldKey>(
                _viewModelStateHelper.Template.TemplateSettings.FormPropertyScreenSettings,
                BestmixDomainType.ProductionOrder, Entity.DomainSubType);
            formContext.ApplyTemplateSettings(settings);

            return formContext;
        }

        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            var parentSettingKey = BestmixUserSettingCategory.ProductionOrder;
            // The key name is the base name, template id and template domain type name joined by
            // underscores. For example, name "Grid", id 7 and type "T" give "Grid_7_T", so each
            // template keeps its own grid layout. With a null Entity both parts are empty.
            return NorrorelUserSettingKey.GetOrCreateKey(parentSettingKey, $"{userSettingKey.Name}_{Entity?.GetTemplateTypedId().Id}_{Entity?.GetTemplateTypedId().DomainTypeName}");
        }

        public override List<string> GetFieldsForValidation()
        {
            // Nothing is validated in view mode.
            if (IsViewMode) 
                return new List<string>();

            var fields = GetBoundFields(FormContext);
            // "Quantity" is always validated in edit mode, in addition to whatever fields the form
            // binds.
            fields.Add("Quantity");
            return fields;
        }

        /// <summary>
        /// When restorePrevious is true, a rejected date is reverted to the remembered one; when
        /// false, the current date becomes the new remembered value. LinkedProductVersionChanged
        /// fires in both cases.
        /// </summary>
        public void NotifyEntityProductionDateUpdated(bool restorePrevious)
        {
            if (restorePrevious)
            {
                // the production date has some boundaries, meaning something was disallowed. Revert
                if (Entity.ProductionDateLocal != PreviousProductionDateLocal)
                    Entity.ProductionDateLocal = PreviousProductionDateLocal;
            }
            else
            {
                // update to the latest date locally
                PreviousProductionDateLocal = Entity.ProductionDateLocal;
            }

            LinkedProductVersionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
