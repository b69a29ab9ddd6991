/*
 * Holds one result row for a product refresh batch run, built either from a product with its
 * refresh status and new version, or from a product master that has no active product. Only the
 * string StatusName is stored for the outcome. Status, Result, Image and both row colors are
 * derived from it and marked JsonIgnore, so a serialized row keeps its outcome through StatusName
 * alone. A row whose status is Refresh shows the Ok image and no custom colors. Any other status
 * shows Cancel with red rows.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using PropertyChanged;

namespace Bestmix.Domain.Dtos.BatchProcessing;

[AddINotifyPropertyChangedInterface]
public class BatchProcessingRefreshProductRow : IMetaModelObject, IHasCustomRowColor
{
    /// <summary>
    /// The empty constructor lets JSON deserialization create the row and then fill each property
    /// through its setter.
    /// </summary>
    [JsonConstructor]
    public BatchProcessingRefreshProductRow()
    {
    }

    public BatchProcessingRefreshProductRow(ListProduct product, BestmixRefreshProductsStatus status, int newVersion)
    {
        SetProduct(product);
        Version               = newVersion;
        StatusName            = status.Name;
    }

    private void SetProduct(ListProduct product)
    {
        Code                  = product.Code;
        Description           = product.DescriptionText;
        ExtendedDescription   = product.ExtendedDescriptionText;
        // The null-conditional reads leave Site, Customer and ProductStatus null when the product
        // has no such link, instead of throwing.
        Site                  = product.Site?.DescriptionOrNoDescription;
        Customer              = product.Customer?.DescriptionOrNoDescription;
        ProductStatus         = product.Status?.DescriptionOrNoDescription;
        IsBlocked             = product.BlockedRecipe;
    }

    public BatchProcessingRefreshProductRow(ListProductMaster productMaster)
    {
        SetProductMaster(productMaster);
        // Master-only rows carry no version. Their status is fixed to NoActiveProduct, so they
        // always get the Cancel image and red colors.
        Version               = null;
        StatusName            = BestmixRefreshProductsStatus.NoActiveProduct.Name;
    }

    private void SetProductMaster(ListProductMaster productMaster)
    {
        Code                  = productMaster.Code;
        Description           = productMaster.DescriptionText;
        ExtendedDescription   = productMaster.ExtendedDescriptionText;
        Site                  = productMaster.Site?.DescriptionOrNoDescription;
        Customer              = productMaster.Customer?.DescriptionOrNoDescription;
        ProductStatus         = productMaster.Status?.DescriptionOrNoDescription;
        // A master row is always unblocked, because IsBlocked is copied from BlockedRecipe only on
        // the product path.
        IsBlocked             = false;
    }

        public string StatusName { get; set; }

    [JsonIgnore]
    public BestmixRefreshProductsStatus Status => BestmixRefreshProductsStatus.GetByName(StatusName);

    [JsonIgnore]
    public string Result => Status.TranslateToken.TokenTranslatedValue;

        public string Code { get; set; }

        public string Description { get; set; }

        public string ExtendedDescription { get; set; }

        public string Site { get; set; }

        public string Customer { get; set; }

        public string ProductStatus { get; set; }

        public bool IsBlocked { get; set; }

    [JsonIgnore]
    public NorrorelImage Image => StatusName == BestmixRefreshProductsStatus.Refresh.Name ? NorrorelImage.Ok : NorrorelImage.Cancel;

    public int? Version { get; set; }

    [JsonIgnore]
    public NorrorelColor RowColor
    {
        // Refresh rows return null, meaning no custom color. Every other status gives dark red
        // here and light red for alternate rows.
        get => StatusName == BestmixRefreshProductsStatus.Refresh.Name ? null : BestmixColor.GridCellColorDarkRed;
        // The setter ignores assignments, because the color is always computed from StatusName.
        set { }
    }

    [JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
        get => StatusName == BestmixRefreshProductsStatus.Refresh.Name ? null : BestmixColor.GridCellColorLightRed;
        set { }
    }
}
