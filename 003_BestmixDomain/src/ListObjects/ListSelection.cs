/*
 * Represents a saved selection: an optional owning user, a domain subtype name and a blob
 * collection of selected entity ids. A UserId makes the selection private, and a null UserId makes
 * it public. The subtype name is resolved step by step into a selection type, a domain type and
 * that type's name. Setters raise notifications along these chains so that derived values refresh.
 * The keys mix in the user, and the domain key also mixes in the subtype.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System.Collections.Generic;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListSelection : ListObjectWithCodeDescFolder<Selection>, IHasIsPrivate, IHasDomainSubType<BestmixSelectionType>, IHasDomainSubType, ISelection, IHasCode, IHasDomainType, IHasDisplayValue, IHasDescription, IHasExtendedDescription
    {
        #region private fields

        private int? mUserId;
        private string mDomainSubTypeName;
        private EntityIdBlobCollection mEntityIds;

        #endregion

        #region JsonProperties

        /// <summary>
        /// Two selections with the same Code get different domain keys when their user or subtype
        /// differs. This is why both setters notify DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
           => CreateDomainKey(Code, UserId, DomainSubTypeName);

        [JsonIgnore]
        public override string SecurityKey
            => CreateSecurityKey(FolderId, UserId);

        /// <summary>
        /// The id of the user
        /// </summary>
        public int? UserId
        {
            get => mUserId;
            set
            {
                if (mUserId == value)
                {
                    return;
                }

                mUserId = value;

                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => SecurityKey);
                // IsPrivate is UserId.HasValue, and IsPublic is its negation. Clearing UserId to
                // null therefore flips both values.
                NotifyOfPropertyChange(() => IsPrivate);
                NotifyOfPropertyChange(() => IsPublic);
                NotifyOfPropertyChange(() => UserId);
            }
        }

        /// <summary>
        /// Is it a private selection
        /// </summary>
        [JsonIgnore]
        public bool IsPrivate
            => UserId.HasValue;

        /// <summary>
        /// Is it a public selection
        /// </summary>
        [JsonIgnore]
        public bool IsPublic
            => !IsPrivate;

        /// <summary>
        /// The name of the domaintype of the selection
        /// </summary>
        [JsonIgnore]
        public string DomainTypeName
            => DomainType.Name;

        /// <summary>
        /// The domaintype of the selection
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType
            => SelectionType.GetDomainType();

        /// <summary>
        /// The type of the selection
        /// </summary>
        [JsonIgnore]
        public BestmixSelectionType SelectionType
            => BestmixSelectionType.GetByName(DomainSubTypeName);

        /// <summary>
        /// The name of the domaintype of the selection
        /// </summary>
        public string DomainSubTypeName
        {
            get => mDomainSubTypeName;
            set
            {
                // When EqualsIgnoreCase reports a match, the new name is not stored and nothing is
                // notified.
                if (mDomainSubTypeName.EqualsIgnoreCase(value))
                {
                    return;
                }

                mDomainSubTypeName = value;

                // Each of these derives from the name: SelectionType via GetByName, DomainType via
                // SelectionType.GetDomainType, DomainTypeName via DomainType.Name, and
                // DomainSubType via its own GetByName.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => SelectionType);
                NotifyOfPropertyChange(() => DomainType);
                NotifyOfPropertyChange(() => DomainTypeName);
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        /// <summary>
        /// The domaintype of the selection
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType
            => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <summary>
        /// The EntityIds of the selection entry
        /// </summary>
        [JsonIgnore]
        public IEnumerable<int> EntityIds
           => Selections.EntityIds;

        /// <summary>
        /// The entityids
        /// </summary>
        public EntityIdBlobCollection Selections
        {
            get => mEntityIds;
            set
            {
                // The static object.Equals treats two nulls as equal and one null as unequal; in
                // all other cases it defers to the collection's Equals.
                if (Equals(mEntityIds, value))
                {
                    return;
                }

                mEntityIds = value;

                // EntityIds is read through Selections, so replacing the collection must also
                // notify EntityIds.
                NotifyOfPropertyChange(() => EntityIds);
                NotifyOfPropertyChange(() => Selections);
            }
        }
        #endregion
    }
}
