/*
 * Picks a concrete import or export transformation from the pair of domain type and file layout,
 * comparing both by their Name strings. For imports, GetTransformImportResult selects a
 * domain-type branch, then a layout, and awaits the chosen transformation's Transform; it yields
 * null when no pair matches. For exports, TransformExport returns the text produced by the
 * matching export transformation. When a domain type or layout has no dedicated export, it
 * serializes transformationData.Items to JSON with ImportExportSettings.ExportSettings instead.
 * Each wrapper creates a fresh transformation instance per call, so no transformation object is
 * kept between calls.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Helpers;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Export;
using Bestmix.ImportExport.Domain.Transformations.Import;

namespace Bestmix.Business.Helpers;

/// <summary>
/// Declares no fields and only static methods, so nothing is shared between callers beyond what the
/// transformations themselves do.
/// </summary>
public class ImportExportTransformationHelper
{
    /// <summary>
    /// Domain types are tested in an exclusive else-if chain, but the layouts inside a branch are
    /// separate ifs that each assign importResult, so if two layout entries ever shared a Name the
    /// last matching one would win. Matching uses Name, not reference equality. Example: Recipe
    /// with BestmixXMLSimple reaches TransformImportRecipeXMLSimple, while Lot with Csv matches
    /// nothing and returns null.
    /// </summary>
    public static async Task<IImportExport?> GetTransformImportResult(NorrorelDomainType domainType, BestmixImportExportFileLayoutType importFileLayout, ImportTransformationData transformationData)
    {
        // Stays null for any unsupported combination, which is why the return type is nullable and
        // callers must check it.
        IImportExport? importResult = null;
        // Importing
        if (domainType.Name == BestmixDomainType.IngredientPricelist.Name)
        {
            // Ingredient price lists accept only the Csv and XF1 layouts here.
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.Csv.Name)
            {
                importResult = await TransformImportIngredientPriceListCSV(transformationData);
            }
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.XF1.Name)
            {
                importResult = await TransformImportIngredientPricelistXF1(transformationData);
            }
        }
        else
        if (domainType.Name == BestmixDomainType.Ingredient.Name)
        {
            // Ingredients are the only domain type accepting three import layouts: Csv, XF1 and
            // Exp.
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.Csv.Name)
            {
                importResult = await TransformImportIngredientCSV(transformationData);
            }
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.XF1.Name)
            {
                importResult = await TransformImportIngredientXF1(transformationData);
            }
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.Exp.Name)
            {
                importResult = await TransformImportIngredientEXP(transformationData);
            }
        }
        else
        if (domainType.Name == BestmixDomainType.Recipe.Name)
        {
            // Recipes accept Exp, BestmixXML, XF1 and BestmixXMLSimple; the two XML layouts go to
            // different transformations.
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.Exp.Name)
            {
                importResult = await TransformImportRecipeEXP(transformationData);
            }
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.BestmixXML.Name)
            {
                importResult = await TransformImportRecipeXml(transformationData);
            }
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.XF1.Name)
            {
                importResult = await TransformImportRecipeXF1(transformationData);
            }
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.BestmixXMLSimple.Name)
            {
                importResult = await TransformImportRecipeXMLSimple(transformationData);
            }
        }
        else
        if (domainType.Name == BestmixDomainType.Product.Name)
        {
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.Exp.Name)
            {
                importResult = await TransformImportProductEXP(transformationData);
            }
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.XF1.Name)
            {
                importResult = await TransformImportProductXF1(transformationData);
            }
        }
        else
        if (domainType.Name == BestmixDomainType.Lot.Name)
        {
            // Lots import only from BestmixXML.
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.BestmixXML.Name)
            {
                importResult = await TransformImportLotXML(transformationData);
            }
        }
        else
        if (domainType.Name == BestmixDomainType.ForecastList.Name)
        {
            // Forecast lists, stock lists and coefficient sets import only from Csv.
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.Csv.Name)
            {
                importResult = await TransformImportForecastListCsv(transformationData);
            }
        }
        else
        if (domainType.Name == BestmixDomainType.Stocklist.Name)
        {
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.Csv.Name)
            {
                importResult = await TransformImportStockListCSV(transformationData);
            }
        }
        else
        if (domainType.Name == BestmixDomainType.CoefficientSet.Name)
        {
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.Csv.Name)
            {
                importResult = await TransformImportCoefficientSetCSV(transformationData);
            }
        }
        else
        if (domainType.Name == BestmixDomainType.Sample.Name)
        {
            // Samples import only from BestmixXML; any other domain type falls through every
            // branch and leaves importResult null.
            if (importFileLayout.Name == BestmixImportExportFileLayoutType.BestmixXML.Name)
            {
                importResult = await TransformImportSampleXML(transformationData);
            }
        }
        // Task.FromResult wraps the already computed value, so awaiting it simply hands back
        // importResult unchanged.
        return await Task.FromResult(importResult);
    }

    // Transform Import Data

    private static async Task<IImportExport> TransformImportIngredientCSV(ImportTransformationData data)
    {
        // A new transformation is built on every call, and the awaited result of Transform is
        // returned as-is, with no post-processing.
        var transformation = new ImportIngredientCsvTransformation();
        var declarationsProgram = await transformation.Transform(data);
        return declarationsProgram;
    }

    /// <summary>
    /// Same pattern as the ingredient CSV import, with its own transformation type for price lists.
    /// </summary>
    private static async Task<IImportExport> TransformImportIngredientPriceListCSV(ImportTransformationData data)
    {
        var transformation = new ImportIngredientPriceListCsvTransformation();
        var declarationsProgram = await transformation.Transform(data);
        return declarationsProgram;
    }

    private static async Task<IImportExport> TransformImportStockListCSV(ImportTransformationData data)
    {
        var transformation = new ImportStockListCsvTransformation();
        var declarationsProgram = await transformation.Transform(data);
        return declarationsProgram;
    }

    /// <summary>
    /// Unlike the three CSV imports above, this and the following import wrappers are public, so
    /// they can be called directly without going through the Name matching in
    /// GetTransformImportResult.
    /// </summary>
    public static async Task<IImportExport> TransformImportCoefficientSetCSV(ImportTransformationData data)
    {
        var transformation = new ImportCoefficientSetCsvTransformation();
        var declarationsProgram = await transformation.Transform(data);
        return declarationsProgram;
    }

    public static async Task<IImportExport> TransformImportIngredientEXP(ImportTransformationData data)
    {
        var transformation = new ImportIngredientExpTransformation();
        var declarationsProgram = await transformation.Transform(data);

        return declarationsProgram;
    }
    public static async Task<IImportExport> TransformImportRecipeEXP(ImportTransformationData data)
    {
        var transformation = new ImportRecipeExpTransformation();
        var declarationsProgram = await transformation.Transform(data);

        return declarationsProgram;
    }
    public static async Task<IImportExport> TransformImportProductEXP(ImportTransformationData data)
    {
        var transformation = new ImportProductExpTransformation();
        var declarationsProgram = await transformation.Transform(data);

        return declarationsProgram;
    }

    /// <summary>
    /// Reached only for the Sample domain type with the BestmixXML layout.
    /// </summary>
    public static async Task<IImportExport> TransformImportSampleXML(ImportTransformationData data)
    {
        var transformation = new ImportSampleXmlTransformation();
        var declarationsProgram = await transformation.Transform(data);

        return declarationsProgram;
    }

    public static async Task<IImportExport> TransformImportLotXML(ImportTransformationData data)
    {
        var transformation = new ImportLotXmlTransformation();
        var declarationsProgram = await transformation.Transform(data);

        return declarationsProgram;
    }

    /// <summary>
    /// Handles the BestmixXMLSimple layout, separate from the full BestmixXML recipe import below.
    /// </summary>
    public static async Task<IImportExport> TransformImportRecipeXMLSimple(ImportTransformationData data)
    {
        var transformation = new ImportRecipeXmlSimpleTransformation();
        var declarationsProgram = await transformation.Transform(data);

        return declarationsProgram;
    }
    public static async Task<IImportExport> TransformImportRecipeXml(ImportTransformationData data)
    {
        var transformation = new ImportRecipeXmlTransformation();
        var declarationsProgram = await transformation.Transform(data);

        return declarationsProgram;
    }
    public static async Task<IImportExport> TransformImportForecastListCsv(ImportTransformationData data)
    {
        var transformation = new ImportForecastListsCsvTransformation();
        var declarationsProgram = await transformation.Transform(data);

        return declarationsProgram;
    }

    /// <summary>
    /// The XF1 imports for ingredients, recipes, products and ingredient price lists each use their
    /// own transformation class.
    /// </summary>
    public static async Task<IImportExport> TransformImportIngredientXF1(ImportTransformationData data)
    {
        var transformation = new ImportIngredientXF1Transformation();
        var declarationsProgram = await transformation.Transform(data);
        return declarationsProgram;
    }

    public static async Task<IImportExport> TransformImportRecipeXF1(ImportTransformationData data)
    {
        var transformation = new ImportRecipeXF1Transformation();
        var declarationsProgram = await transformation.Transform(data);
        return declarationsProgram;
    }

    public static async Task<IImportExport> TransformImportProductXF1(ImportTransformationData data)
    {
        var transformation = new ImportProductXF1Transformation();
        var declarationsProgram = await transformation.Transform(data);
        return declarationsProgram;
    }

    public static async Task<IImportExport> TransformImportIngredientPricelistXF1(ImportTransformationData data)
    {
        var transformation = new ImportIngredientPricelistXF1Transformation();
        var declarationsProgram = await transformation.Transform(data);
        return declarationsProgram;
    }

    /// <summary>
    /// Synchronous, unlike the import dispatcher. Each domain branch returns from inside, so
    /// although the domain checks are plain ifs, at most one branch runs. Inside a known domain
    /// type, an unmatched layout falls back to JSON. Example: Ingredient with Dat returns
    /// Items.ToJson(...), and Product with Dat goes to TransformExportProductToFormat.
    /// </summary>
    public static string? TransformExport(NorrorelDomainType domainType, BestmixImportExportFileLayoutType exportFileLayout, ExportTransformationData transformationData)
    {
        // Exporting
        if (domainType.Name == BestmixDomainType.Recipe.Name)
        {
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.BestmixXML.Name)
            {
                return TransformExportRecipeXml(transformationData);
            }
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.XF1.Name)
            {
                return TransformExportRecipeXf1(transformationData);
            }
            // JSON fallback for recipe layouts other than BestmixXML and XF1.
            return transformationData.Items.ToJson(ImportExportSettings.ExportSettings);

        }
        // Products support the most export layouts: BestmixXML, BestmixXMLFood, Csv, Dat, Ascii
        // and XF1.
        if (domainType.Name == BestmixDomainType.Product.Name)
        {
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.BestmixXML.Name)
            {
                return TransformExportProductToXml(transformationData);
            }
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.BestmixXMLFood.Name)
            {
                return TransformExportProductToXmlFood(transformationData);
            }
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.Csv.Name)
            {
                return TransformExportProductCSV(transformationData);
            }
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.Dat.Name)
            {
                return TransformExportProductToFormat(transformationData);
            }
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.Ascii.Name)
            {
                return TransformExportProductToAscii(transformationData);
            }
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.XF1.Name)
            {
                return TransformExportProductXf1(transformationData);
            }
            return transformationData.Items.ToJson(ImportExportSettings.ExportSettings);
        }
        if (domainType.Name == BestmixDomainType.Ingredient.Name)
        {
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.Csv.Name)
            {
                return TransformExportIngredientCSV(transformationData);
            }
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.XF1.Name)
            {
                return TransformExportIngredientXF1(transformationData);
            }
            return transformationData.Items.ToJson(ImportExportSettings.ExportSettings);
        }
        if (domainType.Name == BestmixDomainType.CoefficientSet.Name)
        {
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.Csv.Name)
            {
                return TransformExportCoefficientSetCSV(transformationData);
            }
            return transformationData.Items.ToJson(ImportExportSettings.ExportSettings);
        }
        // Recipe price lists export to Csv or BestmixXML; there is no import branch for this
        // domain type.
        if (domainType.Name == BestmixDomainType.RecipePricelist.Name)
        {
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.Csv.Name)
            {
                return TransformExportRecipePriceListCSV(transformationData);
            }
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.BestmixXML.Name)
            {
                return TransformExportRecipePriceListToXml(transformationData);
            }
            return transformationData.Items.ToJson(ImportExportSettings.ExportSettings);
        }
        // Ingredient price lists export only to Csv, although they can be imported from XF1 too.
        if (domainType.Name == BestmixDomainType.IngredientPricelist.Name)
        {
            if (exportFileLayout.Name == BestmixImportExportFileLayoutType.Csv.Name)
            {
                return TransformExportIngredientPriceListCSV(transformationData);
            }
            return transformationData.Items.ToJson(ImportExportSettings.ExportSettings);
        }

        // Any domain type without a branch, for example Lot or Sample, is exported as JSON of
        // Items whatever layout was requested.
        return transformationData.Items.ToJson(ImportExportSettings.ExportSettings);
    }

    /// <summary>
    /// The export wrappers return the transformation's string directly, with no await, because
    /// export Transform is used synchronously.
    /// </summary>
    private static string TransformExportProductToAscii(ExportTransformationData data)
    {
        var transformation = new ExportProductAsciiTransformation();
        var contents = transformation.Transform(data);
        return contents;
    }

    private static string TransformExportProductToXml(ExportTransformationData data)
    {
        var transformation = new ExportProductXmlTransformation();
        var contents = transformation.Transform(data);
        return contents;
    }
    private static string TransformExportProductToXmlFood(ExportTransformationData data)
    {
        // The fully qualified name is needed because this class lives in
        // Bestmix.ImportExport.Domain.Transformations, a namespace this file does not import.
        var transformation = new Bestmix.ImportExport.Domain.Transformations.ExportProductXmlFoodTransformation();
        var contents = transformation.Transform(data);
        return contents;
    }
    /// <summary>
    /// Serves the Dat layout, despite the generic method name.
    /// </summary>
    private static string TransformExportProductToFormat(ExportTransformationData data)
    {
        var transformation = new ExportProductDatTransformation();
        var contents = transformation.Transform(data);
        return contents;
    }

    /// <summary>
    /// Public like several export wrappers below, so callers can produce a specific format directly
    /// and skip the JSON fallback logic of TransformExport.
    /// </summary>
    public static string TransformExportProductXf1(ExportTransformationData data)
    {
        var transformation = new ExportProductXF1Transformation();
        var contents = transformation.Transform(data);
        return contents;
    }

    private static string TransformExportRecipePriceListToXml(ExportTransformationData data)
    {
        var transformation = new ExportRecipePriceListXmlTransformation();
        var contents = transformation.Transform(data);
        return contents;
    }

    private static string TransformExportIngredientCSV(ExportTransformationData data)
    {
        var transformation = new ExportIngredientCsvTransformation();
        var contents = transformation.Transform(data);
        return contents;
    }

    private static string TransformExportIngredientXF1(ExportTransformationData data)
    {
        var transformation = new ExportIngredientXF1Transformation();
        var contents = transformation.Transform(data);
        return contents;
    }
    public static string TransformExportIngredientPriceListCSV(ExportTransformationData data)
    {
        var transformation = new ExportIngredientPriceListCsvTransformation();
        var contents = transformation.Transform(data);
        return contents;
    }

    public static string TransformExportCoefficientSetCSV(ExportTransformationData data)
    {
        var transformation = new ExportCoefficientSetCsvTransformation();
        var contents = transformation.Transform(data);
        return contents;
    }

    public static string TransformExportProductCSV(ExportTransformationData data)
    {
        var transformation = new ExportProductCsvTransformation();
        var contents = transformation.Transform(data);
        return contents;
    }

    public static string TransformExportRecipePriceListCSV(ExportTransformationData data)
    {
        var transformation = new ExportRecipePriceListCsvTransformation();
        var contents = transformation.Transform(data);
        return contents;
    }
    /// <summary>
    /// Used for the BestmixXML recipe layout only; other recipe layouts besides XF1 fall back to
    /// JSON in TransformExport.
    /// </summary>
    public static string TransformExportRecipeXml(ExportTransformationData data)
    {
        var transformation = new ExportRecipeXmlTransformation();
        var contents = transformation.Transform(data);
        return contents;
    }
    public static string TransformExportRecipeXf1(ExportTransformationData data)
    {
        var transformation = new ExportRecipeXF1Transformation();
        var contents = transformation.Transform(data);
        return contents;
    }
}
