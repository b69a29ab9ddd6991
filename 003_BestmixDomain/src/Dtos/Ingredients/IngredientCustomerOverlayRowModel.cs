/*
 * Customer-level overlay row that adds a fixed domain type and its name to the shared overlay row
 * fields, with both left out of JSON.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Ingredients;

using Norrorel.Framework.DomainObjectInterfaces;

public class IngredientCustomerOverlayRowModel : IngredientOverlayRowModel, IFullRowModel
{
    [JsonIgnore] public NorrorelDomainType DomainType => BestmixDomainType.IngredientCustomerOverlay;

    [JsonIgnore]
    public string DomainTypeName => DomainType.Name;
}
