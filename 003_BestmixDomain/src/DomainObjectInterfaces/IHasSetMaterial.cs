/*
 * Material contract whose SetMaterial takes a non-nullable id together with a material type name.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasSetMaterial : IHasMaterialTypedId, IHasMaterialTypeName, IHasId
    {
        void SetMaterial(int id, string materialTypeName);
    }
}
