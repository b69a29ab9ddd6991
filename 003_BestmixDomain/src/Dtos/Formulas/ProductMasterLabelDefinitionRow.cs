/*
 * Holds one bindable row that links a product master to a label definition. It keeps the row's own
 * values (code, descriptions, site, customer, declaration set, alternative set, languages,
 * servings, folder) next to the matching values copied from the product master or label
 * definition, and the Override flags compare the two. Each setter stores a value only when it
 * differs, then raises change notifications for itself and for the derived properties that read
 * it, so bound views refresh lookups, flags, DomainKey and IsActualRow. Id-based lookups resolve
 * through the inherited GetListObject and are left out of JSON, like the flags and row colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas;

/// <summary>
/// GetListObject and NotifyOfPropertyChange are called unqualified and are not declared here, so
/// they come from OverwritableObjectWithListObjects.
/// </summary>
public class ProductMasterLabelDefinitionRow : OverwritableObjectWithListObjects, IHasCustomRowColor, IHasExtraLanguages, IHasServings
{
    #region Constructors

    public ProductMasterLabelDefinitionRow()
    {
    }

    #endregion

    #region Properties and indexers

    /// <summary>
    /// The key is built from six parts: Code, SiteId, CustomerId, LabelDefinitionId, Language1Id
    /// and ProductMasterId, and only their setters raise a DomainKey notification. Folder,
    /// declaration set, alternative set, extra languages and servings can change without changing
    /// the key.
    /// </summary>
    public string DomainKey => CreateDomainKey(Code, SiteId, CustomerId, LabelDefinitionId, Language1Id, ProductMasterId);

    private bool use;
    public bool Use
    {
        get => use;
        set
        {
            // Skipping equal values means re-assigning the current value raises no notification.
            if (use != value)
            {
                use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }
    }

    private int productMasterId;
    public int ProductMasterId
    {
        get => productMasterId;
        set
        {
            if (productMasterId != value)
            {
                productMasterId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ProductMaster));
                // IsReadOnly reads the permission of the resolved ProductMaster, so it must be
                // re-evaluated whenever the id changes.
                NotifyOfPropertyChange(nameof(IsReadOnly));
                NotifyOfPropertyChange(nameof(ProductMasterId));
            }
        }
    }

    [JsonIgnore]
    public ListProductMaster ProductMaster => GetListObject<ListProductMaster>(ProductMasterId);

    private string productMasterCode;
    public string ProductMasterCode
    {
        get => productMasterCode;
        set
        {
            // The comparison is case-sensitive, so a change of case alone still updates the field
            // and notifies OverrideCode, even though OverrideCode itself ignores case.
            if (!string.Equals(productMasterCode, value, StringComparison.InvariantCulture))
            {
                productMasterCode = value;
                // ProductMasterCode feeds only OverrideCode; it is not part of DomainKey or
                // IsActualRow.
                NotifyOfPropertyChange(nameof(OverrideCode));
                NotifyOfPropertyChange(nameof(ProductMasterCode));
            }
        }
    }

    private string code;
    public string Code
    {
        get => code;
        set
        {
            if (!string.Equals(code, value, StringComparison.InvariantCulture))
            {
                code = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(OverrideCode));
                NotifyOfPropertyChange(nameof(IsActualRow));
                NotifyOfPropertyChange(nameof(Code));
            }
        }
    }

    [JsonIgnore]
    public bool OverrideCode => !string.Equals(ProductMasterCode, Code, StringComparison.InvariantCultureIgnoreCase);

    private MultiLanguageText productMasterDescription;
    public MultiLanguageText ProductMasterDescription
    {
        get => productMasterDescription;
        set
        {
            if (productMasterDescription != value)
            {
                productMasterDescription = value;
                NotifyOfPropertyChange(nameof(OverrideDescription));
                NotifyOfPropertyChange(nameof(ProductMasterDescription));
            }
        }
    }

    private MultiLanguageText description;
    public MultiLanguageText Description
    {
        get => description;
        set
        {
            if (description != value)
            {
                description = value;
                NotifyOfPropertyChange(nameof(OverrideDescription));
                NotifyOfPropertyChange(nameof(Description));
            }
        }
    }

    [JsonIgnore]
    public bool OverrideDescription => !ProductMasterDescription?.Equals(Description) ?? false;

    private MultiLanguageText productMasterExtendedDescription;
    public MultiLanguageText ProductMasterExtendedDescription
    {
        get => productMasterExtendedDescription;
        set
        {
            if (productMasterExtendedDescription != value)
            {
                productMasterExtendedDescription = value;
                NotifyOfPropertyChange(nameof(OverrideExtendedDescription));
                NotifyOfPropertyChange(nameof(ProductMasterExtendedDescription));
            }
        }
    }

    private MultiLanguageText extendedDescription;
    public MultiLanguageText ExtendedDescription
    {
        get => extendedDescription;
        set
        {
            if (extendedDescription != value)
            {
                extendedDescription = value;
                NotifyOfPropertyChange(nameof(OverrideExtendedDescription));
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }
    }

    [JsonIgnore]
    public bool OverrideExtendedDescription => !ProductMasterExtendedDescription?.Equals(ExtendedDescription) ?? false;

    private int? productMasterSiteId;
    public int? ProductMasterSiteId
    {
        get => productMasterSiteId;
        set
        {
            if (productMasterSiteId != value)
            {
                productMasterSiteId = value;
                NotifyOfPropertyChange(nameof(OverrideSite));
                NotifyOfPropertyChange(nameof(ProductMasterSiteId));
            }
        }
    }

    private int? siteId;
    public int? SiteId
    {
        get => siteId;
        set
        {
            if (siteId != value)
            {
                siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(OverrideSite));
                NotifyOfPropertyChange(nameof(IsActualRow));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }
    }

    [JsonIgnore]
    public ListSite Site => GetListObject<ListSite>(SiteId);

    [JsonIgnore]
    public bool OverrideSite => SiteId != ProductMasterSiteId;

    private int? productMasterCustomerId;
    public int? ProductMasterCustomerId
    {
        get => productMasterCustomerId;
        set
        {
            if (productMasterCustomerId != value)
            {
                productMasterCustomerId = value;
                NotifyOfPropertyChange(nameof(OverrideCustomer));
                NotifyOfPropertyChange(nameof(ProductMasterCustomerId));
            }
        }
    }

    private int? customerId;
    public int? CustomerId
    {
        get => customerId;
        set
        {
            if (customerId != value)
            {
                customerId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(OverrideCustomer));
                NotifyOfPropertyChange(nameof(IsActualRow));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }
    }

    [JsonIgnore]
    public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

    [JsonIgnore]
    public bool OverrideCustomer => CustomerId != ProductMasterCustomerId;

    private int? folderId;
    public int? FolderId
    {
        get => folderId;
        set
        {
            if (folderId != value)
            {
                folderId = value;
                NotifyOfPropertyChange(nameof(Folder));
                // The folder counts toward IsActualRow but is not part of DomainKey and has no
                // Override flag.
                NotifyOfPropertyChange(nameof(IsActualRow));
                NotifyOfPropertyChange(nameof(FolderId));
            }
        }
    }

    [JsonIgnore]
    public ListFolder Folder => GetListObject<ListFolder>(FolderId);

    private int? labelDefinitionId;
    public int? LabelDefinitionId
    {
        get => labelDefinitionId;
        set
        {
            if (labelDefinitionId != value)
            {
                labelDefinitionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(LabelDefinition));
                NotifyOfPropertyChange(nameof(IsActualRow));
                NotifyOfPropertyChange(nameof(LabelDefinitionId));
            }
        }
    }

    [JsonIgnore]
    public ListLabelDefinition LabelDefinition => GetListObject<ListLabelDefinition>(LabelDefinitionId);

    private int? labelDefinitionDeclarationSetId;
    public int? LabelDefinitionDeclarationSetId
    {
        get => labelDefinitionDeclarationSetId;
        set
        {
            if (labelDefinitionDeclarationSetId != value)
            {
                labelDefinitionDeclarationSetId = value;
                // The label definition's declaration set is only the comparison base for
                // OverrideDeclarationSet; it does not feed IsActualRow.
                NotifyOfPropertyChange(nameof(OverrideDeclarationSet));
                NotifyOfPropertyChange(nameof(LabelDefinitionDeclarationSetId));
            }
        }
    }

    private int? declarationSetId;
    public int? DeclarationSetId
    {
        get => declarationSetId;
        set
        {
            if (declarationSetId != value)
            {
                declarationSetId = value;
                NotifyOfPropertyChange(nameof(DeclarationSet));
                NotifyOfPropertyChange(nameof(OverrideDeclarationSet));
                NotifyOfPropertyChange(nameof(IsActualRow));
                NotifyOfPropertyChange(nameof(DeclarationSetId));
            }
        }
    }

    [JsonIgnore]
    public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId);

    private int? labelDefinitionAlternativeSetId;
    public int? LabelDefinitionAlternativeSetId
    {
        get => labelDefinitionAlternativeSetId;
        set
        {
            if (labelDefinitionAlternativeSetId != value)
            {
                labelDefinitionAlternativeSetId = value;
                NotifyOfPropertyChange(nameof(OverrideAlternativeSet));
                NotifyOfPropertyChange(nameof(LabelDefinitionAlternativeSetId));
            }
        }
    }

    private int? alternativeSetId;
    public int? AlternativeSetId
    {
        get => alternativeSetId;
        set
        {
            if (alternativeSetId != value)
            {
                alternativeSetId = value;
                NotifyOfPropertyChange(nameof(AlternativeSet));
                NotifyOfPropertyChange(nameof(OverrideAlternativeSet));
                NotifyOfPropertyChange(nameof(IsActualRow));
                NotifyOfPropertyChange(nameof(AlternativeSetId));
            }
        }
    }

    [JsonIgnore]
    public ListAlternativeSet AlternativeSet => GetListObject<ListAlternativeSet>(AlternativeSetId);

    [JsonIgnore]
    public List<ListAlternativeSet> AlternativeSets
    {
        get => alternativeSets;
        set
        {
            if (!Equals(alternativeSets, value))
            {
                alternativeSets = value;
                NotifyOfPropertyChange(nameof(AlternativeSets));
            }
        }
    }

    private int? language1Id;
    public int? Language1Id
    {
        get => language1Id;
        set
        {
            if (language1Id != value)
            {
                language1Id = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Language1));
                NotifyOfPropertyChange(nameof(IsActualRow));
                NotifyOfPropertyChange(nameof(Language1Id));
            }
        }
    }

    [JsonIgnore]
    public ListDataLanguage Language1 => GetListObject<ListDataLanguage>(Language1Id);

    /// <summary>
    /// The collection is created at construction for the DataLanguage domain type, so
    /// ExtraLanguages can read ListObjects from a new row without first assigning ExtraLanguageIds.
    /// </summary>
    private EntityIdBlobCollection extraLanguageIds = new(BestmixDomainType.DataLanguage);
    [JsonProperty(PropertyName = "ExtraLanguageIds")]
    public EntityIdBlobCollection ExtraLanguageIds
    {
        get => extraLanguageIds;
        set
        {
            if (!Equals(extraLanguageIds, value))
            {
                extraLanguageIds = value;
                NotifyOfPropertyChange(nameof(ExtraLanguages));
                NotifyOfPropertyChange(nameof(ExtraLanguagesDisplayValue));
                NotifyOfPropertyChange(nameof(IsActualRow));
                NotifyOfPropertyChange(nameof(ExtraLanguageIds));
            }
        }
    }

    [JsonIgnore]
    public List<ListDataLanguage> ExtraLanguages => [.. ExtraLanguageIds.ListObjects.Cast<ListDataLanguage>()];

    [JsonIgnore]
    public string ExtraLanguagesDisplayValue => string.Join(", ", ExtraLanguages.Select(x => x.DescriptionOrNoDescription));

    /// <summary>
    /// Servings use the blocking collection variant and the Serving domain type; like the extra
    /// languages, the collection exists from construction.
    /// </summary>
    private BlockingEntityIdBlobCollection servingIds = new(BestmixDomainType.Serving);
    [JsonProperty(PropertyName = "ServingIds")]
    public BlockingEntityIdBlobCollection ServingIds
    {
        get => servingIds;
        set
        {
            if (!Equals(servingIds, value))
            {
                servingIds = value;
                NotifyOfPropertyChange(nameof(Servings));
                NotifyOfPropertyChange(nameof(ServingsDisplayValue));
                NotifyOfPropertyChange(nameof(IsActualRow));
                NotifyOfPropertyChange(nameof(ServingIds));
            }
        }
    }

    private int? servingPropertyLabelId;
    [JsonProperty(PropertyName = "ServingPropertyLabelId")]
    public int? ServingPropertyLabelId
    {
        get => servingPropertyLabelId;
        set
        {
            if (servingPropertyLabelId != value)
            {
                servingPropertyLabelId = value;
                // The serving property label notifies only itself; it is not part of DomainKey,
                // IsActualRow or any Override flag.
                NotifyOfPropertyChange(nameof(ServingPropertyLabelId));
            }
        }
    }

    [JsonIgnore]
    public List<ListServing> Servings => ServingIds.ListObjects?.Cast<ListServing>().ToList() ?? new List<ListServing>();

    [JsonIgnore]
    public string ServingsDisplayValue => string.Join(", ", Servings.Select(x => x.Code));

    [JsonIgnore]
    public bool OverrideDeclarationSet => DeclarationSetId != LabelDefinitionDeclarationSetId;

    [JsonIgnore]
    public bool OverrideAlternativeSet => AlternativeSetId != LabelDefinitionAlternativeSetId;

    [JsonIgnore]
    public bool IsActualRow => Code.IsNotNullOrEmpty() || SiteId.HasValue || CustomerId.HasValue || LabelDefinitionId.HasValue || DeclarationSetId.HasValue || AlternativeSetId.HasValue || Language1Id.HasValue || ExtraLanguageIds.EntityIds.IsNotNullOrEmpty() || ServingIds.EntityIds.IsNotNullOrEmpty() || FolderId.HasValue;

    [JsonIgnore]
    public bool IsReadOnly => !ProductMaster.HasUpdatePermission;

    private NorrorelColor rowColor;
    /// <summary>
    /// Row colors are display state only and are not serialized.
    /// </summary>
    [JsonIgnore]
    public NorrorelColor RowColor
    {
        get => rowColor;
        set
        {
            if (!Equals(rowColor, value))
            {
                rowColor = value;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }
    }

    private NorrorelColor alternateRowColor;
    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
        get => alternateRowColor;
        set
        {
            if (!Equals(alternateRowColor, value))
            {
                alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }
    }

    #endregion

    #region Fields

    /// <summary>
    /// AlternativeSets starts as an empty list and is excluded from JSON, so it must be filled
    /// after deserialization.
    /// </summary>
    private List<ListAlternativeSet> alternativeSets = [];

    #endregion
}
