/*
 * Unit system contract holding base and default unit ids, decimals settings, nutrient display
 * formatters and a settable nutrient lookup by id.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IUnitSystem : IHasId, IHasCode
    {
        ParameterDecimalsValueCollection ParameterDecimalsValues { get; set; }

        NutrientDisplayFormatterCollection NutrientDisplayFormatters { get; set; }

        /// <summary>
        /// The weight, currency, other, analysis weight-base and composition unit ids are
        /// non-nullable; the volume ids and the density id can be null.
        /// </summary>
        int BaseUnitWeightId { get; set; }

        int? BaseUnitVolumeId { get; set; }

        int BaseUnitCurrencyId { get; set; }

        int BaseUnitOtherId { get; set; }

        int WeightBaseForAnalysisUnitId { get; set; }

        int CompositionUnitId { get; set; }

        int? CompositionVolumeUnitId { get; set; }

        int? AnalysisVolumeUnitId { get; set; }

        int? DensityUnitId { get; set; }

        Dictionary<int, INutrient> NutrientById { get; set; }

        /// <summary>
        /// Takes a nullable nutrient id; how a null or unknown id is handled is left to
        /// implementers.
        /// </summary>
        NutrientDisplayFormatter GetFormatter(int? nutrientId);
    }
}
