/*
 * Analysis control for one production order. InitializeAnalysis receives the order, its product
 * and prebuilt analysis rows, and an Initialized flag and a typed analysis grid context are
 * exposed. A synchronous hook runs after nutrient table selection, and there is Clear.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders.ProductionOrderDetail;

public interface IProductionOrderProjectProductionOrderAnalysisControlViewModel
{
    bool Initialized { get; }

    NorrorelGridContext<ProductionOrderAnalysisRow> AnalysisContext { get; }

    void OnAfterNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable);

    Task InitializeAnalysis(ProductionOrder productionOrder, Product product, ProductionOrderAnalysisRowCollection analysis);

    void Clear();
}
