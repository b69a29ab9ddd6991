/*
 * A list entry for a production order project template, keyed by code and secured by folder. It
 * stores its subtype as a name plus an optional production line id. The subtype object is looked
 * up from the name on each read, which is why the name setter also announces DomainSubType.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
    public class ListProductionOrderProjectTemplate : ListObjectWithCodeDescFolder<ProductionOrderProjectTemplate>, IHasDomainSubType<BestmixProductionOrderSubType>, IHasDomainSubType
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
                // Ordinal comparison, so a change in letter case alone is treated as a new name.
                if (string.Equals(_domainSubTypeName, value, StringComparison.Ordinal))
                    return;

                _domainSubTypeName = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        /// <summary>
        /// Resolved from the stored name on every read, so it always matches DomainSubTypeName.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);



        private int? _productionLineId;
        public int? ProductionLineId
        {
            get { return _productionLineId; }
            set
            {
                // Nothing in this class derives from the line id, so only the id itself is
                // announced.
                if (_productionLineId == value)
                    return;

                _productionLineId = value;
                NotifyOfPropertyChange(nameof(ProductionLineId));

            }
        }
    }
}
