// The first commit's ExportRecipeMultiblendFormulaDataCompositionValueMapper (then under src/Jaldatia/…), kept here unchanged and
// left out of the build. It identifies a composition value through another generation's material model: stock materials
// found through the formula's site, customer, bin and customer-fixed-bin material constraints (FormulaData.Sites,
// CustomerMaterials, BinMaterials, CustomerFixedBinPercentages, Materials, Customers, CalculateWithSpecificSizes, Results),
// material constraints with live material/site/customer materials and their application results (LiveMaterial,
// LiveSiteBasedMaterial, LiveCustomerBasedMaterial, MaterialApplicationResult, IsFromSite, IsFromCustomer,
// CostPerUnitSourceTypeName, StockMaterialIsLinkedToSiteSizableMaterial, MaterialSizeFactorFormula), the material kinds
// JaldatiaMaterialType/JaldatiaFormulaDataContentType (site-based, sizable, virtual-stock, bin, customer-fixed-bin, material
// master), CostPerUnitHelper.HasSourceTypeWithLateBindableMaterialStockInfo, CompositionValue.MaterialType/SiteInfo,
// SwingMaterialConstraint.VisualConstraintMinimum/Maximum/Target, CodeInfo(code, message), ExportHelper.SetCodes and
// ConfigurationSettings.SendFormulaDataSwingConstraintsForSwingCalculate. None of these is declared by any part, and nothing
// in this tree fills such constraints: joined with written stand-ins, every composition line (ingredients, recipes and
// products, which this model has no branch for) would be dropped from the export. The building Map in
// ExportRecipeMultiblendFormulaDataCompositionValueMapper.cs identifies the materials as the other multiblend mappers of
// this part do (ExportFormulaProjectMaterialMapper: code, customer code, site code and version by material type).
using Norrorel.Framework.NorrorelEnums;
using Jaldatia.Business.Helpers.Multiblend;
using Jaldatia.Business.Helpers.UnitConverter;
using Jaldatia.Business.SharedFunctionExecutors;
using Jaldatia.Domain.NorrorelEnums;
using Jaldatia.Domain.Blobs;
using Jaldatia.Domain.Blobs.Swing.Constraints;
using Jaldatia.Domain.Dtos.Multiblend;
using Jaldatia.Domain.DomainObjects;
using Jaldatia.Domain.Helpers;
using Jaldatia.ImportExport.Business.Helpers;
using Jaldatia.ImportExport.Domain.Dtos;
using System;
using System.Threading.Tasks;

namespace Jaldatia.ImportExport.Business.Mappers.Export;

/// <summary>
/// Maps one composition value of a formula to its export record, or returns null when the material
/// cannot be identified by code.
/// </summary>
public static class ExportRecipeMultiblendFormulaDataCompositionValueMapper
{
    /// <summary>
    /// isValidAndLog gates every code lookup, so a missing code is logged and left unset rather
    /// than aborting the whole record.
    /// </summary>
    public static async Task<ImportExportFormulaDataCompositionValue> Map(FormulaData mainFormulaData, CompositionValue compositionValue, double? visualForecastValue, bool isProductMasterVersion, double factorVisualSwingConstraints, ExportHelper exportHelper, IJaldatiaSharedBusinessServices businessServices, UnitConverterComposition unitConverterComposition, CostPerUnitHelper costPerUnitHelper, FormulaDataVisualValuesHelper formulaDataVisualValuesHelper, Configuration configuration, Func<CodeInfo, bool> isValidAndLog)
    {
        //only import relevant values.. for material (code) and consumption
        var exportCompositionValue = new ImportExportFormulaDataCompositionValue();

        // Consumption is computed before any early return so it depends only on the formula and
        // forecast, not on which code branch runs.
        var consumption = CalculateConsumption(mainFormulaData, compositionValue, visualForecastValue, unitConverterComposition, formulaDataVisualValuesHelper);

        var materialConstraint = mainFormulaData.MaterialConstraints.GetMaterialConstraintByTypedId(compositionValue.MaterialTypedId);
        // Product master versions never carry swing constraints, so the lookup is skipped and the
        // swing fields stay null later.
        var swingConstraint = !isProductMasterVersion && mainFormulaData.SwingConstraints != null ? mainFormulaData.SwingConstraints.GetSwingMaterialConstraintByTypedId(compositionValue.MaterialTypedId) : null;

        // we need the code for the material.
        // in edi late binded mode the only info we have is the (site) code +customer code
        var isStockMaterial = materialConstraint != null && (
            costPerUnitHelper.HasSourceTypeWithLateBindableMaterialStockInfo(materialConstraint.CostPerUnitSourceTypeName)
            || !mainFormulaData.CalculateWithSpecificSizes
            || materialConstraint.StockMaterialIsLinkedToSiteSizableMaterial && materialConstraint.MaterialSizeFactorFormula != null);

        // A material with no constraint always lands here, because isStockMaterial requires
        // materialConstraint to be non-null.
        if (!isStockMaterial)
        {
            // Only special materials can be exported without stock info; any other non-stock
            // material yields null and is skipped.
            if (compositionValue.MaterialType == JaldatiaFormulaDataContentType.SpecialMaterial)
            {
                exportCompositionValue.MaterialType = (int)compositionValue.MaterialType;
                // We need to add all three material codes.
                // In the process we will find a site based material that matches all 3 values
                var jaldatiaMaterial = materialConstraint?.LiveMaterial;
                // Each of the three codes is optional; a null constraint leaves all three lookups
                // null and isValidAndLog decides what is written.
                var siteMaterial = materialConstraint?.LiveSiteBasedMaterial;
                var customerMaterial = materialConstraint?.LiveCustomerBasedMaterial;

                if (isValidAndLog(new CodeInfo(jaldatiaMaterial?.Code, "No Jaldatia material")))
                    await exportHelper.SetCodes(materialId => jaldatiaMaterial?.MaterialApplicationResult?.Code, materialId => exportCompositionValue.MaterialCode = materialId, initialMaterialId: jaldatiaMaterial?.Id);

                if (isValidAndLog(new CodeInfo(siteMaterial?.Code, "No Site material")))
                    await exportHelper.SetCodes(materialId => siteMaterial?.MaterialApplicationResult?.Code, materialId => exportCompositionValue.MaterialSiteCode = materialId, initialMaterialId: siteMaterial?.Id);

                if (isValidAndLog(new CodeInfo(customerMaterial?.Code, "No Customer material")))
                    await exportHelper.SetCodes(materialId => customerMaterial?.MaterialApplicationResult?.Code, materialId => exportCompositionValue.MaterialCustomerCode = materialId, initialMaterialId: customerMaterial?.Id);
            }
            else
            {
                // Returning null tells the caller to drop this composition value from the export.
                return null;
            }
        }
        else // only export stock materials and site based materials that have been addded
        {
            // Inside this branch isStockMaterial is always true, so materialTypedId equals
            // compositionValue.MaterialTypedId.
            var materialTypedId = isStockMaterial ? compositionValue.MaterialTypedId : null;

            int? siteId = null;
            // materialConstraint is non-null here because isStockMaterial implies it, so
            // IsFromSite is safe to read.
            if (materialTypedId != null && materialConstraint.IsFromSite)
            {
                // Virtual stock keeps its site on the composition value; the other site types
                // resolve it through the site constraints. Any other type throws.
                siteId = materialTypedId.MaterialType switch
                {
                    JaldatiaMaterialType.SiteBasedSizableMaterial or
                    JaldatiaMaterialType.SiteBasedMaterial or
                    JaldatiaMaterialType.SpecialMaterial =>
                        mainFormulaData.Sites.GetMaterialConstraintByTypedId(materialTypedId).TryGetSiteIdFromMaterialIdentifier(),

                    JaldatiaMaterialType.SiteMaterialVirtualStock =>
                        compositionValue.SiteInfo?.SiteId,

                    _ => throw new Exception($"unable to locate site materialconstraint for material ({materialTypedId})")
                };

                // siteId may still be null after the lookup; isValidAndLog then logs it and
                // MaterialSiteCode stays unset.
                if (isValidAndLog(new CodeInfo(siteId, "No Site")))
                    await exportHelper.SetCode<Jaldatia.Domain.ListObjects.ListSite>(code => exportCompositionValue.MaterialSiteCode = code, siteId);
            }


            // only send customer material when sales site is known
            if (materialTypedId != null && materialConstraint.IsFromCustomer && siteId != null)
            {
                // Only the three listed customer material types are supported; any other type
                // coming from a customer throws instead of exporting incomplete codes.
                var customerMaterialId = materialTypedId.MaterialType switch
                {
                    JaldatiaMaterialType.CustomerMaterial =>
                        mainFormulaData.CustomerMaterials.GetCustomerMaterialConstraintById(materialTypedId.Id).CustomerMaterialId,

                    JaldatiaMaterialType.BinMaterial =>
                        mainFormulaData.BinMaterials.GetMaterialConstraintByTypedId(materialTypedId).TryGetCustomerMaterialIdFromMaterialIdentifier(),

                    JaldatiaMaterialType.CustomerFixedBinMaterial =>
                        mainFormulaData.CustomerFixedBinPercentages.GetMaterialConstraintByTypedId(materialTypedId).TryGetCustomerMaterialIdFromMaterialIdentifier(),
                    _ => throw new Exception($"unable to locate customer materialconstraint for material ({materialTypedId})")
                };

                // MaterialType is set before the code lookup, so it is exported even when the
                // customer material code is missing.
                exportCompositionValue.MaterialType = (int)materialTypedId.MaterialType;

                if (isValidAndLog(new CodeInfo(customerMaterialId, "No Customer material for " + materialTypedId.MaterialType)))
                    await exportHelper.SetCodes(businessServices, customerMaterialId, materialId => exportCompositionValue.MaterialCustomerCode = materialId);
            }
            else if (materialTypedId != null)
            {
                // export materialMaster diret if available
                if (materialTypedId.MaterialType == JaldatiaMaterialType.JaldatiaMaterialMaster ||
                    materialTypedId.MaterialType == JaldatiaMaterialType.SiteBasedMaterial ||
                    materialTypedId.MaterialType == JaldatiaMaterialType.SpecialMaterial ||
                    materialTypedId.MaterialType == JaldatiaMaterialType.SiteMaterialVirtualStock ||
                    materialTypedId.MaterialType == JaldatiaMaterialType.SiteBasedSizableMaterial ||
                    materialTypedId.MaterialType == JaldatiaMaterialType.CustomerFixedBinMaterial)
                {
                    // These types are exported with up to three codes even when the site or
                    // customer path above did not apply.
                    exportCompositionValue.MaterialType = (int)materialTypedId.MaterialType;


                    // We need to add all three material codes.
                    // In the process we will find a site based material that matches all 3 values
                    var jaldatiaMaterial = mainFormulaData.Materials.GetMaterialConstraintByTypedId(materialTypedId)?.LiveMaterial;
                    // Each collection is searched by the same typed id; a collection without a
                    // match simply leaves that code unset.
                    var siteMaterial = mainFormulaData.Sites.GetMaterialConstraintByTypedId(materialTypedId)?.LiveSiteBasedMaterial;
                    var customerMaterial = mainFormulaData.Customers.GetMaterialConstraintByTypedId(materialTypedId)?.LiveCustomerBasedMaterial;


                    if (isValidAndLog(new CodeInfo(jaldatiaMaterial?.Code, "No Jaldatia material")))
                        await exportHelper.SetCodes(materialId => jaldatiaMaterial?.MaterialApplicationResult?.Code, materialId => exportCompositionValue.MaterialCode = materialId, initialMaterialId: jaldatiaMaterial?.Id);

                    if (isValidAndLog(new CodeInfo(siteMaterial?.Code, "No Site material")))
                        await exportHelper.SetCodes(materialId => siteMaterial?.MaterialApplicationResult?.Code, materialId => exportCompositionValue.MaterialSiteCode = materialId, initialMaterialId: siteMaterial?.Id);

                    if (isValidAndLog(new CodeInfo(customerMaterial?.Code, "No Customer material")))
                        await exportHelper.SetCodes(materialId => customerMaterial?.MaterialApplicationResult?.Code, materialId => exportCompositionValue.MaterialCustomerCode = materialId, initialMaterialId: customerMaterial?.Id);
                }
                else
                {
                    // Other material types in this branch have no code route and are skipped by
                    // returning null.
                    return null;
                }
            }
        }

        exportCompositionValue.Consumption = consumption;

        // Visual is null when the formula has no results or no matching composition value.
        exportCompositionValue.Visual = mainFormulaData.Results?.GetCompositionValueByTypedId(compositionValue.MaterialTypedId)?.Visual;

        // Swing values are scaled back by factorVisualSwingConstraints; for example, with a factor
        // of 100 a visual minimum of 25 is exported as 0.25.
        if (!isProductMasterVersion && configuration.Settings.SendFormulaDataSwingConstraintsForSwingCalculate)
        {
            // A null swingConstraint propagates null through the division instead of throwing.
            exportCompositionValue.SwingConstraintMin = swingConstraint?.VisualConstraintMinimum / factorVisualSwingConstraints;
            exportCompositionValue.SwingConstraintMax = swingConstraint?.VisualConstraintMaximum / factorVisualSwingConstraints;
            exportCompositionValue.SwingConstraintTarget = swingConstraint?.VisualConstraintTarget / factorVisualSwingConstraints;
        }

        return exportCompositionValue;
    }

    /// <summary>
    /// Returns the consumption per forecast unit multiplied by the forecast, or null if the
    /// forecast is null.
    /// </summary>
    private static double? CalculateConsumption(FormulaData mainFormula, CompositionValue compositionValue, double? visualForecastValue, UnitConverterComposition unitConverterComposition, FormulaDataVisualValuesHelper formulaDataVisualValuesHelper)
    {
        // For example, in a non-percentual formula a 12.5 % share with evaporation factor 1 and a
        // forecast of 200 gives 0.125 × 200 = 25. The evaporation factor applies only when the
        // global switch is on.
        var consumption = !mainFormula.IsPercentual
            ? compositionValue.VisualAmountPercentage / 100
                * (EvaporationFactorHelper.AbsoluteFormulasConsumptionApplyEvaporation ? mainFormula.EvaporationFactor : 1)
            : compositionValue.VisualAmountAbsolute * unitConverterComposition.ConvertValueFromUnitSystemToBase(0.01);

        // Nullable arithmetic: a null percentage, absolute amount or forecast yields null
        // consumption.
        return consumption * visualForecastValue;
    }
}
