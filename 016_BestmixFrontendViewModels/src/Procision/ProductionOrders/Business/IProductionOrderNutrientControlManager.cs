using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business
{
    /// <summary>
    /// Loads, shows and invalidates the NutrientControl for a production order.
    /// </summary>
    public interface IProductionOrderNutrientControlManager
    {
        /// <summary>
        /// Laadt en toont de NutrientControl voor de huidige ProductionOrder.
        /// </summary>
        /// <param name="entity">Huidige productieorder</param>
        /// <param name="compositionViewModel">ViewModel voor nutrientgrid</param>
        /// <returns>Task</returns>
        public Task ShowNutrientControl(
            ProductionOrder entity,
            ProductionOrderCompositionViewModel compositionViewModel);

        /// <summary>
        /// Invalideer de NutrientControl als de gegeven LotId in gekoppeld is met de NutrientControl.
        /// </summary>
        /// <param name="entity">Huidige productionOrder</param>
        /// <param name="lotCompositionRows">De Lotrijen</param>
        /// <param name="invalidateProductionOrder">Invalidate de huidige product order</param>
        /// <returns>Task</returns>
        public Task InvalidateNutrientControl(
            ProductionOrder entity,
            IEnumerable<ProductionOrderLotCompositionRow> lotCompositionRows,
            bool invalidateProductionOrder);
    }
}
