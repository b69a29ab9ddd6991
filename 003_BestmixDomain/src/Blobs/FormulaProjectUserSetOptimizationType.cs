/*
 * Records a user-set optimization type for one formula in a project, identified by the formula's
 * type name and Id plus an optional dimension. These values are set through the constructors or
 * setters. The formula type, typed Id and formula list object are resolved from them on each read.
 * InheritedFromRecipe is stored but is not part of the key.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

public class FormulaProjectUserSetOptimizationType : BlobValue
{
	[JsonIgnore]
	public override string DomainKey
	{
		get
		{
			// The dimension joins the key only when present. Id 5 with no dimension gives a
			// two-part key and Id 5 with dimension 3 gives a three-part key, so the two are
			// distinct entries.
			if (DimensionId.HasValue)
			{
				return OverwritableObject.CreateDomainKey(Id, FormulaTypeName, DimensionId);
			}
			return OverwritableObject.CreateDomainKey(Id, FormulaTypeName);
		}
	}

	public FormulaProjectUserSetOptimizationType()
	{
	}

	public FormulaProjectUserSetOptimizationType(string formulaTypeName, int id, int? dimensionId, bool? inheritedFromRecipe)
	{
		FormulaTypeName = formulaTypeName;
		Id = id;
		DimensionId = dimensionId;
		InheritedFromRecipe = inheritedFromRecipe;
	}

	/// <summary>
	/// Splits a typed Id into its domain type name and Id. The dimension and the inheritance flag
	/// default to null.
	/// </summary>
	public FormulaProjectUserSetOptimizationType(NorrorelTypedId formulaTypedId, int? dimensionId = null, bool? inheritedFromRecipe = null)
		: this(formulaTypedId.DomainTypeName, formulaTypedId.Id, dimensionId, inheritedFromRecipe)
	{
	}

	[DomainKeyField(1)]
	[ProtectedField]
	[DatabaseField]
	[JsonProperty("Id")]
	public int Id
	{
		get
		{
			return _id;
		}
		set
		{
			if (_id != value)
			{
				_id = value;
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange("FormulaTypedId");
				NotifyOfPropertyChange("Formula");
				NotifyOfPropertyChange("Id");
			}
		}
	}

	[RequiredField]
	[FieldToken("Field_FormulaType")]
	[ProtectedField]
	[DatabaseField]
	[JsonProperty("T")]
	[EnumNameField("FormulaType")]
	[DomainKeyField(2)]
	public string FormulaTypeName
	{
		get
		{
			return _formulaTypeName;
		}
		set
		{
			if (!string.Equals(_formulaTypeName, value))
			{
				_formulaTypeName = value;
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange("FormulaType");
				NotifyOfPropertyChange("Formula");
				NotifyOfPropertyChange("FormulaTypedId");
				NotifyOfPropertyChange("FormulaTypeName");
			}
		}
	}

	[DomainKeyField(3)]
	[FieldToken("Field_Dimension")]
	[ProtectedField]
	[DatabaseField]
	[JsonProperty("Dim")]
	public int? DimensionId
	{
		get
		{
			return _dimensionId;
		}
		set
		{
			// Lifted nullable equality: null equals null, and null differs from any value.
			if (!(_dimensionId == value))
			{
				_dimensionId = value;
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange("DimensionId");
			}
		}
	}

	/// <summary>
	/// Indicates whether this optimization type was inherited from the recipe.
	/// </summary>
	[FieldToken("Field_TypeWhenUsedInMultiblend")]
	[ProtectedField]
	[DatabaseField]
	[JsonProperty("Inh")]
	public bool? InheritedFromRecipe
	{
		get
		{
			return _inheritedFromRecipe;
		}
		set
		{
			// Not a key field, so only its own change is announced.
			if (!(_inheritedFromRecipe == value))
			{
				_inheritedFromRecipe = value;
				NotifyOfPropertyChange("InheritedFromRecipe");
			}
		}
	}

	[JsonIgnore]
	public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);

	[JsonIgnore]
	public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, Id);

	/// <summary>
	/// The as cast yields null when the looked-up object is not an IListFormula.
	/// </summary>
	[JsonIgnore]
	public IListFormula Formula => GetListObject(FormulaType, Id) as IListFormula;

	#region Backing fields

	private int _id;
	private string _formulaTypeName;
	private int? _dimensionId;
	private bool? _inheritedFromRecipe;

	#endregion
}
