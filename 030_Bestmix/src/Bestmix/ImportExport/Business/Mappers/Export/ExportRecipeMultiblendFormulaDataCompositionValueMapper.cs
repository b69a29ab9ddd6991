using Norrorel.Framework.NorrorelEnums;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;
using System;
using System.Threading.Tasks;

namespace Bestmix.ImportExport.Business.Mappers.Export;

/// <summary>
/// Maps one composition value of a formula to its export record, or returns null when the material
/// type has no code to be identified by.
/// </summary>
public static class ExportRecipeMultiblendFormulaDataCompositionValueMapper
{
    /// <summary>
    /// isValidAndLog gates every code lookup, so a missing code is logged and left unset rather
    /// than aborting the whole record.
    /// </summary>
    public static async Task<ImportExportFormulaDataCompositionValue> Map(FormulaData mainFormulaData, CompositionValue compositionValue, double? visualForecastValue, bool isProductMasterVersion, double factorVisualSwingConstraints, ExportHelper exportHelper, IBestmixSharedBusinessServices businessServices, UnitConverterComposition unitConverterComposition, CostPerUnitHelper costPerUnitHelper, FormulaDataVisualValuesHelper formulaDataVisualValuesHelper, Configuration configuration, Func<CodeInfo, bool> isValidAndLog)
    {
        //only import relevant values.. for material (code) and consumption
        var exportCompositionValue = new ImportExportFormulaDataCompositionValue();

        // Consumption is computed before any early return so it depends only on the formula and
        // forecast, not on which code branch runs.
        var consumption = CalculateConsumption(mainFormulaData, compositionValue, visualForecastValue, unitConverterComposition, formulaDataVisualValuesHelper);

        // Product master versions never carry swing constraints, so the lookup is skipped and the
        // swing fields stay null later.
        var swingConstraint = !isProductMasterVersion && mainFormulaData.SwingConstraints != null ? mainFormulaData.SwingConstraints.MaterialConstraints.Find(x => Equals(x.MaterialTypedId, compositionValue.MaterialTypedId)) : null;

        // we need the code for the material: ingredients by code and customer code, recipes and
        // products (through their product master) by code, customer code, site code and version.
        exportCompositionValue.MaterialTypeName = compositionValue.MaterialTypeName;
        switch (compositionValue.MaterialTypeName)
        {
            case "Ingredient":
                await exportHelper.SetCodeAndCustomerCode<ListIngredient>(code => exportCompositionValue.MaterialCode = code, customerCode => exportCompositionValue.MaterialCustomerCode = customerCode, compositionValue.Id, isValidAndLog, configuration.Settings);
                break;

            case "Recipe":
                await exportHelper.SetFormulaCodes<ListRecipe>(code => exportCompositionValue.MaterialCode = code, customerCode => exportCompositionValue.MaterialCustomerCode = customerCode, siteCode => exportCompositionValue.MaterialSiteCode = siteCode, version => exportCompositionValue.MaterialVersion = version, compositionValue.Id, isValidAndLog, configuration.Settings);
                break;

            case "Product":
                var productMasterId = businessServices.ListObjectCache.Get<ListProduct>(compositionValue.Id).ProductMasterId;
                await exportHelper.SetFormulaCodes<ListProductMaster>(code => exportCompositionValue.MaterialCode = code, customerCode => exportCompositionValue.MaterialCustomerCode = customerCode, siteCode => exportCompositionValue.MaterialSiteCode = siteCode, version => exportCompositionValue.MaterialVersion = version, productMasterId, isValidAndLog, configuration.Settings);
                break;

            // Returning null tells the caller to drop this composition value from the export.
            default:
                return null;
        }

        exportCompositionValue.Consumption = consumption;

        // Visual is the shown amount: a percentage in a percentual formula, else the absolute amount.
        exportCompositionValue.Visual = mainFormulaData.IsPercentual ? compositionValue.VisualAmountPercentage : compositionValue.VisualAmountAbsolute;

        // Swing constraints are stored unscaled, as the visual values divided by
        // factorVisualSwingConstraints; for example, with a factor of 100 a visual minimum of 25 is
        // stored and exported as 0.25.
        if (!isProductMasterVersion && mainFormulaData.SwingUseConstraints)
        {
            // A null swingConstraint propagates null instead of throwing.
            exportCompositionValue.SwingConstraintMin = swingConstraint?.Minimum;
            exportCompositionValue.SwingConstraintMax = swingConstraint?.Maximum;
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
