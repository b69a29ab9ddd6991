/*
 * Describes a folder row in a hierarchy. Its own id serves as the hierarchical id, while ParentId
 * and SiblingPosition place it under a parent and among its siblings. The domain key combines the
 * code with the domain type name, so folders of different domain types that share a code get
 * distinct keys. The security key is a fixed constant. Display texts fall back from description to
 * code, and the creator and modifier names are resolved through user list objects.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects;

public class ListFolder : ListObjectWithCodeDesc<DomainObjects.Folder>, IFolder, IHasDomainType, IDisplayHierarchical, IHierarchical, IHasId, IHasDisplayToken, IHasImage, IHasFolderOverviewDisplayValue, IPermissionNoneAllowed, ICanBeBlockedBySecurity
{
	private string _domainTypeName;

	private int? _parentId;

	private int _siblingPosition;

	public string DomainTypeName
	{
		get
		{
			return _domainTypeName;
		}
		set
		{
			if (!string.Equals(_domainTypeName, value, StringComparison.CurrentCultureIgnoreCase))
			{
				_domainTypeName = value;
				NotifyOfPropertyChange("DomainType");
				NotifyOfPropertyChange("AutomationId");
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange("DomainTypeName");
			}
		}
	}

	[JsonIgnore]
	public NorrorelDomainType DomainType => NorrorelDomainType.GetByName((string)DomainTypeName);

	[JsonIgnore]
	public int HierarchicalId => base.Id;

	public int? ParentId
	{
		get
		{
			return _parentId;
		}
		set
		{
			// Nullable.Equals treats two nulls as equal and a null against a value as different.
			// So moving a folder to or from the top level, where ParentId is null, still raises a
			// notification.
			if (!Nullable.Equals(_parentId, value))
			{
				_parentId = value;
				NotifyOfPropertyChange("ParentId");
			}
		}
	}

	public int SiblingPosition
	{
		get
		{
			return _siblingPosition;
		}
		set
		{
			if (_siblingPosition != value)
			{
				_siblingPosition = value;
				NotifyOfPropertyChange("SiblingPosition");
			}
		}
	}

	[JsonIgnore]
	public override string DisplayValue
	{
		get
		{
			// A whitespace-only description counts as missing. For example, code "F1" with
			// description " " displays "F1", and a null code with no description displays an empty
			// string.
			string providedValue = (string.IsNullOrWhiteSpace(base.DescriptionText) ? Code : base.DescriptionText);
			return providedValue ?? "";
		}
	}

	[JsonIgnore]
	public override string ListViewDisplayValue => Code + " - " + DescriptionOrNoDescription;

	[JsonIgnore]
	public override string DomainKey => Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(Code, DomainTypeName);

	[JsonIgnore]
	public override string SecurityKey => Norrorel.Framework.Constants.SECURITYKEYNONE;

	[JsonIgnore]
	public string DisplayExtendedValue => Code + (string.IsNullOrWhiteSpace(base.DescriptionText) ? "" : " - " + base.DescriptionText);

	[JsonIgnore]
	public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(base.CreatedBy))?.Name ?? base.CreatedBy;

	[JsonIgnore]
	public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(base.ModifiedBy))?.Name ?? base.ModifiedBy;

	[JsonIgnore]
	public override string AutomationId => AutomationIdHelper.GetAutomationIdForFolderRow(Code, (NorrorelDomainType)DomainType);
}
