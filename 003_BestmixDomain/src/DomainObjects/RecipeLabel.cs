/*
 * Holds a label's identity as a set of ids (recipe, site, customer, label definition, dimension,
 * language, product master) plus stored label content, and raises change notifications for a UI.
 * Each id setter ignores an unchanged value, then notifies the id and every derived member that
 * reads it: DomainKey, the looked-up list object, and the display strings. The lookup properties
 * call GetListObject on every read, so they follow the current id. DomainKey joins the code with
 * seven ids in a fixed order. The extra-language and serving collections are created in the
 * constructor, so a new instance starts with both non-null.
 */
using System;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Dtos.Labeling.RawData;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

public class RecipeLabel : DomainObjectWithCodeDesc, IPreviewLabel
{
    private int _LabelDefinitionId;
    private int? _DimensionId;
    private int _SiteId;
    private int _FolderId;
    private int _CustomerId;
    private int _LanguageId;
    private LabelDefinition _CachedLabelDefinition;
    private RawLabelData _RawData;
    private LabelProductAndDeviatingData _LabelAndProductDeviatingData;
    private int _RecipeId;
    private EntityIdBlobCollection _ExtraLanguages;
    private int _ProductMasterId;
    private BlockingEntityIdBlobCollection _ServingIds;
    private int _DeclarationSetId;
    private int? _AlternativeSetId;
    private int? _TentativeProductVersion;
    private string _PrnxDataBase64;
    private string _XmlData;
    private int? _ServingPropertyLabelId;

    public RecipeLabel()
    {
        // An empty data-language collection lets ExtraLanguagesDisplayValue enumerate ListObjects
        // on a new label. The assignment goes through the setter, so notifications fire here as
        // well.
        ExtraLanguages = new EntityIdBlobCollection(BestmixDomainType.DataLanguage, Array.Empty<int>());
        // Servings are tracked by the Serving domain type's name, not by the type object as
        // ExtraLanguages is.
        ServingIds = new BlockingEntityIdBlobCollection(BestmixDomainType.Serving.Name);
    }

    [JsonIgnore]
    public override string DomainKey
    {
        get
        {
            // The arguments follow the DomainKeyField indices 2 to 8 on the id properties. Keep
            // both in the same order when adding or moving a key field. DimensionId may be null.
            return CreateDomainKey(Code, SiteId, CustomerId, LabelDefinitionId, DimensionId, LanguageId, ProductMasterId,
                RecipeId);
        }
    }

    [JsonIgnore]
    public override string SecurityKey
    {
        get { return Constants.SECURITYKEYNONE; }
    }

    [JsonIgnore]
    public override string DisplayValue
    {
        get
        {
            // Optional parts are appended only when their lookup resolves. The customer part is
            // skipped only when CustomerId is -1. Any other id whose lookup returns null still
            // adds " - " and the token, followed by nothing. Example: code "L1", description
            // "Bread", site "North", customer -1, no definition or language gives "L1 - Bread -
            // <site token> North".
            return Code + " - " + DescriptionOrNoDescription
                   + (Site == null ? "" : " - " + BestmixToken.Field_Site.TokenTranslatedValue + " " + Site?.DescriptionOrNoDescription)
                   + (CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription)
                   + (LabelDefinition == null ? "" : " - " + LabelDefinition?.DescriptionOrNoDescription)
                   + (Language == null ? "" : " - " + Language?.DescriptionOrNoDescription);
        }
    }

    [JsonIgnore]
    public string DisplayLabelDetails
    {
        get
        {
            // Unlike DisplayValue, only the customer part is optional. A missing site, definition
            // or language leaves an empty slot between underscores. Example: "L1", site "S1",
            // customer -1, definition "D", language "EN", description "Bread" gives
            // "L1_S1_D_EN_Bread". With no language it gives "L1_S1_D__Bread".
            return Code + "_" + Site?.Code
                   + (CustomerId == -1 ? "" : "_" + Customer?.Code)
                   + "_" + LabelDefinition?.Code
                   + "_" + Language?.Code
                   + "_" + DescriptionOrNoDescription;
        }
    }

    #region database fields

    [AlwaysAvailableField]
    [DomainKeyField(4)]
    [FieldToken(nameof(BestmixToken.UiLabel_LabelDefinition))]
    [DatabaseField]
    public int LabelDefinitionId
    {
        get { return _LabelDefinitionId; }
        set
        {
            // Returning early on an equal value stops redundant notifications and UI refreshes.
            if (_LabelDefinitionId == value)
                return;
            _LabelDefinitionId = value;
            // Every member computed from LabelDefinitionId is notified here. A new derived
            // property must be added to this list, or bound views will show stale values.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(LabelDefinition));
            NotifyOfPropertyChange(nameof(DisplayValue));
            NotifyOfPropertyChange(nameof(DisplayLabelDetails));
            NotifyOfPropertyChange(nameof(LabelDefinitionId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.UiLabel_LabelDefinition))]
    public ListLabelDefinition LabelDefinition => GetListObject<ListLabelDefinition>(LabelDefinitionId);

    [AlwaysAvailableField]
    [DomainKeyField(5)]
    [FieldToken("Field_Dimension")]
    [DatabaseField]
    public int? DimensionId
    {
        get { return _DimensionId; }
        set
        {
            // Nullable comparison: null equals null but not 0, so going from null to 0 still
            // notifies.
            if (_DimensionId == value)
                return;
            _DimensionId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Dimension));
            NotifyOfPropertyChange(nameof(DimensionId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.UiLabel_LabelDefinition))]
    public ListDimension Dimension => GetListObject<ListDimension>(DimensionId);

    [AlwaysAvailableField]
    [DomainKeyField(2)]
    [FieldToken(nameof(BestmixToken.Field_Site))]
    [DatabaseField]
    public int SiteId
    {
        get { return _SiteId; }
        set
        {
            if (_SiteId == value)
                return;
            _SiteId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(DisplayValue));
            NotifyOfPropertyChange(nameof(DisplayLabelDetails));
            // SiteDescription depends on Site as well, so it is notified only from this setter.
            NotifyOfPropertyChange(nameof(SiteDescription));
            NotifyOfPropertyChange(nameof(SiteId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Site))]
    public ListSite Site => GetListObject<ListSite>(SiteId);

    /// <summary>
    /// FolderId has no DatabaseField or DomainKeyField attribute and notifies only itself.
    /// </summary>
    public int FolderId
    {
        get { return _FolderId; }
        set
        {
            if (_FolderId == value)
                return;
            _FolderId = value;
            NotifyOfPropertyChange(nameof(FolderId));
        }
    }

    [JsonIgnore]
    public string SiteDescription => Site?.DescriptionOrNoDescription;

    [AlwaysAvailableField]
    [DomainKeyField(3)]
    [FieldToken(nameof(BestmixToken.Field_Customer))]
    [DatabaseField]
    public int CustomerId
    {
        get { return _CustomerId; }
        set
        {
            // The display members treat -1 as "no customer", so -1 is a meaningful value here, not
            // an error.
            if (_CustomerId == value)
                return;
            _CustomerId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(DisplayValue));
            NotifyOfPropertyChange(nameof(DisplayLabelDetails));
            NotifyOfPropertyChange(nameof(Customer));
            NotifyOfPropertyChange(nameof(CustomerId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Customer))]
    public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

    [AlwaysAvailableField]
    [DomainKeyField(6)]
    [JsonProperty(nameof(LanguageId))]
    [DatabaseField]
    public int LanguageId
    {
        get { return _LanguageId; }
        set
        {
            if (_LanguageId == value)
                return;
            _LanguageId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Language));
            NotifyOfPropertyChange(nameof(DisplayValue));
            NotifyOfPropertyChange(nameof(DisplayLabelDetails));
            NotifyOfPropertyChange(nameof(LanguageId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_MainLanguage))]
    public ListDataLanguage Language => GetListObject<ListDataLanguage>(LanguageId);

    /// <summary>
    /// Held only in memory: it is ignored by JSON, has no DatabaseField, and must be set by the
    /// caller.
    /// </summary>
    [JsonIgnore]
    public LabelDefinition CachedLabelDefinition
    {
        get { return _CachedLabelDefinition; }
        set
        {
            // The static Equals handles nulls and uses the type's own Equals override if it has
            // one.
            if (Equals(_CachedLabelDefinition, value))
                return;
            _CachedLabelDefinition = value;
            NotifyOfPropertyChange(nameof(CachedLabelDefinition));
        }
    }

    /// <summary>
    /// Persisted raw label data, mapped with reference id 59.
    /// </summary>
    [RefMapId(59)]
    [DatabaseField]
    public RawLabelData RawData
    {
        get { return _RawData; }
        set
        {
            if (Equals(_RawData, value))
                return;
            _RawData = value;
            NotifyOfPropertyChange(nameof(RawData));
        }
    }

    /// <summary>
    /// Not marked as a database field, unlike RawData.
    /// </summary>
    public LabelProductAndDeviatingData LabelAndProductDeviatingData
    {
        get { return _LabelAndProductDeviatingData; }
        set
        {
            if (Equals(_LabelAndProductDeviatingData, value))
                return;
            _LabelAndProductDeviatingData = value;
            NotifyOfPropertyChange(nameof(LabelAndProductDeviatingData));
        }
    }

    [AlwaysAvailableField]
    [DomainKeyField(8)]
    [JsonProperty(nameof(RecipeId))]
    [DatabaseField]
    public int RecipeId
    {
        get { return _RecipeId; }
        set
        {
            if (_RecipeId == value)
                return;
            _RecipeId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Recipe));
            NotifyOfPropertyChange(nameof(RecipeId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_Recipe))]
    public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId);

    [FieldToken(nameof(BestmixToken.Field_Languages))]
    [RefMapId(60)]
    [DatabaseField]
    public EntityIdBlobCollection ExtraLanguages
    {
        get { return _ExtraLanguages; }
        set
        {
            if (Equals(_ExtraLanguages, value))
                return;
            _ExtraLanguages = value;

            // This fires only when the whole collection is replaced. Changes inside the existing
            // collection do not raise it from here.
            NotifyOfPropertyChange(nameof(ExtraLanguagesDisplayValue));
            NotifyOfPropertyChange(nameof(ExtraLanguages));
        }
    }

    [JsonIgnore]
    public string ExtraLanguagesDisplayValue
    {
        get
        {
            // Each list object is cast to ListDataLanguage, which matches the DataLanguage type
            // given in the constructor. Another element type would throw. Example: German and
            // French give "German, French". An empty collection gives "".
            return string.Join(", ", ExtraLanguages.ListObjects.Select(x => ((ListDataLanguage)x).DescriptionOrNoDescription));
        }
    }

    [AlwaysAvailableField]
    [DomainKeyField(7)]
    [JsonProperty(nameof(ProductMasterId))]
    [DatabaseField]
    public int ProductMasterId
    {
        get { return _ProductMasterId; }
        set
        {
            if (_ProductMasterId == value)
                return;
            _ProductMasterId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(ProductMaster));
            NotifyOfPropertyChange(nameof(ProductMasterId));
        }
    }

    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.Field_ProductMaster))]
    public ListProductMaster ProductMaster => GetListObject<ListProductMaster>(ProductMasterId);

    /// <summary>
    /// Persisted with reference id 198 and not part of the domain key.
    /// </summary>
    [DatabaseField]
    [RefMapId(198)]
    public BlockingEntityIdBlobCollection ServingIds
    {
        get { return _ServingIds; }
        set
        {
            if (Equals(_ServingIds, value))
                return;
            _ServingIds = value;
            NotifyOfPropertyChange(nameof(ServingIds));
        }
    }

    /// <summary>
    /// DeclarationSetId, AlternativeSetId and TentativeProductVersion carry no database or key
    /// attributes and notify only themselves.
    /// </summary>
    public int DeclarationSetId
    {
        get { return _DeclarationSetId; }
        set
        {
            if (_DeclarationSetId == value)
                return;
            _DeclarationSetId = value;
            NotifyOfPropertyChange(nameof(DeclarationSetId));
        }
    }

    public int? AlternativeSetId
    {
        get { return _AlternativeSetId; }
        set
        {
            if (_AlternativeSetId == value)
                return;
            _AlternativeSetId = value;
            NotifyOfPropertyChange(nameof(AlternativeSetId));
        }
    }

    public int? TentativeProductVersion
    {
        get { return _TentativeProductVersion; }
        set
        {
            if (_TentativeProductVersion == value)
                return;
            _TentativeProductVersion = value;
            NotifyOfPropertyChange(nameof(TentativeProductVersion));
        }
    }

    /// <summary>
    /// Kept as an opaque string; nothing in this class reads or decodes it.
    /// </summary>
    public string PrnxDataBase64
    {
        get { return _PrnxDataBase64; }
        set
        {
            // string.Equals is ordinal and treats two nulls as equal, so clearing an already-null
            // value does not notify.
            if (string.Equals(_PrnxDataBase64, value))
                return;
            _PrnxDataBase64 = value;
            NotifyOfPropertyChange(nameof(PrnxDataBase64));
        }
    }

    public string XmlData
    {
        get { return _XmlData; }
        set
        {
            if (string.Equals(_XmlData, value))
                return;
            _XmlData = value;
            NotifyOfPropertyChange(nameof(XmlData));
        }
    }

    [JsonIgnore]
    public override string CreatedByUserName
    {
        // CreatedBy is turned into a user domain key and looked up. If no user is found, or the
        // name is null, the raw CreatedBy text is returned.
        get { return GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy; }
    }

    public int? ServingPropertyLabelId
    {
        get { return _ServingPropertyLabelId; }
        set
        {
            if (_ServingPropertyLabelId == value)
                return;
            _ServingPropertyLabelId = value;
            // The lookup is notified before the id, matching the order used by the other id
            // setters.
            NotifyOfPropertyChange(nameof(ServingPropertyLabel));
            NotifyOfPropertyChange(nameof(ServingPropertyLabelId));
        }
    }

    /// <summary>
    /// Resolved from the nullable id on every read and not part of DomainKey.
    /// </summary>
    [JsonIgnore]
    public ListServing ServingPropertyLabel => GetListObject<ListServing>(ServingPropertyLabelId);

    #endregion database fields
}
