/*
 * A feeding-sheet nutrient entry for scripts. It holds a nutrient id, a show flag and a constraint
 * kept as its name, plus a typed property that resolves that name and stores it back.
 */
namespace Bestmix.Domain.Dtos.Formulas;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using NorrorelEnums;
using Newtonsoft.Json;

[ScriptTypeName("FeedingSheetNutrient")]
public class ScriptFormulaFeedingSheetNutrient : IMetaModelObject
{
    [DomainKeyField(1)]
    public int Id { get; }

    public bool Show { get; }

    [EnumNameField("BestmixFeedingSheetNutrientConstraint")]
    public string BestmixFeedingSheetNutrientConstraintName { get; set; }

    /// <summary>
    /// Newtonsoft.Json ignores this property, so only the name form is serialized.
    /// </summary>
    [JsonIgnore]
    public BestmixFeedingSheetNutrientConstraint BestmixFeedingSheetNutrientConstraint
    {
        get => BestmixFeedingSheetNutrientConstraint.GetByName(BestmixFeedingSheetNutrientConstraintName);
        set => BestmixFeedingSheetNutrientConstraintName = value.Name;
    }

    public ScriptFormulaFeedingSheetNutrient()
    {
    }

    public ScriptFormulaFeedingSheetNutrient(
        int nutrientId,
        bool show,
        string bestmixFeedingSheetNutrientConstraintName)
    {
        Id = nutrientId;
        Show = show;
        BestmixFeedingSheetNutrientConstraintName = bestmixFeedingSheetNutrientConstraintName;
    }
}
