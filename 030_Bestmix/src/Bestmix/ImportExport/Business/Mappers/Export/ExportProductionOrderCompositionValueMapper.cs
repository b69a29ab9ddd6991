/*
 * Builds one export row for a lot used in a production order composition, from the lot, the
 * configuration and the quantities passed in. Each code field is resolved through ExportHelper
 * calls in a fixed order, and the first call that returns false makes Map return null, so later
 * fields are never resolved. Plain lot fields are copied and quantities are rounded to the
 * configured number of decimals. The material part is filled differently for products and
 * ingredients, and any other material type name throws.
 */
using Norrorel.Framework.Blobs.Common;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using System;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public static class ExportProductionOrderCompositionValueMapper
{
    public static async Task<ImportExportProductionOrderCompositionValue?> Map(
        Lot lot,
        Configuration configuration,
        ExportHelper exportHelper,
        Func<CodeInfo, bool> isValidAndLog,
        int? sequence,
        int languageId,
        double? allocatedQuantity,
        double? ingoingQuantity,
        double? materialPrice,
        UnitConverterComposition unitConverterComposition)
    {
        // Due to async methods the initialisation of the composition value is done this way
        ImportExportProductionOrderCompositionValue exportCompositionValue = new ImportExportProductionOrderCompositionValue();

        // SetCode receives a setter lambda so the awaited helper can write the resolved code into
        // the object being built; a false result abandons the whole row.
        if (!await exportHelper.SetCode<ListLot>(
                code => exportCompositionValue.LotCode = code,
                lot.Id,
                isValidAndLog,
                configuration.Settings))
            return null;

        if (!await exportHelper.SetCode<ListStatus>(
                code => exportCompositionValue.StatusCode = code,
                lot.StatusId,
                isValidAndLog,
                configuration.Settings))
            return null;

        if (!await exportHelper.SetCode<ListLotPackaging>(
                code => exportCompositionValue.PackagingCode = code,
                lot.LotPackagingId,
                isValidAndLog,
                configuration.Settings))
            return null;

        if (!await exportHelper.SetCode<ListSite>(
                code => exportCompositionValue.SiteCode = code,
                lot.SiteId,
                isValidAndLog,
                configuration.Settings))
            return null;

        if (!await exportHelper.SetCode<ListStorageBin>(
                code => exportCompositionValue.StorageBin = code,
                lot.StorageBinId,
                isValidAndLog,
                configuration.Settings))
            return null;

        exportCompositionValue.StorageLocation = lot.StorageLocation;

        // A null Description or one with no entry for languageId both give a null LotDescription
        // rather than an error.
        exportCompositionValue.LotDescription = lot.Description?
            .FirstOrDefault(x => x.LanguageId == languageId)?.Text;

        exportCompositionValue.InternalReference = lot.InternalReference;
        exportCompositionValue.ExternalReference = lot.ExternalReference;
        exportCompositionValue.IntakeDate = lot.IntakeDate;
        exportCompositionValue.ShelflifeDate = lot.ShelflifeDate;

        exportCompositionValue.MaterialTypeName = lot.LinkedMaterialTypeName;

        // The lot's own VisualPrice wins, and the passed materialPrice is used only when it is
        // null.
        exportCompositionValue.MaterialPrice = lot.VisualPrice ?? materialPrice;
        exportCompositionValue.AllocatedQuantity = ExportProductionOrderMapper.RoundValue(allocatedQuantity, configuration.Settings.NumberOfDecimals);
        exportCompositionValue.Sequence = sequence;

        // Percentage is the allocated share of the ingoing quantity, e.g. 25 of 200 gives 12.5
        // before rounding. If either quantity is null the lifted division yields null, and a zero
        // ingoing quantity gives infinity or NaN, which is then passed to RoundValue.
        exportCompositionValue.Percentage = ExportProductionOrderMapper.RoundValue(allocatedQuantity / ingoingQuantity * 100, configuration.Settings.NumberOfDecimals);

        // The branch is chosen by comparing the lot's linked material type name with the domain
        // type names.
        if (exportCompositionValue.MaterialTypeName == BestmixDomainType.Product.Name)
        {
            // The second callback discards its value, and the version callback ignores its
            // argument and reads the version from lot.Product instead.
            if (!await exportHelper.SetFormulaCodes<ListProductMaster>(
                    code => exportCompositionValue.MaterialCode = code,
                    _ => { },
                    siteCode => exportCompositionValue.MaterialSiteCode = siteCode,
                    _ => exportCompositionValue.MaterialVersion = lot.Product?.Version,
                    lot.ProductMasterId,
                    isValidAndLog,
                    configuration.Settings))
                return null;

            // The batch weight is converted from base units into the composition's unit system; a
            // lot with no product gives 0.
            exportCompositionValue.ProductBatchWeight = unitConverterComposition
                .ConvertValueFromBaseToUnitSystem(lot.Product?.BatchWeight ?? 0);
        }
        else if (exportCompositionValue.MaterialTypeName == BestmixDomainType.Ingredient.Name)
        {
            // Ingredients set only MaterialCode, so MaterialSiteCode, MaterialVersion and
            // ProductBatchWeight stay unset.
            if (!await exportHelper.SetCode<ListIngredient>(
                    code => exportCompositionValue.MaterialCode = code,
                    lot.LinkedMaterialId,
                    isValidAndLog,
                    configuration.Settings))
                return null;
        }
        else
            throw new NotImplementedException("Type " + exportCompositionValue.MaterialTypeName + " was not implemented");

        // Reached only when every code lookup succeeded and the type was a product or an
        // ingredient.
        return exportCompositionValue;
    }
}
