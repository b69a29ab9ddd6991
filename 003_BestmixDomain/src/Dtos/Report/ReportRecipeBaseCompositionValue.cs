/*
 * Extends the formula composition row with columns that restate its amounts relative to a main
 * formula by multiplying them with PercentageFactorInMain, which defaults to 1.0. The SubProducts
 * columns return the same values as their SubFormulas counterparts. The product percentage and
 * batch columns scale the product composition's visual percentage by the inherited
 * PercentageFactor and BatchFactor.
 */
using Norrorel.Framework.Reporting;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// Represents Recipe composition for report
    /// </summary>
    public class ReportRecipeBaseCompositionValue : ReportFormulaCompositionValue
    {
        /// <summary>
        /// With the default of 1.0, each InMain column equals its base value, so Amount 12 gives
        /// PercentageInMain 12, while a factor of 0.5 gives 6.
        /// </summary>
        private double _percentageFactorInMain = 1.0;

        #region Report properties

        public double PercentageFactorInMain
        {
            get { return _percentageFactorInMain; }
            set
            {
                if (value == _percentageFactorInMain)
                    return;
                _percentageFactorInMain = value;

                // notify changes
                NotifyOfPropertyChange(() => PercentageInMain);
                // Notifies every InMain column, including the SubProducts aliases, because each of
                // them derives from this factor.
                NotifyOfPropertyChange(() => ProductPercentageInMain);
                NotifyOfPropertyChange(() => BatchInMain);
                NotifyOfPropertyChange(() => ProductBatchInMain);
                NotifyOfPropertyChange(() => AmountInMainOption);
                NotifyOfPropertyChange(() => ProductAmountInMainOption);
                NotifyOfPropertyChange(() => RoundedWeightInMain);
                NotifyOfPropertyChange(() => ProductRoundedWeightInMain);
                NotifyOfPropertyChange(() => PercentageFactorInMain);
            }
        }

        //Visual values
        [JsonIgnore]
        public double? ProductPercentage => (ProductCompositionValue?.VisualAmountPercentage *
                                            PercentageFactor);

        [JsonIgnore]
        public double? ProductBatch => (ProductCompositionValue?.VisualAmountPercentage * BatchFactor);

        /// <summary>
        /// Null whenever Amount is null, and the same holds for Batch, AmountOption and
        /// RoundedWeight in the columns below.
        /// </summary>
        [JsonIgnore]
        [ReportDataSourceCategory("SubFormulas")]
        public double? PercentageInMain => (Amount * PercentageFactorInMain);

        /// <summary>
        /// Batch is scaled by the percentage factor in main as well, not by a separate batch
        /// factor.
        /// </summary>
        [JsonIgnore]
        [ReportDataSourceCategory("SubFormulas")]
        public double? BatchInMain => (Batch * PercentageFactorInMain);

        [JsonIgnore]
        [ReportDataSourceCategory("SubFormulas")]
        public double? AmountInMainOption => (AmountOption * PercentageFactorInMain);

        [JsonIgnore]
        [ReportDataSourceCategory("SubFormulas")]
        public double? RoundedWeightInMain => (RoundedWeight * PercentageFactorInMain);

        //product visual values
        [JsonIgnore]
        [ReportDataSourceCategory("SubProducts")]
        public double? ProductPercentageInMain => PercentageInMain;

        /// <summary>
        /// The SubProducts aliases add no logic of their own, so changing a SubFormulas column also
        /// changes the matching alias.
        /// </summary>
        [JsonIgnore]
        [ReportDataSourceCategory("SubProducts")]
        public double? ProductBatchInMain => BatchInMain;

        [JsonIgnore]
        [ReportDataSourceCategory("SubProducts")]
        public double? ProductAmountInMainOption => AmountInMainOption;

        [JsonIgnore]
        [ReportDataSourceCategory("SubProducts")]
        public double? ProductRoundedWeightInMain => RoundedWeightInMain;
        #endregion
    }
}
