/*
 * Bit flags naming which view opened the production order header form. None is 0 and values
 * combine by OR; for example, 1 OR 2 gives 3.
 */
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

[Flags]
public enum ProductionOrderHeaderFormOrigin
{
    None = 0,
    CreateNewView = 1,
    EditGeneralView = 2,
    EditParameterView = 4,
}
