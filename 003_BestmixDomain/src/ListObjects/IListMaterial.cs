using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// A formula or production order that can be used as a material, as it stands in lists.
    /// </summary>
    public interface IListMaterial : IListObject, IHasCode, IHasDescription, IHasExtendedDescription, IHasSite, IHasCustomer, IHasVersion
    {
    }
}
