/*
 * An immutable result naming one material reported unavailable for a production order. It holds
 * the order id, the material's typed id and code, and the reason, all fixed at construction.
 */
namespace Bestmix.Domain.Dtos.Procision;

using Norrorel.Framework.Core;

public sealed class ProductionOrderReportUnavailableMaterialsResult
{
    public ProductionOrderReportUnavailableMaterialsResult(int productionOrderId, NorrorelTypedId materialTypedId, string code, ReasonMaterialUnavailable reasonUnavailable)
    {
        this.ProductionOrderId = productionOrderId;
        this.MaterialTypedId = materialTypedId;
        this.Code = code;
        this.ReasonUnavailable = reasonUnavailable;
    }

    public int ProductionOrderId { get; }

    public NorrorelTypedId MaterialTypedId { get; }

    public string Code { get; }

    public ReasonMaterialUnavailable ReasonUnavailable { get; }
}
