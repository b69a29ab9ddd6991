/*
 * A production order edit part that hosts two constraint tabs, a sum grid and a ratio grid, which
 * share one constraints controller. The constructor reads the composition-decimals user setting,
 * builds the shared controller from the entity and a new working data set, then creates both tabs.
 * Each tab gets a grid setting key tied to the current template, and the sum tab is made active
 * first. Composition syncs are passed on to both tabs, and entity updates are copied into the
 * shared controller.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ConsolidatedInternalConstraints;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

public sealed class ProductionOrderConsolidatedInternalConstraintsViewModel :
    EditViewModelPartBase<ProductionOrder>
{
    private readonly ProductionOrderConsolidatedInternalConstraintsController _constraintsController;
    private readonly ProductionOrderConsolidatedInternalConstraintsSumControlViewModel _constraintsSumControl;
    private readonly ProductionOrderConsolidatedInternalConstraintsRatioControlViewModel _constraintsRatioControl;
    private readonly IProductionOrderStateHelper _viewModelStateHelper;

    public IProductionOrderConsolidatedInternalConstraintsController ConstraintsController { get; }

    public IProductionOrderConsolidatedInternalConstraintsTabViewModel ConstraintsSumControl { get; }
    public IProductionOrderConsolidatedInternalConstraintsTabViewModel ConstraintsRatioControl { get; }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ConsolidatedInternalConstraints;

    public ProductionOrderConsolidatedInternalConstraintsViewModel(IProductionOrderStateHelper viewModelStateHelper,
        ICanSyncCompositionState canSyncCompositionState)
    {
        var workingDataSet = new WorkingDataSet(ClientContext);

        // Falls back to 4 when the setting is absent; a stored JSON value of 2 would give 2
        // decimals.
        var compositeDecimals =
            UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_CompositionDecimals
                .Name)?.FromJson<int>() ?? 4;

        _viewModelStateHelper = viewModelStateHelper;

        // This single controller instance goes to both tabs, so they work on the same entity and
        // working data set.
        _constraintsController = new ProductionOrderConsolidatedInternalConstraintsController(Entity,
            viewModelStateHelper, workingDataSet, compositeDecimals);

        // The sum and ratio grids use different base keys combined with the template Id, so each
        // grid keeps its own settings per template.
        _constraintsSumControl =
            new ProductionOrderConsolidatedInternalConstraintsSumControlViewModel(_constraintsController,
                canSyncCompositionState,
                ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(
                    UserSettingKey.ProductionOrder_Edit_ConsolidatedInternalSumGrid,
                    _viewModelStateHelper.Template.Id));

        _constraintsRatioControl =
            new ProductionOrderConsolidatedInternalConstraintsRatioControlViewModel(_constraintsController,
                canSyncCompositionState,
                ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(
                    UserSettingKey.ProductionOrder_Edit_ConsolidatedInternalRatioGrid,
                    _viewModelStateHelper.Template.Id));

        Items.Add(_constraintsSumControl);
        Items.Add(_constraintsRatioControl);
        // The sum tab is the one shown first.
        ActiveItem = _constraintsSumControl;

        ConstraintsController = _constraintsController;
        ConstraintsSumControl = _constraintsSumControl;
        ConstraintsRatioControl = _constraintsRatioControl;
    }

    public async Task OnSyncComposition()
    {
        // The awaits run one after the other, so the ratio tab is notified only after the sum tab
        // finishes, and not at all if the sum tab throws.
        await ConstraintsSumControl.OnSyncComposition();
        await ConstraintsRatioControl.OnSyncComposition();
    }

    public override void UpdateEntity(IDomainObject entity)
    {
        base.UpdateEntity(entity);
        // The controller was built with the earlier Entity, so the new one is copied in here; both
        // tabs read ConstraintsController.Entity.Id when syncing.
        _constraintsController.Entity = Entity;
    }
}
