/*
 * Copies the visual minimum, maximum, quantity and batch bounds of a material constraint into a
 * flat DTO and writes them back. ToDto reads every value, including the read-only
 * QuantityPerBatch, and passes it through the constructor. FromDto assigns only the settable
 * values to the target, so a round trip leaves the target's QuantityPerBatch as it was. The
 * constraint type is kept only as its name, and the typed value is resolved from that name on each
 * read.
 */
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public class VisualMinMaxBatchQuantityDto : IHasVisualMinMaxBatchQuantity
    {
        /// <summary>
        /// Takes every value at once because QuantityPerBatch is get-only and cannot be set
        /// anywhere else. With no parameterless constructor, Json.NET deserialization also goes
        /// through this constructor and matches parameters to properties by name.
        /// </summary>
        public VisualMinMaxBatchQuantityDto(string constraintTypeName, bool use, double? visualMinimum, double? visualMaximum, double? allocatedQuantity, double? visualMinimumQuantity, double? visualMaximumQuantity, double? quantityPerBatch, double? visualMinimumBatch, double? visualMaximumBatch)
        {
            ConstraintTypeName = constraintTypeName;
            Use = use;
            VisualMinimum = visualMinimum;
            VisualMaximum = visualMaximum;
            AllocatedQuantity = allocatedQuantity;
            VisualMinimumQuantity = visualMinimumQuantity;
            VisualMaximumQuantity = visualMaximumQuantity;
            QuantityPerBatch = quantityPerBatch;
            VisualMinimumBatch = visualMinimumBatch;
            VisualMaximumBatch = visualMaximumBatch;
        }

        public string ConstraintTypeName { get; set; }

        /// <summary>
        /// Excluded from JSON so that only ConstraintTypeName is stored. Each read resolves the
        /// name again, so changing the name changes this value.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType => BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName);

        public bool Use { get; set; }

        public double? VisualMinimum { get; set; }

        public double? VisualMaximum { get; set; }

        public double? AllocatedQuantity { get; set; }

        public double? VisualMinimumQuantity { get; set; }

        public double? VisualMaximumQuantity { get; set; }

        /// <summary>
        /// Fixed at construction; FromDto cannot carry it over to the target.
        /// </summary>
        public double? QuantityPerBatch { get; }

        public double? VisualMinimumBatch { get; set; }
        public double? VisualMaximumBatch { get; set; }
    }

    public static class IHasVisualMinMaxBatchQuantityExtensions
    {
        /// <summary>
        /// Builds a detached snapshot. The values are a string, a bool and nullable doubles, so
        /// later edits to the source do not show in the DTO.
        /// </summary>
        public static VisualMinMaxBatchQuantityDto ToDto(this IHasVisualMinMaxBatchQuantity hasVisualMinMaxBatchQuantity)
        {
            var dto = new VisualMinMaxBatchQuantityDto(hasVisualMinMaxBatchQuantity.ConstraintTypeName, hasVisualMinMaxBatchQuantity.Use, hasVisualMinMaxBatchQuantity.VisualMinimum, hasVisualMinMaxBatchQuantity.VisualMaximum, hasVisualMinMaxBatchQuantity.AllocatedQuantity, hasVisualMinMaxBatchQuantity.VisualMinimumQuantity, hasVisualMinMaxBatchQuantity.VisualMaximumQuantity, hasVisualMinMaxBatchQuantity.QuantityPerBatch, hasVisualMinMaxBatchQuantity.VisualMinimumBatch, hasVisualMinMaxBatchQuantity.VisualMaximumBatch);

            return dto;
        }

        /// <summary>
        /// Overwrites every settable value on the target, nulls included. For example, a DTO with a
        /// null VisualMinimum clears the target's VisualMinimum.
        /// </summary>
        public static void FromDto(this IHasVisualMinMaxBatchQuantity hasVisualMinMaxBatchQuantity, VisualMinMaxBatchQuantityDto dto)
        {
            hasVisualMinMaxBatchQuantity.ConstraintTypeName = dto.ConstraintTypeName;
            hasVisualMinMaxBatchQuantity.Use = dto.Use;
            hasVisualMinMaxBatchQuantity.VisualMinimum = dto.VisualMinimum;
            hasVisualMinMaxBatchQuantity.VisualMaximum = dto.VisualMaximum;
            hasVisualMinMaxBatchQuantity.AllocatedQuantity = dto.AllocatedQuantity;
            hasVisualMinMaxBatchQuantity.VisualMinimumQuantity = dto.VisualMinimumQuantity;
            hasVisualMinMaxBatchQuantity.VisualMaximumQuantity = dto.VisualMaximumQuantity;
            // QuantityPerBatch has no setter
            hasVisualMinMaxBatchQuantity.VisualMinimumBatch = dto.VisualMinimumBatch;
            hasVisualMinMaxBatchQuantity.VisualMaximumBatch = dto.VisualMaximumBatch;
        }
    }
}
