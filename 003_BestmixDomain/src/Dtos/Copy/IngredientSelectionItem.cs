/*
 * Represents one node of an ingredient selection tree for copying as a plain object with
 * auto-properties, so setting a value raises no change notice. The constructor copies the name and
 * display sequence from a BestmixIngredientSelectionItem entry. The display token and automation
 * id are looked up from the name on each read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Copy;

public class IngredientSelectionItem : IHierarchical, IHasDisplayToken, IHasImage, IHasDisplaySequence, IHasAutomationId
{
    [JsonConstructor]
    public IngredientSelectionItem()
    {
        
    }
    
    public IngredientSelectionItem(int hierarchicalId, int? parentId, BestmixIngredientSelectionItem ingredientSelectionItem)
    {
        HierarchicalId = hierarchicalId;
        ParentId = parentId;
        IngredientSelectionItemName = ingredientSelectionItem.Name;
        DisplaySequence = ingredientSelectionItem.DisplaySequence;
    }

    [DatabaseField]
    [JsonProperty("Id")]
    public int HierarchicalId { get; set; }

    [DatabaseField]
    [JsonProperty("PId")]
    public int? ParentId { get; set; }

    [DatabaseField]
    [JsonProperty("SIN")]
    public string IngredientSelectionItemName { get; set; }

    [DatabaseField]
    [JsonProperty("S")]
    public bool? IsSelected { get; set; }

    
    /// <summary>
    /// Not serialized, so after JSON deserialization DisplaySequence is null and SiblingPosition is
    /// zero.
    /// </summary>
    [JsonIgnore]
    public double? DisplaySequence { get; set; }

    [JsonIgnore]
    public int SiblingPosition { get; set; }

    /// <summary>
    /// Yields null when the lookup by name returns null.
    /// </summary>
    [JsonIgnore]
    public NorrorelTranslateToken DisplayToken => BestmixIngredientSelectionItem.GetByName(IngredientSelectionItemName)?.DisplayToken;

    [JsonIgnore]
    public NorrorelImage Image => null;

    [JsonIgnore]
    public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(BestmixDomainType.Ingredient.Name,
        DisplayToken.TokenTranslatedValue);
}
