/*
 * Carries the loaded production orders, products, lots, templates, previous-order links and
 * formula cache as plain lists and maps. These match the preload collections that the shared state
 * keeps in id-keyed dictionaries. Every property is settable and starts null.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Procision;

public class ProductionOrdersInitializationData
{
    public List<ProductionOrder> ProductionOrders { get; set; }

    public List<Product> Products { get; set; }

    public List<Lot> Lots { get; set; }

    public List<ProductionOrderTemplate> ProductionOrderTemplates { get; set; }

    public List<ProductMasterTemplate> LinkedProductMasterTemplates { get; set; } 

    public Dictionary<int, int> PreviousProductionOrderIdByProductionOrderId { get; set; }

    public FormulaCache ProcisionFormulaCache { get; set; }
}
