/*
 * Defines a contract template domain object whose setters skip assignments that change nothing and
 * otherwise raise change notifications for the property and for any property derived from it.
 * Stored names and ids back read-only lookups that are recomputed on every read: DomainSubTypeName
 * feeds DomainSubType, NstSelectionTypeName feeds NstSelectionType, and StatusId and
 * DefaultNutrientSelectionTableId feed list objects through GetListObject. The constructor seeds
 * the settings and both nutrient selection table collections, so a new instance starts with
 * non-null values. DomainKey and SecurityKey are also computed on read, which is why changing
 * FolderId announces SecurityKey instead of storing a new key.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// The ContractTemplate class.
    /// </summary>
    public sealed class ContractTemplate : DomainObjectWithCodeDescFolder, IHasDomainSubType<BestmixContractSubType>,
        IHasNutrientSelectionTableSelection
    {
        #region Private fields

        /// <summary>
        /// Nullable backing value for StatusId; Status is looked up from it on each read, not
        /// cached.
        /// </summary>
        int? status;
        ContractTemplateSettings templateSettings;
        string domainSubType;
        /// <summary>
        /// Backing field for NutrientSelectionTables, set by the constructor to an empty
        /// collection.
        /// </summary>
        NutrientSelectionTableSelectionValueCollection nutrientSelectionTables;
        /// <summary>
        /// Backing field for NutrientSelectionTableFolders, bound in the constructor to the Folder
        /// domain type.
        /// </summary>
        EntityIdBlobCollection nutrientSelectionTableFolders;
        bool mandatory;
        string nutrientSelectionTableSelectionTypeName;
        /// <summary>
        /// Nullable id behind DefaultNutrientSelectionTableId, resolved to a list object on each
        /// read of DefaultNutrientSelectionTable.
        /// </summary>
        int? defaultNutrientSelectionTable;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ContractTemplate()
        {
            // Assignments go through the setters; because the fields start null, each comparison
            // fails, so the value is stored and its notification is raised.
            TemplateSettings = new ContractTemplateSettings();
            NutrientSelectionTables = new NutrientSelectionTableSelectionValueCollection();
            // The folder collection is tied to the Folder domain type and starts with an empty id
            // list.
            NutrientSelectionTableFolders = new EntityIdBlobCollection(BestmixDomainType.Folder, []);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Create DomainKey from Code.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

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
                // Returning early on an equal id avoids a redundant base write and a spurious
                // SecurityKey notification.
                if (FolderId == value)
                {
                    return;
                }
                base.FolderId = value;
                // SecurityKey is built from FolderId on every read, so listeners must be told that
                // it changed.
                NotifyOfPropertyChange("SecurityKey");
            }
        }

        /// <summary>
        /// Gets or sets the status id.
        /// </summary>
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Status")]
        public int? StatusId
        {
            get => status;
            set
            {
                // The static Equals compares boxed nullable ints by value, so assigning the same
                // number, or null when the field is already null, does nothing.
                if (Equals(status, value))
                {
                    return;
                }
                status = value;
                // Status is announced along with StatusId because it is resolved from the id on
                // every read.
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("StatusId");
            }
        }

        /// <summary>
        /// Gets Status from StatusId.
        /// </summary>
        [JsonIgnore]
        public ListStatus Status => GetListObject<ListStatus>(StatusId, true);

        /// <summary>
        /// Gets or sets Settings.
        /// </summary>
        [DatabaseField]
        [RefMapId(109)]
        public ContractTemplateSettings TemplateSettings
        {
            get => templateSettings;
            set
            {
                // object.Equals falls back to reference equality unless ContractTemplateSettings
                // overrides Equals, so whether an equal but distinct instance is ignored depends
                // on that type.
                if (Equals(templateSettings, value))
                {
                    return;
                }
                templateSettings = value;
                NotifyOfPropertyChange("TemplateSettings");
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        public NorrorelDomainType ForDomainType => BestmixDomainType.Contract;

        /// <summary>
        /// Gets or sets the DomainSubTypeName.
        /// </summary>
        [ProtectedField]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [EnumNameField("DomainSubType")]
        [FieldToken("Field_Type")]
        public string DomainSubTypeName
        {
            get => domainSubType;
            set
            {
                // string.Equals here is ordinal and case-sensitive, so a name that differs only in
                // letter case is stored and announced as a change.
                if (string.Equals(domainSubType, value))
                {
                    return;
                }
                domainSubType = value;
                // DomainSubType is resolved from this name through
                // NorrorelDomainSubType.GetByName, so both properties are notified.
                NotifyOfPropertyChange("DomainSubType");
                NotifyOfPropertyChange("DomainSubTypeName");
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
        /// Gets or sets the NutrientSelectionTableSelections.
        /// </summary>
        [DatabaseField]
        [RefMapId(106)]
        public NutrientSelectionTableSelectionValueCollection NutrientSelectionTables
        {
            get => nutrientSelectionTables;
            set
            {
                if (Equals(nutrientSelectionTables, value))
                {
                    return;
                }
                // Replacing the collection swaps the whole instance; only this reference change is
                // announced, not edits made inside the collection.
                nutrientSelectionTables = value;
                NotifyOfPropertyChange("NutrientSelectionTables");
            }
        }

        /// <summary>
        /// The NutrientSelectionTableFolder Selections.
        /// </summary>
        [DatabaseField]
        [RefMapId(156)]
        public EntityIdBlobCollection NutrientSelectionTableFolders
        {
            get => nutrientSelectionTableFolders;
            set
            {
                if (Equals(nutrientSelectionTableFolders, value))
                {
                    return;
                }
                nutrientSelectionTableFolders = value;
                NotifyOfPropertyChange("NutrientSelectionTableFolders");
            }
        }

        /// <summary>
        /// Set if a NutrientSelectionTable of type .MANDATORY needs to be mandatory assigned.
        /// </summary>
        [DatabaseField]
        public bool MandatoryNST
        {
            get => mandatory;
            set
            {
                if (mandatory == value)
                {
                    return;
                }
                mandatory = value;
                NotifyOfPropertyChange("MandatoryNST");
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        public NorrorelDomainType RelatedDomainType => BestmixDomainType.Contract;

        /// <summary>
        /// Gets or sets the nutrientSelectionTableSelectionTypeName (Automatic|Manual).
        /// </summary>
        [DatabaseField]
        public string NstSelectionTypeName
        {
            get => nutrientSelectionTableSelectionTypeName;
            set
            {
                if (string.Equals(nutrientSelectionTableSelectionTypeName, value))
                {
                    return;
                }
                nutrientSelectionTableSelectionTypeName = value;
                NotifyOfPropertyChange(nameof(NstSelectionType));
                NotifyOfPropertyChange(nameof(NstSelectionTypeName));
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        public BestmixNstSelectionType NstSelectionType
        {
            // Nothing is cached: the enum is looked up from the stored name on every read, so the
            // name field is the only state and the two properties cannot drift apart.
            get => NorrorelEnum.GetByName<BestmixNstSelectionType>(NstSelectionTypeName);
            set
            {
                // The comparison uses the value resolved from the current name, so assigning the
                // enum the name already stands for is a no-op.
                if (Equals(NstSelectionType, value))
                {
                    return;
                }
                // A null value stores a null name through the null-conditional operator; the name
                // setter then raises notifications for both NstSelectionType and
                // NstSelectionTypeName.
                NstSelectionTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(NstSelectionType));
            }
        }

        /// <summary>
        /// Gets or sets the nutrientSelectionTableId.
        /// </summary>
        [DatabaseField]
        public int? DefaultNutrientSelectionTableId
        {
            get => defaultNutrientSelectionTable;
            set
            {
                if (Equals(defaultNutrientSelectionTable, value))
                {
                    return;
                }
                defaultNutrientSelectionTable = value;
                // DefaultNutrientSelectionTable is resolved from this id on each read, so it is
                // announced together with the id.
                NotifyOfPropertyChange("DefaultNutrientSelectionTable");
                NotifyOfPropertyChange("DefaultNutrientSelectionTableId");
            }
        }

        /// <summary>
        /// Gets the defaultNutrientSelectionTable from id.
        /// </summary>
        [JsonIgnore]
        public ListNutrientSelectionTable DefaultNutrientSelectionTable => GetListObject<ListNutrientSelectionTable>(DefaultNutrientSelectionTableId, true);

        #endregion

        #endregion
    }
}
