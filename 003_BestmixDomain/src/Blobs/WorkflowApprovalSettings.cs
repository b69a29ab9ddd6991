/*
 * Holds the approval configuration of a workflow step. This includes the approval role ids, an
 * option naming which users approve, a minimum total, per-role minimums keyed by int, and a flag
 * to proceed automatically once approved. Roles is not stored; each read builds it from the list
 * objects of RoleIds. SetApprovalRoles replaces the ids inside the existing RoleIds collection
 * instead of assigning RoleIds, so it raises the Roles notification itself.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class WorkflowApprovalSettings : BlobObject
    {
        public WorkflowApprovalSettings()
        {

        }

        /// <summary>
        /// Created for the ApprovalRole domain type, so its ids resolve as approval roles and Roles
        /// can cast them.
        /// </summary>
        BlockingEntityIdBlobCollection _RoleIds = new BlockingEntityIdBlobCollection(BestmixDomainType.ApprovalRole);

        [DatabaseField]
        [JsonPropertyAttribute("RoleIds")]
        public BlockingEntityIdBlobCollection RoleIds
        {
            get
            {
                return _RoleIds;
            }
            set
            {
                if (object.Equals(_RoleIds, value))
                    return;

                _RoleIds = value;
                // Roles is derived from RoleIds, so replacing the collection notifies both.
                this.NotifyOfPropertyChange(() => Roles);
                this.NotifyOfPropertyChange(() => RoleIds);
            }
        }

        /// <summary>
        /// A new list on each read, so adding to it does not change RoleIds. Cast throws
        /// InvalidCastException during enumeration if any list object is not a ListApprovalRole.
        /// </summary>
        [JsonIgnore]
        public List<ListApprovalRole> Roles => new List<ListApprovalRole>(RoleIds.ListObjects.Cast<ListApprovalRole>());

        [JsonPropertyAttribute("UserAppOption")]
        [DatabaseField]
        [EnumNameField("UsersForApprovalOption")]
        public string UsersForApprovalOptionName
        {
            get { return _UsersForApprovalOptionName; }
            set
            {
                if (String.Equals(_UsersForApprovalOptionName, value, StringComparison.Ordinal))
                    return;

                _UsersForApprovalOptionName = value;
                this.NotifyOfPropertyChange(() => UsersForApprovalOption);
                this.NotifyOfPropertyChange(() => UsersForApprovalOptionName);
            }
        }
        private string _UsersForApprovalOptionName;

        [JsonIgnore]
        public WorkflowUsersForApprovalOption UsersForApprovalOption => WorkflowUsersForApprovalOption.GetByName(_UsersForApprovalOptionName);

        [JsonPropertyAttribute("MinimumTotal")]
        [DatabaseField]
        public int? MinimumTotal
        {
            get
            {
                return _MinimumTotal;
            }
            set
            {
                // Lifted int? equality: null against null counts as equal, and null against 0 does
                // not.
                if (_MinimumTotal == value)
                    return;

                _MinimumTotal = value;
                this.NotifyOfPropertyChange(() => MinimumTotal);
            }
        }
        private int? _MinimumTotal;

        [JsonPropertyAttribute("MinimumPerRole")]
        [DatabaseField]
        public Dictionary<int, int?> MinimumPerRole
        {
            get
            {
                return _MinimumPerRole;
            }
            set
            {
                // Compares references only, so editing the existing dictionary in place raises no
                // notification. Only assigning another dictionary does.
                if (_MinimumPerRole == value)
                    return;

                _MinimumPerRole = value;
                this.NotifyOfPropertyChange(() => MinimumPerRole);
            }
        }
        /// <summary>
        /// Starts empty rather than null, so entries can be added without first assigning a
        /// dictionary.
        /// </summary>
        private Dictionary<int, int?> _MinimumPerRole = new Dictionary<int, int?>();

        [JsonPropertyAttribute("APWA")]
        [DatabaseField]
        public bool AutomaticallyProceedWhenApproved
        {
            get
            {
                return _AutomaticallyProceedWhenApproved;
            }
            set
            {
                if (_AutomaticallyProceedWhenApproved == value)
                    return;

                _AutomaticallyProceedWhenApproved = value;
                this.NotifyOfPropertyChange(() => AutomaticallyProceedWhenApproved);
            }
        }
        private bool _AutomaticallyProceedWhenApproved;

        public void SetApprovalRoles(IEnumerable<int> approvalRoleIds)
        {
            // Null or empty input becomes an empty array, so the role list is cleared and no
            // exception is thrown.
            if (approvalRoleIds.IsNullOrEmpty())
            {
                approvalRoleIds = new int[0];
            }

            // Duplicates are removed. For example, {3, 3, 5} becomes {3, 5}.
            RoleIds.EntityIds = new NorrorelObservableCollection<int>(approvalRoleIds.Distinct());
            // The RoleIds setter is bypassed here, so Roles has to be notified explicitly.
            NotifyOfPropertyChange(() => Roles);
        }
    }

}
