/*
 * Carries the entity notifications sent when the production order cache is updated; the array may
 * be null.
 */
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Helpers
{
    public class ProductionOrderCacheUpdatedEvent
    {
        [CanBeNull] public EntityNotification[] ProductionOrderNotifications { get; set; }
    }
}
