/*
 * Serving record keyed by its code and secured by its folder. It holds nullable ids for a unit,
 * portion, nutrient reference table and dilutor, plus a weight dilutor value and servings per day.
 * Each setter returns early when the value is unchanged; otherwise it stores the value and raises
 * change notifications for the property and for every computed property read from it. Computed
 * properties resolve ids to list objects through GetListObject on each read. The dilutor is stored
 * as a type name plus an id, and Dilutor converts a list object to and from that pair.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

public class Serving : DomainObjectWithCodeDescFolder
{
    /// <summary>
    /// Key composition: CODE
    /// </summary>
    /// <returns>Key</returns>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Code);

    /// <summary>
    /// Key composition: FOLDERID
    /// </summary>
    /// <returns>Key</returns>
    [JsonIgnore]
    public override string SecurityKey => CreateSecurityKey(FolderId);

    [JsonIgnore]
    public override string DisplayValue => $"{Code}";

    [DatabaseField]
    [AlwaysAvailableField]
    public int? UnitId
    {
        get => unitId;
        set
        {
            // Lifted nullable equality treats null == null as unchanged, so clearing an already
            // empty id raises no notifications.
            if (unitId == value) { return; }
            unitId = value;
            NotifyOfPropertyChange("Unit");
            NotifyOfPropertyChange("UnitId");
        }
    }
    private int? unitId;

    [JsonIgnore]
    [FieldToken("Field_Unit")]
    public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

    [DatabaseField]
    [AlwaysAvailableField]
    public int? PortionId
    {
        get => portionId;
        set
        {
            if (portionId == value) { return; }
            portionId = value;
            NotifyOfPropertyChange("Portion");
            // PortionDescription reads Portion, so it is refreshed together with it when the id
            // changes.
            NotifyOfPropertyChange("PortionDescription");
            NotifyOfPropertyChange("PortionId");
        }
    }
    private int? portionId;

    [JsonIgnore]
    [FieldToken("UiLabel_Portion")]
    public ListPortion Portion => GetListObject<ListPortion>(PortionId, true);

    [FieldToken("UiLabel_Portion")]
    [JsonIgnore]
    public string PortionDescription => Portion?.DescriptionOrNoDescription;

    [DatabaseField]
    [AlwaysAvailableField]
    public int? NutrientReferenceTableId
    {
        get => nutrientReferenceTableId;
        set
        {
            if (nutrientReferenceTableId == value) { return; }
            nutrientReferenceTableId = value;
            NotifyOfPropertyChange("NutrientReferenceTable");
            NotifyOfPropertyChange("NutrientReferenceTableId");
        }
    }
    private int? nutrientReferenceTableId;

    [JsonIgnore]
    [FieldToken("Field_NutrientReferenceTable")]
    public ListNutrientReferenceTable NutrientReferenceTable => GetListObject<ListNutrientReferenceTable>(NutrientReferenceTableId, true);

    [DatabaseField]
    [AlwaysAvailableField]
    public double? WeightDilutor
    {
        get => weightDilutor;
        set
        {
            // Doubles are compared exactly, so any difference, however small, counts as a change
            // and notifies.
            if (weightDilutor == value) { return; }
            weightDilutor = value;
            NotifyOfPropertyChange("WeightDilutor");
        }
    }
    private double? weightDilutor;

    [DatabaseField]
    [AlwaysAvailableField]
    public int? ServingsPerDay
    {
        get => servingsPerDay;
        set
        {
            if (servingsPerDay == value) { return; }
            servingsPerDay = value;
            NotifyOfPropertyChange("ServingsPerDay");
        }
    }
    private int? servingsPerDay;

    [DatabaseField]
    [AlwaysAvailableField]
    public string DilutorTypeName
    {
        get => dilutorTypeName;
        set
        {
            // Names differing only in case count as equal, so the stored casing is kept and
            // nothing is notified.
            if (string.Equals(dilutorTypeName, value, StringComparison.InvariantCultureIgnoreCase)) { return; }
            dilutorTypeName = value;
            NotifyOfPropertyChange("DilutorType");
            // Material, Dilutor and HasDilutor all read the type name. Recipe and Ingredient read
            // only DilutorId, so they are not raised here.
            NotifyOfPropertyChange("Material");
            NotifyOfPropertyChange("Dilutor");
            NotifyOfPropertyChange("HasDilutor");
            NotifyOfPropertyChange("DilutorTypeName");
        }
    }
    private string dilutorTypeName;

    [DatabaseField]
    [AlwaysAvailableField]
    public int? DilutorId
    {
        get => dilutorId;
        set
        {
            if (dilutorId == value) { return; }
            dilutorId = value;
            NotifyOfPropertyChange("Material");
            NotifyOfPropertyChange("Recipe");
            NotifyOfPropertyChange("Dilutor");
            NotifyOfPropertyChange("Ingredient");
            NotifyOfPropertyChange("DilutorId");
        }
    }
    private int? dilutorId;

    /// <summary>
    /// The type is parsed from the stored name and looked up with DilutorId. The as cast yields
    /// null when the resolved object is not an IMaterial.
    /// </summary>
    [JsonIgnore]
    public IMaterial Material => GetListObject(DilutorType, DilutorId) as IMaterial;

    [JsonIgnore]
    public NorrorelDomainType DilutorType => NorrorelDomainType.GetByName(DilutorTypeName);

    [JsonIgnore]
    public IListObject Dilutor
    {
        set
        {
            // Comparison is against the currently resolved dilutor, so assigning an equal object
            // leaves both name and id untouched.
            if (Equals(Dilutor, value)) { return; }
            // Null clears both name and id, a ListRecipe records the recipe type, and any other
            // object records the ingredient type. The name is set before the id and each setter
            // notifies at once, so listeners can briefly see the new name with the old id.
            DilutorTypeName = value == null ? null : value is ListRecipe ? BestmixDomainType.Recipe.Name : BestmixDomainType.Ingredient.Name;
            DilutorId = value?.Id;
            NotifyOfPropertyChange("Dilutor");
        }
        // Only an exact, case-sensitive match on the recipe name yields Recipe. Every other name,
        // including null when no dilutor is set, yields the Ingredient lookup for DilutorId.
        get => DilutorTypeName == BestmixDomainType.Recipe.Name ? Recipe : (IListObject)Ingredient;
    }

    [JsonIgnore]
    public ListRecipe Recipe => GetListObject<ListRecipe>(DilutorId, true);

    [JsonIgnore]
    public ListIngredient Ingredient => GetListObject<ListIngredient>(DilutorId, true);

    /// <summary>
    /// The user is found by a domain key built from CreatedBy. If none matches, the raw CreatedBy
    /// string is shown instead.
    /// </summary>
    [JsonIgnore]
    public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

    [JsonIgnore]
    public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;

    /// <summary>
    /// Only the type name is checked, so a name with a null DilutorId still reports true.
    /// </summary>
    [JsonIgnore]
    public bool HasDilutor => !string.IsNullOrEmpty(DilutorTypeName);

    /// <summary>
    /// Always empty, whatever the fields hold.
    /// </summary>
    [JsonIgnore]
    public override string DescriptionOrNoDescription => string.Empty;
}
