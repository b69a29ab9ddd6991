/*
 * Exposes a view model's domain object; the covariant generic version narrows Entity to T by
 * hiding the base property with new.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface IHasEntity
{
    IDomainObject Entity { get; }
    bool IsNewlyCreatedEntity { get; set; }
}

public interface IHasEntity<out T> : IHasEntity where T : class, IDomainObject
{
    new T Entity { get; }
}
