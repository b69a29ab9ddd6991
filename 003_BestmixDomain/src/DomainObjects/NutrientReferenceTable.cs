namespace Bestmix.Domain.DomainObjects;

using Blobs;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;

/// <summary>
/// The NutrientReferenceTable.
/// </summary>
public class NutrientReferenceTable : DomainObjectWithCodeDescFolder
{
	/// <summary>
	/// Assigned in the constructor through the property setter, so the change notification fires
	/// once during construction.
	/// </summary>
	private NutrientReferenceValueCollection _nutrientReferenceValues;

	/// <summary>
	/// Creates a new instance of the <see cref="NutrientReferenceTable"/> class.
	/// </summary>
	public NutrientReferenceTable()
	{
		// A new table starts with an empty collection, never null, unless a caller later sets
		// null.
		NutrientReferenceValues = new NutrientReferenceValueCollection();
	}

	/// <summary>
	/// Gets the DomainKey.
	/// </summary>
	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(Code);

	/// <summary>
	/// Gets the SecurityKey.
	/// </summary>
	[JsonIgnore]
	public override string SecurityKey => CreateSecurityKey(FolderId);

	/// <summary>
	/// Gets or sets the NutrientReferenceValues.
	/// </summary>
	[DatabaseField]
	[RefMapId(183)]
	public NutrientReferenceValueCollection NutrientReferenceValues
	{
		get => _nutrientReferenceValues;
		set
		{
			if (Equals(_nutrientReferenceValues, value)) return;

			_nutrientReferenceValues = value;
			NotifyOfPropertyChange(() => NutrientReferenceValues);
		}
	}
}
