using Norrorel.Framework.Notifications;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Main.Products.Helpers
{
    /// <summary>
    /// Carries the notifications behind a product cache update; the array may be null.
    /// </summary>
    public class ProductCacheUpdatedEvent
    {
        [CanBeNull] public EntityNotification[] ProductNotifications { get; set; }
    }
}
