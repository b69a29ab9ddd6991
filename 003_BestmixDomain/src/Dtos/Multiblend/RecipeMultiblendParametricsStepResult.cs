/*
 * Records one parametric step: its step value, an optional second step value, the multiblend
 * price, and two lists of consumption entries built from constraint rows. The constructor is
 * private, so CreateResult is the only way to build an instance. CreateResult fills
 * MaterialComposition from the material constraints and ConsolidatedMaterialComposition from the
 * consolidated constraints. Both lists use the same mapping, in which a row without a dimension id
 * takes the current dimension id.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendParametricsStepResult
    {

        /// <summary>
        /// One consumption entry for a material at a dimension and site. Consumption may be null,
        /// and dimension and site can still be changed after creation.
        /// </summary>
        public class CompositionValue
        {
            public CompositionValue(NorrorelTypedId materialTypedId,
                                    int? dimensionId,
                                    int siteId,
                                    double? consumption)
            {
                MaterialTypedId = materialTypedId;
                DimensionId = dimensionId;
                SiteId = siteId;
                Consumption = consumption;
            }

            public NorrorelTypedId MaterialTypedId { get; }

            public int? DimensionId { get; set; }

            public int SiteId { get; set; }

            public double? Consumption { get; }
        }

        public double Step { get; }

        public double? Step2 { get; }

        public double MultiblendPrice { get; }

        public List<CompositionValue> MaterialComposition { get; set; }

        public List<CompositionValue> ConsolidatedMaterialComposition { get; set; }

        /// <summary>
        /// The generic T lets any blob row type that carries a material, site, dimension and
        /// consumption feed the list. Example: with currentDimensionId 4, a row whose DimensionId
        /// is null becomes an entry with dimension 4, while a row with dimension 2 keeps 2.
        /// </summary>
        public static RecipeMultiblendParametricsStepResult CreateResult<T>(double step, double? step2, double multiblendPrice, int currentDimensionId, IEnumerable<T> materialConstraints, FormulaProjectConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints) where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasDimension, IHasConsumption
        {
            var result = new RecipeMultiblendParametricsStepResult(step, step2, multiblendPrice);

            // Both inputs are enumerated once here, and the entries keep the input order.
            result.MaterialComposition.AddRange(materialConstraints.Select(x => new CompositionValue(x.MaterialTypedId, x.DimensionId ?? currentDimensionId, x.SiteId, x.Consumption)));
            result.ConsolidatedMaterialComposition.AddRange(consolidatedMaterialConstraints.Select(x => new CompositionValue(x.MaterialTypedId, x.DimensionId ?? currentDimensionId, x.SiteId, x.Consumption)));

            return result;
        }

        /// <summary>
        /// Creates both lists empty so CreateResult can add to them with AddRange.
        /// </summary>
        private RecipeMultiblendParametricsStepResult(double step, double? step2, double multiblendPrice)
        {
            Step = step;
            Step2 = step2;
            MultiblendPrice = multiblendPrice;
            MaterialComposition = new List<CompositionValue>();
            ConsolidatedMaterialComposition = new List<CompositionValue>();
        }
    }
}
