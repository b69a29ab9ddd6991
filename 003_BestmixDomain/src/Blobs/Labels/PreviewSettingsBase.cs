/*
 * Shared preview settings. A product master id and a product id are stored and serialized,
 * alongside a non-serialized list of candidate product versions. Product looks for a match in that
 * list first and falls back to resolving the id. Setters notify the derived ProductMaster and
 * Product, so bound views refresh when an id or the list changes.
 */
#nullable enable
using Norrorel.Framework.Attributes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs.Labels;

public class PreviewSettingsBase : LabelPrintSettings, IPreviewSettings
{
    private int _productMasterId;
    private int _productId;
    /// <summary>
    /// Starts empty, so Product can search it before any versions are supplied.
    /// </summary>
    private List<ListProduct> _versions = new();

    [DatabaseField]
    [JsonProperty("ProductMasterId")]
    public int ProductMasterId
    {
        get => _productMasterId;
        set
        {
            if (_productMasterId == value)
            {
                return;
            }

            _productMasterId = value;
            NotifyOfPropertyChange(nameof(ProductMaster));
            NotifyOfPropertyChange(nameof(ProductMasterId));
        }
    }

    [JsonIgnore]
    [FieldToken("Field_Product")]
    public ListProductMaster ProductMaster => GetListObject<ListProductMaster>(ProductMasterId);

    [DatabaseField]
    [JsonProperty("ProductId")]
    public int ProductId
    {
        get => _productId;
        set
        {
            if (_productId == value)
            {
                return;
            }

            _productId = value;
            NotifyOfPropertyChange(nameof(Product));
            NotifyOfPropertyChange(nameof(ProductId));
        }
    }

    [JsonIgnore]
    public List<ListProduct> PossibleVersions
    {
        get => _versions;
        set
        {
            // Reference comparison: assigning the same list instance after editing it raises no
            // notices, while a new list with equal contents does.
            if (_versions == value)
            {
                return;
            }

            _versions = value;
            // Product depends on this list, so it must be notified when the list is replaced.
            NotifyOfPropertyChange(nameof(Product));
            NotifyOfPropertyChange(nameof(PossibleVersions));
        }
    }

    [JsonIgnore]
    [FieldToken("Field_Version")]
    public ListProduct? Product => PossibleVersions.SingleOrDefault(x => x.Id == ProductId) ?? GetListObject<ListProduct>(ProductId);
}
