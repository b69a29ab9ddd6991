/*
 * Holds one row of ingredient-declaration detail for a labeling list: the material it refers to,
 * an optional visual material and parent composition item, several variants of its amount (plain,
 * target, original, non-hydrated, non-water), minimum and maximum bounds, priorities, flags and
 * sets of related ids. Every setter returns early when the new value equals the stored one.
 * Otherwise it stores the value and passes to NotifyOfPropertyChange its own name and the names of
 * the read-only properties computed from it. The computed properties (DomainKey, HierarchicalId,
 * Material, DeclarationCategory and others) hold no cache and are rebuilt from the id fields on
 * each read. Properties marked JsonProperty serialize under short names, and JsonIgnore ones are
 * left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels;

/// <summary>
/// Overrides DomainKey from BlobValue. GetConstraintDetailInfo and HasConstraint supply the
/// constraint description that the IHasGetConstraintDetailInfo interface name points to.
/// </summary>
public class LabelingListOfIngredientDetailRow : BlobValue, IMetaModelObject, IHasDomainKey, IHasGetConstraintDetailInfo
{
    private string                     allergenDisplayValue;
    private int?                       declarationIngredientId;
    private int?                       declarationCategoryId;
    private int                        materialId;
    private string                     materialTypeName;
    private int?                       visualMaterialId;
    private HierarchicalCompositionItem parent;
    private double?                    value;
    private double?                    targetValue;
    private double?                    originalValue;
    private double?                    nonHydratedValue;
    private double?                    originalNonHydratedValue;
    private double?                    nonWaterHydratedValue;
    private double?                    originalNonWaterHydratedValue;
    private bool                       water;
    private bool                       participatesInAmountRehydrated;
    private bool?                      printValue;
    private bool?                      splitCategory;
    private bool?                      remove;
    private double?                    minimum;
    private double?                    maximum;
    private double?                    nonWaterValue;
    private double?                    originalNonWaterValue;
    private double?                    nonWaterMinimum;
    private double?                    nonWaterMaximum;
    private List<LabelingListOfIngredientDetailPriorityRow> priorities;
    /// <summary>
    /// Starts as an empty list, so readers need no null check until a caller assigns null through
    /// the setter.
    /// </summary>
    private List<bool>                                      processingAidValues = new List<bool>();
    private string                                          alternativeSetDescription;
    private bool                                            fullAllergenHighlight;
    private bool                                            processingAid;
    /// <summary>
    /// These three participation maps start as null, unlike the list and set fields, so code that
    /// reads them must handle a missing map.
    /// </summary>
    private Dictionary<string, double> materialsParticipationNonRehydrated;
    private Dictionary<string, double> materialsParticipationRehydrated;
    private Dictionary<string, double> materialsParticipationHydrateCorrection;
    private bool                       declaredAsProductRow;
    private bool                       recalculate;
    private bool                       hasAllergens;
    private bool                       valueDerivedFromNutrient;
    /// <summary>
    /// The id sets start empty, so adding ids works without a prior assignment, and the sets are
    /// never serialized (see the JsonIgnore properties below).
    /// </summary>
    private HashSet<int>               allergenIds    = [];
    private HashSet<int>               originIds      = [];
    private HashSet<int>               addendaIds     = [];
    private ParameterDeclarationValueCollection parameterDeclarationValues = new ParameterDeclarationValueCollection();

    /// <summary>
    /// Priorities is set through its setter rather than the field, so a change notification is
    /// raised once at construction.
    /// </summary>
    public LabelingListOfIngredientDetailRow()
    {
        // HasConstraint calls Priorities.Any(), which throws on a null list, so every new row
        // starts with an empty list.
        this.Priorities = [];
    }

    [JsonIgnore]
    public override string DomainKey
    {
        get 
		{
			// With a parent, the key has four parts in the order of the DomainKeyField numbers 1
			// to 4, and the last part is the parent's LogicalHierarchicalId. Without a parent, the
			// key is built from the same three parts as DomainKeyWithoutParent, so two rows with
			// equal material, type and visual material differ only by parent.
			return this.Parent != null ? 
				OverwritableObject.CreateDomainKey(new object[] { this.MaterialId, this.MaterialTypeName, this.VisualMaterialId, this.Parent.LogicalHierarchicalId }) : 
				OverwritableObject.CreateDomainKey(new object[] { this.MaterialId, this.MaterialTypeName, this.VisualMaterialId });
		}
    }

    [JsonProperty("ADV")]
    public string AllergenDisplayValue
    {
        get => this.allergenDisplayValue;
        set
        {
            // Ordinal comparison treats two nulls as equal, so assigning null to a null value
            // raises no notification.
            if (string.Equals(this.allergenDisplayValue, value, StringComparison.Ordinal))
            {
                return;
            }

            this.allergenDisplayValue = value;
            this.NotifyOfPropertyChange(nameof(this.AllergenDisplayValue));
        }
    }

    [JsonProperty("DeclIId")]
    public int? DeclarationIngredientId
    {
        get => this.declarationIngredientId;
        set
        {
            if (this.declarationIngredientId == value)
            {
                return;
            }

            this.declarationIngredientId = value;
            // DeclarationIngredient is looked up from this id on each read, so its name is
            // announced together with the id.
            this.NotifyOfPropertyChange(nameof(this.DeclarationIngredient));
            this.NotifyOfPropertyChange(nameof(this.DeclarationIngredientId));
        }
    }

    [JsonIgnore]
    public ListDeclarationIngredient DeclarationIngredient
    {
        get
        {
            // Resolves the list object from the current id on every access. Nothing is cached
            // here, so a changed id takes effect on the next read.
            return GetListObject<ListDeclarationIngredient>(this.DeclarationIngredientId, true);
        }
    }

    [DatabaseField]
    [JsonProperty("DeclCId")]
    public int? DeclarationCategoryId
    {
        get => this.declarationCategoryId;
        set
        {
            if (this.declarationCategoryId == value)
            {
                return;
            }

            this.declarationCategoryId = value;
            this.NotifyOfPropertyChange(nameof(this.DeclarationCategory));
            this.NotifyOfPropertyChange(nameof(this.DeclarationCategoryId));
        }
    }

    [DatabaseField]
    [DomainKeyField(1)]
    [JsonProperty("Id")]
    public int MaterialId
    {
        get => this.materialId;
        set
        {
            if (this.materialId == value)
            {
                return;
            }

            // A maintainer who adds a new property derived from MaterialId must add its name to
            // this list. Otherwise bound views keep showing the stale value.
            this.materialId = value;
            
            // DomainKey, MaterialTypedId, Material, HierarchicalId and DomainKeyWithoutParent are
            // all computed from MaterialId. ParentHierarchicalId is not, so it is left out.
            this.NotifyOfPropertyChange(nameof(DomainKey));
            this.NotifyOfPropertyChange(nameof(MaterialTypedId));
            this.NotifyOfPropertyChange(nameof(Material));
            this.NotifyOfPropertyChange(nameof(HierarchicalId));
            this.NotifyOfPropertyChange(nameof(DomainKeyWithoutParent));
            this.NotifyOfPropertyChange(nameof(MaterialId));
        }
    }

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId
    {
        // The typed id is created fresh on each read from the type name and the id, so it always
        // matches both fields.
        get { return NorrorelTypedId.Create(this.MaterialTypeName, this.MaterialId); }
    }

    [JsonIgnore]
    public IListObject Material
    {
        get
        {
            // The domain type carried by the typed id picks the kind of list object, so the same
            // MaterialId can resolve to different objects for different type names.
            return GetListObject(this.MaterialTypedId.DomainType, this.MaterialId);
        }
    }

    [DatabaseField]
    [DomainKeyField(2)]
    [JsonProperty("MTN")]
    public string MaterialTypeName
    {
        get => this.materialTypeName;
        set
        {
            if (string.Equals(this.materialTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            this.materialTypeName = value;

            // The type name takes part in the same derived values as MaterialId, and also in
            // IsCompositionRow, which is announced here as well.
            this.NotifyOfPropertyChange(nameof(DomainKey));
            this.NotifyOfPropertyChange(nameof(MaterialTypedId));
            this.NotifyOfPropertyChange(nameof(Material));
            this.NotifyOfPropertyChange(nameof(HierarchicalId));
            this.NotifyOfPropertyChange(nameof(DomainKeyWithoutParent));
            this.NotifyOfPropertyChange(nameof(IsCompositionRow));
            this.NotifyOfPropertyChange(nameof(MaterialTypeName));
        }
    }

    [DatabaseField]
    [DomainKeyField(3)]
    [JsonProperty("VId")]
    public int? VisualMaterialId
    {
        get => this.visualMaterialId;
        set
        {
            if (this.visualMaterialId == value)
            {
                return;
            }

            // HierarchicalId is built only from the parent and the typed id, so a change of visual
            // material does not announce it. Both domain keys include this id.
            this.visualMaterialId = value;
            this.NotifyOfPropertyChange(nameof(DomainKey));
            this.NotifyOfPropertyChange(nameof(this.VisualMaterial));
            this.NotifyOfPropertyChange(nameof(DomainKeyWithoutParent));
            this.NotifyOfPropertyChange(nameof(VisualMaterialId));
        }
    }

    [JsonIgnore]
    public ListDeclarationIngredient VisualMaterial
    {
        get
        {
            // Resolves as a declaration ingredient whatever MaterialTypeName says, so the visual
            // material is always looked up in that list.
            return GetListObject<ListDeclarationIngredient>(this.VisualMaterialId, true);
        }
    }

    [DatabaseField]
    [DomainKeyField(4)]
    [JsonProperty("P")]
    public HierarchicalCompositionItem Parent
    {
        get => this.parent;
        set
        {
            // The static Equals is null-safe and otherwise uses the parent's own Equals.
            if (Equals(this.parent, value))
            {
                return;
            }

            this.parent = value;
            // The parent affects DomainKey, HierarchicalId and ParentHierarchicalId, but not
            // DomainKeyWithoutParent, which is built without it.
            this.NotifyOfPropertyChange(nameof(DomainKey));
            this.NotifyOfPropertyChange(nameof(this.HierarchicalId));
            this.NotifyOfPropertyChange(nameof(this.ParentHierarchicalId));
            this.NotifyOfPropertyChange(nameof(this.Parent));
        }
    }

    [JsonIgnore]
    public string DomainKeyWithoutParent {
        get
        {
            // Uses the same three parts and order as DomainKey uses when there is no parent, so
            // the two strings are equal for a row without a parent.
            return OverwritableObject.CreateDomainKey(new object[] { this.MaterialId, this.MaterialTypeName, this.VisualMaterialId });
        }
    }

    [JsonIgnore]
    public ListDeclarationCategory DeclarationCategory
    {
        get
        {
            // Returns whatever the lookup gives for the current category id.
            // GetConstraintDetailInfo reads Code from it only after checking that the id is set.
            return this.GetListObject<ListDeclarationCategory>(this.DeclarationCategoryId, true);
        }
    }

    [DatabaseField]
    [JsonProperty("V")]
    public double? Value
    {
        get => this.value;
        set
        {
            // Nullable.Equals treats two nulls as equal and a null against a number as unequal.
            // For a stored 2.5, assigning 2.5 again is ignored, and assigning null notifies.
            if (Nullable.Equals(this.value, value))
            {
                return;
            }

            this.value = value;
            this.NotifyOfPropertyChange(nameof(Value));
        }
    }

    [DatabaseField]
    [JsonProperty("TV")]
    public double? TargetValue
    {
        get => this.targetValue;
        set
        {
            if (Nullable.Equals(this.targetValue, value))
            {
                return;
            }

            this.targetValue = value;
            this.NotifyOfPropertyChange(nameof(TargetValue));
        }
    }

    /// <summary>
    /// Unlike Value, this property carries neither DatabaseField nor JsonProperty. The same holds
    /// for the other Original* variants and the plain flags below.
    /// </summary>
    public double? OriginalValue
    {
        get => this.originalValue;
        set
        {
            if (Nullable.Equals(this.originalValue, value))
            {
                return;
            }

            this.originalValue = value;
            this.NotifyOfPropertyChange(nameof(OriginalValue));
        }
    }

    [DatabaseField]
    [JsonProperty("NHV")]
    public double? NonHydratedValue
    {
        get => this.nonHydratedValue;
        set
        {
            if (Nullable.Equals(this.nonHydratedValue, value))
            {
                return;
            }

            this.nonHydratedValue = value;
            this.NotifyOfPropertyChange(nameof(this.NonHydratedValue));
        }
    }

    public double? OriginalNonHydratedValue
    {
        get => this.originalNonHydratedValue;
        set
        {
            if (Nullable.Equals(this.originalNonHydratedValue, value))
            {
                return;
            }

            this.originalNonHydratedValue = value;
            this.NotifyOfPropertyChange(nameof(this.OriginalNonHydratedValue));
        }
    }

    [DatabaseField]
    [JsonProperty("NWHV")]
    public double? NonWaterHydratedValue
    {
        get => this.nonWaterHydratedValue;
        set
        {
            if (Nullable.Equals(this.nonWaterHydratedValue, value))
            {
                return;
            }

            this.nonWaterHydratedValue = value;
            this.NotifyOfPropertyChange(nameof(this.NonWaterHydratedValue));
        }
    }

    public double? OriginalNonWaterHydratedValue
    {
        get => this.originalNonWaterHydratedValue;
        set
        {
            if (Nullable.Equals(this.originalNonWaterHydratedValue, value))
            {
                return;
            }

            this.originalNonWaterHydratedValue = value;
            this.NotifyOfPropertyChange(nameof(this.OriginalNonWaterHydratedValue));
        }
    }

    public bool Water
    {
        get => this.water;
        set
        {
            if (this.water == value)
            {
                return;
            }

            this.water = value;
            this.NotifyOfPropertyChange(nameof(Water));
        }
    }

    public bool ParticipatesInAmountRehydrated
    {
        get => this.participatesInAmountRehydrated;
        set
        {
            if (this.participatesInAmountRehydrated == value)
            {
                return;
            }

            this.participatesInAmountRehydrated = value;
            this.NotifyOfPropertyChange(nameof(this.ParticipatesInAmountRehydrated));
        }
    }

    [DatabaseField]
    [JsonProperty("PV")]
    public bool? PrintValue
    {
        get => this.printValue;
        set
        {
            // Lifted equality on bool? counts null and null as equal, so a change only between
            // true, false and null raises a notification.
            if (this.printValue == value)
            {
                return;
            }

            this.printValue = value;
            this.NotifyOfPropertyChange(nameof(this.PrintValue));
        }
    }

    [DatabaseField]
    [JsonProperty("SC")]
    public bool? SplitCategory
    {
        get => this.splitCategory;
        set
        {
            if (this.splitCategory == value)
            {
                return;
            }

            this.splitCategory = value;
            this.NotifyOfPropertyChange(nameof(this.SplitCategory));
        }
    }

    [JsonProperty("R")]
    [DatabaseField]
    public bool? Remove
    {
        get => this.remove;
        set
        {
            if (this.remove == value)
            {
                return;
            }

            this.remove = value;
            this.NotifyOfPropertyChange(nameof(this.Remove));
        }
    }

    [DatabaseField]
    [JsonProperty("Min")]
    public double? Minimum
    {
        get => this.minimum;
        set
        {
            if (Nullable.Equals(this.minimum, value))
            {
                return;
            }

            this.minimum = value;
            this.NotifyOfPropertyChange(nameof(this.Minimum));
        }
    }

    [DatabaseField]
    [JsonProperty("Max")]
    public double? Maximum
    {
        get => this.maximum;
        set
        {
            if (Nullable.Equals(this.maximum, value))
            {
                return;
            }

            this.maximum = value;
            this.NotifyOfPropertyChange(nameof(this.Maximum));
        }
    }

    [DatabaseField]
    [JsonProperty("NWV")]
    public double? NonWaterValue
    {
        get => this.nonWaterValue;
        set
        {
            if (Nullable.Equals(this.nonWaterValue, value))
            {
                return;
            }

            this.nonWaterValue = value;
            this.NotifyOfPropertyChange(nameof(this.NonWaterValue));
        }
    }

    public double? OriginalNonWaterValue
    {
        get => this.originalNonWaterValue;
        set
        {
            if (Nullable.Equals(this.originalNonWaterValue, value))
            {
                return;
            }

            this.originalNonWaterValue = value;
            this.NotifyOfPropertyChange(nameof(this.OriginalNonWaterValue));
        }
    }

    [DatabaseField]
    [JsonProperty("NWMin")]
    public double? NonWaterMinimum
    {
        get => this.nonWaterMinimum;
        set
        {
            if (Nullable.Equals(this.nonWaterMinimum, value))
            {
                return;
            }

            this.nonWaterMinimum = value;
            this.NotifyOfPropertyChange(nameof(this.NonWaterMinimum));
        }
    }

    [DatabaseField]
    [JsonProperty("NWMax")]
    public double? NonWaterMaximum
    {
        get => this.nonWaterMaximum;
        set
        {
            if (Nullable.Equals(this.nonWaterMaximum, value))
            {
                return;
            }

            this.nonWaterMaximum = value;
            this.NotifyOfPropertyChange(nameof(this.NonWaterMaximum));
        }
    }

    [DatabaseField]
    [JsonProperty("Prios")]
    public List<LabelingListOfIngredientDetailPriorityRow> Priorities
    {
        get { return this.priorities; }
        set
        {
            // List<T> does not override Equals, so this check compares references. Assigning a
            // different list with the same items still notifies, while adding items to the current
            // list raises nothing.
            if (Equals(this.priorities, value))
            {
                return;
            }

            this.priorities = value;
            this.NotifyOfPropertyChange(nameof(this.Priorities));
        }
    }

    public string AlternativeSetDescription
    {
        get => this.alternativeSetDescription;
        set
        {
            if (string.Equals(this.alternativeSetDescription, value, StringComparison.Ordinal))
            {
                return;
            }

            this.alternativeSetDescription = value;
            this.NotifyOfPropertyChange(nameof(AlternativeSetDescription));
        }
    }

    public bool FullAllergenHighlight
    {
        get => this.fullAllergenHighlight;
        set
        {
            if (this.fullAllergenHighlight == value)
            {
                return;
            }

            this.fullAllergenHighlight = value;
            this.NotifyOfPropertyChange(nameof(this.FullAllergenHighlight));
        }
    }

    public Dictionary<string, double> MaterialsParticipationNonRehydrated
    {
        get => this.materialsParticipationNonRehydrated;
        set
        {
            // Dictionary comparison here is by reference as well, so changing entries inside the
            // current map raises no notification.
            if (Equals(this.materialsParticipationNonRehydrated, value))
            {
                return;
            }

            this.materialsParticipationNonRehydrated = value;
            this.NotifyOfPropertyChange(nameof(this.MaterialsParticipationNonRehydrated));
        }
    }

    public Dictionary<string, double> MaterialsParticipationRehydrated
    {
        get => this.materialsParticipationRehydrated;
        set
        {
            if (Equals(this.materialsParticipationRehydrated, value))
            {
                return;
            }

            this.materialsParticipationRehydrated = value;
            this.NotifyOfPropertyChange(nameof(this.MaterialsParticipationRehydrated));
        }
    }

    public Dictionary<string, double> MaterialsParticipationHydrateCorrection
    {
        get => this.materialsParticipationHydrateCorrection;
        set
        {
            if (Equals(this.materialsParticipationHydrateCorrection, value))
            {
                return;
            }

            this.materialsParticipationHydrateCorrection = value;
            this.NotifyOfPropertyChange(nameof(this.MaterialsParticipationHydrateCorrection));
        }
    }

    [JsonIgnore]
    public string HierarchicalId
    {
        get
        {
            // Builds the id recursively from the parent's HierarchicalId. For a parent whose id is
            // P, the result is P, then the separator constant, then this row's typed id as text. A
            // root row yields only its typed id.
            return this.Parent != null ? $"{this.Parent.HierarchicalId}{Constants.DOMAINKEYSEPARATOR}{this.MaterialTypedId}" : this.MaterialTypedId.ToString();
        }
    }

    [JsonIgnore]
    public string ParentHierarchicalId => this.Parent != null ? this.Parent.HierarchicalId : "";

    public bool DeclaredAsProductRow
    {
        get => this.declaredAsProductRow;
        set
        {
            if (this.declaredAsProductRow == value)
            {
                return;
            }

            this.declaredAsProductRow = value;
            this.NotifyOfPropertyChange(nameof(this.DeclaredAsProductRow));
        }
    }

    /// <summary>
    /// A plain flag with no attribute for storage or serialization; nothing in this class reads it.
    /// </summary>
    public bool Recalculate
    {
        get => this.recalculate;
        set
        {
            if (this.recalculate == value)
            {
                return;
            }

            this.recalculate = value;
            this.NotifyOfPropertyChange(nameof(this.Recalculate));
        }
    }

    [JsonIgnore]
    public List<bool> ProcessingAidValues
    {
        get { return this.processingAidValues; }
        set
        {
            if (Equals(this.processingAidValues, value))
            {
                return;
            }

            this.processingAidValues = value;
            this.NotifyOfPropertyChange(nameof(this.ProcessingAidValues));
        }
    }

    [DatabaseField]
    [JsonProperty("PAID")]
    public bool ProcessingAid
    {
        get => this.processingAid;
        set
        {
            if (this.processingAid == value)
            {
                return;
            }

            this.processingAid = value;
            this.NotifyOfPropertyChange(nameof(this.ProcessingAid));
        }
    }

    [DatabaseField]
    [JsonProperty("HA")]
    public bool HasAllergens
    {
        get => this.hasAllergens;
        set
        {
            if (this.hasAllergens == value)
            {
                return;
            }

            this.hasAllergens = value;
            this.NotifyOfPropertyChange(nameof(this.HasAllergens));
        }
    }

    [JsonIgnore]
    public bool IsCompositionRow => 
        this.MaterialTypeName != BestmixDomainType.DeclarationIngredient.Name && 
        this.MaterialTypeName != BestmixDomainType.DeclarationCategory.Name;

    public bool ValueDerivedFromNutrient
    {
        get => this.valueDerivedFromNutrient;
        set
        {
            if (this.valueDerivedFromNutrient == value)
            {
                return;
            }

            this.valueDerivedFromNutrient = value;
            this.NotifyOfPropertyChange(nameof(this.ValueDerivedFromNutrient));
        }
    }

    public bool HasConstraint()
    {
        // A row counts as constrained when any plain or non-water bound is set or at least one
        // priority exists. Value and TargetValue play no part. Priorities must not be null,
        // because Any() throws on null.
        return this.Minimum != null ||
               this.Maximum != null ||
               this.NonWaterMinimum != null ||
               this.NonWaterMaximum != null ||
               this.Priorities.Any();
    }

    public string GetConstraintDetailInfo()
    {
        var result = "";
        // The category takes precedence: when both ids are set, only the category's code and
        // description are used.
        if (this.DeclarationCategoryId != null)
        {
            result = $"{this.DeclarationCategory.Code} - {this.DeclarationCategory.DescriptionOrNoDescription}";
        }
        else if (this.DeclarationIngredientId != null)
        {
            result = $"{this.DeclarationIngredient.Code} - {this.DeclarationIngredient.DescriptionOrNoDescription}";
        }

        // The as-casts give null when Material is null or lacks the interface, and the ?.
        // operators then turn those parts into empty text.
        var material = this.Material as IHasCode;
        var desc = this.Material as IHasDescription;

        // For a category with code C1 and description Flour and a material with code M7 and
        // description Wheat, the result is "C1 - Flour - M7 - Wheat". With neither id set, the
        // text starts with " - " followed by the material parts.
        result = $"{result} - {material?.Code} - {desc?.DescriptionOrNoDescription}";

        return result;
    }

    [JsonIgnore]
    public HashSet<int> AllergenIds
    {
        get => this.allergenIds;
        set
        {
            if (Equals(this.allergenIds, value))
            {
                return;
            }

            this.allergenIds = value;
            this.NotifyOfPropertyChange(nameof(this.AllergenIds));
        }
    }

    [JsonIgnore]
    public HashSet<int> OriginIds
    {
        get => this.originIds;
        set
        {
            if (Equals(this.originIds, value))
            {
                return;
            }

            this.originIds = value;
            this.NotifyOfPropertyChange(nameof(this.OriginIds));
        }
    }

    [JsonIgnore]
    public HashSet<int> AddendaIds
    {
        get => this.addendaIds;
        set
        {
            if (Equals(this.addendaIds, value))
            {
                return;
            }

            this.addendaIds = value;
            this.NotifyOfPropertyChange(nameof(this.AddendaIds));
        }
    }

    [JsonIgnore]
    public ParameterDeclarationValueCollection ParameterDeclarationValues
    {
        get => this.parameterDeclarationValues;
        set
        {
            if (Equals(this.parameterDeclarationValues, value))
            {
                return;
            }

            this.parameterDeclarationValues = value;
            this.NotifyOfPropertyChange(nameof(this.ParameterDeclarationValues));
        }
    }
}
