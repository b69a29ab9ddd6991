/*
 * Wraps a single composition control view model and forwards initialization, material selection,
 * sync state and clearing to it. The constructor builds that control from the same arguments,
 * unchanged. The wrapper exposes the child grids and the Initialized flag as read-through
 * properties, and shows the composition navigation token as its display text.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders.ProductionOrderDetail;

public sealed class ProductionOrderProjectProductionOrderCompositionWrapperViewModel : ViewModelBase, IProductionOrderProjectProductionOrderCompositionDecoratorViewModel
{
    public ProductionOrderProjectProductionOrderCompositionWrapperViewModel(IProductionOrderProjectProductionOrdersController productionOrdersController,
        BestmixProductionOrderCompositionView compositionView,
        NorrorelUserSettingKey layoutControlUserSettingKey,
        NorrorelUserSettingKey lotCompositionGridSettingKey, NorrorelUserSettingKey lotCompositionViewFilterSettingKey, List<NorrorelGridTemplateSetting> lotGridTemplateSettings,
        NorrorelUserSettingKey materialCompositionGridSettingKey, NorrorelUserSettingKey materialCompositionViewFilterSettingKey, List<NorrorelGridTemplateSetting> materialGridTemplateSettings,
        ITemplateWithNutrientSelections template,
        bool isSingleLevel)
    {
        // Assigned through the property setter, so the setter's change notifications also fire
        // here.
        ProductionOrderCompositionControl = new ProductionOrderProjectProductionOrderCompositionControlViewModel(productionOrdersController,
                                                                                                                 compositionView,
                                                                                                                 layoutControlUserSettingKey,
                                                                                                                 lotCompositionGridSettingKey, lotCompositionViewFilterSettingKey, lotGridTemplateSettings,
                                                                                                                 materialCompositionGridSettingKey, materialCompositionViewFilterSettingKey, materialGridTemplateSettings,
                                                                                                                 template,
                                                                                                                 isSingleLevel);
    }

    private IProductionOrderProjectProductionOrderCompositionControlViewModel _projectProductionOrderCompositionViewModel;

    public IProductionOrderProjectProductionOrderCompositionControlViewModel ProductionOrderCompositionControl
    {
        get => _projectProductionOrderCompositionViewModel;
        // Replacing the control changes what the read-through properties return, so the setter
        // raises PropertyChanged for each of them as well as for itself.
        set
        {
            if (Equals(_projectProductionOrderCompositionViewModel, value))
            {
                return;
            }

            _projectProductionOrderCompositionViewModel = value;

            OnPropertyChanged(nameof(CompositionMaterialsControl));
            OnPropertyChanged(nameof(CompositionLotsControl));
            OnPropertyChanged(nameof(Initialized));

            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Display text for this page, taken from the composition navigation token.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;
    /// <summary>
    /// Both grid properties read through to the current control and are null if that control has no
    /// grid.
    /// </summary>
    public ProductionOrderCompositionMaterialsControlViewModel? CompositionMaterialsControl => ProductionOrderCompositionControl.CompositionMaterialsControl;
    public ProductionOrderCompositionLotsControlViewModel? CompositionLotsControl => ProductionOrderCompositionControl.CompositionLotsControl;

    /// <summary>
    /// With the control built in the constructor, repeated calls are ignored until Clear runs.
    /// </summary>
    public Task InitializeComposition(ProductionOrder productionOrder, ProductionOrderMaterialCompositionRowCollection compositionMaterialRows, ProductionOrderLotCompositionRowCollection compositionLotRows)
    {
        return ProductionOrderCompositionControl.InitializeComposition(productionOrder, compositionMaterialRows, compositionLotRows);
    }

    /// <summary>
    /// The inner control normalizes the material id and re-applies the lots filter.
    /// </summary>
    public Task OnSelectedMaterialChanged(NorrorelTypedId materialTypedId, int parentProductionOrderId, int parentNodeId, int productMasterId)
    {
        return ProductionOrderCompositionControl.OnSelectedMaterialChanged(materialTypedId, parentProductionOrderId, parentNodeId, productMasterId);
    }

    /// <summary>
    /// Computed from the inner control each time it is read.
    /// </summary>
    public bool Initialized => ProductionOrderCompositionControl.Initialized;

    public void SyncStateChanged(bool synced)
    {
        ProductionOrderCompositionControl.SyncStateChanged(synced);
    }

    /// <summary>
    /// Forwards to the inner control, which empties both grids and resets Initialized, only if it
    /// was initialized.
    /// </summary>
    public void Clear()
    {
        ProductionOrderCompositionControl.Clear();
    }
}
