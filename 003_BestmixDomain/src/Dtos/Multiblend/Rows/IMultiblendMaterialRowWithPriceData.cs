/*
 * A multiblend material row with a site id and price decoration, whose price data SetPriceData
 * fills from a formula project material.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public interface IMultiblendMaterialRowWithPriceData: IHasMultiblendMaterialPriceDecoration, IHasSiteId
{
    NorrorelTypedId MaterialTypedId { get; }
    void SetPriceData(FormulaProjectMaterial projectMaterial);
}
