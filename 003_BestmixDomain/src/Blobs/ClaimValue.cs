/*
 * Stores one claim's answer as a blob value keyed by ClaimId, and persists statuses only as names:
 * a manual StatusName, an equation result in CalculatedStatusNameFromEquation, and a
 * DeclarationStatusName. The typed status properties convert each name through
 * NorrorelEnum.GetByName on read and write back value?.Name on set, so the three strings are the
 * only status state. For display, the declaration status comes first, then the equation result,
 * then the manual status. Security and descriptive data are read through to the claim looked up
 * from ClaimId, and the security setters refuse changes.
 */
using System;
using ns=Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.ClaimControl;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Blobs
{
	public class ClaimValue : BlobValue, ISecurityItem, ICanBeBlockedBySecurity
    {
        private int claimId = 0;
        private string statusName = null;
        private string calculatedStatusNameFromEquation = null;
        private string declarationStatusName = null;
        /// <summary>
        /// Unlike the status names, this has no DatabaseField attribute; it is held on the instance
        /// only, through ClaimControlClaimValue.
        /// </summary>
        private Dtos.ClaimControl.ClaimControlClaimValue claimControlClaimValue = null;

        [ns.JsonProperty("Id")]
        [DatabaseField]
		[DomainKeyField(1)]
        public int ClaimId
        {
			get
            {
                return this.claimId;
            }

			set
            {
				if (this.claimId == value)
                {
                    return;
                }
				// Every property that reads through Claim is notified, since each of them changes
				// with the id.
				this.claimId = value;
                this.NotifyOfPropertyChange("Claim");
                this.NotifyOfPropertyChange("BlockedBySecurity");
                this.NotifyOfPropertyChange("Permission");
                this.NotifyOfPropertyChange("HasReadPermission");
                this.NotifyOfPropertyChange("HasUpdatePermission");
                this.NotifyOfPropertyChange("HasDeletePermission");
                this.NotifyOfPropertyChange("ClaimCode");
                this.NotifyOfPropertyChange("ClaimDescription");
                this.NotifyOfPropertyChange("ClaimExtendedDescription");
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("ClaimId");
            }
        }

        
        [ns.JsonIgnore]
		public ListClaim Claim
		{
			get
			{
				return this.GetListObject<ListClaim>(this.ClaimId, true);
			}
		}

        [ns.JsonIgnore]
		public override string DomainKey
		{
			get
			{
				return CreateDomainKey(this.ClaimId);
			}
		}

		/// <summary>
		/// Stored as the status name, not the object; Status resolves it through
		/// NorrorelEnum.GetByName.
		/// </summary>
		[ns.JsonProperty("S")]
        [DatabaseField]
        public string StatusName
		{
			get
            {
                return this.statusName;
            }

			set
			{
				// string.Equals treats null and null as equal, so repeated clears stay silent.
				if (string.Equals(this.statusName, value))
				{
					return;
				}
				// The notifications below cover each property that reads StatusName, either
				// directly or through Status.
				this.statusName = value;
                this.NotifyOfPropertyChange("Status");
                this.NotifyOfPropertyChange("Yes");
                this.NotifyOfPropertyChange("No");
                this.NotifyOfPropertyChange("Unknown");
                this.NotifyOfPropertyChange("NotApplicable");
				this.NotifyOfPropertyChange("DisplayCalculatedStatus");
				this.NotifyOfPropertyChange("StatusDisplayValue");
                this.NotifyOfPropertyChange("DisplayCalculatedStatusName");
                this.NotifyOfPropertyChange("StatusName");
            }
        }

        [ns.JsonIgnore]
		public BestmixClaimStatus Status
		{
			get
			{
				// Computed from the stored name on each read; no enum instance is cached.
				return NorrorelEnum.GetByName<BestmixClaimStatus>(this.StatusName);
			}
            set
            {
                // Compares the resolved enum objects, not the names.
                if (Equals(this.Status, value))
                {
                    return;
                }

                // A null value stores a null name. Writing StatusName already raises its own
                // notifications before the ones below.
                this.StatusName = value?.Name;
                this.NotifyOfPropertyChange("Yes");
                this.NotifyOfPropertyChange("No");
                this.NotifyOfPropertyChange("Unknown");
                this.NotifyOfPropertyChange("NotApplicable");
                this.NotifyOfPropertyChange("DisplayCalculatedStatus");
                this.NotifyOfPropertyChange("StatusDisplayValue");
                this.NotifyOfPropertyChange("Status");
            }

		}

        [ns.JsonIgnore]
        public string StatusDisplayValue
        {
            get
            {
                // Example: with DeclarationStatusName null, the equation name set to
                // BestmixClaimStatus.Yes's name and StatusName set to No's, this yields Yes's
                // DisplayValue. A non-null declaration status overrides both.
                return this.DeclarationStatus?.DisplayValue ?? this.DisplayCalculatedStatus?.DisplayValue;
            }
        }

        [ns.JsonProperty("CSE")]
        [DatabaseField]
        public string CalculatedStatusNameFromEquation
		{
			get
            {
                return this.calculatedStatusNameFromEquation;
            }
            set
            {
                if (string.Equals(this.calculatedStatusNameFromEquation, value))
                {
                    return;
                }
                this.calculatedStatusNameFromEquation = value;
                // Only the displays fed by the equation result are notified, since Status and the
                // Yes/No flags depend on StatusName alone.
                this.NotifyOfPropertyChange("CalculatedStatusFromEquation");
                this.NotifyOfPropertyChange("DisplayCalculatedStatus");
                this.NotifyOfPropertyChange("StatusDisplayValue");
                this.NotifyOfPropertyChange("DisplayCalculatedStatusName");
                this.NotifyOfPropertyChange("CalculatedStatusNameFromEquation");
            }
		}

        [ns.JsonIgnore]
        public BestmixClaimStatus CalculatedStatusFromEquation
        {
			get
			{
				return NorrorelEnum.GetByName<BestmixClaimStatus>(this.CalculatedStatusNameFromEquation);
			}
			set
			{
				if (Equals(this.CalculatedStatusFromEquation, value))
				{
					return;
				}
				this.CalculatedStatusNameFromEquation = value?.Name;
				this.NotifyOfPropertyChange("DisplayCalculatedStatus");
				this.NotifyOfPropertyChange("StatusDisplayValue");
				this.NotifyOfPropertyChange("CalculatedStatusFromEquation");
			}
		}

        [ns.JsonProperty("DS")]
        [DatabaseField]
        public string DeclarationStatusName
		{
			get
            {
                return this.declarationStatusName;
            }

			set
			{
				if (string.Equals(this.declarationStatusName, value))
				{
					return;
				}
                // Only DeclarationStatus and StatusDisplayValue read this name, so fewer
                // notifications are needed than for StatusName.
                this.declarationStatusName = value;
                this.NotifyOfPropertyChange("DeclarationStatus");
                this.NotifyOfPropertyChange("StatusDisplayValue");
                this.NotifyOfPropertyChange("DeclarationStatusName");
            }
        }

        [ns.JsonIgnore]
        public BestmixClaimStatus DeclarationStatus
		{
			get
			{
				return NorrorelEnum.GetByName<BestmixClaimStatus>(this.DeclarationStatusName);
			}
            set
            {
                if (Equals(this.DeclarationStatus, value))
                {
                    return;
                }

                this.DeclarationStatusName = value?.Name;
                this.NotifyOfPropertyChange("StatusDisplayValue");
                this.NotifyOfPropertyChange("DeclarationStatus");
            }

        }

        [ns.JsonIgnore]
		public bool Yes
		{
			get
			{
                // Based on the manual Status only, ignoring the equation and declaration statuses.
                return this.Status == BestmixClaimStatus.Yes;
			}
		}

		[ns.JsonIgnore]
		public bool No
		{
			get
			{
				return this.Status == BestmixClaimStatus.No;
			}
		}

		[ns.JsonIgnore]
		public bool Unknown
		{
			get
			{
				return this.Status == BestmixClaimStatus.Unknown;
			}
		}

        [ns.JsonIgnore]
        public bool NotApplicable
        {
            get
            {
                return this.Status == BestmixClaimStatus.NotApplicable;
            }
        }

        [ns.JsonIgnore]
        public string DisplayCalculatedStatusName
        {
            get
            {
                // Falls back at the string level: any non-null equation name wins; otherwise the
                // manual name is returned.
                return this.CalculatedStatusNameFromEquation ?? this.StatusName;
            }
        }

        [ns.JsonIgnore]
		public BestmixClaimStatus DisplayCalculatedStatus
		{
			get
			{
                // Same precedence as DisplayCalculatedStatusName, but applied to the resolved enum
                // objects.
                return this.CalculatedStatusFromEquation ?? this.Status;
			}
            set
            {
                if (Equals(this.DisplayCalculatedStatus, value))
                {
                    return;
                }

                // The equation result is cleared first so the manual status becomes the one shown;
                // without this it would keep masking the new value. Example: with equation Yes and
                // manual No, assigning No passes the check above (it sees Yes), the equation name
                // is cleared, and the Status setter then finds No already set and returns early.
                this.CalculatedStatusFromEquation = null;
                this.Status = value;
                this.NotifyOfPropertyChange("StatusDisplayValue");
                this.NotifyOfPropertyChange("DisplayCalculatedStatus");
			}
		}

        #region Security Item

        [ns.JsonIgnore]
		public bool BlockedBySecurity
		{
			get
			{
				// Read through to the claim; this value stores no security state of its own.
				return this.Claim.BlockedBySecurity;
			}
			set
			{
				// Assigning the current value is a no-op. Any real change throws
				// NotSupportedException, because the value is read from the claim.
				if (this.BlockedBySecurity == value)
				{
					return;
				}

				throw new NotSupportedException();
			}
		}

        [ns.JsonIgnore]
        public EntityPermission Permission
        {
            get
            {
                // Read through to the claim. As with BlockedBySecurity, only reassigning the same
                // value is accepted.
                return this.Claim.Permission;
            }
            set
            {
                if (this.Permission == value)
                {
                    return;
                }

                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has read permission.
        /// </summary>
        [ns.JsonIgnore]
        public bool HasReadPermission => this.Claim.HasReadPermission;

        /// <summary>
        /// Gets a value indicating whether this instance has update permission.
        /// </summary>
        [ns.JsonIgnore]
        public bool HasUpdatePermission => this.Claim.HasUpdatePermission;

        /// <summary>
        /// Gets a value indicating whether this instance has delete permission.
        /// </summary>
        [ns.JsonIgnore]
        public bool HasDeletePermission => this.Claim.HasDeletePermission;

        #endregion Security Item

        #region Processed Reference Fields
        [ns.JsonIgnore]
        public string ClaimCode => this.Claim?.Code;

        [ns.JsonIgnore]
        public IMultiLanguageTextRead ClaimDescription => this.Claim?.Description;

        [ns.JsonIgnore]
        public IMultiLanguageTextRead ClaimExtendedDescription => this.Claim?.ExtendedDescription;
        
		#endregion Processed Referenca Fields
		
        public ClaimControlClaimValue ClaimControlClaimValue
		{
			get
			{
				return this.claimControlClaimValue;
			}
			set
			{
				// Replaced only when Equals reports a different object.
				if (Equals(this.claimControlClaimValue, value))
				{
					return;
				}
				this.claimControlClaimValue = value;
				this.NotifyOfPropertyChange("ClaimControlClaimValue");
			}
		}
    }
}
