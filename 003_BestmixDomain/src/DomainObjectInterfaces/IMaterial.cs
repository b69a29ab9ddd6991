/*
 * Material contract built from framework id, type name, display, image, code, description and
 * price interfaces, adding a nullable get-only Sequence.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IMaterial : IHasId, IHasMaterialTypeName, IHasDisplayValue, IHasImage, IHasCode, IHasDescription, IHasExtendedDescription, IHasHistoricalPrice
    {
        int? Sequence { get; }
    }
}
