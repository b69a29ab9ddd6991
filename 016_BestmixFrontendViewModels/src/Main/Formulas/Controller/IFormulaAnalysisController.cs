/*
 * Declares a formula analysis controller that builds analysis rows and exposes them with their
 * grid context, filter and int-typed sequencer. It also holds a settable nutrient selection table
 * and a reference-fields flag. It offers applying the nutrient selection, rebinding, clearing and
 * refreshing nutritional info charts.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Controller
{
    public interface IFormulaAnalysisController
    {
        /// <summary>
        /// refresh defaults to false, so a bare BuildAnalysis() call passes false.
        /// </summary>
        Task BuildAnalysis(bool refresh = false);

        NorrorelGridContext<AnalysisRow> AnalysisContext { get; }

        AnalysisRowCollection Analysis { get; }

        NorrorelFilter<AnalysisRow> AnalysisFilter { get; }

        NorrorelSequencer<AnalysisRow, int> AnalysisContextSequencer { get; }

        bool Initialized { get; }

        bool ShowReferenceFields { get; set; }

        ListNutrientSelectionTable NutrientSelectionTable { get; set; }

        Task ApplyNutrientSelection();

        void RebindAnalysis();

        void Clear();

        Task RefreshNutritionalInfoCharts();
    }
}
