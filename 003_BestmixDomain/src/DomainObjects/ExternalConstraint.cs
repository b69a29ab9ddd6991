/*
 * Defines a foldered constraint entity that holds an ExtraConstraints object and a subtype name.
 * Its domain key combines Code with DomainSubTypeName, so the same code can exist under different
 * subtypes. ExtraConstraintType and DomainSubType are looked up from the name on every read, and
 * the name setter notifies them along with DomainKey.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

public sealed class ExternalConstraint :
	DomainObjectWithCodeDescFolder,
	IHasDomainSubType<BestmixExternalMaterialConstraintType>
{
	#region Private Members

	private ExtraConstraints mExtraConstraints;
	private string? mstDomainSubTypeName;

	#endregion

	#region Constructors

	public ExternalConstraint()
	{
		// Goes through the setter, so a new instance starts with an empty, non-null
		// ExtraConstraints.
		Constraints = new ExtraConstraints();
	}
	#endregion

	#region Domain Methods

	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(Code, DomainSubTypeName);

	[JsonIgnore]
	public override string SecurityKey => CreateSecurityKey(FolderId);

	#endregion

	#region Fields
	[JsonIgnore]
	[FieldToken("Field_Type")]
	public BestmixExternalMaterialConstraintType ExtraConstraintType => BestmixExternalMaterialConstraintType.GetByName(DomainSubTypeName);

	[DatabaseField]
	[RefMapId(70)]
	public ExtraConstraints Constraints
	{
		get => mExtraConstraints;
		set
		{
			// An object that compares equal to the current one is not stored and raises no
			// notification.
			if (Equals(mExtraConstraints, value))
				return;

			mExtraConstraints = value;
			NotifyOfPropertyChange(nameof(Constraints));
		}
	}

	#region Domain Sub Type

	[ProtectedField]
	[RequiredField]
	[DomainKeyField(2)]
	[ReadOnlyForExistingEntity]
	[DatabaseField]
	[AlwaysAvailableField]
	[FieldToken("Field_Type")]
	[EnumNameField(nameof(DomainSubType))]
	public string? DomainSubTypeName
	{
		get => mstDomainSubTypeName;
		set
		{
			if (string.Equals(mstDomainSubTypeName, value))
				return;

			mstDomainSubTypeName = value;
			// DomainKey includes the subtype name, so changing the name changes the key.
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(ExtraConstraintType));
			NotifyOfPropertyChange(nameof(DomainSubType));
			NotifyOfPropertyChange(nameof(DomainSubTypeName));
		}
	}

	[JsonIgnore]
	[FieldToken("Field_Type")]
	[OverviewField(10)]
	public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);
	#endregion
	#endregion
}
