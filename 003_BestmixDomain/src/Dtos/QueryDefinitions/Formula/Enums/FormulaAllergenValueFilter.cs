/*
 * Filter clause that selects by an allergen value property compared with an enum value, for one or
 * more allergens. It stores only ids and names, which are persisted and serialized under short
 * JSON keys. It reports its allergen ids with the Allergen domain type name through the
 * entity-reference interface.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;

public class FormulaAllergenValueFilter : IEntityReferenceFilterClause
{
    /// <summary>
    /// Serialized as AID. Existing stored JSON is read by these short keys (AID, PN, ON, EV), so
    /// renaming any of them stops saved values from loading.
    /// </summary>
    [DatabaseField]
    [JsonProperty("AID")]
    public List<int> AllergenIds { get; set; }

    [DatabaseField]
    [JsonProperty("PN")]
    public string PropertyName { get; set; }

    [DatabaseField]
    [JsonProperty("ON")]
    public string  OperatorName { get; set; }

    [DatabaseField]
    [JsonProperty("EV")]
    public string EnumValue { get; set; }

    public IEnumerable<int> GetEntityIds()
    {
        // Returns the stored list itself, so a null list yields null rather than an empty
        // sequence.
        return AllergenIds;
    }

    public string GetDomainTypeName()
    {
        return BestmixDomainType.Allergen.Name;
    }

    /// <summary>
    /// Say that an object is complete when the IDs are known, and all values are filled in
    /// </summary>
    [JsonIgnore]
    public bool IsComplete =>
        AllergenIds.IsNotNullOrEmpty() && 
        PropertyName.IsNotNullOrWhiteSpace() && 
        OperatorName.IsNotNullOrWhiteSpace() && 
        EnumValue.IsNotNullOrWhiteSpace();

}
