/*
 * Provides a list row for a report definition that is keyed by its code alone, with security taken
 * from its folder. The subtype name is resolved into the report type on each read, and the report
 * type doubles as the domain type. One change to the name therefore notifies the whole chain of
 * derived types and names. The two optional preview entity ids are stored independently and each
 * notifies only itself.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects;

public sealed class ListFlashReportDefinition : ListObjectWithCodeDescFolder<FlashReportDefinition>, IHasDomainSubType<BestmixReportDefinitionType>, IHasDomainSubType
{
	private int? _previewEntityId;

	private int? _overviewPreviewEntityId;

	private string _domainSubTypeName;

	[JsonIgnore]
	public override string DomainKey => Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(Code);

	[JsonIgnore]
	public override string SecurityKey => Norrorel.Framework.Core.OverwritableObject.CreateSecurityKey(FolderId);

	public int? PreviewEntityId
	{
		get
		{
			return _previewEntityId;
		}
		set
		{
			if (_previewEntityId != value)
			{
				_previewEntityId = value;
				NotifyOfPropertyChange("PreviewEntityId");
			}
		}
	}

	public int? OverviewPreviewEntityId
	{
		get
		{
			return _overviewPreviewEntityId;
		}
		set
		{
			if (_overviewPreviewEntityId != value)
			{
				_overviewPreviewEntityId = value;
				NotifyOfPropertyChange("OverviewPreviewEntityId");
			}
		}
	}

	public string DomainSubTypeName
	{
		get
		{
			return _domainSubTypeName;
		}
		set
		{
			// The check ignores case, so assigning the same name in different casing keeps the
			// existing spelling and raises no notifications.
			if (!string.Equals(_domainSubTypeName, value, StringComparison.CurrentCultureIgnoreCase))
			{
				_domainSubTypeName = value;
				NotifyOfPropertyChange("DomainSubType");
				NotifyOfPropertyChange("ReportType");
				NotifyOfPropertyChange("ReportTypeName");
				NotifyOfPropertyChange("DomainType");
				NotifyOfPropertyChange("DomainTypeName");
				NotifyOfPropertyChange("DomainSubTypeName");
			}
		}
	}

	[JsonIgnore]
	public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName((string)DomainSubTypeName);

	[JsonIgnore]
	public string ReportTypeName => ReportType?.Name;

	[JsonIgnore]
	public BestmixReportDefinitionType ReportType => BestmixReportDefinitionType.GetByName((string)DomainSubTypeName);

	[JsonIgnore]
	public NorrorelDomainType DomainType
	{
		get
		{
			// When ReportType is null, this returns null rather than casting. DomainTypeName then
			// also yields null through its null-conditional access.
			if (ReportType != null)
			{
				return (NorrorelDomainType)ReportType;
			}
			return null;
		}
	}

	[JsonIgnore]
	public string DomainTypeName => DomainType?.Name;
}
