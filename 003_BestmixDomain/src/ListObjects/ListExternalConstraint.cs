/*
 * Provides a list row for an external constraint whose code and subtype name together form its
 * domain key, while its security key comes from the folder alone. The subtype name is stored as a
 * plain string and resolved into the constraint type and the generic subtype each time they are
 * read. That is why changing the name raises notifications for every property derived from it,
 * including the combined display text.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects;

public sealed class ListExternalConstraint : ListObjectWithCodeDescFolder<Bestmix.Domain.DomainObjects.ExternalConstraint>, IHasDomainSubType<BestmixExternalMaterialConstraintType>, IHasDomainSubType
{
	private string _domainSubTypeName;

	[JsonIgnore]
	public override string DomainKey => Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(Code, DomainSubTypeName);

	[JsonIgnore]
	public override string SecurityKey => Norrorel.Framework.Core.OverwritableObject.CreateSecurityKey(FolderId);

	[JsonIgnore]
	public BestmixExternalMaterialConstraintType ExtraConstraintType => BestmixExternalMaterialConstraintType.GetByName((string)DomainSubTypeName);

	public string DomainSubTypeName
	{
		get
		{
			return _domainSubTypeName;
		}
		set
		{
			// The comparison ignores case, so a new value that differs only in letter case is not
			// stored and raises no notifications.
			if (!string.Equals(_domainSubTypeName, value, StringComparison.CurrentCultureIgnoreCase))
			{
				_domainSubTypeName = value;
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange("ExtraConstraintType");
				NotifyOfPropertyChange("CustomDisplayValue");
				NotifyOfPropertyChange("DomainSubType");
				NotifyOfPropertyChange("DomainSubTypeName");
			}
		}
	}

	[JsonIgnore]
	public Norrorel.Framework.NorrorelEnums.NorrorelDomainSubType DomainSubType => Norrorel.Framework.NorrorelEnums.NorrorelDomainSubType.GetByName(DomainSubTypeName);

	[JsonIgnore]
	public string CustomDisplayValue => base.DisplayValue + " - " + ExtraConstraintType.DisplayValue;
}
