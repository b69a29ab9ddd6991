/*
 * Lists a production rule by code, description and folder. Its security key reads only the folder,
 * and its sub type is resolved from a stored name on each read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using System;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects.Procision
{
    public class ListProductionRule : ListObjectWithCodeDescFolder<ProductionRule>, IHasDomainSubType<BestmixProductionRuleSubType>
    {
        private string _domainSubTypeName;

        [JsonIgnore] public override string DomainKey => CreateDomainKey(Code);
        [JsonIgnore] public override string SecurityKey => CreateSecurityKey(FolderId);

        /// <summary>
        /// The ordinal comparison makes a case-only change count as new. DomainSubType is notified
        /// first, then the name itself.
        /// </summary>
        public string DomainSubTypeName { get => _domainSubTypeName; set { if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal)) { return; } _domainSubTypeName = value; NotifyOfPropertyChange(nameof(DomainSubType)); NotifyOfPropertyChange(); } }
        /// <summary>
        /// The name is resolved through BestmixProductionRuleSubType but returned as the
        /// framework's NorrorelDomainSubType.
        /// </summary>
        [JsonIgnore] public NorrorelDomainSubType DomainSubType => BestmixProductionRuleSubType.GetByName(DomainSubTypeName);
    }
}
