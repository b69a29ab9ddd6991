/*
 * Shows the packaging set recorded on a product as a single read-only entry, and builds the
 * packaging grid from the Historical* weights and prices held on each packaging value.
 * LoadPackagingSets turns Entity.PackagingSetInfo into a list of zero or one set, puts a default
 * collection view with the base filter over it, and then selects the first set. BuildPackagingRows
 * turns the non-deleted packaging values into flat material rows or into group rows with their
 * child rows, then calls BuildExtraInformation. Prices are converted from the snapshot's currency
 * to Wds.CurrencyId, saving does nothing and no material price list is supplied.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using System.Linq;
using System.Windows.Data;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Packaging tab for a product: shows the single packagingset belonging to
/// the product, read-only.
/// </summary>
public class ProductPackagingSetsViewModel : PackagingSetsViewModelBase<Product>
{
    public ProductPackagingSetsViewModel(FormulaEditController controller)
        : base(controller)
    {
        // Opens on the sub-tab at index 1 instead of the first one.
        SelectedSubTabIndex = 1;
    }

    public override NorrorelTranslateToken DisplayToken => Bestmix.Domain.TranslateTokens.BestmixToken.Navigation_Packaging;

    public override bool IsEditable => false;

    /// <summary>
    /// Null when the product has no stored packaging set information.
    /// </summary>
    protected override ProductPackagingSetInfo? HistoricalInfo => Entity.PackagingSetInfo;

    protected override async Task LoadPackagingSets()
    {
        // A new list replaces the old one, so entries from an earlier load do not remain.
        PackagingSets = [];

        var snapshot = Entity.PackagingSetInfo;
        // Without a snapshot the list stays empty and the view has no set to select.
        if (snapshot is not null)
        {
            PackagingSets.Add(new PackagingSet()
            {
                Id = snapshot.PackagingSetId,
                Weight = snapshot.Weight,
                Description = snapshot.Description,
                WeightUnitId = snapshot.WeightUnitId,
                VisualWeight = UnitConverter.ConvertValueFromBaseToUnit(snapshot.Weight, snapshot.WeightUnitId, false),
                Packaging = Entity.Packaging,
                PackagingSetPropertyValues = Entity.PackagingSetPropertyValues
            });
        }

        // The view is rebuilt because PackagingSets now refers to a new collection, and the filter
        // must be set again on that new view.
        PackagingSetsView = CollectionViewSource.GetDefaultView(PackagingSets);
        PackagingSetsView.Filter = FilterPackagingSet;

        // Selection runs last, after the view exists.
        await SelectFirstPackagingSet();
    }

    protected override async Task BuildPackagingRows()
    {
        var rows = new System.Collections.Generic.List<PackagingRow>();

        // A null PackagingValues gives no rows, and deleted values are left out.
        var packagingValues = PackagingValues?.Where(x => !x.IsDeleted).ToList() ?? [];
        foreach (var packagingValue in packagingValues)
        {
            // Values that are neither a packaging material nor a packaging group produce no row.
            if (packagingValue.IsPackagingMaterial)
            {
                rows.Add(new PackagingRow()
                {
                    PackagingValue = packagingValue,
                    Id = packagingValue.MaterialId,
                    MaterialTypeName = packagingValue.MaterialTypeName,
                    HierarchicalKey = packagingValue.MaterialTypedId.ToString(),
                    Image = ((IHasImage)packagingValue.Material).Image,
                    MaterialWeight = WeightConverter.ConvertValueFromBaseToUnitSystem(packagingValue.HistoricalWeight),
                    MaterialPrice = ConvertHistoricalPrice(packagingValue.HistoricalPrice),
                    Quantity = packagingValue.Quantity
                });
            }
            else if (packagingValue.IsPackagingGroup)
            {
                var groupValues = packagingValue.HistoricalPackagingValues ?? [];
                // Group weight in base units is the sum of child weight times child quantity. For
                // example, children of 0.5 × 2 and 1.0 × 1 give 2.0, which is converted
                // afterwards. The group's own Quantity is not included.
                var packagingGroupWeight = groupValues.Sum(x => x.HistoricalWeight * x.Quantity);
                var packagingGroupRow = new PackagingRow()
                {
                    PackagingValue = packagingValue,
                    Id = packagingValue.MaterialId,
                    MaterialTypeName = packagingValue.MaterialTypeName,
                    HierarchicalKey = packagingValue.MaterialTypedId.ToString(),
                    Image = ((IHasImage)packagingValue.Material).Image,
                    MaterialWeight = WeightConverter.ConvertValueFromBaseToUnitSystem(packagingGroupWeight),
                    Quantity = packagingValue.Quantity
                };

                var childRows = new System.Collections.Generic.List<PackagingRow>();
                foreach (var pgmValue in groupValues)
                {
                    childRows.Add(new PackagingRow()
                    {
                        Id = pgmValue.MaterialId,
                        MaterialTypeName = pgmValue.MaterialTypeName,
                        HierarchicalKey = $"{packagingGroupRow.HierarchicalKey}|{pgmValue.MaterialTypedId}",
                        ParentHierarchicalKey = packagingGroupRow.HierarchicalKey,
                        MaterialWeight = WeightConverter.ConvertValueFromBaseToUnitSystem(pgmValue.HistoricalWeight),
                        MaterialPrice = ConvertHistoricalPrice(pgmValue.HistoricalPrice),
                        PackagingMaterialQuantity = pgmValue.Quantity
                    });
                }

                // Group price is null only when no child has a price. Otherwise a missing price
                // counts as 0: prices 3 and null with quantities 2 and 5 give 3 × 2 + 0 × 5 = 6.
                packagingGroupRow.MaterialPrice = !childRows.Any(x => x.MaterialPrice is not null)
                    ? null
                    : childRows.Sum(x => (x.MaterialPrice ?? 0) * x.PackagingMaterialQuantity);

                rows.Add(packagingGroupRow);

                // The group row is always added, but its children are only added when the group
                // grants read permission.
                if (packagingGroupRow.PackagingGroup.HasReadPermission)
                {
                    rows.AddRange(childRows);
                }
            }
        }

        // The collection is replaced in one step after all rows are built.
        PackagingRows = new NorrorelObservableCollection<PackagingRow>(rows);

        // Extra information is built only after PackagingRows has been assigned.
        await BuildExtraInformation();
    }

    /// <summary>
    /// Converts from the snapshot's currency to Wds.CurrencyId. Without a snapshot, null is passed
    /// as the source currency.
    /// </summary>
    private double? ConvertHistoricalPrice(double? price) =>
        PriceConverter.ConvertFromUnitToUnit(price, Entity.PackagingSetInfo?.CurrencyId, Wds.CurrencyId);

    /// <summary>
    /// Read-only: there is nothing to save.
    /// </summary>
    protected override Task SavePackagingSets()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// No price list is applied to products.
    /// </summary>
    protected override Task<MaterialPriceList?> GetMaterialPriceList()
    {
        return Task.FromResult<MaterialPriceList?>(null);
    }
}
