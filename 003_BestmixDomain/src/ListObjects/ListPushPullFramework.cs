/*
 * Holds a push-pull framework keyed by Code and secured by FolderId, with its sub type kept as a
 * name. The name is exposed two ways: the explicit IHasDomainSubType implementation resolves it as
 * a general NorrorelDomainSubType, and the public DomainSubType resolves it as a
 * BestmixPushPullFrameworkType, both looked up by name on each read. The setter skips unchanged
 * names and notifies both views before the name.
 */
using System;
using System.Linq.Expressions;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Newtonsoft.Json;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// List version of <see cref="PushPullFramework"/>
    /// See <see cref="PushPullFramework"/> for documentation.
    /// </summary>
    public sealed class ListPushPullFramework : ListObjectWithCodeDescFolder<PushPullFramework>, IPermissionNoneAllowed, ICanBeBlockedBySecurity, IHasDomainSubType<BestmixPushPullFrameworkType>
    {
        /// <summary>
        /// The only stored sub type state; both DomainSubType views are recomputed from it.
        /// </summary>
        private string domainSubTypeName;

        /// <summary>
        /// See <see cref="PushPullFramework.DomainKey"/>
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// See <see cref="PushPullFramework.SecurityKey"/>
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        /// <summary>
        /// See <see cref="PushPullFramework.DomainSubTypeName"/>
        /// </summary>
        public string DomainSubTypeName
        {
            get { return domainSubTypeName; }
            set
            {
                if (string.Equals(domainSubTypeName, value, StringComparison.Ordinal)) return;
                domainSubTypeName = value;
                // The explicit interface property has no public name, so its change is raised
                // under the full interface-qualified name; the typed public property is notified
                // separately below.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDomainSubType.DomainSubType");
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        /// <summary>
        /// See <see cref="IHasDomainSubType.DomainSubType"/>
        /// </summary>
        [JsonIgnore]
        NorrorelDomainSubType IHasDomainSubType.DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <summary>
        /// See <see cref="PushPullFramework.DomainSubType"/>
        /// </summary>
        [JsonIgnore]
        public BestmixPushPullFrameworkType DomainSubType => BestmixPushPullFrameworkType.GetByName(DomainSubTypeName);
    }
}
