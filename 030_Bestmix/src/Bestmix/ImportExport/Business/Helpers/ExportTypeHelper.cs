/*
 * Translates internal constraint-type and amount-base names into the labels written to export
 * files, and lists the labels that export can produce. Each translation is a chain of ordinal
 * string comparisons in which the first matching group wins. Any unrecognized name, including
 * null, is returned unchanged, so new enum values pass through under their internal name. Several
 * enum families (formula material, consolidated material and extra material constraints) collapse
 * onto one shared label set.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.ImportExport.Business.Helpers;

public static class ExportTypeHelper
{
    /// <summary>
    /// Example: the Name of BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM matches the
    /// second group and returns "DM", the same label as the plain and extra AbsoluteDM types.
    /// Recipe and non-recipe variants of a material type also share one label.
    /// </summary>
    public static string GetExportConstraintTypeName(string constraintTypeName)
    {
        if ((constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name ||
             constraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name ||
             constraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name ||
             constraintTypeName == BestmixFormulaExtraMaterialConstraintType.Absolute.Name)) return "Weight";
        if ((constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteDM.Name ||
             constraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM.Name ||
             constraintTypeName == BestmixFormulaExtraMaterialConstraintType.AbsoluteDM.Name)) return "DM";
        if ((constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name ||
             constraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef.Name ||
             constraintTypeName == BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name)) return "OnRef";
        if ((constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name ||
             constraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name ||
             constraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name ||
             constraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountMain.Name)) return "Percentage";
        if ((constraintTypeName == BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name ||
             constraintTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name ||
             constraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain.Name ||
              constraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountDMMain.Name)) return "PercentageDM";
        if ((constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name ||
             constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name ||
             constraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain.Name ||
             constraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountRefMain.Name)) return "PercentageRef";

        // External-sum and concentrate amounts are matched only for the formula material family,
        // so they get their own labels with no consolidated or extra counterpart.
        if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name) return "PercentageExternalSum";
        if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountConcentrate.Name) return "PercentageConcentrate";

        return constraintTypeName;
    }

    /// <summary>
    /// Recognizes only extra-material constraint names; names from the other families come back
    /// unchanged.
    /// </summary>
    public static string GetExportExternalConstraintTypeName(string constraintTypeName, string domainSubTypeName)
    {
        // The Comb subtype overrides the constraint type: it yields "Count" whatever
        // constraintTypeName holds, even null.
        if (domainSubTypeName == BestmixExternalMaterialConstraintType.Comb.Name) return "Count";

        if (constraintTypeName == BestmixFormulaExtraMaterialConstraintType.Absolute.Name) return "Weight";
        if (constraintTypeName == BestmixFormulaExtraMaterialConstraintType.AbsoluteDM.Name) return "DM";
        if (constraintTypeName == BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name) return "OnRef";

        if (constraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountMain.Name) return "Percentage";
        if (constraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountDMMain.Name) return "PercentageDM";
        if (constraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountRefMain.Name) return "PercentageRef";

        return constraintTypeName;
    }

    /// <summary>
    /// Maps the three absolute amount bases onto the same Weight, DM and OnRef labels used for
    /// constraint types.
    /// </summary>
    public static string GetExportAmountBaseName(string amountBaseName)
    {

        if (amountBaseName == BestmixAmountBase.Absolute.Name) return "Weight";
        if (amountBaseName == BestmixAmountBase.AbsoluteOnDryMatter.Name) return "DM";
        if (amountBaseName == BestmixAmountBase.AbsoluteOnReferenceNutrient.Name) return "OnRef";

        return amountBaseName;
    }

    /// <summary>
    /// Builds the eight labels by running one representative name per group through
    /// GetExportConstraintTypeName, so the list follows any change to that mapping: Weight, DM,
    /// OnRef, Percentage, PercentageDM, PercentageRef, PercentageExternalSum,
    /// PercentageConcentrate. The "Count" label from the external mapping is not included.
    /// </summary>
    public static List<string> GetAllExportConstraintTypeName() => new()
    {
        GetExportConstraintTypeName(BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name),
        GetExportConstraintTypeName(BestmixFormulaMaterialConstraintType.AbsoluteDM.Name),
        GetExportConstraintTypeName(BestmixFormulaMaterialConstraintType.AbsoluteRef.Name),
        GetExportConstraintTypeName(BestmixFormulaMaterialConstraintType.AmountRecipe.Name),
        GetExportConstraintTypeName(BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name),
        GetExportConstraintTypeName(BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name),
        GetExportConstraintTypeName(BestmixFormulaMaterialConstraintType.AmountExternalSum.Name),
        GetExportConstraintTypeName(BestmixFormulaMaterialConstraintType.AmountConcentrate.Name)
    };

    /// <summary>
    /// Likewise yields Weight, DM and OnRef, through GetExportAmountBaseName.
    /// </summary>
    public static List<string> GetAllExportAmountBaseName() => new()
    {
        GetExportAmountBaseName(BestmixAmountBase.Absolute.Name),
        GetExportAmountBaseName(BestmixAmountBase.AbsoluteOnDryMatter.Name),
        GetExportAmountBaseName(BestmixAmountBase.AbsoluteOnReferenceNutrient.Name)
    };

}
