/*
 * Holds one recipe label setting as a blob value: the optional code, site and customer overrides,
 * the label definition, first and extra languages, servings, and declaration and alternative set
 * choices. Each setter returns early when the value is unchanged. Otherwise it stores the value
 * and raises change notifications for the property and for the properties computed from it, so
 * bound views refresh. The List* properties resolve ids through GetListObject on each read. The
 * Display* properties fall back to label-definition defaults, which reach the class through two
 * public properties that carry no DatabaseField attribute.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class RecipeLabelSettingsValue : BlobValue, IHasLabelLanguages, IHasExtraLanguages, IHasServings
    {
        #region Fields

        private string code;
        private MultiLanguageText _description;
        private MultiLanguageText _extendedDescription;
        private int? siteId;
        private int? customerId;
        private int folderId;
        private int labelDefinitionId;
        private int? declarationSetId;
        private int? alternativeSetId;
        private bool alternativeSetIsCleared;
        private int language1Id;
        private EntityIdBlobCollection extraLanguageIds = new EntityIdBlobCollection(BestmixDomainType.DataLanguage);
        private BlockingEntityIdBlobCollection servingIds = new BlockingEntityIdBlobCollection(BestmixDomainType.Serving);
        private int? servingPropertyLabelId;
        private int? language2Id;
        private int? language3Id;
        private bool use;
        private int? labelDefinitionDeclarationSetId;
        private int? labelDefinitionAlternativeSetId;

        #endregion //Fields

        #region Keys

        /// <summary>
        /// Built from the five DomainKeyField properties in their attribute order: Code, SiteId,
        /// CustomerId, LabelDefinitionId, Language1Id. Each of their setters notifies DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, SiteId, CustomerId, LabelDefinitionId, Language1Id);

        /// <summary>
        /// True as soon as any one of the three fields holds a value. For example, only CustomerId
        /// = 5 gives true, and all three null gives false. RecipeLabelSettingsValueCollection
        /// filters on it.
        /// </summary>
        [JsonIgnore]
        public bool ProductMasterKeyFieldIsOverwritten => Code != null || SiteId != null || CustomerId != null;

        /// <summary>
        /// Uses only Code, SiteId and CustomerId. Two settings that differ only in label definition
        /// or first language therefore share a UniqueKey but not a DomainKey.
        /// </summary>
        [JsonIgnore]
        public string UniqueKey => CreateDomainKey(Code, SiteId, CustomerId);

        #endregion //Keys

        #region Properties

        [DatabaseField]
        [JsonProperty]
        [DomainKeyField(1)]
        public string Code
        {
            get => code;
            set
            {
                // string.Equals treats two nulls as equal, so assigning null over null raises
                // nothing.
                if (string.Equals(code, value))
                    return;
                
                code = value;
                // The keys and the flag are derived from Code, so they are notified along with it.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ProductMasterKeyFieldIsOverwritten));
                NotifyOfPropertyChange(nameof(UniqueKey));
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        [DatabaseField]
        [JsonProperty]
        public MultiLanguageText Description
        {
            get => _description;
            set
            {
                if (_description == value)
                    return;
                
                // A non-null text that IsEmpty reports as empty is stored as null and traced as a
                // warning. An empty description and a missing one therefore both end up null.
                if (value.IsEmpty() && value is not null)
                {
                    NorrorelTracker.TrackTrace(NorrorelTrackCategory.Domain, "Description was attempted to set as empty for LabelSettings!", NorrorelTrackSeverity.Warning);
                    _description = null;
                    NotifyOfPropertyChange(nameof(Description));
                }
                else
                {
                    _description = value;
                    NotifyOfPropertyChange(nameof(Description));
                }
            }
        }

        [DatabaseField]
        [JsonProperty]
        public MultiLanguageText ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (_extendedDescription == value)
                    return;

                // Same rule as Description: an empty non-null text is stored as null, with its own
                // warning trace.
                if (value.IsEmpty() && value is not null)
                {
                    NorrorelTracker.TrackTrace(NorrorelTrackCategory.Domain, "ExtendedDescription was attempted to set as empty for LabelSettings!", NorrorelTrackSeverity.Warning);
                    _extendedDescription = null;
                    NotifyOfPropertyChange(nameof(ExtendedDescription));
                }
                else
                {
                    _extendedDescription = value;
                    NotifyOfPropertyChange(nameof(ExtendedDescription));
                }
            }
        }

        [DatabaseField]
        [JsonProperty]
        [DomainKeyField(2)]
        public int? SiteId
        {
            get => siteId;
            set
            {
                if (siteId == value)
                    return;
                
                siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ProductMasterKeyFieldIsOverwritten));
                NotifyOfPropertyChange(nameof(UniqueKey));
                // Site is looked up from SiteId, so it must be refreshed too.
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        /// <summary>
        /// GetListObject runs on every read, so the result always follows the current SiteId.
        /// </summary>
        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId, true);

        [DatabaseField]
        [JsonProperty]
        [DomainKeyField(3)]
        public int? CustomerId
        {
            get => customerId;
            set
            {
                if (customerId == value)
                    return;
                
                customerId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ProductMasterKeyFieldIsOverwritten));
                NotifyOfPropertyChange(nameof(UniqueKey));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        [JsonIgnore]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId, true);

        [DatabaseField]
        [JsonProperty]
        public int FolderId
        {
            get => folderId;
            set
            {
                // FolderId is in no key, so only Folder and FolderId are notified.
                if (folderId == value) 
                    return;
                
                folderId = value;
                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange(nameof(FolderId));
            }
        }

        [JsonIgnore]
        public ListFolder Folder => GetListObject<ListFolder>(FolderId);

        [DatabaseField]
        [JsonProperty]
        [DomainKeyField(4)]
        public int LabelDefinitionId
        {
            get => labelDefinitionId;
            set
            {
                if (labelDefinitionId == value)
                    return;
                
                // LabelDefinitionId is part of DomainKey but not of UniqueKey or
                // ProductMasterKeyFieldIsOverwritten, so only DomainKey is notified among the
                // keys.
                labelDefinitionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(LabelDefinition));
                NotifyOfPropertyChange(nameof(LabelDefinitionId));
            }
        }

        [JsonIgnore]
        public ListLabelDefinition LabelDefinition => GetListObject<ListLabelDefinition>(LabelDefinitionId);

        [DatabaseField]
        [JsonProperty]
        public int? DeclarationSetId
        {
            // The ! operator has no run-time effect on an int?, so null is stored and returned as
            // is.
            get => declarationSetId!;
            set
            {
                if (declarationSetId == value)
                    return;
                
                // DeclarationSetId feeds DisplayDeclarationSetId and, through it,
                // DisplayDeclarationSet and OverrideDeclarationSet.
                declarationSetId = value!;
                NotifyOfPropertyChange(nameof(DeclarationSet));
                NotifyOfPropertyChange(nameof(DisplayDeclarationSetId));
                NotifyOfPropertyChange(nameof(DisplayDeclarationSet));
                NotifyOfPropertyChange(nameof(OverrideDeclarationSet));
                NotifyOfPropertyChange(nameof(DeclarationSetId));
            }
        }

        [JsonIgnore]
        public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId, true);

        [DatabaseField]
        [JsonProperty]
        public int? AlternativeSetId
        {
            get => alternativeSetId!;
            set
            {
                if (alternativeSetId == value)
                    return;

                // AlternativeSetId feeds DisplayAlternativeSetId and, through it,
                // DisplayAlternativeSet and OverrideAlternativeSet.
                alternativeSetId = value!;
                NotifyOfPropertyChange(nameof(AlternativeSet));
                NotifyOfPropertyChange(nameof(DisplayAlternativeSetId));
                NotifyOfPropertyChange(nameof(DisplayAlternativeSet));
                NotifyOfPropertyChange(nameof(OverrideAlternativeSet));
                NotifyOfPropertyChange(nameof(AlternativeSetId));
            }
        }

        [JsonIgnore]
        public ListAlternativeSet AlternativeSet => GetListObject<ListAlternativeSet>(AlternativeSetId, true);

        /// <summary>
        /// Held only in memory: it has no DatabaseField and is ignored by JSON. List&lt;T&gt; does
        /// not override Equals, so the check compares references. A new list with the same items
        /// still raises a notification.
        /// </summary>
        [JsonIgnore]
        public List<ListAlternativeSet> AlternativeSets
        {
            get => alternativeSets;
            set
            {
                if (Equals(alternativeSets, value))
                    return;
                
                alternativeSets = value;
                NotifyOfPropertyChange(nameof(AlternativeSets));
            }
        }

        /// <summary>
        /// Lets DisplayAlternativeSetId show no set even when the label definition supplies one. It
        /// leaves AlternativeSetId alone, so only the display properties are notified.
        /// </summary>
        [DatabaseField]
        [JsonProperty]
        public bool AlternativeSetIsCleared
        {
            get => alternativeSetIsCleared;
            set
            {
                if (alternativeSetIsCleared == value)
                    return;
                
                alternativeSetIsCleared = value;
                NotifyOfPropertyChange(nameof(DisplayAlternativeSetId));
                NotifyOfPropertyChange(nameof(DisplayAlternativeSet));
                NotifyOfPropertyChange(nameof(OverrideAlternativeSet));
                NotifyOfPropertyChange(nameof(AlternativeSetIsCleared));
            }
        }

        [DatabaseField]
        [JsonProperty]
        [DomainKeyField(5)]
        public int Language1Id
        {
            get => language1Id;
            set
            {
                if (language1Id == value)
                    return;
                
                // Language1Id is the last DomainKey field.
                language1Id = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Language1));
                NotifyOfPropertyChange(nameof(Language1Id));
            }
        }

        [JsonIgnore]
        public ListDataLanguage Language1 => GetListObject<ListDataLanguage>(Language1Id);

        [DatabaseField]
        [JsonProperty]
        public EntityIdBlobCollection ExtraLanguageIds
        {
            get => extraLanguageIds;
            set
            {
                // Only replacing the whole collection reaches this setter. Edits inside the
                // current collection raise none of these notifications.
                if (Equals(extraLanguageIds, value))
                    return;
                
                extraLanguageIds = value;
                NotifyOfPropertyChange(nameof(ExtraLanguages));
                NotifyOfPropertyChange(nameof(ExtraLanguagesDisplayValue));
                NotifyOfPropertyChange(nameof(ExtraLanguageIds));
            }
        }

        /// <summary>
        /// Builds a new list on every read by casting the collection's ListObjects to
        /// ListDataLanguage.
        /// </summary>
        [JsonIgnore]
        public List<ListDataLanguage> ExtraLanguages => new(ExtraLanguageIds.ListObjects.Cast<ListDataLanguage>());

        /// <summary>
        /// Joins the languages' DescriptionOrNoDescription values with ", ". For example,
        /// descriptions A and B give "A, B".
        /// </summary>
        [JsonIgnore]
        public string ExtraLanguagesDisplayValue => string.Join(", ", ExtraLanguages.Select(x => x.DescriptionOrNoDescription));

        [DatabaseField]
        [JsonProperty]
        public BlockingEntityIdBlobCollection ServingIds
        {
            get => servingIds;
            set
            {
                if (Equals(servingIds, value))
                    return;
                
                servingIds = value;
                NotifyOfPropertyChange(nameof(Servings));
                NotifyOfPropertyChange(nameof(ServingsDisplayValue));
                NotifyOfPropertyChange(nameof(ServingIds));
            }
        }
        
        /// <summary>
        /// A null ListObjects yields an empty list rather than null, so ServingsDisplayValue can
        /// always join.
        /// </summary>
        [JsonIgnore]
        public List<ListServing> Servings => ServingIds.ListObjects?.Cast<ListServing>().ToList() ?? new List<ListServing>();

        /// <summary>
        /// Lists the servings by Code. For example, codes S1 and S2 give "S1, S2", and no servings
        /// give an empty string.
        /// </summary>
        [JsonIgnore]
        public string ServingsDisplayValue => string.Join(", ", Servings.Select(x => x.Code));
        
        [DatabaseField]
        [JsonProperty]
        public int? ServingPropertyLabelId
        {
            get => servingPropertyLabelId;
            set
            {
                if (servingPropertyLabelId == value) 
                    return;
                
                servingPropertyLabelId = value;
                NotifyOfPropertyChange(nameof(ServingPropertyLabel));
                NotifyOfPropertyChange(nameof(ServingPropertyLabelId));
            }
        }

        [JsonIgnore]
        public ListServing ServingPropertyLabel => GetListObject<ListServing>(ServingPropertyLabelId, true);

        /// <summary>
        /// Always false. It is a constant, not stored or serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsMultiSelectReadOnly => false;

        [DatabaseField]
        [JsonProperty]
        public int? Language2Id 
        {
            get => language2Id;
            set
            {
                if (language2Id == value)
                {
                    return;
                }

                // Language2Id and Language3Id have no list object and are in no key, so each
                // setter notifies only itself.
                language2Id = value;
                NotifyOfPropertyChange(nameof(Language2Id));
            }
        }

        [DatabaseField]
        [JsonProperty]
        public int? Language3Id 
        {
            get => language3Id;
            set
            {
                if (language3Id == value)
                {
                    return;
                }

                language3Id = value;
                NotifyOfPropertyChange(nameof(Language3Id));
            }
        }

        [DatabaseField]
        [JsonProperty]
        public bool Use
        {
            get => use;
            set
            {
                if (use == value)
                    return;
                
                use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }

        /// <summary>
        /// The setting's own DeclarationSetId wins, and null falls back to the label definition's.
        /// For example, own null with a default of 7 gives 7, and own 4 with a default of 7 gives
        /// 4.
        /// </summary>
        [JsonIgnore]
        public int? DisplayDeclarationSetId => DeclarationSetId ?? LabelDefinitionDeclarationSetId;
        [JsonIgnore]
        public ListDeclarationSet DisplayDeclarationSet => GetListObject<ListDeclarationSet>(DisplayDeclarationSetId, true);
        /// <summary>
        /// Not a database field. It supplies the fallback for DisplayDeclarationSetId and is the
        /// baseline that OverrideDeclarationSet compares against.
        /// </summary>
        public int? LabelDefinitionDeclarationSetId
        {
            get => labelDefinitionDeclarationSetId;
            set
            {
                if (labelDefinitionDeclarationSetId == value)
                    return;

                labelDefinitionDeclarationSetId = value;
                NotifyOfPropertyChange(nameof(DisplayDeclarationSetId));
                NotifyOfPropertyChange(nameof(DisplayDeclarationSet));
                NotifyOfPropertyChange(nameof(OverrideDeclarationSet));
                NotifyOfPropertyChange(nameof(LabelDefinitionDeclarationSetId));
            }
        }

        /// <summary>
        /// An own id wins. When it is null, the cleared flag decides between null and the label
        /// definition's id. For example, own 3 gives 3, own null and cleared gives null, and own
        /// null, not cleared with a default of 9 gives 9.
        /// </summary>
        [JsonIgnore]
        public int? DisplayAlternativeSetId => AlternativeSetId ?? (AlternativeSetIsCleared ? null : LabelDefinitionAlternativeSetId);
        [JsonIgnore]
        public ListAlternativeSet DisplayAlternativeSet => GetListObject<ListAlternativeSet>(DisplayAlternativeSetId, true);
        /// <summary>
        /// Not a database field. It supplies the fallback for DisplayAlternativeSetId and the
        /// baseline for OverrideAlternativeSet.
        /// </summary>
        public int? LabelDefinitionAlternativeSetId
        {
            get => labelDefinitionAlternativeSetId;
            set
            {
                if (labelDefinitionAlternativeSetId == value)
                    return;

                labelDefinitionAlternativeSetId = value;
                NotifyOfPropertyChange(nameof(DisplayAlternativeSetId));
                NotifyOfPropertyChange(nameof(DisplayAlternativeSet));
                NotifyOfPropertyChange(nameof(OverrideAlternativeSet));
                NotifyOfPropertyChange(nameof(LabelDefinitionAlternativeSetId));
            }
        }

        /// <summary>
        /// True only when the displayed id differs from the default. Own 4 with a default of 7
        /// gives true. Own null shows the default and gives false, and so does own 7 with a default
        /// of 7.
        /// </summary>
        [JsonIgnore]
        public bool OverrideDeclarationSet => DisplayDeclarationSetId != LabelDefinitionDeclarationSetId;
        /// <summary>
        /// Clearing also counts as an override. Own null and cleared with a default of 9 displays
        /// null, which is not 9, so the result is true. With a default of null the result is false.
        /// </summary>
        [JsonIgnore]
        public bool OverrideAlternativeSet => DisplayAlternativeSetId != LabelDefinitionAlternativeSetId;

        #endregion //Properties

        #region Fields

        /// <summary>
        /// Backing list for AlternativeSets, declared apart from the other fields. It starts empty
        /// rather than null.
        /// </summary>
        private List<ListAlternativeSet> alternativeSets = new List<ListAlternativeSet>();

        #endregion //Fields
    }
}
