/*
 * Holds a material price list entry identified by its code together with a customer id. A customer
 * id of -1 marks the general list, which is not tied to a customer. The customer id drives the
 * keys, the display texts, the equation code and the permission version name, so its setter
 * notifies all of them. Unit and customer are resolved from their ids on each read.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.ListObjects
{
	public sealed class ListMaterialPriceList : ListObjectWithCodeDescFolder<MaterialPriceList>, IHasUnit, IHasCustomer, IPermissionNoneAllowed, ICanBeBlockedBySecurity, IHasPermissionVersion, IHasCustomerIdDescription, IHasEquationCode
	{
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(Code, CustomerId);

		[JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(FolderId, CustomerId);

		/// <summary>
		/// Adds no customer part for id -1. Otherwise it appends the translated customer field
		/// label and the customer's description, which is empty if the customer does not resolve.
		/// </summary>
		[JsonIgnore]
		public override string DisplayValue => Code + " - " + DescriptionOrNoDescription
			+ (CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);

		[JsonIgnore]
		public override string ListViewDisplayValue
		{
			get
			{
				// For example, code "P1", description "Base" and unit "kg" with customer id -1
				// give "P1 - Base | kg"; any other id adds the customer description in brackets.
				return $"{Code} - {DescriptionOrNoDescription} | {UnitDescription}" +
					   (CustomerId == -1 ? "" : " (" + Customer?.DescriptionOrNoDescription + ")");
			}
		}

		private int _UnitId;

		public int UnitId
		{
			get => _UnitId;
			set
			{
				if (_UnitId == value)
				{
					return;
				}

				_UnitId = value;
				NotifyOfPropertyChange(nameof(Unit));
				NotifyOfPropertyChange(nameof(UnitDescription));
				NotifyOfPropertyChange(nameof(ListViewDisplayValue));
				NotifyOfPropertyChange(nameof(UnitId));
			}
		}

		[JsonIgnore]
		public ListUnit Unit => GetListObject<ListUnit>(UnitId);

		[JsonIgnore]
		public string UnitDescription => Unit?.DescriptionOrNoDescription;

		private int _CustomerId;
		public int CustomerId
		{
			get { return _CustomerId; }
			set
			{
				if (_CustomerId == value)
				{
					return;
				}

				_CustomerId = value;
				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(SecurityKey));
				NotifyOfPropertyChange(nameof(DisplayValue));
				NotifyOfPropertyChange(nameof(ListViewDisplayValue));
				NotifyOfPropertyChange(nameof(Customer));
				NotifyOfPropertyChange(nameof(CustomerForReport));
				NotifyOfPropertyChange(nameof(CustomerDescription));
                NotifyOfPropertyChange(nameof(EquationCode));
				NotifyOfPropertyChange(nameof(CustomerPermissionVersionName));
				NotifyOfPropertyChange(nameof(CustomerPermissionVersion));
				NotifyOfPropertyChange(nameof(PermissionVersionName));
				NotifyOfPropertyChange(nameof(CustomerId));
			}
		}

		[JsonIgnore]
		public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);
		[JsonIgnore]
		public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(Customer);
		/// <summary>
		/// Empty for the general list (-1) and when the customer does not resolve.
		/// </summary>
		[JsonIgnore]
		public string CustomerDescription => CustomerId == -1 ? "" : Customer?.DescriptionOrNoDescription??"";
		[JsonIgnore]
		public string CustomerPermissionVersionName
        {
			// An id of 0 gives null, -1 gives the General version name, and any other id gives the
			// Customer version name.
			get => CustomerId == 0 ? null
				: (
					CustomerId == -1
						? HasCustomerPermissionVersion.General.Name
						: HasCustomerPermissionVersion.Customer.Name
					);
        }

		/// <summary>
		/// Looked up by that name, so an id of 0 passes null to GetByName.
		/// </summary>
		[JsonIgnore]
		public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

		[JsonIgnore]
		public string PermissionVersionName => CustomerPermissionVersionName;

		/// <summary>
		/// The general list uses its own code. A customer list joins its code and the customer's
		/// code with the framework separator, and a customer that does not resolve leaves an empty
		/// part after the separator.
		/// </summary>
		[JsonIgnore]
		public string EquationCode => CustomerId == -1 ? Code : string.Join(Norrorel.Framework.Constants.EQUATIONKEYSEPARATOR, Code, Customer?.Code);
	}
}
