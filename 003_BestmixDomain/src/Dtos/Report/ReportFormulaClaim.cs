/*
 * Builds report rows for formula claims, each holding a claim's id and its status display text.
 * The filtering constructor walks a list of claim ids, looks each one up in the claim collection,
 * and keeps only claims with read permission, copying those two fields into a new row value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportFormulaClaims : ReportValueCollection<ReportFormulaClaimValue>
    {
        public ReportFormulaClaims()
        {
        }

        public ReportFormulaClaims(IEnumerable<ReportFormulaClaimValue> blobValues) : base(blobValues) 
        {
        }

        /// <summary>
        /// Output order follows filteredClaimIds, not the claims collection. Ids with no matching
        /// claim are skipped, and an id listed twice yields two rows. ToDictionary throws if the
        /// collection holds two claims with the same ClaimId.
        /// </summary>
        public ReportFormulaClaims(ClaimsCollection claims, List<int> filteredClaimIds)
        {
            var reportClaims = new List<ReportFormulaClaimValue>();

            var filteredClaims = claims.ToDictionary(x => x.ClaimId);

            foreach (var filteredClaimId in filteredClaimIds)
            {
                if (!filteredClaims.TryGetValue(filteredClaimId, out var claimValue))
                {
                    continue;
                }

                // Claims without read permission are left out of the report entirely.
                if (!claimValue.HasReadPermission)
                {
                    continue;
                }

                var reportClaimValue = new ReportFormulaClaimValue
                {
                    ClaimId = claimValue.ClaimId,
                    StatusDisplayValue = claimValue.StatusDisplayValue
                };

                reportClaims.Add(reportClaimValue);
            }

            // Rows are collected first and then added in a single call after filtering.
            this.AddRange(reportClaims);
        }
    }

    public class ReportFormulaClaimValue : BlobValue
    {
        public ReportFormulaClaimValue() : base()
        {
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ClaimId);

        private int iClaimId;
        [DomainKeyField(1)]
        public int ClaimId
        {
            get { return iClaimId; }
            // Also raises change notifications for DomainKey and Claim, since both are derived
            // from ClaimId; assigning the same id raises none.
            set
            {
                if (iClaimId.Equals(value))
                {
                    return;
                }
                iClaimId = value;
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("Claim");
                this.NotifyOfPropertyChange("ClaimId");
            }
        }


        [JsonIgnore]
        public ListClaim Claim => this.GetListObject<ListClaim>(ClaimId);

        private string _statusDisplayValue;
        /// <summary>
        /// Serialized under the short name S; the ordinal string comparison in the setter skips
        /// notification when the text is unchanged.
        /// </summary>
        [JsonProperty("S")]
        [DatabaseField]
        public string StatusDisplayValue
        {
            get
            {
                return _statusDisplayValue;
            }
            set
            {
                if (string.Equals(_statusDisplayValue, value))
                {
                    return;
                }

                _statusDisplayValue = value;
                this.NotifyOfPropertyChange("StatusDisplayValue");
            }
        }
    }
}
