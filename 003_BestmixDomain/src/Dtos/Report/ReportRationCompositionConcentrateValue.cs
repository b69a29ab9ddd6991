/*
 * Adds product-level percentage and batch columns to a ration composition row by scaling the
 * product composition's visual percentage with the concentrate factors inherited from
 * ReportRationCompositionValue.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// Represents Rationcategory data for Report
    /// </summary>
    public class ReportRationCompositionConcentrateValue : ReportRationCompositionValue
    {

        #region Report properties

        /// <summary>
        /// The result is null when there is no product composition value or it has no visual
        /// percentage, and it is unscaled while the factor keeps its 1.0 default.
        /// </summary>
        [JsonIgnore]
        public double? ProductPercentage =>
            (ProductCompositionValue?.VisualAmountPercentage *
             ConcentratePercentageFactor);

        [JsonIgnore]
        public double? ProductBatch => ProductCompositionValue?.VisualAmountPercentage *
                                       ConcentrateBatchFactor;

        #endregion
    }
}
