/*
 * Asynchronously creates and returns a new domain object, with subType defaulting to
 * default(NorrorelDomainSubType).
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanCreateNew
{
    Task<IDomainObject> CreateNew(NorrorelDomainSubType subType = default);
    bool CanCreateNew { get; }
}
