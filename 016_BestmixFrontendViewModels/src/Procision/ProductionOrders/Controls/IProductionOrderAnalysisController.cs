/*
 * Connects the production order analysis grid to the rest of the screen. Editing a nutrient
 * constraint value and setting the analysis grid each have a handler method and a matching event
 * that other parts can subscribe to.
 */
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    /// <summary>
    /// Interface tussen control en integrate van de productionOrderAnalyse functionaliteit
    /// </summary>
    public interface IProductionOrderAnalysisController
    {
        /// <summary>
        /// This is async and receives the order being edited together with the nutrient argument,
        /// while the grid-set handler below is synchronous.
        /// </summary>
        Task OnNutrientConstraintValueEdited(ProductionOrder productionOrder, ProductionOrderSetNutrientValueArg nutrientArg);
        void OnAnalysisGridSet(EFocusedScreenSection lastFocusedGridSection);

        event EventHandler<NutrientValueChangedEventArgs> NutrientConstraintValueEdited;
        event EventHandler<ProductionOrderGridChangedEventArgs> AnalysisGridSet;
    }
}
