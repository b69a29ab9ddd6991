/*
 * Presents a stock list as a list item tied to one customer, and the customer id drives everything
 * customer-related: the domain key, the security key, the looked-up customer, the permission
 * version and the display text. None of those derived values is stored. Each getter recomputes
 * from Code, FolderId and CustomerId, so the CustomerId setter has to announce every one of them.
 * The value -1 marks a general stock list, 0 an unset one, and any other id a specific customer.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListStocklist : ListObjectWithCodeDescFolder<Stocklist>, IHasCustomer, IHasPermissionVersion
    {
        /// <summary>
        /// Backing field for CustomerId; it stays 0 until assigned, and the permission-version
        /// properties read 0 as no customer.
        /// </summary>
        private int _customerId;

        /// <summary>
        /// Combines Code with CustomerId, so stock lists with the same code but different customers
        /// pass different inputs to the key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return CreateDomainKey(this.Code, this.CustomerId);
            }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                return CreateSecurityKey(this.FolderId, this.CustomerId);
            }
        }

        public int CustomerId
        {
            get
            {
                return this._customerId;
            }
            set
            {
                // Returning early on an unchanged value keeps repeated assignments from raising
                // nine change notifications.
                if (this._customerId == value)
                {
                    return;
                }

                this._customerId = value;

                // Each property named here is computed from CustomerId, so leaving one out would
                // leave its bindings showing the previous customer.
                NotifyOfPropertyChange(nameof(this.DomainKey));
                NotifyOfPropertyChange(nameof(this.SecurityKey));
                NotifyOfPropertyChange(nameof(this.Customer));
                NotifyOfPropertyChange(nameof(this.CustomerForReport));
                NotifyOfPropertyChange(nameof(this.DisplayValue));
                NotifyOfPropertyChange(nameof(this.CustomerPermissionVersionName));
                NotifyOfPropertyChange(nameof(this.CustomerPermissionVersion));
                NotifyOfPropertyChange(nameof(this.PermissionVersionName));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListCustomer Customer
        {
            get
            {
                return this.GetListObject<ListCustomer>(this.CustomerId);
            }
        }

        [JsonIgnore]
        public ListCustomer CustomerForReport
        {
            get
            {
                return DomainReportHelper.GetCustomerForReport(this.Customer);
            }
        }

        [JsonIgnore]
        public string CustomerPermissionVersionName
        {
            // Example: CustomerId 0 gives null, -1 gives the General name, and 42 gives the
            // Customer name.
            get
            {
                if (this.CustomerId == 0)
                {
                    return null;
                }

                if (this.CustomerId == -1)
                {
                    return HasCustomerPermissionVersion.General.Name;
                }

                return HasCustomerPermissionVersion.Customer.Name;
            }
        }

        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion
        {
            get
            {
                // Rests entirely on the name above, so it follows the same three cases for 0, -1
                // and any other id.
                return HasCustomerPermissionVersion.GetByName(this.CustomerPermissionVersionName);
            }
        }

        [JsonIgnore]
        public string PermissionVersionName
        {
            get
            {
                return this.CustomerPermissionVersionName;
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                string[] parts = new string[2];
                parts[0] = $"{this.Code} - {this.DescriptionOrNoDescription}";
                // Example: code "SL1", description "Main" and CustomerId -1 give "SL1 - Main".
                // With a customer described "North", the second part appends " - ", the translated
                // customer label and "North". The second part stays empty when the customer lookup
                // returns null or has no description.
                parts[1] = this.CustomerId == -1 || string.IsNullOrEmpty(this.Customer?.DescriptionOrNoDescription) ? string.Empty : $" - {BestmixToken.Field_Customer.TokenTranslatedValue} {this.Customer?.DescriptionOrNoDescription}";

                return string.Join(string.Empty, parts);
            }
        }
    }
}
