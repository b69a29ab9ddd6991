/*
 * ProductionRule is a coded, described, foldered domain object. It holds two sequenced definition
 * collections, interval detail values and a subtype stored by name. Its domain key comes from Code
 * and its security key from FolderId alone. The subtype name drives two read-only properties,
 * DomainSubType and RuleSubType, which are resolved by the same name lookup. So the name setter
 * notifies both before notifying itself, and each collection setter notifies only when a different
 * instance is assigned.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.ProductionRules;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Procision
{
    public class ProductionRule : DomainObjectWithCodeDescFolder, IHasDomainSubType<BestmixProductionRuleSubType>
    {
        /// <summary>
        /// RuleDefinitions uses the blocking variant of the sequenced id collection, while the
        /// sub-definitions use the plain one.
        /// </summary>
        private BlockingEntityIdWithSequenceCollection m_ruleDefinitions;
        private EntityIdWithSequenceCollection m_ruleSubDefinitions;
        private string m_domainSubTypeName;
        private IntervalDetailValueCollection m_intervalDetailValues;

        public ProductionRule()
        {
            // All three collections start empty, so code reading a new rule never finds them null
            // unless a caller assigns null.
            RuleDefinitions = new BlockingEntityIdWithSequenceCollection();
            RuleSubDefinitions = new EntityIdWithSequenceCollection();
            IntervalDetailValues = new IntervalDetailValueCollection();
        }
        
        #region Overrides of DomainObject
        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Code); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            // Unlike ProductionOrderProject, the security key uses only FolderId.
            get { return CreateSecurityKey(FolderId); }
        }

        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId
        {
            // Both accessors delegate to the base property; the override exists to carry the
            // attributes above.
            get { return base.FolderId; }
            set { base.FolderId = value; }
        }
        #endregion

        #region Tildelte værdier pr felt 

        [DatabaseField]
        [RefMapId(125)] 
        public BlockingEntityIdWithSequenceCollection RuleDefinitions
        {
            get { return m_ruleDefinitions; }
            set
            {
                // The static Equals is null-safe, and assigning the same instance raises no
                // notification.
                if (Equals(m_ruleDefinitions, value)) 
                    return;
                m_ruleDefinitions = value;
                NotifyOfPropertyChange(() => RuleDefinitions);
            }
        }

        [DatabaseField]
        [RefMapId(126)]
        public EntityIdWithSequenceCollection RuleSubDefinitions
        {
            get { return m_ruleSubDefinitions; }
            set
            {
                if (Equals(m_ruleSubDefinitions, value))
                    return;
                m_ruleSubDefinitions = value;
                NotifyOfPropertyChange(() => RuleSubDefinitions);
            }
        }

        /// <summary>
        /// DomainSubTypeName, som ikke kan ændres efter oprettelse.
        /// </summary>
        [ReadOnlyForExistingEntity]
        [ProtectedField]
        [AlwaysAvailableField]
        [RequiredField]
        [EnumNameField("DomainSubType")]
        [FieldToken("Field_Type")]
        [DatabaseField]
        public string DomainSubTypeName
        {
            get { return m_domainSubTypeName; }
            set
            {
                // The comparison ignores case, so changing only the casing keeps the old stored
                // name and notifies nothing.
                if (string.Equals(m_domainSubTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                m_domainSubTypeName = value;
                // Both derived subtype properties are notified before DomainSubTypeName, because
                // each is resolved from the name.
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => RuleSubType);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }
        #endregion

        #region Udregnede felter
        [OverviewField(4)]
        [FieldToken("Field_Type")]
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType
        {
            // This is the same lookup as RuleSubType, exposed under the NorrorelDomainSubType type
            // for general subtype handling.
            get { return BestmixProductionRuleSubType.GetByName(DomainSubTypeName); }
        }

        [JsonIgnore]
        public BestmixProductionRuleSubType RuleSubType
        {
            // RuleSubType gives callers the rule-specific subtype type without casting.
            get { return BestmixProductionRuleSubType.GetByName(DomainSubTypeName); }
        }
        #endregion

        #region Ikke-visningsfelter

        [DatabaseField]
        [RefMapIgnore]
        public IntervalDetailValueCollection IntervalDetailValues
        {
            get { return m_intervalDetailValues; }
            set
            {
                // Only replacing the whole collection is notified; changes made inside the
                // collection are not.
                if (Equals(m_intervalDetailValues, value))
                    return;
                m_intervalDetailValues = value;
                NotifyOfPropertyChange(() => IntervalDetailValues);
            }
        }
        #endregion
    }
}
