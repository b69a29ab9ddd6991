/*
 * Picks, for a formula nutrient value type (absolute, on product, in concentrate, on dry matter,
 * on reference nutrient, on volume), the matching precomputed display field of an analysis value
 * or product analysis value, plus the decimals and unit for that type. The display value lookups
 * are chains of equality checks. Each returns the field of the first matching type and null when
 * none matches, so nothing is converted here and the fields must already be filled.
 * ApplyProductDisplayFactor is the one member that computes: it scales a product display value by
 * a factor, depending on the value type and on recalculation settings.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers;

public static class AnalysisDisplayValueHelper
{
    /// <summary>
    /// Returns the current solution's display value for the given type. Any type outside the six
    /// checked here returns null rather than throwing, so callers must handle a missing value.
    /// </summary>
    public static AnalysisDisplayValue? DisplayValueOnType(AnalysisValue analysisValue, BestmixFormulaNutrientValueType constraintType)
    {
        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
        {
            return analysisValue.DisplayValueAbsolute;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
        {
            return analysisValue.DisplayValueOnProduct;
        }

        if (constraintType == BestmixFormulaNutrientValueType.InConcentrate)
        {
            return analysisValue.DisplayValueInConcentrate;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnDM)
        {
            return analysisValue.DisplayValueOnDryMatter;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnRef)
        {
            return analysisValue.DisplayValueOnReferenceNutrient;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnVolume)
        {
            return analysisValue.DisplayValueOnVolume;
        }

        // Reached only for a type none of the six checks above matched.
        return null;
    }

    /// <summary>
    /// Same mapping as DisplayValueOnType, but it reads the supply fields of the analysis value
    /// instead of the plain display fields.
    /// </summary>
    public static AnalysisDisplayValue? DisplaySupplyValueOnType(AnalysisValue analysisValue, BestmixFormulaNutrientValueType constraintType)
    {
        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
        {
            return analysisValue.DisplaySupplyValueAbsolute;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
        {
            return analysisValue.DisplaySupplyValueOnProduct;
        }

        if (constraintType == BestmixFormulaNutrientValueType.InConcentrate)
        {
            return analysisValue.DisplaySupplyValueInConcentrate;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnDM)
        {
            return analysisValue.DisplaySupplyValueOnDryMatter;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnRef)
        {
            return analysisValue.DisplaySupplyValueOnReferenceNutrient;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnVolume)
        {
            return analysisValue.DisplaySupplyValueOnVolume;
        }

        return null;
    }

    /// <summary>
    /// Reads from a product-level analysis value, which may itself be null; the null-conditional
    /// access then yields null for every type. No InConcentrate branch exists here, so that type
    /// falls through to the final null, as do unknown types.
    /// </summary>
    public static double? DisplayProductValueOnType(ProductAnalysisValue? productAnalysisValue, BestmixFormulaNutrientValueType constraintType)
    {
        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
        {
            return productAnalysisValue?.DisplayValueAbsolute;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
        {
            return productAnalysisValue?.DisplayValueOnProduct;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnDM)
        {
            return productAnalysisValue?.DisplayValueOnDryMatter;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnRef)
        {
            return productAnalysisValue?.DisplayValueOnReferenceNutrient;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnVolume)
        {
            return productAnalysisValue?.DisplayValueOnVolume;
        }

        // Also reached for InConcentrate, since this method has no branch for it.
        return null;
    }

    /// <summary>
    /// Supply counterpart of DisplayProductValueOnType, with the same null handling and the same
    /// five types; InConcentrate likewise returns null.
    /// </summary>
    public static double? DisplayProductSupplyValueOnType(ProductAnalysisValue? productAnalysisValue, BestmixFormulaNutrientValueType constraintType)
    {
        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
        {
            return productAnalysisValue?.DisplaySupplyValueAbsolute;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
        {
            return productAnalysisValue?.DisplaySupplyValueOnProduct;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnDM)
        {
            return productAnalysisValue?.DisplaySupplyValueOnDryMatter;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnRef)
        {
            return productAnalysisValue?.DisplaySupplyValueOnReferenceNutrient;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnVolume)
        {
            return productAnalysisValue?.DisplaySupplyValueOnVolume;
        }

        return null;
    }

    /// <summary>
    /// Returns the reference supply display value for the type. It checks OnVolume before
    /// InConcentrate, but each type matches only its own branch, so the result is the same as in
    /// the other lookups.
    /// </summary>
    public static AnalysisDisplayValue? ReferenceVisualSupply(AnalysisValue analysisValue, BestmixFormulaNutrientValueType constraintType)
    {
        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
        {
            return analysisValue.ReferenceDisplaySupplyValueAbsolute;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
        {
            return analysisValue.ReferenceDisplaySupplyValueOnProduct;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnVolume)
        {
            return analysisValue.ReferenceDisplaySupplyValueOnVolume;
        }

        if (constraintType == BestmixFormulaNutrientValueType.InConcentrate)
        {
            return analysisValue.ReferenceDisplaySupplyValueInConcentrate;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnDM)
        {
            return analysisValue.ReferenceDisplaySupplyValueOnDryMatter;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnRef)
        {
            return analysisValue.ReferenceDisplaySupplyValueOnReferenceNutrient;
        }

        return null;
    }

    /// <summary>
    /// Returns the reference display value (not the supply one) for the type, and null for an
    /// unmatched type.
    /// </summary>
    public static AnalysisDisplayValue? ReferenceDisplayValueOnType(AnalysisValue analysisValue, BestmixFormulaNutrientValueType constraintType)
    {
        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
        {
            return analysisValue.ReferenceDisplayValueAbsolute;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
        {
            return analysisValue.ReferenceDisplayValueOnProduct;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnVolume)
        {
            return analysisValue.ReferenceDisplayValueOnVolume;
        }

        if (constraintType == BestmixFormulaNutrientValueType.InConcentrate)
        {
            return analysisValue.ReferenceDisplayValueInConcentrate;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnDM)
        {
            return analysisValue.ReferenceDisplayValueOnDryMatter;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnRef)
        {
            return analysisValue.ReferenceDisplayValueOnReferenceNutrient;
        }

        return null;
    }

    /// <summary>
    /// Returns the display value stored for the previous solution, so callers can show it next to
    /// the current value from DisplayValueOnType.
    /// </summary>
    public static AnalysisDisplayValue? PreviousSolutionDisplayValueOnType(AnalysisValue analysisValue, BestmixFormulaNutrientValueType constraintType)
    {
        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
        {
            return analysisValue.PreviousSolutionDisplayValueAbsolute;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
        {
            return analysisValue.PreviousSolutionDisplayValueOnProduct;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnVolume)
        {
            return analysisValue.PreviousSolutionDisplayValueOnVolume;
        }

        if (constraintType == BestmixFormulaNutrientValueType.InConcentrate)
        {
            return analysisValue.PreviousSolutionDisplayValueInConcentrate;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnDM)
        {
            return analysisValue.PreviousSolutionDisplayValueOnDryMatter;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnRef)
        {
            return analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient;
        }

        return null;
    }

    /// <summary>
    /// Supply counterpart of PreviousSolutionDisplayValueOnType, reading the previous solution's
    /// supply fields.
    /// </summary>
    public static AnalysisDisplayValue? PreviousSolutionVisualSupply(AnalysisValue analysisValue, BestmixFormulaNutrientValueType constraintType)
    {
        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
        {
            return analysisValue.PreviousSolutionDisplaySupplyValueAbsolute;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
        {
            return analysisValue.PreviousSolutionDisplaySupplyValueOnProduct;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnVolume)
        {
            return analysisValue.PreviousSolutionDisplaySupplyValueOnVolume;
        }

        if (constraintType == BestmixFormulaNutrientValueType.InConcentrate)
        {
            return analysisValue.PreviousSolutionDisplaySupplyValueInConcentrate;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnDM)
        {
            return analysisValue.PreviousSolutionDisplaySupplyValueOnDryMatter;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnRef)
        {
            return analysisValue.PreviousSolutionDisplaySupplyValueOnReferenceNutrient;
        }

        return null;
    }

    /// <summary>
    /// Only Absolute and OnVolume have their own precision. OnProduct, InConcentrate, OnDM, OnRef
    /// and any other type all use the weight-based decimal count.
    /// </summary>
    public static int NumberOfDecimals(AnalysisValue analysisValue, BestmixFormulaNutrientValueType constraintType)
    {
        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
        {
            return analysisValue.NutrientDisplayFormatter.AbsoluteNumberOfDecimals;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnVolume)
        {
            return analysisValue.NutrientDisplayFormatter.VolumeBaseNumberOfDecimals;
        }

        return analysisValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals;
    }

    /// <summary>
    /// Same three-way split as NumberOfDecimals, so a value's unit and its decimals always come
    /// from the same formatter group.
    /// </summary>
    public static Bestmix.Domain.ListObjects.ListUnit Unit(AnalysisValue analysisValue, BestmixFormulaNutrientValueType constraintType)
    {
        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
        {
            return analysisValue.NutrientDisplayFormatter.AbsoluteUnit;
        }

        if (constraintType == BestmixFormulaNutrientValueType.OnVolume)
        {
            return analysisValue.NutrientDisplayFormatter.VolumeBaseUnit;
        }

        return analysisValue.NutrientDisplayFormatter.WeightBaseUnit;
    }

    /// <summary>
    /// Multiplies productDisplayValue by factor only when the value type and settings allow it;
    /// otherwise the value is returned as given. Both arguments are nullable, so a null factor or
    /// null value makes any multiplied result null. For example, factor 2 and value 3.5 with
    /// OnProduct gives 7.0, while Absolute and InConcentrate always return 3.5 unchanged.
    /// </summary>
    public static double? ApplyProductDisplayFactor(
        double? factor,
        double? productDisplayValue,
        int nutrientId,
        BestmixFormulaNutrientValueType nutrientValueType,
        ApplicationSettings appSettings,
        bool hasValidReferenceNutrientAndValue,
        bool recalculateInEndProduct)
    {
        if (nutrientValueType == BestmixFormulaNutrientValueType.OnProduct)
        {
            productDisplayValue *= factor;
        }
        else if (nutrientValueType == BestmixFormulaNutrientValueType.OnDM)
        {
            // The dry matter and moisture nutrients themselves are always scaled on a dry matter
            // basis. Any other nutrient is scaled only when the system dry matter nutrient is not
            // set to be recalculated in the end product.
            bool isDryMatterOrMoisture = nutrientId == appSettings.SystemNutrientDryMatterId ||
                                         nutrientId == appSettings.SystemNutrientMoistureId;
            if (isDryMatterOrMoisture || !appSettings.SystemNutrientDryMatter.RecalculateInEndProduct)
            {
                productDisplayValue *= factor;
            }
        }
        else if (nutrientValueType == BestmixFormulaNutrientValueType.OnRef)
        {
            // Scaled only when a usable reference nutrient and value exist and the caller's own
            // recalculate flag is off. The OnDM branch reads its flag from settings instead.
            if (hasValidReferenceNutrientAndValue && !recalculateInEndProduct)
            {
                productDisplayValue *= factor;
            }
        }
        else if (nutrientValueType == BestmixFormulaNutrientValueType.OnVolume)
        {
            productDisplayValue *= factor;
        }

        // nutrientId and appSettings matter only in the OnDM branch; the two booleans matter only
        // in the OnRef branch.
        return productDisplayValue;
    }
}
