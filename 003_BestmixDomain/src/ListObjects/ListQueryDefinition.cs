using System;
using System.Linq.Expressions;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Newtonsoft.Json;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// List version of <see cref="QueryDefinition"/>
    /// See <see cref="QueryDefinition"/> for documentation.
    /// </summary>
    public sealed class ListQueryDefinition : ListObjectWithCodeDescFolder<QueryDefinition>, IHasIsPrivate, IHasDomainSubType<BestmixQueryDefinitionType>, IQueryDefinition
    {
        private int? userId;
        private string domainSubTypeName;

        /// <summary>
        /// See <see cref="QueryDefinition.DomainKey"/>
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, UserId, DomainSubTypeName);

        /// <summary>
        /// See <see cref="QueryDefinition.SecurityKey"/>
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, UserId);
        
        /// <summary>
        /// See <see cref="QueryDefinition.UserId"/>
        /// </summary>
        public int? UserId
        {
            get { return userId; }
            set
            {
                // UserId drives the domain key, the security key and the private/public state, so
                // all of these are announced before the id itself.
                if (Nullable.Equals(userId, value))
                {
                    return;
                }
                userId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => IsPrivate);
                NotifyOfPropertyChange(() => IsPublic);
                NotifyOfPropertyChange(() => UserId);
            }
        }

        /// <summary>
        /// See <see cref="IQueryDefinition.IsPrivate"/>
        /// </summary>
        [JsonIgnore]
        public bool IsPrivate => UserId.HasValue;

        /// <summary>
        /// See <see cref="IQueryDefinition.IsPublic"/>
        /// </summary>
        [JsonIgnore]
        public bool IsPublic => !IsPrivate;

        /// <summary>
        /// See <see cref="QueryDefinition.DomainSubTypeName"/>
        /// </summary>
        public string DomainSubTypeName
        {
            get { return domainSubTypeName; }
            set
            {
                // Every value derived from the sub type name is announced on change, including the
                // key, the two sub type views and the domain type reached through
                // QueryDefinitionType.
                if (string.Equals(domainSubTypeName, value, StringComparison.Ordinal)) return;
                domainSubTypeName = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => QueryDefinitionType);
                NotifyOfPropertyChange(() => DomainType);
                NotifyOfPropertyChange(() => DomainTypeName);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        /// <summary>
        /// See <see cref="QueryDefinition.DomainSubType"/>
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <summary>
        /// See <see cref="IHasDomainSubType.DomainSubType"/>
        /// </summary>
        [JsonIgnore]
        public BestmixQueryDefinitionType QueryDefinitionType => BestmixQueryDefinitionType.GetByName(DomainSubTypeName);
        
        /// <inheritdoc/>
        [JsonIgnore]
        public string DomainTypeName => DomainType.Name;

        /// <summary>
        /// <inheritdoc/>
        /// Since queries can be for any type of list objects it's not exactly a concise answer.
        /// However, since dynamic queries can only be made for a specific combination of domain sub type and domain type (e.g. Product | ListProduct),
        /// it can be interpreted as what domain type the query is intended for.
        /// If it does not produce a specific answer, it returns the enum specified to imply that it's a 'don't know'.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => QueryDefinitionType.GetDomainTypeForDynamicSelections();
    }
}
