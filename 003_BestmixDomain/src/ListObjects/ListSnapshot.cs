#region using statements

using System;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

#endregion

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    ///   Session compare snapshot.
    /// </summary>
    public class ListSnapshot : ListObject<Snapshot>
    {
        #region Properties

        /// <summary>
        /// Gets value to use on (e.g. combo box) lists.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue
        {
            // The display value is the key itself, so it changes whenever EntityWorkingCopyId
            // changes.
            get { return DomainKey; }
        }

        /// <summary>
        ///   Gets the DomainKey.
        ///   Must be unique for complete table.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            // Keyed by session id only, so each session can hold one snapshot record.
            get { return CreateDomainKey(EntityWorkingCopyId); }
        }

        /// <summary>
        /// Gets the SecurityKey.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
        {
            get { return Constants.SECURITYKEYNONE; }
        }

        private int _EntityWorkingCopyId;

        ///<summary>
        ///Gets or sets session where the snapshot was saved.
        ///</summary>
        public int EntityWorkingCopyId
        {
            get { return _EntityWorkingCopyId; }
            set
            {
                // Equal ids return early; otherwise key and display value are notified before the
                // id.
                if (_EntityWorkingCopyId == value) return;

                _EntityWorkingCopyId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => EntityWorkingCopyId);
            }
        }

        private string _DomainTypeName;

        /// <summary>
        /// Gets or sets storage for DomainType.
        /// </summary>
        public string DomainTypeName
        {
            get { return _DomainTypeName; }
            set
            {
                // A name differing only in letter case counts as unchanged, so the stored casing
                // stays as first set.
                if (string.Equals(_DomainTypeName, value, StringComparison.OrdinalIgnoreCase)) return;

                _DomainTypeName = value;
                NotifyOfPropertyChange(() => DomainType);
                NotifyOfPropertyChange(() => DomainTypeName);
            }
        }

        /// <summary>
        /// Gets DomainType.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType
        {
            // Resolved from the stored name on each read; only the name goes into JSON.
            get { return NorrorelDomainType.GetByName(DomainTypeName); }
        }

        /// <summary>
        /// Gets UserName of CreatedBy.
        /// </summary>
        [JsonIgnore]
        public override string CreatedByUserName
        {
            // Falls back to the raw CreatedBy text when no matching user is found.
            get { return GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy; }
        }

        /// <summary>
        /// Gets UserName of ModifiedBy.
        /// </summary>
        [JsonIgnore]
        public override string ModifiedByUserName
        {
            get { return GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy; }
        }

        #endregion
    }
}
