/*
 * Describes one configured item of an XML export layout, persisted field by field and serialized
 * to JSON under short key names. Its identity key depends on the item type: layout components are
 * keyed by Id, ItemDetail and LanguageId, labels by ItemDetail, LanguageId and the type name, and
 * any other type by ItemDetail and LanguageId. Each nullable id has a JSON-ignored companion that
 * resolves the referenced list object on every read, and each id setter announces that companion.
 * Type, Code, Description, ItemDetailDisplayValue and IsExportTypeReadonly hold values in memory
 * only.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels
{
    public class ExportXMLLayoutValue : BlobValue
    {
        /// <summary>
        /// DomainKey is recomputed on every read. Only the properties ConfigureDomainKey reads (Id,
        /// ItemDetail, ItemTypeName and LanguageId) therefore need to raise a DomainKey change, and
        /// those four setters do.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => ConfigureDomainKey();
        /// <summary>
        /// Branches by comparing the type name string with the Name of enum members. For example, a
        /// Label item with ItemDetail "A" and LanguageId 2 is keyed by ("A", 2, type name), while
        /// the same values under any other type give ("A", 2). The set, parameter, nutrient and
        /// library ids carry DomainKeyField attributes but are not read here.
        /// </summary>
        public string ConfigureDomainKey()
        {
            // Only layout components include Id in the key, so two components with equal detail
            // and language but different Ids stay distinct.
            if (ItemTypeName == ExportDefinitionItemType.LayoutComponent.Name)
                return OverwritableObject.CreateDomainKey(Id, ItemDetail, LanguageId);
            if (ItemTypeName == ExportDefinitionItemType.Label.Name)
                return OverwritableObject.CreateDomainKey(ItemDetail, LanguageId, ItemTypeName);

            // Fallback for every other type, including a null ItemTypeName, because == between
            // null and a non-null name is false.
            return OverwritableObject.CreateDomainKey(ItemDetail, LanguageId);
        }

        private int? _id;
        /// <summary>
        /// JsonProperty fixes the serialized key ("Id" here, and short codes such as "Det" and
        /// "LId" below). A C# property can therefore be renamed without changing the stored JSON,
        /// while editing one of these strings does change it.
        /// </summary>
        [DatabaseField][RequiredField] [DomainKeyField(1)][JsonProperty("Id")]
        public int? Id
        {
            get { return _id; }
            set
            {
                if (_id == value) return;
                _id = value;
                // Id feeds both DomainKey, for layout components, and the Item lookup, so both are
                // announced.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Item");
                NotifyOfPropertyChange("Id");
            }
        }
        string _itemDetail;
        [DatabaseField][RequiredField] [DomainKeyField(6)][JsonProperty("Det")]
        public string ItemDetail
        {
            get { return _itemDetail; }
            set
            {
                if (string.Equals(_itemDetail, value)) return;
                _itemDetail = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("ItemDetail");
            }
        }

        private string _itemType;
        /// <summary>
        /// ItemTypeName is the single source for ItemType, ItemTypeDisplayValue, Item (read as a
        /// domain type name) and the DomainKey branch. That is why its setter raises five change
        /// events.
        /// </summary>
        [DatabaseField][RequiredField][JsonProperty("Type")] [DomainKeyField(7)][EnumNameField("ItemType")]
        public string ItemTypeName
        {
            get { return _itemType; }
            set
            {
                if (string.Equals(_itemType, value)) return;
                _itemType = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Item");
                NotifyOfPropertyChange("ItemType");
                NotifyOfPropertyChange("ItemTypeDisplayValue");
                NotifyOfPropertyChange("ItemTypeName");
            }
        }

        private int? _languageId;
        [DatabaseField][JsonProperty("LId")] [DomainKeyField(3)]
        public int? LanguageId
        {
            get { return _languageId; }
            set
            {
                if (_languageId == value) return;
                _languageId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Language");
                NotifyOfPropertyChange("LanguageId");
            }
        }

        /// <summary>
        /// ConfigureDomainKey does not read this id, so its setter raises only NutrientSet and
        /// NutrientSetId and not DomainKey. The same holds for the other set, parameter, nutrient
        /// and library ids below.
        /// </summary>
        private int? _nutrientSetId;
        [DatabaseField][JsonProperty("NSId")] [DomainKeyField(2)]
        public int? NutrientSetId
        {
            get { return _nutrientSetId; }
            set
            {
                if (_nutrientSetId == value) return;
                _nutrientSetId = value;
                NotifyOfPropertyChange("NutrientSet");
                NotifyOfPropertyChange("NutrientSetId");
            }
        }

        private int? _nutrientSetForRiId;
        [DatabaseField][JsonProperty("NSRiId")]
        public int? NutrientSetForRiId
        {
            get { return _nutrientSetForRiId; }
            set
            {
                if (_nutrientSetForRiId == value) return;
                _nutrientSetForRiId = value;
                NotifyOfPropertyChange("NutrientSetForRi");
                NotifyOfPropertyChange("NutrientSetForRiId");
            }
        }

        private int? _allergenSetId;
        [DatabaseField][JsonProperty("ASId")] [DomainKeyField(2)]
        public int? AllergenSetId
        {
            get { return _allergenSetId; }
            set
            {
                if (_allergenSetId == value) return;
                _allergenSetId = value;
                NotifyOfPropertyChange("AllergenSet");
                NotifyOfPropertyChange("AllergenSetId");
            }
        }

        private int? _claimSetId;
        [DatabaseField][JsonProperty("CSId")] [DomainKeyField(2)]
        public int? ClaimSetId
        {
            get { return _claimSetId; }
            set
            {
                if (_claimSetId == value) return;
                _claimSetId = value;
                NotifyOfPropertyChange("ClaimSet");
                NotifyOfPropertyChange("ClaimSetId");
            }
        }

        private int? _parameterId;
        [DatabaseField][JsonProperty("ParamId")] [DomainKeyField(4)]
        public int? ParameterId
        {
            get { return _parameterId; }
            set
            {
                if (_parameterId == value) return;
                _parameterId = value;
                NotifyOfPropertyChange("Parameter");
                NotifyOfPropertyChange("ParameterId");
            }
        }

        private int? _nutrientId;
        [DatabaseField][JsonProperty("NutId")] [DomainKeyField(5)]
        public int? NutrientId
        {
            get { return _nutrientId; }
            set
            {
                if (_nutrientId == value) return;
                _nutrientId = value;
                NotifyOfPropertyChange("Nutrient");
                NotifyOfPropertyChange("NutrientId");
            }
        }

        private int? _libraryId;
        [DatabaseField][JsonProperty("LibId")] [DomainKeyField(6)]
        public int? LibraryId
        {
            get { return _libraryId; }
            set
            {
                if (_libraryId == value) return;
                _libraryId = value;
                NotifyOfPropertyChange("Library");
                NotifyOfPropertyChange("LibraryId");
            }
        }

        private int? _index;
        [DatabaseField][JsonProperty("Index")]
        public int? Index
        {
            get { return _index; }
            set
            {
                if (_index == value) return;
                _index = value;
                NotifyOfPropertyChange("Index");
            }
        }

        private string _structure;
        [DatabaseField][JsonProperty("Str")]
        public string Structure
        {
            get { return _structure; }
            set
            {
                if (string.Equals(_structure, value)) return;
                _structure = value;
                NotifyOfPropertyChange("Structure");
            }
        }

        private string _exportType;
        [DatabaseField][JsonProperty("Exp")] [EnumNameField("ExportType")]
        public string ExportTypeName
        {
            get { return _exportType; }
            set
            {
                if (string.Equals(_exportType, value)) return;
                _exportType = value;
                NotifyOfPropertyChange("ExportType");
                NotifyOfPropertyChange("ExportTypeName");
            }
        }

        /// <summary>
        /// Resolves the referenced object by reading ItemTypeName as a NorrorelDomainType name and
        /// Id as the key. The lookup is repeated on each read.
        /// </summary>
        [JsonIgnore]
        public IListObject Item =>
            GetListObject(NorrorelDomainType.GetByName(ItemTypeName), Id);

        [JsonIgnore]
        public ExportDefinitionItemType ItemType =>
            ExportDefinitionItemType.GetByName(ItemTypeName);

        /// <summary>
        /// Like the other id-backed lookups below, this calls GetListObject with the stored id and
        /// true on each read and caches nothing.
        /// </summary>
        [JsonIgnore]
        public ListDataLanguage Language =>
            GetListObject<ListDataLanguage>(LanguageId, true);

        [JsonIgnore]
        public ListNutrientSet NutrientSet =>
            GetListObject<ListNutrientSet>(NutrientSetId, true);

        [JsonIgnore]
        public ListNutrientSet NutrientSetForRi =>
            GetListObject<ListNutrientSet>(NutrientSetForRiId, true);

        [JsonIgnore]
        public ListAllergenSet AllergenSet =>
            GetListObject<ListAllergenSet>(AllergenSetId, true);

        [JsonIgnore]
        public ListClaimSet ClaimSet =>
            GetListObject<ListClaimSet>(ClaimSetId, true);

        [JsonIgnore]
        public ListParameter Parameter =>
            GetListObject<ListParameter>(ParameterId, true);

        [JsonIgnore]
        public ListNutrient Nutrient =>
            GetListObject<ListNutrient>(NutrientId, true);

        [JsonIgnore]
        public ListLibrary Library =>
            GetListObject<ListLibrary>(LibraryId, true);

        /// <summary>
        /// Wraps ExportTypeName: the getter resolves by name and the setter stores value?.Name, so
        /// assigning null clears the stored name.
        /// </summary>
        [JsonIgnore]
        public ExportDefinitionExportType ExportType
        {
            get => ExportDefinitionExportType.GetByName(ExportTypeName);
            set
            {
                // Returns early when the type resolved from the current name already equals the
                // new one, so no change events are raised.
                if (Equals(ExportType, value))
                    return;
                ExportTypeName = value?.Name;
                NotifyOfPropertyChange("ExportType");
            }
        }

        /// <summary>
        /// Yields null when ItemType is null; otherwise it returns the type's TranslateToken cast
        /// to string.
        /// </summary>
        [JsonIgnore]
        public string ItemTypeDisplayValue => (string)ItemType?.TranslateToken;

        /// <summary>
        /// Held only in memory, with JsonIgnore and no DatabaseField, like Code, Description and
        /// ItemDetailDisplayValue below.
        /// </summary>
        NorrorelDomainSubType _type;
        [JsonIgnore]
        public NorrorelDomainSubType Type
        {
            get { return _type; }
            set
            {
                if (Equals(_type, value))
                    return;
                _type = value;

                // TypeDisplayValue reads Type, so it is announced along with Type.
                NotifyOfPropertyChange("TypeDisplayValue");
                NotifyOfPropertyChange("Type");
            }
        }

        /// <summary>
        /// Reads DisplayValue through the NorrorelEnum view of Type, which gives null when Type is
        /// null.
        /// </summary>
        [JsonIgnore]
        public string TypeDisplayValue => ((NorrorelEnum)Type)?.DisplayValue;
        string _code;
        [JsonIgnore]
        public string Code
        {
            get { return _code; }
            set
            {
                if (string.Equals(_code, value)) return;
                _code = value;
                NotifyOfPropertyChange("Code");
            }
        }
        string _description;
        [JsonIgnore]
        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value)) return;
                _description = value;
                NotifyOfPropertyChange("Description");
            }
        }
        string _itemDetailName;
        [JsonIgnore]
        public string ItemDetailDisplayValue
        {
            get { return _itemDetailName; }
            set
            {
                if (string.Equals(_itemDetailName, value)) return;
                _itemDetailName = value;
                NotifyOfPropertyChange("ItemDetailDisplayValue");
            }
        }

        private string _labelLanguageOptionName;
        /// <summary>
        /// Get/Set the name of label language option name (parallel or mixed)
        /// </summary>
        [DatabaseField][JsonProperty("LLON")]
        public string LabelLanguageOptionName
        {
            get { return _labelLanguageOptionName; }
            set
            {
                if (string.Equals(_labelLanguageOptionName, value)) return;
                _labelLanguageOptionName = value;
                NotifyOfPropertyChange("LabelLanguageOptionName");
            }
        }

        private bool _isExportTypeReadonly = false;
        /// <summary>
        /// Get or set if export type is read only
        /// Property not saved
        /// </summary>
        [JsonIgnore]
        public bool IsExportTypeReadonly
        {
            get { return _isExportTypeReadonly; }
            set
            {
                if (_isExportTypeReadonly == value) return;
                _isExportTypeReadonly = value;
                NotifyOfPropertyChange("IsExportTypeReadonly");
            }
        }

        /// <summary>
        /// Persisted and serialized under "TableParamId". Like the other ids, ConfigureDomainKey
        /// does not read it, and its setter announces TableParameter for the lookup below.
        /// </summary>
        private int? _tableParameterId;
        [DatabaseField][JsonProperty("TableParamId")] [DomainKeyField(4)]
        public int? TableParameterId
        {
            get { return _tableParameterId; }
            set
            {
                if (_tableParameterId == value) return;
                _tableParameterId = value;
                NotifyOfPropertyChange("TableParameter");
                NotifyOfPropertyChange("TableParameterId");
            }
        }

        [JsonIgnore]
        public ListParameter TableParameter =>
            GetListObject<ListParameter>(TableParameterId, true);
    }
}
