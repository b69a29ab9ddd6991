/*
 * Holds one setting per recipe template that points at an optional product master template,
 * product master folder, main configuration and sub configuration, all serialized to JSON under
 * short keys. Each id setter ignores an unchanged value. On a real change it notifies the id
 * itself and the list object resolved from that id. The four optional ids also notify HasValue, so
 * bound views refresh every property derived from them together. The resolved objects are fetched
 * through GetListObject with the current id on each read, store no reference here and are left out
 * of JSON.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

public class ProductMasterDetailsSettingValue : BlobValue
{
    private int _recipeTemplateId;
    private int? _productMasterTemplateId;
    private int? _productMasterFolderId;
    private int? _configurationMainId;
    private int? _configurationSubId;

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(RecipeTemplateId);

    /// <summary>
    /// This is the only key field, since DomainKey reads only RecipeTemplateId, so this setter must
    /// also notify DomainKey while the other id setters change nothing about the key. The short
    /// JSON name is the stored format, so renaming it would leave earlier serialized data unread
    /// into this property.
    /// </summary>
    [DomainKeyField(1)]
    [DatabaseField]
    [ProtectedField]
    [JsonProperty("RTID")]
    public int RecipeTemplateId
    {
        get => _recipeTemplateId;
        set
        {
            if (_recipeTemplateId == value)
                return;

            _recipeTemplateId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(RecipeTemplate));
            NotifyOfPropertyChange(nameof(RecipeTemplateId));
        }
    }

    [JsonIgnore]
    public ListRecipeTemplate RecipeTemplate => GetListObject<ListRecipeTemplate>(RecipeTemplateId);

    [DatabaseField]
    [ProtectedField]
    [JsonProperty("PMTID")]
    public int? ProductMasterTemplateId
    {
        get => _productMasterTemplateId;
        set
        {
            // Nullable Equals treats two nulls as equal, so assigning null to an id that is
            // already null raises no notification; the same holds in the other optional id
            // setters.
            if (_productMasterTemplateId.Equals(value))
                return;

            _productMasterTemplateId = value;
            NotifyOfPropertyChange(nameof(ProductMasterTemplate));
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(ProductMasterTemplateId));
        }
    }

    [JsonIgnore]
    public ListProductMasterTemplate ProductMasterTemplate => GetListObject<ListProductMasterTemplate>(ProductMasterTemplateId);

    [DatabaseField]
    [ProtectedField]
    [JsonProperty("PMFID")]
    public int? ProductMasterFolderId
    {
        get => _productMasterFolderId;
        set
        {
            if (_productMasterFolderId.Equals(value))
                return;

            _productMasterFolderId = value;
            NotifyOfPropertyChange(nameof(ProductMasterFolder));
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(ProductMasterFolderId));
        }
    }

    [JsonIgnore]
    public ListFolder ProductMasterFolder => GetListObject<ListFolder>(ProductMasterFolderId);

    [DatabaseField]
    [ProtectedField]
    [JsonProperty("CMID")]
    public int? ConfigurationMainId
    {
        get => _configurationMainId;
        set
        {
            if (_configurationMainId.Equals(value))
                return;

            _configurationMainId = value;
            NotifyOfPropertyChange(nameof(ConfigurationMain));
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(ConfigurationMainId));
        }
    }

    [JsonIgnore]
    public ListConfiguration? ConfigurationMain => GetListObject<ListConfiguration>(ConfigurationMainId);

    [DatabaseField]
    [ProtectedField]
    [JsonProperty("CSID")]
    public int? ConfigurationSubId
    {
        get => _configurationSubId;
        set
        {
            if (_configurationSubId.Equals(value))
                return;

            _configurationSubId = value;
            NotifyOfPropertyChange(nameof(ConfigurationSub));
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(ConfigurationSubId));
        }
    }

    [JsonIgnore]
    public ListConfiguration? ConfigurationSub => GetListObject<ListConfiguration>(ConfigurationSubId);

    [JsonIgnore]
    public bool HasValue => ProductMasterTemplateId != null || ProductMasterFolderId != null || ConfigurationMainId != null || ConfigurationSubId != null;
}
