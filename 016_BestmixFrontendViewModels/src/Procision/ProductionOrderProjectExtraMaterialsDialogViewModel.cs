/*
 * Lets the user pick which of the given production orders should get extra materials added, then
 * runs the server function that adds rejected materials through the shared project state. Only
 * orders the user may update are listed. OnInitialized warms the product cache, wraps each order
 * in a selectable row and builds a grid with a select-all header checkbox. Confirm marks the
 * chosen orders' composition as changed in the helper's change tracking, may ask for a reason for
 * change, and calls the server. It then keeps dirty marks only for orders the server reports as
 * changed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;


#pragma warning disable 1591

namespace Bestmix.Frontend.ViewModels.Procision
{
    public class ProductionOrderProjectExtraMaterialsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
        private readonly ApplicationSettings _applicationSettings;
        private readonly List<ListProductionOrder> _productionOrders;
        /// <summary>
        /// Supplies the plural name used as the group box header.
        /// </summary>
        private readonly NorrorelDomainType _domainType = BestmixDomainType.ProductionOrder;

        public override bool CanConfirm { get => _canConfirm; }

        private bool _canConfirm = true;
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_AddExtraMaterials;

        public override NorrorelImage Image => BestmixImage.AddExtraMaterials;
        public NorrorelTranslateToken GroupBoxHeader { get; }

        public NorrorelObservableCollection<SelectionValue<ListProductionOrder>> ProductionOrders { get; }

        public NorrorelMenuItemCollection? Buttons { get; private set; }
        public INorrorelGridContext? GridContext { get; private set; }

        /// <summary>
        /// Set from the server result in Confirm; stays null when no order was selected or the
        /// reason dialog was declined.
        /// </summary>
        public List<int>? ChangedProductionOrderIds { get; private set; }

        public ProductionOrderProjectExtraMaterialsDialogViewModel(IEnumerable<ListProductionOrder> selectedProductionOrders,
            ProductionOrderProjectViewModelHelper viewModelHelper, ApplicationSettings applicationSettings) : base()
        {
            // Orders without update permission are dropped here, so they never appear as rows and
            // cannot be sent.
            _productionOrders = selectedProductionOrders.Where(x => x.HasUpdatePermission).ToList();
            _viewModelHelper = viewModelHelper;
            _applicationSettings = applicationSettings;
            UseModernStyle = false;
            GroupBoxHeader = _domainType.TranslateTokenPlural;
            ProductionOrders = new NorrorelObservableCollection<SelectionValue<ListProductionOrder>>();
        }

        public override Task OnInitialized()
        {
            CacheBeforeAddingProductionOrders();
            GridContext = CreateProductionOrderGridContext();
            return Task.CompletedTask;
        }

        private void CacheBeforeAddingProductionOrders()
        {
            var productIds = _productionOrders.Select(x=>x.ProductId);
            // The returned list is not used; the call is made for its effect on the product cache
            // before the rows that show those products are added.
            ApiClient.ListObjectCache.Get<ListProduct>(productIds);

            ProductionOrders.AddRange(_productionOrders.Select(x => new SelectionValue<ListProductionOrder>(x)));
        }

        public INorrorelGridContext CreateProductionOrderGridContext()
        {
            var ctx = GridContextBuilder.CreateEntitySelectionContext<SelectionValue<ListProductionOrder>, ListProductionOrder>()
                .WithoutAuditFields();

            // The header checkbox starts checked, and toggling it sets IsSelected on every row
            // through SetSelectionForAllPOs.
            ctx.AddFieldCheckBox(BestmixToken.Field_Select, x=> x.IsSelected, isEditable: true)
                .WithShowHeaderCheckBox()
                .WithHeaderCheckboxDefaultChecked()
                .WithHeaderCheckboxChanged(SetSelectionForAllPOs);

            // A delegate, so the grid reads whatever the ProductionOrders collection holds when it
            // asks.
            ctx.DynamicItems = () => ProductionOrders;
            return ctx;
        }

        private void SetSelectionForAllPOs(bool isSelected)
        {
            ProductionOrders.ForEach(sv =>
            {
                sv.IsSelected = isSelected;
            });
        }

        public override async Task<bool> Confirm()
        {
            // CanConfirm reports false from here on, including when the reason dialog is
            // cancelled.
            _canConfirm = false;

            var productionOrderIds = ProductionOrders.Where(x=>x.IsSelected).Select(x=>x.Value.Id).ToList();

            if(productionOrderIds.Count > 0)
            {
                foreach (var id in productionOrderIds)
                {
                    // GetOrAdd creates the change record if it is missing, which the clearing loop
                    // below relies on when it indexes by id.
                    _viewModelHelper.ChangeManagement.ChangesByProductionOrderId.GetOrAdd(id, id => new()).MakeDirty(ProductionOrderChanges.Composition);
                    // An order already recorded as false stays false, because comparing that value
                    // with false yields false.
                    _viewModelHelper.OnlyExtraMaterialsChangedByProductionOrderId[id] = _viewModelHelper.OnlyExtraMaterialsChangedByProductionOrderId.GetValueOrDefault(id) != false;
                }

                var executeAddRejectedMaterials = true;
                if (_viewModelHelper.AskReasonForChange(_applicationSettings))
                {
                    var rfc = new ReasonForChangeViewModel(_viewModelHelper.ReasonForChange);
                    // Declining skips the server call, but the Composition marks set above remain.
                    if (await DialogProvider.ShowDialog(rfc, this) == false)
                        executeAddRejectedMaterials = false;
                }

                if (executeAddRejectedMaterials)
                {
                    using (WaitCursor.CreateWaitCursor(false))
                    using (new BusyIndicator(this))
                    {
                        var argument = new ProductionOrderProjectAddRejectedMaterialsArg(productionOrderIds);
                        // The result JSON is read as
                        // ProductionOrderProjectAddRejectedMaterialsResult to learn which orders
                        // the server actually changed.
                        var result = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectAddRejectedMaterials, argument)).Result.Json.FromJson<ProductionOrderProjectAddRejectedMaterialsResult>();
                        this.ChangedProductionOrderIds = result.ChangedProductionOrderIds;

                        // Only orders the server reports as changed stay dirty; for example, with
                        // 3 selected and 1 returned, the other 2 lose their Composition mark.
                        foreach (var id in productionOrderIds.Except(this.ChangedProductionOrderIds))
                            _viewModelHelper.ChangeManagement.ChangesByProductionOrderId[id].ClearDirty(ProductionOrderChanges.Composition);
                    }
                }
            }

            // Returns true in every path, so the caller learns the outcome from
            // ChangedProductionOrderIds rather than from this value.
            return true;
        }
    }
}
