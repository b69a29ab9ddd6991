namespace Bestmix.Domain.DomainObjects;

using Blobs;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;

/// <summary>
/// The NutrientLossTable.
/// </summary>
public class NutrientLossTable : DomainObjectWithCodeDescFolder
{
	/// <summary>
	/// Initialised in the field, so a new table starts with an empty loss-value collection, never
	/// null.
	/// </summary>
	private NutrientLossValueCollection _nutrientLossValues = new NutrientLossValueCollection();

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
	/// Gets or sets the NutrientLossValues.
	/// </summary>
	[DatabaseField]
	[RefMapId(222)]
	public NutrientLossValueCollection NutrientLossValues
	{
		get => _nutrientLossValues;
		set
		{
			// A collection instance that is equal by Equals is ignored and raises no change.
			if (Equals(_nutrientLossValues, value)) return;

			_nutrientLossValues = value;
			NotifyOfPropertyChange(() => NutrientLossValues);
		}
	}
}
