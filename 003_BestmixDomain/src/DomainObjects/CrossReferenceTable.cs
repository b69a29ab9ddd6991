/*
 * Defines a cross reference table domain object whose DomainKey is built from the code plus the
 * sub-type name, and whose sub-type name is the single stored source for several derived type
 * views. Setting DomainSubTypeName notifies DomainKey, CrossReferenceTableType, DomainType,
 * DomainTypeName and DomainSubType, because each one is recomputed from that name on read.
 * RelationMappings holds the mapping values and is seeded empty by the constructor.
 * AutoGenerateCode, Prefix, StartingNumber and LastAssignedNumber are stored settings with change
 * notification; nothing in this class reads them or generates codes from them.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// The Cross Reference Table class
    /// </summary>
    public sealed class CrossReferenceTable : DomainObjectWithCodeDescFolder,
        IHasDomainSubType<BestmixCrossReferenceTableType>
    {
        #region Private fields

        /// <summary>
        /// Backing field for RelationMappings; the constructor replaces its initial null with an
        /// empty collection.
        /// </summary>
        CrossReferenceTableMappingValueCollection crossReferenceTableMappingValues;
        string domainSubType;
        bool autoGenerateCode;
        string prefix;
        /// <summary>
        /// Integer fields default to 0, so StartingNumber and LastAssignedNumber read 0 until they
        /// are assigned.
        /// </summary>
        int startingNumber;
        int lastAssignedNumber;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CrossReferenceTable()
        {
            // Seeding through the setter means a new table exposes an empty mapping collection
            // rather than null.
            RelationMappings = new CrossReferenceTableMappingValueCollection();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, DomainSubTypeName);

        /// <summary>
        /// Create securitykey from folderId.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        #region Database fields

        /// <inheritdoc />
        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId
        {
            get => base.FolderId;
            set
            {
                // Skipping equal ids avoids a redundant base write and a spurious SecurityKey
                // notification.
                if (FolderId == value)
                {
                    return;
                }
                base.FolderId = value;
                // SecurityKey is derived from FolderId on every read, so it has to be announced
                // when the folder changes.
                NotifyOfPropertyChange("SecurityKey");
            }
        }

        /// <summary>
        /// Gets DomainTypeName.
        /// </summary>
        [JsonIgnore]
        [NonDatabaseField]
        [FieldToken("Field_Type")]
        [EnumNameField("DomainType")]
        public string DomainTypeName => DomainType.Name;

        /// <summary>
        /// Gets DomainType.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Type")]
        public NorrorelDomainType DomainType => (NorrorelDomainType)CrossReferenceTableType;
        
        /// <summary>
        /// Gets CrossReferenceTableType from DomainSubTypeName.
        /// </summary>
        [JsonIgnore]
        public BestmixCrossReferenceTableType CrossReferenceTableType => BestmixCrossReferenceTableType.GetByName(DomainSubTypeName);

        /// <summary>
        /// Gets or sets CrossReferenceTableMappingValues.
        /// </summary>
        [DatabaseField]
        [RefMapId(133)]
        public CrossReferenceTableMappingValueCollection RelationMappings
        {
            get => crossReferenceTableMappingValues;
            set
            {
                // Equality falls back to references unless the collection type overrides Equals;
                // edits made inside the existing collection raise no notification here.
                if (Equals(crossReferenceTableMappingValues, value))
                {
                    return;
                }
                crossReferenceTableMappingValues = value;
                NotifyOfPropertyChange(nameof(RelationMappings));
            }
        }

        /// <summary>
        /// Gets or sets the DomainSubTypeName.
        /// </summary>
        [ProtectedField]
        [RequiredField]
        [DomainKeyField(2)]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Type")]
        [EnumNameField("DomainSubType")]
        public string DomainSubTypeName
        {
            get => domainSubType;
            set
            {
                if (string.Equals(domainSubType, value))
                {
                    return;
                }
                // Every dependent is recomputed from this name: CrossReferenceTableType comes from
                // BestmixCrossReferenceTableType.GetByName, DomainType is an explicit cast of that
                // result, and DomainTypeName reads DomainType.Name. DomainKey combines Code with
                // this name. All of these change together, so each is announced.
                domainSubType = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(CrossReferenceTableType));
                NotifyOfPropertyChange(nameof(DomainType));
                NotifyOfPropertyChange(nameof(DomainTypeName));
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }

        /// <summary>
        /// Gets DomainSubType.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Type")]
        [OverviewField(10d)]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <summary>
        /// Gets or sets whether codes are generated automatically.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_AutoGenerateCode")]
        public bool AutoGenerateCode
        {
            get => autoGenerateCode;
            set
            {
                if (autoGenerateCode == value)
                {
                    return;
                }
                autoGenerateCode = value;
                NotifyOfPropertyChange(nameof(AutoGenerateCode));
            }
        }

        /// <summary>
        /// Gets or sets the code prefix.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_Prefix")]
        [MaxLength(20)]
        public string Prefix
        {
            get => prefix;
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as a new prefix; the
                // setter itself does not check the MaxLength(20) limit.
                if (string.Equals(prefix, value))
                {
                    return;
                }
                prefix = value;
                NotifyOfPropertyChange(nameof(Prefix));
            }
        }

        /// <summary>
        /// Gets or sets the starting number.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_StartingNumber")]
        public int StartingNumber
        {
            get => startingNumber;
            set
            {
                // A plain integer comparison; any value, including 0 or a negative number, is
                // accepted and stored.
                if (startingNumber == value)
                {
                    return;
                }
                startingNumber = value;
                NotifyOfPropertyChange(nameof(StartingNumber));
            }
        }

        /// <summary>
        /// Gets or sets the last assigned number.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_LastAssignedNumber")]
        public int LastAssignedNumber
        {
            get => lastAssignedNumber;
            set
            {
                // Stored and announced without any check against StartingNumber; keeping the two
                // consistent is left to callers.
                if (lastAssignedNumber == value)
                {
                    return;
                }
                lastAssignedNumber = value;
                NotifyOfPropertyChange(nameof(LastAssignedNumber));
            }
        }

        #endregion

        #endregion
    }
}
