/*
 * Groups a production order change tracker with two flags that request a rebuild of the
 * composition state and a recalculation of the previous order's analysis.
 */
using Bestmix.Domain.Trackers.Procision;

namespace Bestmix.Domain.Dtos.Procision
{
    public class ProductionOrderChangeManagement
    {
        public ProductionOrderChangeManagement()
        {
            // The tracker must exist before Reset runs, because Reset calls Changes.Reset().
            Changes = new ProductionOrderTracker();
            Reset();
        }

        public ProductionOrderTracker Changes { get; }
        public bool RebuildCompositionState { get; set; }
        public bool RecalculatePreviousPoAnalysis { get; set; }

        /// <summary>
        /// Clears tracked changes and sets both flags back to true.
        /// </summary>
        public void Reset()
        {
            Changes.Reset();
            RebuildCompositionState = true;
            RecalculatePreviousPoAnalysis = true;
        }
    }
}
