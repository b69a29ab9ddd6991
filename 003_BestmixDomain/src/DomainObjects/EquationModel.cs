/*
 * Defines a settings entity with no folder or code, keyed solely by its subtype name, with a
 * constant security key. DomainSubTypeName is the single stored identity field; EquationModelType
 * and DomainSubType are looked up from it on every read. The setter notifies DomainKey and both
 * lookups when the name changes.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

public sealed class EquationModel :
	DomainObject,
	IHasDomainSubType<BestmixEquationModelType>
{
	#region Private Members

	private string? mstDomainSubTypeName;
	private EquationModelSettings mEquationModelSettings;

	#endregion

	#region Constructors

	public EquationModel()
	{
		// Assigns through the setter, so a new model never starts with null settings.
		EquationModelSettings = new EquationModelSettings();
	}

	public EquationModel(string domainSubTypeName)
	{
		// Setting the subtype name first also makes DomainKey valid as soon as construction ends.
		DomainSubTypeName = domainSubTypeName;
		EquationModelSettings = new EquationModelSettings();
	}

	#endregion

	#region Domain Methods

	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(DomainSubTypeName);

	[JsonIgnore]
	public override string SecurityKey => Constants.SECURITYKEYNONE;

	#endregion

	#region Fields

	#region Domain Sub Type

	[JsonIgnore]
	public BestmixEquationModelType EquationModelType => BestmixEquationModelType.GetByName(DomainSubTypeName);

	[DatabaseField]
	[DomainKeyField(1)]
	public string? DomainSubTypeName
	{
		get => mstDomainSubTypeName;
		set
		{
			if (string.Equals(mstDomainSubTypeName, value))
				return;

			mstDomainSubTypeName = value;
			// DomainKey is derived from this name, so listeners must be told it changed too.
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(EquationModelType));
			NotifyOfPropertyChange(nameof(DomainSubType));
			NotifyOfPropertyChange(nameof(DomainSubTypeName));
		}
	}

	[JsonIgnore]
	public NorrorelDomainSubType DomainSubType => BestmixEquationModelType.GetByName(DomainSubTypeName);
	#endregion

	#region Settings

	[DatabaseField]
	[RefMapId(167)]
	public EquationModelSettings EquationModelSettings
	{
		get => mEquationModelSettings;
		set
		{
			// Assigning settings that compare equal keeps the current instance and raises nothing.
			if (Equals(mEquationModelSettings, value))
				return;

			mEquationModelSettings = value;
			NotifyOfPropertyChange(nameof(EquationModelSettings));
		}
	}
	#endregion
	#endregion
}
