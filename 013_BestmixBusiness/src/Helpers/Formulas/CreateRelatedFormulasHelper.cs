/*
 * Builds a new RelatedFormulasHelper around the given shared business services, returning a fresh
 * instance on every call.
 */
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
namespace Bestmix.Business.Helpers.Formulas;
public static class CreateRelatedFormulasHelper
{
    public static RelatedFormulasHelper Create(IBestmixSharedBusinessServices _businessServices) => new(_businessServices);
}
