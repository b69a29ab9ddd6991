/*
 * Provides a list row for a forecast list tied to a customer. It is keyed by code plus customer id
 * and secured by folder plus customer id. The customer id drives the keys, the permission version
 * and the display text, so its setter notifies every property derived from it. The subtype name
 * separately decides whether the list counts as general or consolidated.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects;

public sealed class ListForecastList : ListObjectWithCodeDescFolder<ForecastList>, IHasCustomer, IHasCustomerId, IHasPermissionVersion
{
	private int _customerId;

	private string _domainSubTypeName;

	[JsonIgnore]
	public override string DomainKey => Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(Code, CustomerId);

	[JsonIgnore]
	public override string SecurityKey => Norrorel.Framework.Core.OverwritableObject.CreateSecurityKey(FolderId, CustomerId);

	public int CustomerId
	{
		get
		{
			return _customerId;
		}
		set
		{
			if (_customerId != value)
			{
				_customerId = value;
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange("SecurityKey");
				NotifyOfPropertyChange("Customer");
				NotifyOfPropertyChange("DisplayValue");
				NotifyOfPropertyChange("CustomerPermissionVersionName");
				NotifyOfPropertyChange("CustomerPermissionVersion");
				NotifyOfPropertyChange("PermissionVersionName");
				NotifyOfPropertyChange("CustomerId");
			}
		}
	}

	[JsonIgnore]
	public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

	[JsonIgnore]
	public string CustomerPermissionVersionName => (CustomerId != 0) ? ((CustomerId == -1) ? HasCustomerPermissionVersion.General.Name : HasCustomerPermissionVersion.Customer.Name) : null;

	[JsonIgnore]
	public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

	[JsonIgnore]
	public string PermissionVersionName => CustomerPermissionVersionName;

	[JsonIgnore]
	public override string DisplayValue
	{
		get
		{
			// For example, code "FL" and description "Main" with customer 5 described as "C5" give
			// "FL - Main - " followed by the translated customer label and "C5". With id -1, or
			// with an empty customer description, only "FL - Main" remains.
			string providedValue = Code + " - " + DescriptionOrNoDescription + ((CustomerId == -1 || string.IsNullOrEmpty(Customer?.DescriptionOrNoDescription)) ? string.Empty : (" - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription));
			return providedValue;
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
			if (!string.Equals(_domainSubTypeName, value, StringComparison.CurrentCultureIgnoreCase))
			{
				_domainSubTypeName = value;
				NotifyOfPropertyChange("DomainSubType");
				NotifyOfPropertyChange("IsGeneral");
				NotifyOfPropertyChange("IsConsolidated");
				NotifyOfPropertyChange("DomainSubTypeName");
			}
		}
	}

	[JsonIgnore]
	public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName((string)DomainSubTypeName);

	[JsonIgnore]
	public bool IsGeneral => DomainSubTypeName == BestmixForecastListType.General.Name;

	[JsonIgnore]
	public bool IsConsolidated => DomainSubTypeName == BestmixForecastListType.Consolidated.Name;
}
