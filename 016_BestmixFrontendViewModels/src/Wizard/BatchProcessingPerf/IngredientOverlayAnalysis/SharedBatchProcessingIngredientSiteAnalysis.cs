/*
 * Shared wizard state for batch processing of ingredient site-overlay analyses. It holds the
 * configuration and pending-change flags and exposes the site overlay helper as the equation
 * preview executor. Both flags start as true, so the wizard sees pending, changed values from the
 * start.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IHasEquationPreview;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis
{
    public class SharedBatchProcessingIngredientSiteAnalysis :
        ISharedEquationPreview,
        ISharedConfiguration, ISharedPendingChanges
    {
        public SharedBatchProcessingIngredientSiteAnalysis(
            BatchProcessingIngredientSiteOverlayAnalysisHelper batchProcessingIngredientOverlayAnalysisHelper)
        {
            BatchProcessingIngredientOverlayAnalysisHelper =
                batchProcessingIngredientOverlayAnalysisHelper;
            HasPendingChanges = ValuesChanged = true;
        }

        public BatchProcessingIngredientSiteOverlayAnalysisHelper
            BatchProcessingIngredientOverlayAnalysisHelper { get; }

        public Configuration Configuration { get; set; }

        public bool HasPendingChanges { get; set; }
        public bool ValuesChanged { get; set; }

        /// <summary>
        /// The helper passed to the constructor doubles as the preview executor.
        /// </summary>
        public ICanExecuteEquationPreview CanExecuteEquationPreview
            => BatchProcessingIngredientOverlayAnalysisHelper;

        /// <summary>
        /// Ties this state to the ingredient site overlay type.
        /// </summary>
        public string ForDomainTypeName => BestmixDomainType.IngredientSiteOverlay.Name;
    }
}
