/*
 * Represents one stored label: the identifying keys (code, site, customer, label definition,
 * version, main language, product master), the extra languages and servings, and the raw data,
 * PRNX payload and XML content. There are three ways to build one: from a lookup row plus its
 * label definition, empty for JSON deserialization, or from a RecipeLabel DTO. Every setter
 * returns early when the value is unchanged. Otherwise it stores the value and raises change
 * notifications for itself and for each derived property that reads it, such as DomainKey,
 * SecurityKey, DisplayValue and the list-object lookups. A CustomerId of -1 is treated as the
 * general case: display strings leave out the customer, and the permission version name becomes
 * General.
 */
#region Using Directives

using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Dtos.Labeling.RawData;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

#endregion

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// Id properties hold the persisted values, and each companion list-object property resolves
    /// its id through GetListObject on every read. Because of this, notifications must cover both
    /// the id and the resolved object.
    /// </summary>
    public class Label : DomainObjectWithCodeDescFolder, IHasVersion, IHasCustomer, IHasSite, IPreviewLabel, Norrorel.Framework.DomainObjectInterfaces.IHasPermissionVersion
    {
        private int _version;
        private int _labelDefinitionId;
        private int _siteId;
        private int _customerId;
        private int _languageId;
        /// <summary>
        /// Holds a full LabelDefinition that callers assign. It is not marked as a database field
        /// and is ignored by JSON, unlike the LabelDefinition lookup that is built from
        /// LabelDefinitionId.
        /// </summary>
        private LabelDefinition _cachedLabelDefinition;
        private RawLabelData _rawData;
        private int _productId;
        /// <summary>
        /// Nullable, so "no tentative version" stays distinct from version 0.
        /// </summary>
        private int? _tentativeProductVersion;
        private int _productVersion;
        private bool _isActiveProductLabel;
        private EntityIdBlobCollection _extraLanguages;
        private int _productMasterId;
        private BlockingEntityIdBlobCollection _servingIds;
        private int _declarationSetId;
        private int? _alternativeSetId;
        /// <summary>
        /// Holds the PRNX payload as a base64 string, exactly as assigned; nothing in this class
        /// encodes or decodes it.
        /// </summary>
        private string _prnxDataBase64;
        private string _xmlData;
        private int? _servingPropertyLabelId;

        #region constructors

        /// <summary>
        /// Constructor used when building Labels for display before printing
        /// </summary>
        /// <param name="productMasterLabelDefinitionRow">Dto returned by LabelRepository.GetLabelLookupRowData calling sph_GetLabelDataforLabel</param>
        /// <param name="labelDefinition">Label definition cached in LabelSolutionCaching</param>
        public Label(ProductMasterLabelDefinitionRow productMasterLabelDefinitionRow, LabelDefinition labelDefinition)
        {
            // Each assignment goes through its property setter, so notifications are already
            // raised during construction. Version and ProductId are not set here and keep their
            // default of 0.
            Code = productMasterLabelDefinitionRow.Code;
            Description = productMasterLabelDefinitionRow.Description;
            ExtendedDescription = productMasterLabelDefinitionRow.ExtendedDescription;
            // The explicit (int) casts of the nullable row values throw InvalidOperationException
            // if SiteId, CustomerId, FolderId, LabelDefinitionId or Language1Id is null; the !
            // only silences the compiler.
            SiteId = (int)productMasterLabelDefinitionRow.SiteId!;
            CustomerId = (int)productMasterLabelDefinitionRow.CustomerId!;
            FolderId = (int)productMasterLabelDefinitionRow.FolderId!;
            LabelDefinitionId = (int)productMasterLabelDefinitionRow.LabelDefinitionId!;
            LanguageId = (int)productMasterLabelDefinitionRow.Language1Id!;
            ProductMasterId = productMasterLabelDefinitionRow.ProductMasterId;
            ExtraLanguages = productMasterLabelDefinitionRow.ExtraLanguageIds;
            ServingIds = productMasterLabelDefinitionRow.ServingIds;
            ServingPropertyLabelId = productMasterLabelDefinitionRow.ServingPropertyLabelId;
            // The row's declaration set wins, and the label definition's is the fallback. If both
            // are null, .Value throws InvalidOperationException.
            DeclarationSetId = productMasterLabelDefinitionRow.DeclarationSetId ?? labelDefinition.DeclarationSetId!.Value;
            // If either the row's AlternativeSetId or its LabelDefinitionAlternativeSetId is
            // non-null, the row's AlternativeSetId is taken, even when it is null. Example: row
            // AlternativeSetId null, LabelDefinitionAlternativeSetId 7 gives null. Only when both
            // are null is labelDefinition.AlternativeSetId used.
            AlternativeSetId = productMasterLabelDefinitionRow.AlternativeSetId != null || productMasterLabelDefinitionRow.LabelDefinitionAlternativeSetId != null ? productMasterLabelDefinitionRow.AlternativeSetId : labelDefinition.AlternativeSetId;
        }

        /// <summary>
        /// Default constructor necessary for Json deserialize in JS interop calls
        /// </summary>
        public Label()
        {
            // Starts both collections empty so that ExtraLanguagesDisplayValue, which reads
            // ExtraLanguages without a null check, does not throw before deserialization fills
            // them.
            ExtraLanguages = new EntityIdBlobCollection(BestmixDomainType.DataLanguage);
            ServingIds = new BlockingEntityIdBlobCollection(BestmixDomainType.Serving.Name);
        }

        /// <summary>
        /// Constructor for creating Label from RecipeLabel on SavePrnx
        /// </summary>
        /// <param name="recipeLabelDto">recipeLabelDto</param>
        public Label(RecipeLabel recipeLabelDto)
        {
            Code = recipeLabelDto.Code;
            Description = recipeLabelDto.Description;
            ExtendedDescription = recipeLabelDto.ExtendedDescription;
            // The field already defaults to 0, so this assignment hits the equality guard and
            // raises no notification.
            Version = 0; // Always force 0 on save
            SiteId = recipeLabelDto.SiteId;
            CustomerId = recipeLabelDto.CustomerId;
            LabelDefinitionId = recipeLabelDto.LabelDefinitionId;
            LanguageId = recipeLabelDto.LanguageId;
            ProductMasterId = recipeLabelDto.ProductMasterId;
            // Both collections are assigned straight from the DTO. If the DTO carries null,
            // ExtraLanguagesDisplayValue will throw when read.
            ExtraLanguages = recipeLabelDto.ExtraLanguages;
            DeclarationSetId = recipeLabelDto.DeclarationSetId;
            AlternativeSetId = recipeLabelDto.AlternativeSetId;
            ServingIds = recipeLabelDto.ServingIds;
            FolderId = recipeLabelDto.FolderId;
            ServingPropertyLabelId = recipeLabelDto.ServingPropertyLabelId;
        }

        #endregion

        #region DomainObject properties

        /// <summary>
        /// Built from fixed parts plus optional ones. Example: code "L1", description "Bread",
        /// version 2, no site, CustomerId -1 and unresolved definition and language gives "L1 -
        /// Bread - &lt;version token&gt; 2". The customer part is skipped only for -1, not when
        /// Customer resolves to null, so an unresolved customer leaves the translated customer word
        /// followed by a space.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => $"{Code} - {DescriptionOrNoDescription} - {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {Version}" +
                                               $"{(Site == null ? "" : " - " + BestmixToken.Field_Site.TokenTranslatedValue + " " + Site?.DescriptionOrNoDescription)}" +
                                               $"{(CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription)}" +
                                               $"{(LabelDefinition == null ? "" : " - " + LabelDefinition?.DescriptionOrNoDescription)}" +
                                               $"{(Language == null ? "" : " - " + Language?.DescriptionOrNoDescription)}";

        /// <summary>
        /// DisplayLabelDetails is added for find on LookupDisplayField Site_desc_cust_language_labeldef_version_code etc
        /// </summary>
        [JsonIgnore]
        public string DisplayLabelDetails => $"{Code}_{Site?.Code}{(CustomerId == -1 ? "" : "_" + Customer?.Code)}_{LabelDefinition?.Code}_{Language?.Code}_{DescriptionOrNoDescription}";

        /// <summary>
        /// DomainKey
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, SiteId, CustomerId, LabelDefinitionId, Version, LanguageId, ProductMasterId);

        /// <summary>
        /// SecurityKey
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, LabelDefinitionId, SiteId, CustomerId);

        #endregion

        #region IPreviewLabel implementation

        /// <summary>
        /// The label version - we use this for the css class and setting version on displayed products in Recipe module
        /// </summary>
        [JsonIgnore]
        public int? DisplayVersion => Version;

        #endregion

        #region dependency properties

        /// <summary>
        /// Label version
        /// </summary>
        [DatabaseField]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [DomainKeyField(5)]
        [RequiredField]
        [OverviewField(13)]
        [LookupEditField(13)]
        [FieldToken(nameof(NorrorelTranslateToken.Field_Version))]
        [AlwaysAvailableField]
        public int Version
        {
            // The DomainKeyField numbers on the key properties (site 2, customer 3, definition 4,
            // version 5, language 6, product master 7) follow the argument order of
            // CreateDomainKey after Code.
            get => _version;
            set
            {
                // This guard stops repeated notifications, and keeps unchanged assignments such as
                // Version = 0 in a constructor silent.
                if (_version == value)
                    return;
                _version = value;
                // These are the derived members that read Version. SecurityKey does not include
                // the version, so it is not notified.
                NotifyOfPropertyChange(() => DisplayVersion);
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => Version);
            }
        }

        /// <summary>
        /// A label definition change affects both keys and both display strings.
        /// </summary>
        [DatabaseField]
        [DomainKeyField(4)]
        [RequiredField]
        [JsonProperty("LabelDefinitionId")]
        [FieldToken(nameof(BestmixToken.UiLabel_LabelDefinition))]
        public int LabelDefinitionId
        {
            get => _labelDefinitionId;
            set
            {
                if (_labelDefinitionId == value)
                    return;
                _labelDefinitionId = value;
                // LabelDefinitionId feeds DomainKey, SecurityKey, the LabelDefinition lookup,
                // DisplayValue and DisplayLabelDetails, so each is notified before the id itself.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => LabelDefinition);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => DisplayLabelDetails);
                NotifyOfPropertyChange(() => LabelDefinitionId);
            }
        }

        /// <summary>
        /// Resolved again from LabelDefinitionId on every read. It is separate from
        /// CachedLabelDefinition, and changing one does not update the other.
        /// </summary>
        [JsonIgnore]
        [RequiredField]
        [OverviewField(15, nameof(ListLabelDefinition.DescriptionOrNoDescription))]
        [LookupEditField(15, nameof(ListLabelDefinition.DescriptionOrNoDescription))]
        [FieldToken(nameof(BestmixToken.UiLabel_LabelDefinition))]
        public ListLabelDefinition LabelDefinition => GetListObject<ListLabelDefinition>(LabelDefinitionId, true);

        /// <summary>
        /// The site is part of both DomainKey and SecurityKey.
        /// </summary>
        [DatabaseField]
        [DomainKeyField(2)]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value)
                    return;
                _siteId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => Site);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => DisplayLabelDetails);
                // SiteDescription reads Site, so it must be notified along with it.
                NotifyOfPropertyChange(() => SiteDescription);
                NotifyOfPropertyChange(() => SiteId);
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        [OverviewField(11, nameof(ListSite.DescriptionOrNoDescription))]
        [LookupEditField(11, nameof(ListSite.DescriptionOrNoDescription))]
        public ListSite Site => GetListObject<ListSite>(SiteId, true);

        /// <summary>
        /// The null-conditional makes an unresolved site give a null description rather than throw.
        /// </summary>
        [JsonIgnore]
        [ListviewField(11, ListViewFormatSetting.Normal)]
        public string SiteDescription => Site?.DescriptionOrNoDescription;

        /// <summary>
        /// CustomerId
        /// </summary>
        [DatabaseField]
        [ExcludeForPermissionVersion("General")]
        [AuthorizeValueForVersionExclude(-1, "General")]
        [DomainKeyField(3)]
        [RequiredField]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        [ReadOnlyForExistingEntity]
        [AlwaysAvailableField]
        public int CustomerId
        {
            // CustomerId -1 means the general case: the permission version attributes tie -1 to
            // "General", and the display strings omit the customer part.
            get => _customerId;
            set
            {
                if (_customerId == value)
                    return;
                _customerId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => DisplayLabelDetails);
                // The permission members form a chain, CustomerPermissionVersionName to
                // CustomerPermissionVersion to PermissionVersionName, so all three must be
                // notified when the customer changes.
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => CustomerPermissionVersionName);
                NotifyOfPropertyChange(() => CustomerPermissionVersion);
                NotifyOfPropertyChange(() => PermissionVersionName);
                NotifyOfPropertyChange(() => CustomerId);
            }
        }

        /// <summary>
        /// Resolved from CustomerId on each read; for -1, DisplayValue never reads it.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        [OverviewField(12, nameof(ListCustomer.DescriptionOrNoDescription))]
        [LookupEditField(12, nameof(ListCustomer.DescriptionOrNoDescription))]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId, true);

        /// <summary>
        /// LabelDataLanguageId
        /// </summary>
        [DatabaseField]
        [DomainKeyField(6)]
        [RequiredField]
        [JsonProperty("LanguageId")]
        public int LanguageId
        {
            // The main language is part of DomainKey but not SecurityKey, so SecurityKey is not
            // notified.
            get => _languageId;
            set
            {
                if (_languageId == value)
                    return;
                _languageId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Language);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => DisplayLabelDetails);
                NotifyOfPropertyChange(() => LanguageId);
            }
        }

        /// <summary>
        /// This is the main language. Additional languages live in ExtraLanguages.
        /// </summary>
        [JsonIgnore]
        [RequiredField]
        [OverviewField(14, nameof(ListDataLanguage.DescriptionOrNoDescription))]
        [LookupEditField(14, nameof(ListDataLanguage.DescriptionOrNoDescription))]
        [FieldToken("Field_MainLanguage")]
        public ListDataLanguage Language => GetListObject<ListDataLanguage>(LanguageId, true);

        /// <summary>
        /// CachedLabelDefinition
        /// </summary>
        [JsonIgnore]
        public LabelDefinition CachedLabelDefinition
        {
            // Only held here; its setter notifies itself and no derived member depends on it.
            get => _cachedLabelDefinition;
            set
            {
                if (Equals(_cachedLabelDefinition, value))
                    return;
                _cachedLabelDefinition = value;
                NotifyOfPropertyChange(() => CachedLabelDefinition);
            }
        }

        /// <summary>
        /// RawData
        /// </summary>
        [DatabaseField]
        [RefMapId((short)59)]
        public RawLabelData RawData
        {
            // Equals compares with whatever equality RawLabelData defines, so a different instance
            // with equal content is ignored.
            get => _rawData;
            set
            {
                if (Equals(_rawData, value))
                    return;
                _rawData = value;
                NotifyOfPropertyChange(() => RawData);
            }
        }

        /// <summary>
        /// ProductId
        /// </summary>
        [DatabaseField]
        [RequiredField]
        [JsonProperty("ProductId")]
        public int ProductId
        {
            // Marked required, but none of the three constructors sets it, so it stays 0 until
            // assigned.
            get => _productId;
            set
            {
                if (_productId == value)
                    return;
                _productId = value;
                NotifyOfPropertyChange(() => Product);
                NotifyOfPropertyChange(() => ProductId);
            }
        }

        [JsonIgnore]
        [RequiredField]
        [FieldToken("Field_Product")]
        public ListProduct Product => GetListObject<ListProduct>(ProductId, true);

        /// <summary>
        /// TentativeProductVersion
        /// </summary>
        [NonDatabaseField]
        public int? TentativeProductVersion
        {
            // Marked as a non-database field, so it lives only on this instance; the setter uses
            // Equals so null compares correctly.
            get => _tentativeProductVersion;
            set
            {
                if (Equals(_tentativeProductVersion, value))
                    return;
                _tentativeProductVersion = value;
                NotifyOfPropertyChange(() => TentativeProductVersion);
            }
        }

        /// <summary>
        /// ProductVersion
        /// </summary>
        [OverviewField(16)]
        [AlwaysAvailableField]
        public int ProductVersion
        {
            // Notifies only itself; no key or display string reads it.
            get => _productVersion;
            set
            {
                if (_productVersion == value)
                    return;
                _productVersion = value;
                NotifyOfPropertyChange(() => ProductVersion);
            }
        }

        /// <summary>
        /// A plain flag with no dependants; only its own change is raised.
        /// </summary>
        public bool IsActiveProductLabel
        {
            get => _isActiveProductLabel;
            set
            {
                if (_isActiveProductLabel == value)
                    return;
                _isActiveProductLabel = value;
                NotifyOfPropertyChange(() => IsActiveProductLabel);
            }
        }

        /// <summary>
        /// Replacing the collection refreshes ExtraLanguagesDisplayValue, but adding or removing
        /// items inside it raises nothing from this class.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_Languages")]
        [RefMapId((short)60)]
        public EntityIdBlobCollection ExtraLanguages
        {
            get => _extraLanguages;
            set
            {
                if (Equals(_extraLanguages, value))
                    return;
                _extraLanguages = value;
                // The display string is derived from the collection, so it is notified before the
                // collection itself.
                NotifyOfPropertyChange(() => ExtraLanguagesDisplayValue);
                NotifyOfPropertyChange(() => ExtraLanguages);
            }
        }

        /// <summary>
        /// Joins the descriptions in collection order. Example: "English" and "German" give
        /// "English, German", and an empty collection gives "". Each element is cast to
        /// ListDataLanguage, so an element of another type throws InvalidCastException.
        /// </summary>
        [JsonIgnore]
        public string ExtraLanguagesDisplayValue => string.Join(", ", ExtraLanguages.ListObjects.Select(x => ((ListDataLanguage)x).DescriptionOrNoDescription));

        /// <summary>
        /// ProductMasterId
        /// </summary>
        [DatabaseField]
        [RequiredField]
        [DomainKeyField(7)]
        [JsonProperty("ProductMasterId")]
        public int ProductMasterId
        {
            // The product master is the last DomainKey part and is not part of SecurityKey.
            get => _productMasterId;
            set
            {
                if (_productMasterId == value)
                    return;
                // DomainKey and the ProductMaster lookup both read this id.
                _productMasterId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => ProductMaster);
                NotifyOfPropertyChange(() => ProductMasterId);
            }
        }

        /// <summary>
        /// Resolved from ProductMasterId on each read.
        /// </summary>
        [JsonIgnore]
        [RequiredField]
        [FieldToken("Field_ProductMaster")]
        public ListProductMaster ProductMaster => GetListObject<ListProductMaster>(ProductMasterId, true);

        /// <summary>
        /// ServingIds
        /// </summary>
        [DatabaseField]
        [RefMapId((short)198)]
        public BlockingEntityIdBlobCollection ServingIds
        {
            // No display or key member reads the servings, so only ServingIds is notified.
            get => _servingIds;
            set
            {
                if (Equals(_servingIds, value))
                    return;
                _servingIds = value;
                NotifyOfPropertyChange(() => ServingIds);
            }
        }
        
        /// <summary>
        /// Marked as a non-database field; it is filled by the constructors, where the lookup-row
        /// constructor falls back to the label definition's declaration set.
        /// </summary>
        [NonDatabaseField]
        public int DeclarationSetId
        {
            get => _declarationSetId;
            set
            {
                if (_declarationSetId == value)
                    return;
                _declarationSetId = value;
                NotifyOfPropertyChange(()=>DeclarationSetId);
            }
        }

        /// <summary>
        /// Nullable, and Equals handles the null-to-value transitions.
        /// </summary>
        [NonDatabaseField]
        public int? AlternativeSetId
        {
            get => _alternativeSetId;
            set
            {
                if (Equals(_alternativeSetId, value))
                    return;
                _alternativeSetId = value;
                NotifyOfPropertyChange(()=>AlternativeSetId);
            }
        }

        /// <summary>
        /// The static string.Equals is an ordinal comparison and treats two nulls as equal, so
        /// setting null over null raises nothing.
        /// </summary>
        [DatabaseField]
        public string PrnxDataBase64
        {
            get => _prnxDataBase64;
            set
            {
                if (string.Equals(_prnxDataBase64, value))
                    return;
                _prnxDataBase64 = value;
                NotifyOfPropertyChange(()=>PrnxDataBase64);
            }
        }

        /// <summary>
        /// Uses the same ordinal, null-safe comparison as PrnxDataBase64.
        /// </summary>
        [DatabaseField]
        public string XmlData
        {
            get => _xmlData;
            set
            {
                if (string.Equals(_xmlData, value))
                    return;
                _xmlData = value;
                NotifyOfPropertyChange(()=>XmlData);
            }
        }

        #endregion CRUDProperties

        /// <summary>
        /// There are three cases: CustomerId 0 gives null, -1 gives the General name, and any other
        /// value gives the Customer name. Example: CustomerId 42 gives the Customer name.
        /// </summary>
        [JsonIgnore]
        [AlwaysAvailableField]
        [PermissionVersionProperty(0, typeof(HasCustomerPermissionVersion))]
        public string CustomerPermissionVersionName => CustomerId == 0 ? null : CustomerId == -1 ? HasCustomerPermissionVersion.General.Name : HasCustomerPermissionVersion.Customer.Name;

        /// <summary>
        /// Looks up the permission version by the name computed above, so it follows CustomerId
        /// through that property.
        /// </summary>
        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        /// <summary>
        /// The null-conditional gives a null name when no permission version is found.
        /// </summary>
        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersion?.Name;

        /// <summary>
        /// Nullable, so "no serving" stays distinct from id 0; the ServingPropertyLabel lookup
        /// reads it.
        /// </summary>
        public int? ServingPropertyLabelId
        {
            get => _servingPropertyLabelId;
            set
            {
                if (_servingPropertyLabelId == value)
                    return;
                _servingPropertyLabelId = value;
                NotifyOfPropertyChange(() => ServingPropertyLabel);
                NotifyOfPropertyChange(() => ServingPropertyLabelId);
            }
        }

        /// <summary>
        /// Passes the nullable id straight to GetListObject and is resolved again on each read.
        /// </summary>
        [JsonIgnore]
        public ListServing ServingPropertyLabel => GetListObject<ListServing>(ServingPropertyLabelId, true);
    }
}
