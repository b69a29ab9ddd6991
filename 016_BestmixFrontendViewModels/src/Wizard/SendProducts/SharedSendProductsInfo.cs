/*
 * Holds the wizard's shared state: the product page writes ProductIds and the pending flag, and
 * the communication page reads them and writes ProductCommunicationIds.
 */
using System.Collections.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.SendProducts;

public class SharedSendProductsInfo : ISharedSendProductsInfo, ISharedPendingChanges
{
    public List<int> ProductIds { get; set; }
    public List<int> ProductCommunicationIds { get; set; }
    public string FilterProductsName { get; set; }
    public string UserFilterProductsName { get; set; }
    public bool HasPendingChanges { get; set; }
}
