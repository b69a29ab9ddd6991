/*
 * Shared state of the send-products wizard: product and product communication id lists, two filter
 * names, and the pending-changes flag.
 */
using System.Collections.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.SendProducts
{
    public interface ISharedSendProductsInfo : ISharedPendingChanges
    {
        List<int> ProductIds { get; set; }
        List<int> ProductCommunicationIds { get; set; }
        string FilterProductsName { get; set; }
        string UserFilterProductsName { get; set; }
    }
}
