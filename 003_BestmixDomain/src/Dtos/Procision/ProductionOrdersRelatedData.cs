/*
 * Groups data derived for each production order: its material tree, lot-to-material links, node
 * data, evaporation factors per parent node, and lot ids per linked material. Each map is keyed
 * first by order id, and all of them start empty. Reset empties everything, while Clear keeps the
 * material trees. AllInvolvedMainProductionOrderIds reads the tree keys, so it still lists the
 * same orders after Clear.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Domain.Dtos.Procision;

public class ProductionOrdersRelatedData
{
    public ProductionOrdersRelatedData()
    {
        MaterialTreeByMainProductionOrderId = new Dictionary<int, MaterialTree>();
        LinkedMaterialTypedIdByLotIdByMainProductionOrderId = new Dictionary<int, Dictionary<int, NorrorelTypedId>>();
        ProductionOrderDataByNodeIdByMainProductionOrderId = new Dictionary<int, Dictionary<int, ProductionOrderMaterialNodeData>>();
        EvaporationFactorByParentNodeIdByMainProductionOrderId = new Dictionary<int, Dictionary<int, double>>();
        LotIdsByLinkedMaterialTypedIdByProductionOrderId = new Dictionary<int, Dictionary<NorrorelTypedId, List<int>>>();
    }

    public Dictionary<int, MaterialTree> MaterialTreeByMainProductionOrderId { get; set; }

    public Dictionary<int, Dictionary<int, NorrorelTypedId>> LinkedMaterialTypedIdByLotIdByMainProductionOrderId { get; set; }

    public Dictionary<int, Dictionary<int, ProductionOrderMaterialNodeData>> ProductionOrderDataByNodeIdByMainProductionOrderId { get; set; }
    
    public Dictionary<int, Dictionary<int, double>> EvaporationFactorByParentNodeIdByMainProductionOrderId { get; set; }
    
    /// <summary>
    /// The inner map can hold several lot ids under one linked material typed id.
    /// </summary>
    public Dictionary<int, Dictionary<NorrorelTypedId, List<int>>> LotIdsByLinkedMaterialTypedIdByProductionOrderId { get; set; }

    /// <summary>
    /// The ids of all main production orders that have a material tree here.
    /// </summary>
    public IEnumerable<int> AllInvolvedMainProductionOrderIds => MaterialTreeByMainProductionOrderId.Keys;

    public void Reset()
    {
        MaterialTreeByMainProductionOrderId.Clear();

        Clear();
    }

    /// <summary>
    /// Leaves MaterialTreeByMainProductionOrderId in place; only Reset removes the trees.
    /// </summary>
    public void Clear()
    {
        LinkedMaterialTypedIdByLotIdByMainProductionOrderId.Clear();

        ProductionOrderDataByNodeIdByMainProductionOrderId.Clear();

        EvaporationFactorByParentNodeIdByMainProductionOrderId.Clear();

        LotIdsByLinkedMaterialTypedIdByProductionOrderId.Clear();
    }
}
