using System;

using Norrorel.Framework.Extensions;

using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Formulas;

public class ProductRowModel : RecipeBaseRowModel, IRepresentProduct
{
    #region IRepresentProduct implementatie

    public int? RecipeId { get; set; }
    public string UsePriceOptionName { get; set; }
    public string UseAnalysisOptionName { get; set; }
    public int? DimensionId { get; set; }
    public int ProductMasterId { get; set; }
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidTill { get; set; }
    public string CommunicationStatusName { get; set; }

    public double? TotalPrice { get; set; }
    public double? TotalPriceOnProduct { get; set; }
    public bool CreatedBySubstitution { get; set; }
    public string SwingConstraintsJson { get; set; }
    public bool ExcludeFromSwing { get; set; }
    public string GhsUfiCode { get; set; }
    public string ApprovalStatusName { get; set; }
    public bool OverlayPriceDetermined { get; set; }

    public bool LiquidRecipe { get; set; }
    public double? Density { get; set; }
    public string PackagingSetInfoJson { get; set; }
    public string PackagingJson { get; set; }
    public string PackagingSetPropertyJson { get; set; }

    #endregion IRepresentProduct implementatie

    /// <summary>
    /// Each JSON column is tested only for null: a null string yields a new empty object, and any
    /// other string goes to FromJson as it is. This covers SwingConstraints, PackagingSetInfo,
    /// Packaging and PackagingSetPropertyValues. StatusId is not declared in this class, so its
    /// value comes from the inherited members.
    /// </summary>
    public Product ToDomainObject()
    {
        var domainObject = new Product
        {
            RecipeId = RecipeId,
            UsePriceOptionName = UsePriceOptionName,
            UseAnalysisOptionName = UseAnalysisOptionName,
            DimensionId = DimensionId,
            ProductMasterId = ProductMasterId,
            ValidFrom = ValidFrom,
            ValidTill = ValidTill,
            CommunicationStatusName = CommunicationStatusName,
            TotalPrice = TotalPrice,
            TotalPriceOnProduct = TotalPriceOnProduct,
            CreatedBySubstitution = CreatedBySubstitution,
            SwingConstraints = SwingConstraintsJson != null ? SwingConstraintsJson.FromJson<SwingConstraints>() : new SwingConstraints(),
            ExcludeFromSwing = ExcludeFromSwing,
            GhsUfiCode = GhsUfiCode,
            ApprovalStatusName = ApprovalStatusName,
            OverlayPriceDetermined = OverlayPriceDetermined,
            StatusId = StatusId,
            LiquidRecipe = LiquidRecipe,
            Density = Density,
            PackagingSetInfo = PackagingSetInfoJson != null ? PackagingSetInfoJson.FromJson<ProductPackagingSetInfo>() : new ProductPackagingSetInfo(),
            Packaging = PackagingJson != null ? PackagingJson.FromJson<PackagingValueCollection>() : new PackagingValueCollection(),
            PackagingSetPropertyValues = PackagingSetPropertyJson != null ? PackagingSetPropertyJson.FromJson<PackagingSetPropertyValueCollection>() : new PackagingSetPropertyValueCollection()
        };
        // Runs after the initializer, so it is given the fully populated Product; the same
        // instance is then returned.
        HydrateDomainObject(domainObject);
        return domainObject;
    }
}
