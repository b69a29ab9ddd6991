/*
 * Transfer contract between two dimensions, each exposed as a get-only id and a ListDimension
 * object.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasTransfer : IHasMaterialTypedId, IHasMaterialTypeName, IHasId, IHasSite, IHasConsumption, IHasUseMinMaxLowerUpperLimit
    {
        int FromDimensionId { get; }

        ListDimension FromDimension { get; }

        int ToDimensionId { get; }

        ListDimension ToDimension { get; }

        double? VisualPrice { get; set; }

        /// <summary>
        /// Price, VisualPrice and Cost are separate nullable setters; the contract does not compute
        /// one from another.
        /// </summary>
        double? Price { get; set; }

        double? Cost { get; set; }
    }
}
