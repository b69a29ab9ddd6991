/*
 * A list entry for a production order template: keyed by code, secured by folder, with a subtype
 * held by name and resolved on read, and an optional production line id. It also exposes whether
 * the entry's Permission includes the Create flag.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
    public class ListProductionOrderTemplate : ListObjectWithCodeDescFolder<ProductionOrderTemplate>, IHasDomainSubType<BestmixProductionOrderSubType>, IHasDomainSubType
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        private string _domainSubTypeName;
        public string DomainSubTypeName
        {
            get => _domainSubTypeName;

            set
            {
                // Ordinal comparison, so a name differing only in letter case still counts as a
                // change.
                if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal))
                    return;

                _domainSubTypeName = value;
                // DomainSubType is recomputed from the name on each read, so announcing it is all
                // that is needed to refresh bound views.
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);


        private int? _productionLineId;
        public int? ProductionLineId
        {
            get { return _productionLineId; }
            set
            {
                // Setting the same id, including null to null, returns without a notification.
                if (_productionLineId == value)
                    return;

                _productionLineId = value;

                NotifyOfPropertyChange(nameof(ProductionLineId));
            }
        }

        /// <summary>
        /// HasFlag checks the Create bit alone, so this is true whenever Create is set, whatever
        /// other flags come with it.
        /// </summary>
        [JsonIgnore]
        public bool HasCreatePermission => Permission.HasFlag(EntityPermission.Create);
    }
}
