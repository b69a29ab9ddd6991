/*
 * Represents an ingredient price list in lists, identified by its code together with a customer id
 * and secured by folder and customer. Unit, status and customer are held as ids and resolved on
 * access through GetListObject. Display text, keys, permission version and equation code are all
 * derived from those ids. Each id setter notifies every property computed from it, so UI bound to
 * the derived values stays current. A customer id of -1 marks a general price list: it drops the
 * customer from display text and from the equation code.
 */
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListIngredientPricelist : ListObjectWithCodeDescFolder<IngredientPricelist>, IHasUnit, IHasCustomer, IHasCustomerId, IPermissionNoneAllowed, ICanBeBlockedBySecurity, IHasPermissionVersion, IHasCustomerIdDescription, IHasEquationCode, IHasStatus, IHasStatusId
    {
        private int unitId;
        private int? statusId;
        private int customerId;
        private bool ignoreStatusPermissions;

        /// <summary>
        /// The code alone does not identify a price list; the customer id is part of the key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, CustomerId);
        /// <summary>
        /// Security lookups use the folder and the customer id together.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, CustomerId);
        [JsonIgnore]
        public override string DisplayValue => Code + " - " + DescriptionOrNoDescription + (CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription);
        /// <summary>
        /// Unlike DisplayValue, this shows the unit and puts the customer in parentheses without a
        /// label. Example: code P1, description Base, unit kg and customer Farm give "P1 - Base |
        /// kg (Farm)".
        /// </summary>
        [JsonIgnore]
        public override string ListViewDisplayValue => $"{Code} - {DescriptionOrNoDescription} | {UnitDescription}" + (CustomerId == -1 ? "" : " (" + Customer?.DescriptionOrNoDescription + ")");

        public int UnitId
        {
            get => unitId;
            set
            {
                if (unitId == value) return;
                unitId = value;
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

        public int? StatusId
        {
            get => statusId;
            set
            {
                // Comparing int? values with == treats two nulls as equal, so clearing an already
                // empty status raises nothing.
                if (statusId == value) return;
                statusId = value;
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(StatusDescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(StatusId));
            }
        }

        [JsonIgnore]
        public ListStatus Status => GetListObject<ListStatus>(StatusId);
        [JsonIgnore]
        public string StatusDescriptionOrNoDescription => Status?.DescriptionOrNoDescription;

        public int CustomerId
        {
            get => customerId;
            set
            {
                if (customerId == value) return;
                customerId = value;
                // Almost every derived member depends on the customer, including both keys, the
                // permission version and the equation code, so all of them are announced here.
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
        /// Returns an empty string rather than null, both for -1 and when the customer cannot be
        /// resolved.
        /// </summary>
        [JsonIgnore]
        public string CustomerDescription => CustomerId != -1 ? Customer?.DescriptionOrNoDescription ?? "" : "";
        /// <summary>
        /// Maps 0 to null, -1 to the General permission version name and any other id to the
        /// Customer version name. CustomerPermissionVersion turns that name back into the enum
        /// value, and PermissionVersionName exposes the same name.
        /// </summary>
        [JsonIgnore]
        public string CustomerPermissionVersionName => CustomerId == 0 ? null : CustomerId == -1 ? NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.General.Name : NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.Customer.Name;
        [JsonIgnore]
        public NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion CustomerPermissionVersion => NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);
        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersionName;
        /// <summary>
        /// For -1 the equation code is just the price list code. Otherwise the price list code and
        /// the customer's code are joined with the shared separator, so P1 and C7 give P1, the
        /// separator, then C7.
        /// </summary>
        [JsonIgnore]
        public string EquationCode => CustomerId == -1 ? Code : string.Join(Constants.EQUATIONKEYSEPARATOR, [Code, Customer?.Code]);

        public bool IgnoreStatusPermissions
        {
            get => ignoreStatusPermissions;
            set
            {
                if (ignoreStatusPermissions == value) return;
                ignoreStatusPermissions = value;
                NotifyOfPropertyChange(nameof(IgnoreStatusPermissions));
            }
        }
    }
}
