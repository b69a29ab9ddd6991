using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjects
{
    /// <summary>
    /// A saved query whose execution yields entity ids; private when it belongs to a user.
    /// </summary>
    public interface IQueryDefinition : IHasId, IHasCode, IHasDisplayValue, IHasIsPrivate
    {
        string DescriptionText { get; }
        NorrorelDomainType DomainType { get; }
    }
}
