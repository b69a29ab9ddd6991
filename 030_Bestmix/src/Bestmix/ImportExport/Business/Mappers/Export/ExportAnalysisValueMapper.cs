/*
 * Builds export records for one nutrient analysis value, either in a recipe multiblend form tied
 * to a nutrient constraint or in a plain form tied to an analysis base. Both overloads create an
 * empty DTO, then fill the nutrient code and the unit code through ExportHelper.SetCode, passing a
 * setter lambda. Whenever that call returns false, the mapping stops and yields null, so callers
 * must read null as "not exported". Values are chosen by comparing the constraint type or analysis
 * base by its Name string, and a supply value is preferred over the plain display value.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public static class ExportAnalysisValueMapper
{
    /// <summary>
    /// Maps the constraint-based form. The constraint's type decides the unit, the value property
    /// and whether swing limits are written. Limits, target and cost fields are copied unchanged
    /// from the constraint's Visual properties.
    /// </summary>
    public static async Task<ImportExportRecipeMultiblendAnalysisValue?> Map(AnalysisValue analysisValue, Configuration configuration,
        NutrientConstraint nutrientConstraint, SwingNutrientConstraint swingConstraint,
        UnitConverterNutrient unitConverterNutrient, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog)
    {
        var exportAnalysisValue = new ImportExportRecipeMultiblendAnalysisValue();

        // The nutrient code is resolved first, so a nutrient that fails validation returns null
        // before any other field is filled.
        if (!await exportHelper.SetCode<ListNutrient>(code => exportAnalysisValue.NutrientCode = code,
                analysisValue.NutrientId, isValidAndLog, configuration.Settings))
            return null;
        exportAnalysisValue.NutrientDescription = analysisValue.Nutrient.DescriptionText;

        // Absolute uses the absolute unit and OnVolume uses the volume base unit. Every other type
        // (on product, on dry matter, on reference) falls back to the weight base unit. With no
        // display formatter the id is null, and it is still passed to SetCode.
        var nutrientConstraintUnitId =
            nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.Absolute.Name ? analysisValue.NutrientDisplayFormatter?.AbsoluteUnitId :
            nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnVolume.Name ? analysisValue.NutrientDisplayFormatter?.VolumeBaseUnitId : analysisValue.NutrientDisplayFormatter?.WeightBaseUnitId;

        if (!await exportHelper.SetCode<ListUnit>(code => exportAnalysisValue.UnitCode = code, nutrientConstraintUnitId, isValidAndLog, configuration.Settings))
            return null;

        exportAnalysisValue.NutrientType = nutrientConstraint.ConstraintType.DisplayValue;

        // Each branch takes the supply value when present and otherwise the display value. A type
        // that matches none of the five names leaves Value unset.
        if (nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.Absolute.Name)
            exportAnalysisValue.Value = analysisValue.DisplaySupplyValueAbsoluteValue ?? analysisValue.DisplayValueAbsolute?.Value;
        else if (nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnProduct.Name)
            exportAnalysisValue.Value = analysisValue.DisplaySupplyValueOnProductValue ?? analysisValue.DisplayValueOnProduct?.Value;
        else if (nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnDM.Name)
            exportAnalysisValue.Value = analysisValue.DisplaySupplyValueOnDryMatterValue ?? analysisValue.DisplayValueOnDryMatter?.Value;
        else if (nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnRef.Name)
            exportAnalysisValue.Value = analysisValue.DisplaySupplyValueOnReferenceNutrientValue ?? analysisValue.DisplayValueOnReferenceNutrient?.Value;
        else if (nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnVolume.Name)
            exportAnalysisValue.Value = analysisValue.DisplaySupplyValueOnVolumeValue ?? analysisValue.DisplayValueOnVolume?.Value;

        exportAnalysisValue.Use = nutrientConstraint.Use;
        exportAnalysisValue.Minimum = nutrientConstraint.VisualMinimum;
        exportAnalysisValue.Maximum = nutrientConstraint.VisualMaximum;
        exportAnalysisValue.CostUnit = nutrientConstraint.VisualCostUnit;
        exportAnalysisValue.StdCostUnit = nutrientConstraint.VisualStdCostPerUnit;
        exportAnalysisValue.CostFrom = nutrientConstraint.VisualCostFrom;
        exportAnalysisValue.CostTill = nutrientConstraint.VisualCostTill;
        exportAnalysisValue.Target = nutrientConstraint.VisualTarget;

        exportAnalysisValue.LowerLimit = nutrientConstraint.VisualLowerLimit;
        exportAnalysisValue.UpperLimit = nutrientConstraint.VisualUpperLimit;

        // Swing limits are exported only for an on-product constraint when a swing constraint is
        // given; otherwise SwingMin and SwingMax stay unset. Both limits are converted from base
        // values to the unit system's weight base for the swing constraint's nutrient.
        if (swingConstraint is not null && nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnProduct.Name)
        {
            exportAnalysisValue.SwingMin =
                unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(swingConstraint.Minimum, swingConstraint.NutrientId, false);
            exportAnalysisValue.SwingMax =
                unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(swingConstraint.Maximum, swingConstraint.NutrientId, false);
        }

        return exportAnalysisValue;
    }

    /// <summary>
    /// Maps the plain form. A null analysisBaseName counts as on product.
    /// </summary>
    public static async Task<ImportExportAnalysisValue?> Map(AnalysisValue analysisValue, Configuration configuration, ExportHelper exportHelper,
        Func<CodeInfo, bool> isValidAndLog, string analysisBaseName = null)
    {
        var exportAnalysisValue = new ImportExportAnalysisValue();

        if (!await exportHelper.SetCode<ListNutrient>(code => exportAnalysisValue.NutrientCode = code, analysisValue.NutrientId, isValidAndLog, configuration.Settings))
            return null;
        exportAnalysisValue.NutrientDescription = analysisValue.Nutrient?.DescriptionText;

        // Any base name other than on product or on dry matter leaves Value and SupplyFromEquation
        // unset, which also skips the rounding below.
        if (analysisBaseName == null || analysisBaseName == BestmixImportExportAnalysisBaseType.OnProduct.Name)
        {
            exportAnalysisValue.Value = analysisValue.DisplaySupplyValueOnProduct?.Value ?? analysisValue.DisplayValueOnProduct?.Value;
            exportAnalysisValue.SupplyFromEquation = analysisValue.SupplyFromEquation;
        }
        else if (analysisBaseName == BestmixImportExportAnalysisBaseType.OnDryMatter.Name)
        {
            exportAnalysisValue.Value = analysisValue.DisplaySupplyValueOnDryMatter?.Value ?? analysisValue.DisplayValueOnDryMatter?.Value;
            exportAnalysisValue.SupplyFromEquation = analysisValue.SupplyFromEquation;
        }

        // Rounding happens only when a value was found, for product configurations that name a
        // unit system. It uses the decimals of the formatter that the unit system gives for this
        // nutrient and base.
        if (exportAnalysisValue.Value.HasValue && configuration.DomainTypeName == BestmixDomainType.Product.Name && configuration.Settings.UnitSystemId != null)
        {
            var unitSystem = await exportHelper.GetConfigurationUnitSystem(configuration);
            var nutrientDisplayFormatter = unitSystem.GetFormatter(analysisValue.NutrientId, analysisBaseName);
            // Midpoints round away from zero, so 2.5 at zero decimals becomes 3 and -2.5 becomes
            // -3.
            exportAnalysisValue.Value = exportAnalysisValue.Value.Round(nutrientDisplayFormatter?.WeightBaseNumberOfDecimals, MidpointRounding.AwayFromZero);
        }

        // The unit code is set last and always comes from the weight base unit, whatever the
        // analysis base. A failure here discards the value already filled in.
        if (!await exportHelper.SetCode<ListUnit>(code => exportAnalysisValue.UnitCode = code, analysisValue.NutrientDisplayFormatter?.WeightBaseUnitId, isValidAndLog, configuration.Settings))
            return null;

        return exportAnalysisValue;
    }
}
