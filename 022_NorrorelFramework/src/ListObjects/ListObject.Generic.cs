/*
 * Ties a list object's mapped domain type to the one looked up for the type argument T.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.ListObjects;

public abstract class ListObject<T> : ListObject
{
    public sealed override NorrorelDomainType GetMappedDomainType()
    {
        return NorrorelDomainType.GetByType<T>();
    }
}
