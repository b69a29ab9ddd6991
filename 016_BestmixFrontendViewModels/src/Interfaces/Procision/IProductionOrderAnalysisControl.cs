/*
 * Declares the contract for a production order analysis control. It exposes a collection of
 * analysis rows, along with the grid context, filter and sequencer built over that same row type.
 * It also provides a menu of analysis buttons, a nutrient selection form context and an analysis
 * controller. Callers pass the order, product and row collection to the async InitializeAnalysis.
 */
#nullable enable
namespace Bestmix.Frontend.ViewModels.Interfaces.Procision
{
    /// <summary>
    /// Inherits IHasDisplayToken, so implementers must also supply its display token member.
    /// </summary>
    public interface IProductionOrderAnalysisControl : Norrorel.Framework.DomainObjectInterfaces.IHasDisplayToken
    {
        bool Initialized { get; }

        Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection AnalysisButtons { get; }

        Norrorel.Framework.Frontend.Classes.Form.INorrorelFormContext NutrientSelectionTableFormContext { get; }

        Bestmix.Domain.Dtos.Calvaria.Rows.ProductionOrderAnalysisRowCollection Analysis { get; }

        Norrorel.Framework.Frontend.Classes.Grid.NorrorelGridContext<Bestmix.Domain.Dtos.Calvaria.Rows.ProductionOrderAnalysisRow> AnalysisContext { get; }

        Norrorel.Framework.DynamicQueries.NorrorelFilter<Bestmix.Domain.Dtos.Calvaria.Rows.ProductionOrderAnalysisRow> AnalysisFilter { get; }

        Norrorel.Framework.DynamicQueries.NorrorelSequencer<Bestmix.Domain.Dtos.Calvaria.Rows.ProductionOrderAnalysisRow, int> AnalysisContextSequencer { get; }

        Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.IProductionOrderAnalysisController ProductionOrderAnalysisController { get; }

        System.Threading.Tasks.Task InitializeAnalysis(
            Bestmix.Domain.DomainObjects.Procision.ProductionOrder productionOrder,
            Bestmix.Domain.DomainObjects.Formulas.Product product,
            Bestmix.Domain.Dtos.Calvaria.Rows.ProductionOrderAnalysisRowCollection analysis);
    }
}
