using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    /// <summary>
    ///     Collection of ProductionOrderNutrientControlLotCompositionRow
    /// </summary>
    public sealed class ProductionOrderNutrientControlLotCompositionRowCollection : NorrorelObservableCollection<ProductionOrderNutrientControlLotCompositionRow>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ProductionOrderNutrientControlLotCompositionRowCollection" /> class.
        /// </summary>
        public ProductionOrderNutrientControlLotCompositionRowCollection()
        {
        }


        ///<summary>
        /// Initializes a new instance of the <see cref="ProductionOrderNutrientControlLotCompositionRowCollection" /> class.
        ///</summary>
        ///<param name="items">The items.</param>
        public ProductionOrderNutrientControlLotCompositionRowCollection(System.Collections.Generic.IEnumerable<ProductionOrderNutrientControlLotCompositionRow> items) : base(items)
        {
        }
    }
}
