/*
 * Describes one nutrient constraint of a formula project, keyed by a nutrient Id and a constraint
 * type name. Everything else is computed on each read: the nutrient list object comes from Id, the
 * analysis method comes from the nutrient, the display formatter comes from UnitSystemId and Id,
 * and the unit comes from the constraint type. Security state is read through from the nutrient
 * and cannot be changed here. Each setter announces every derived property that depends on it, so
 * bound views refresh.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

public class FormulaProjectNutrient : BlobValue, ISecurityItem, ICanBeBlockedBySecurity
{
	/// <summary>
	/// Built from the constraint type name and Id, so the same nutrient under two constraint types
	/// gives two distinct keys.
	/// </summary>
	[JsonIgnore]
	public override string DomainKey => OverwritableObject.CreateDomainKey(ConstraintTypeName, Id);

	public FormulaProjectNutrient()
	{
	}

	public FormulaProjectNutrient(int id, string constraintTypeName)
	{
		Id = id;
		ConstraintTypeName = constraintTypeName;
	}

	[DatabaseField]
	[DomainKeyField(1)]
	[FieldToken("Field_Nutrient")]
	[ProtectedField]
	[JsonProperty("Id")]
	[RequiredField]
	public int Id
	{
		get
		{
			return _id;
		}
		set
		{
			// None of the dependent properties caches a value, so each one derived from the
			// nutrient, formatter, unit or security state is announced here.
			if (_id != value)
			{
				_id = value;
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange("Nutrient");
				NotifyOfPropertyChange("AnalysisMethodId");
				NotifyOfPropertyChange("AnalysisMethod");
				NotifyOfPropertyChange("AnalysisMethodDescription");
				NotifyOfPropertyChange("DisplayValue");
				NotifyOfPropertyChange("BlockedBySecurity");
				NotifyOfPropertyChange("Permission");
				NotifyOfPropertyChange("HasReadPermission");
				NotifyOfPropertyChange("HasUpdatePermission");
				NotifyOfPropertyChange("HasDeletePermission");
				NotifyOfPropertyChange("NutrientDisplayFormatter");
				NotifyOfPropertyChange("NutrientUnit");
				NotifyOfPropertyChange("SequenceId");
				NotifyOfPropertyChange("Id");
			}
		}
	}

	/// <summary>
	/// This indicates the constraint type.<br />
	/// This is saved into the database.
	/// </summary>
	[JsonProperty("T")]
	[DatabaseField]
	[DomainKeyField(2)]
	[FieldToken("Field_ConstraintType")]
	[ProtectedField]
	public string ConstraintTypeName
	{
		get
		{
			return _constraintTypeName;
		}
		set
		{
			if (string.Equals(_constraintTypeName, value))
			{
				return;
			}
			_constraintTypeName = value;
			NotifyOfPropertyChange("DomainKey");
			NotifyOfPropertyChange("ConstraintType");
			NotifyOfPropertyChange("SequenceId");
			NotifyOfPropertyChange("DisplayValue");
			NotifyOfPropertyChange("NutrientUnit");
			NotifyOfPropertyChange("ConstraintTypeName");
		}
	}

	[JsonIgnore]
	public BestmixFormulaNutrientValueType ConstraintType
	{
		// A null name reads as OnProduct, so NutrientUnit and SequenceId still get a type.
		get
		{
			if (ConstraintTypeName != null)
			{
				return BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName);
			}
			return BestmixFormulaNutrientValueType.OnProduct;
		}
		set
		{
			// The comparison is against the resolved type. While the name is null, assigning
			// OnProduct counts as no change and the name stays null. Assigning null stores a null
			// name, which again reads as OnProduct.
			if (!Equals(ConstraintType, value))
			{
				ConstraintTypeName = value?.Name;
				NotifyOfPropertyChange("SequenceId");
				NotifyOfPropertyChange("DisplayValue");
				NotifyOfPropertyChange("ConstraintType");
			}
		}
	}

	[JsonIgnore]
	public ListNutrient Nutrient => GetListObject<ListNutrient>(Id, true);

	[JsonIgnore]
	public int? AnalysisMethodId => Nutrient.AnalysisMethodId;

	[JsonIgnore]
	public ListAnalysisMethod AnalysisMethod => GetListObject<ListAnalysisMethod>(AnalysisMethodId, true);

	[JsonIgnore]
	public string AnalysisMethodDescription => AnalysisMethod?.DescriptionOrNoDescriptionWithoutWhitespaces;

	/// <summary>
	/// Based on the unit system we can format the specific nutrient id.
	/// </summary>
	public int UnitSystemId
	{
		// Unlike Id and ConstraintTypeName, it carries no DatabaseField or JsonProperty attribute.
		// It only selects the formatter and stays 0 until assigned.
		get
		{
			return _unitSystemId;
		}
		set
		{
			if (_unitSystemId != value)
			{
				_unitSystemId = value;
				NotifyOfPropertyChange("NutrientDisplayFormatter");
				NotifyOfPropertyChange("NutrientUnit");
				NotifyOfPropertyChange("DisplayValue");
				NotifyOfPropertyChange("UnitSystemId");
			}
		}
	}

	[JsonIgnore]
	public NutrientDisplayFormatter NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId, true).GetFormatter(Id);

	[JsonIgnore]
	public ListUnit NutrientUnit
	{
		get
		{
			// Absolute uses the absolute unit and OnVolume uses the volume base unit. Every other
			// name, including a null name, falls through to the weight base unit.
			if (ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
			{
				return NutrientDisplayFormatter.AbsoluteUnit;
			}
			if (ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name)
			{
				return NutrientDisplayFormatter.VolumeBaseUnit;
			}
			return NutrientDisplayFormatter.WeightBaseUnit;
		}
	}

	[JsonIgnore]
	public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(Id, ConstraintType);

	public override string DisplayValue
	{
		get
		{
			// Joins three parts with " - ": the nutrient's display value, the unit description and
			// the translated constraint type. For example, nutrient A, unit U and type T give "A -
			// U - T".
			return Nutrient.DisplayValue + " - " + NutrientUnit.DescriptionOrNoDescription + " - " + ConstraintType.TranslateToken.TokenTranslatedValue;
		}
	}

    [JsonIgnore]
    public bool BlockedBySecurity
    {
        // Read through from the nutrient. The setter accepts only the current value and throws
        // NotSupportedException for any other, because the state belongs to the nutrient.
        get { return Nutrient.BlockedBySecurity; }
        set
        {
            if (BlockedBySecurity != value)
            {
                throw new System.NotSupportedException();
            }
        }
    }

    [JsonIgnore]
    public Norrorel.Framework.Enums.EntityPermission Permission
    {
        // Same rule as BlockedBySecurity: writing the current permission does nothing, and writing
        // a different one throws.
        get { return Nutrient.Permission; }
        set
        {
            if (Permission != value)
            {
                throw new System.NotSupportedException();
            }
        }
    }

    /// <summary>
    /// If the nutrient has read permission, meaning, not blocked by security.
    /// </summary>
    [JsonIgnore]
    public bool HasReadPermission
    {
        get { return Nutrient.HasReadPermission; }
    }

    /// <summary>
    /// If the nutrient has update permission, meaning, not blocked by security.
    /// </summary>
    [JsonIgnore]
    public bool HasUpdatePermission
    {
        get { return Nutrient.HasUpdatePermission; }
    }

    /// <summary>
    /// If the nutrient has delete permission, meaning, not blocked by security.
    /// </summary>
    [JsonIgnore]
    public bool HasDeletePermission
    {
        get { return Nutrient.HasDeletePermission; }
    }

    private int _id;
	private string _constraintTypeName;
	private int _unitSystemId;
}
