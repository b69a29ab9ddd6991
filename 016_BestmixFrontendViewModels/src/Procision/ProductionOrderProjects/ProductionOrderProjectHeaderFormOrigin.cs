/*
 * Flag enum recording which view opened the project header form. The values are distinct bits, so
 * they combine; for example, 2 OR 4 gives 6.
 */
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects;

[Flags]
public enum ProductionOrderProjectHeaderFormOrigin
{
    None = 0,
    CreateNewView = 1,
    EditGeneralView = 2,
    EditParameterView = 4,
}
