/*
 * Reads each import layout from text written to a temporary file, or round-trips export output
 * through the matching import, and checks the parsed recipes, ingredients, lots and stock lists.
 * ImportExportCatalogueFixture fills the process-wide catalogues before any test here runs. Some
 * imports go straight through a transformation class, and one goes through
 * ImportExportTransformationHelper, which picks the transformation from domain type and layout.
 * CSV imports take their delimiter and number signs from ConfigurationSettings. Data fills these
 * with semicolons and period decimals unless a test passes its own settings.
 */
using System.Globalization;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Export;
using Bestmix.ImportExport.Domain.Transformations.Import;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Tracking;
using Xunit;

namespace Bestmix.Tests.ImportExport;

/// <summary>
/// Fills the domain's catalogues and meta model as the program does at start-up
/// (RunFrameworkStartup), once per process: the tracker first, then the enums, then the meta model.
/// </summary>
public class ImportExportCatalogueFixture
{
    /// <summary>
    /// A static constructor runs at most once per process, however many classes use this fixture,
    /// so the catalogues are filled only once.
    /// </summary>
    static ImportExportCatalogueFixture()
    {
        NorrorelTracker.InitializeForTesting();
        NorrorelEnumInitializer.InitDomainEnumsForAssembly(typeof(BestmixDomainType).Assembly);
        NorrorelMetaModelInitializer.InitMetaModelFromAssembly(typeof(BestmixDomainType).Assembly);
    }
}

// The catalogues are process-wide; the classes that fill them run one after another.
[Collection("NorrorelCatalogues")]
public class ImportExportTransformationTests : IClassFixture<ImportExportCatalogueFixture>, IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary file, which Dispose deletes.
    /// </summary>
    private readonly string _file = Path.GetTempFileName();

    public void Dispose() => File.Delete(_file);

    /// <summary>
    /// Semicolon delimiter, period decimal sign and comma thousands separator.
    /// </summary>
    private static ConfigurationSettings CsvSettings() => new()
    {
        ImportExportDelimiter = BestmixDelimiter.Semicolon.Name,
        ImportExportDecimalSign = BestmixDecimalSign.Period.Name,
        ImportExportThousandSeparator = BestmixDecimalSign.Comma.Name,
    };

    /// <summary>
    /// Writes the content over the file and falls back to CsvSettings when no settings are given.
    /// </summary>
    private ImportTransformationData Data(string content, ConfigurationSettings? settings = null)
    {
        File.WriteAllText(_file, content);
        return new ImportTransformationData { TempFile = _file, DataLanguageCode = "EN", Settings = settings ?? CsvSettings() };
    }

    [Fact]
    public async Task IngredientCsv_reads_general_and_site_rows_and_stops_at_a_short_row()
    {
        // After the header come a row of nutrient codes and a row of units under the value
        // columns. An empty site means general values, and a site code means an overlay for that
        // site.
        var csv = "code;description;site;Protein;Fat\n" +
                  ";;;RE;RF\n" +
                  ";;;g/kg;g/kg\n" +
                  "ING1;Wheat;;110.5;20\n" +
                  "ING1;Wheat;S1;112;\n" +
                  "ING2;Barley\n" +
                  "ING3;Maize;;90;40\n";

        var result = (ImportExportIngredients)await new ImportIngredientCsvTransformation().Transform(Data(csv));

        // The short ING2 row (no site column) ends the import, so ING3 is never read.
        var ingredient = Assert.Single(result.Ingredients!);
        Assert.Equal("ING1", ingredient.IngredientCode);
        // Protein and Fat map to RE and RF through the code row, and 20 is read as 20.0.
        Assert.Equal(new[] { ("RE", 110.5), ("RF", 20.0) }, ingredient.Analysis.Select(x => (x.NutrientCode, x.Value!.Value)));
        // The unit row gives each analysis value its unit.
        Assert.Equal("g/kg", ingredient.Analysis[0].UnitCode);
        var overlay = Assert.Single(ingredient.SiteOverlays);
        // Only RE gets an S1 overlay, because the S1 row leaves Fat empty.
        Assert.Equal(("S1", "RE", 112.0), (overlay.SiteCode, overlay.NutrientCode, overlay.Value!.Value));
    }

    /// <summary>
    /// Each test replaces {0} with the second material's type code. An OptimisationBase of 4 is
    /// read as an absolute recipe.
    /// </summary>
    private const string RecipeXml = """
        <Transaction>
          <TransactionHeader><DataLanguage>EN</DataLanguage></TransactionHeader>
          <Compounds>
            <Compound>
              <CompoundHeader><Code>R1</Code><PlantCode>S1</PlantCode><OptimisationBase>4</OptimisationBase><BatchWeight>1000</BatchWeight></CompoundHeader>
              <Descriptions><Description><LanguageCode>EN</LanguageCode><DescriptionShort>Starter</DescriptionShort></Description></Descriptions>
              <Results><Periods><Period><PeriodCode>P1</PeriodCode>
                <Materials>
                  <Material><MaterialType>0</MaterialType><MaterialCode>ING1</MaterialCode><Weight>600</Weight></Material>
                  <Material><MaterialType>{0}</MaterialType><MaterialCode>PRE1</MaterialCode><Weight>400</Weight></Material>
                </Materials>
              </Period></Periods></Results>
            </Compound>
          </Compounds>
        </Transaction>
        """;

    [Fact]
    public async Task RecipeXml_reads_a_recipe_with_two_materials()
    {
        // With type 1, PRE1 comes back as a Recipe with version 1, and type 0 makes ING1 an
        // Ingredient with no version.
        var result = (ImportExportRecipes)await new ImportRecipeXmlTransformation().Transform(Data(RecipeXml.Replace("{0}", "1")));

        var recipe = Assert.Single(result.Recipes!);
        Assert.Equal(("R1", "S1", BestmixRecipeSubType.AbsoluteRecipe.Name), (recipe.RecipeCode, recipe.RecipeSiteCode, recipe.DomainSubTypeName));
        Assert.Equal("Starter", Assert.Single(recipe.Description).Description);
        // A single period becomes the recipe's own composition.
        Assert.Null(recipe.Dimensions);
        Assert.Equal(new[] { ("ING1", "Ingredient", (int?)null, 600.0), ("PRE1", "Recipe", (int?)1, 400.0) },
            recipe.Composition.Select(x => (x.MaterialCode, x.MaterialTypeName, x.MaterialVersion, x.IngoingWeight!.Value)));
    }

    [Fact]
    public async Task RecipeXml_rejects_an_unknown_material_type_code()
    {
        var transformation = new ImportRecipeXmlTransformation();

        // 7 is not a known material type code, so the import throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => transformation.Transform(Data(RecipeXml.Replace("{0}", "7"))));
    }

    [Fact]
    public async Task RecipeXml_reads_a_recipe_without_an_optimisation_base_as_percentual()
    {
        // Removing the element drops the optimisation base altogether.
        var xml = RecipeXml.Replace("{0}", "1").Replace("<OptimisationBase>4</OptimisationBase>", "");

        var result = (ImportExportRecipes)await new ImportRecipeXmlTransformation().Transform(Data(xml));

        Assert.Equal(BestmixRecipeSubType.PercentualRecipe.Name, Assert.Single(result.Recipes!).DomainSubTypeName);
    }

    [Fact]
    public async Task LotXml_reads_the_shelf_life_date_apart_from_the_intake_date()
    {
        // The intake and shelf-life dates are ISO dates in separate elements, and each must land
        // in its own property.
        var xml = "<BestmixLots><Lots><Lot><Code>L1</Code><IngredientCode>ING1</IngredientCode>" +
                  "<IntakeDate>2024-03-01</IntakeDate><ShelflifeDate>2024-09-01</ShelflifeDate></Lot></Lots></BestmixLots>";

        var result = (ImportExportLots)await new ImportLotXmlTransformation().Transform(Data(xml));

        var lot = Assert.Single(result.Lots);
        Assert.Equal((new DateTime(2024, 3, 1), new DateTime(2024, 9, 1)), (lot.IntakeDate!.Value, lot.ShelflifeDate!.Value));
    }

    [Fact]
    public async Task RecipeXf1_export_of_two_recipes_reads_back()
    {
        // R2 has no maximum, so a missing limit must survive the round trip as null.
        var recipes = new ImportExportRecipes
        {
            Recipes =
            [
                Recipe("R1", 1000, "ING1", 5, 10, "RE", 16),
                Recipe("R2", 500, "ING2", 1.5, null, "RF", 3.25),
            ]
        };
        var exported = new ExportRecipeXF1Transformation().Transform(new ExportTransformationData { Items = recipes, DataLanguageCode = "EN" });

        // The import is given OnProduct both as the material constraint type and as the analysis
        // base.
        var settings = new ConfigurationSettings { MaterialConstraintTypeName = "OnProduct", AnalysisBaseName = "OnProduct" };
        // XF1 files are CRLF files: the import ends a recipe at "ES\r\n".
        var read = (ImportExportRecipes)await new ImportRecipeXF1Transformation().Transform(Data(exported.ReplaceLineEndings("\r\n"), settings));

        // Recipes come back in their written order, with batch weights and the "Recipe R1"
        // description the helper wrote.
        Assert.Equal(new[] { "R1", "R2" }, read.Recipes!.Select(x => x.RecipeCode));
        Assert.Equal(new[] { 1000.0, 500.0 }, read.Recipes.Select(x => x.BatchWeight!.Value));
        Assert.Equal("Recipe R1", read.Recipes[0].Description[0].Description);
        Assert.Equal(new[] { ("ING1", (double?)5, (double?)10), ("ING2", (double?)1.5, (double?)null) },
            read.Recipes.Select(x => Assert.Single(x.MaterialConstraints)).Select(x => (x.MaterialCode, x.Minimum, x.Maximum)));
        Assert.Equal(new[] { ("RE", (double?)16), ("RF", (double?)3.25) },
            read.Recipes.Select(x => Assert.Single(x.NutrientConstraints)).Select(x => (x.NutrientCode, x.Minimum)));
    }

    /// <summary>
    /// R1 has an extra parameter list and R2 has none, and both recipes must be kept.
    /// </summary>
    private const string RecipeXmlSimple = """
        <Transaction>
          <TransactionHeader><DataLanguage>EN</DataLanguage></TransactionHeader>
          <RecipeList>
            <Recipe>
              <RecipeHeader><Code>R1</Code><PlantCode>S1</PlantCode></RecipeHeader>
              <BillOfMaterials><Material><MaterialType>I</MaterialType><MaterialCode>ING1</MaterialCode><Quantity>600</Quantity></Material></BillOfMaterials>
              <RecipeExtraParamList><RecipeExtraParam><ExtraParamCode>P1</ExtraParamCode><ValueN>2</ValueN></RecipeExtraParam></RecipeExtraParamList>
            </Recipe>
            <Recipe>
              <RecipeHeader><Code>R2</Code><PlantCode>S1</PlantCode></RecipeHeader>
              <BillOfMaterials><Material><MaterialType>I</MaterialType><MaterialCode>ING2</MaterialCode><Quantity>400</Quantity></Material></BillOfMaterials>
            </Recipe>
          </RecipeList>
        </Transaction>
        """;

    [Fact]
    public async Task RecipeXmlSimple_keeps_a_recipe_without_extra_parameters_and_a_file_without_recipes_gives_no_result()
    {
        // The helper's result may be null, hence the null-forgiving cast.
        var result = (ImportExportRecipes)(await ImportExportTransformationHelper.GetTransformImportResult(
            BestmixDomainType.Recipe, BestmixImportExportFileLayoutType.BestmixXMLSimple, Data(RecipeXmlSimple)))!;

        Assert.Equal(new[] { "R1", "R2" }, result.Recipes!.Select(x => x.RecipeCode));
        Assert.Equal("P1", Assert.Single(result.Recipes[0].ParameterValues).ParameterCode);
        Assert.Equal("ING2", Assert.Single(result.Recipes[1].Composition).MaterialCode);

        // Without a recipe list there is nothing to transform: the file goes on as it is.
        var withoutRecipes = "<Transaction><TransactionHeader><DataLanguage>EN</DataLanguage></TransactionHeader></Transaction>";
        // A file without a RecipeList gives null rather than an empty result.
        Assert.Null(await ImportExportTransformationHelper.GetTransformImportResult(
            BestmixDomainType.Recipe, BestmixImportExportFileLayoutType.BestmixXMLSimple, Data(withoutRecipes)));
    }

    [Fact]
    public async Task StockListCsv_reads_values_with_the_separators_of_the_settings()
    {
        // Comma decimal sign and period thousands separator, the reverse of en-US.
        var settings = new ConfigurationSettings
        {
            ImportExportDelimiter = BestmixDelimiter.Semicolon.Name,
            ImportExportDecimalSign = BestmixDecimalSign.Comma.Name,
            ImportExportThousandSeparator = BestmixDecimalSign.Period.Name,
        };
        // Under these settings, "12.500,5" reads as 12500.5 and "8.000" reads as 8000.
        var csv = "SL1;Stock;S1;ING1;12.500,5\n" +
                  "SL1;Stock;S1;ING2;8.000\n";
        var culture = CultureInfo.CurrentCulture;
        // en-US would read the period as a decimal point, so the expected values show that the
        // settings decide, not the culture.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        try
        {
            var result = (ImportExportStockLists)await new ImportStockListCsvTransformation().Transform(Data(csv, settings));

            // Both rows share the stock list code SL1, so they form one stock list with two site
            // values.
            Assert.Equal(new double?[] { 12500.5, 8000 }, Assert.Single(result.StockLists).StocklistSiteValues.Select(x => x.Value));
        }
        finally
        {
            // Restored in finally so later tests keep the original culture.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task IngredientXf1_export_reads_back_with_the_nutrient_and_site_codes_unpadded()
    {
        // One ingredient with one nutrient value and one S1 overlay for the same nutrient.
        var ingredients = new ImportExportIngredients
        {
            Ingredients =
            [
                new ImportExportIngredient
                {
                    IngredientCode = "ING1",
                    Description = [new ImportExportTranslation { LanguageCode = "EN", Description = "Wheat" }],
                    Analysis = [new ImportExportAnalysisValue { NutrientCode = "CP", Value = 16 }],
                    SiteOverlays = [new ImportExportAnalysisSiteValue { SiteCode = "S1", NutrientCode = "CP", Value = 17 }],
                }
            ]
        };
        var exported = new ExportIngredientXF1Transformation().Transform(new ExportTransformationData { Items = ingredients, DataLanguageCode = "EN" });

        // Line endings become CRLF before the import reads the XF1 text.
        var read = (ImportExportIngredients)await new ImportIngredientXF1Transformation().Transform(Data(exported.ReplaceLineEndings("\r\n")));

        var ingredient = Assert.Single(read.Ingredients!);
        // Codes come back exactly as written, so "CP" and "S1" compare equal without any trimming.
        Assert.Equal(("CP", 16.0), (Assert.Single(ingredient.Analysis).NutrientCode, ingredient.Analysis[0].Value!.Value));
        var overlay = Assert.Single(ingredient.SiteOverlays);
        Assert.Equal(("S1", "CP", 17.0), (overlay.SiteCode, overlay.NutrientCode, overlay.Value!.Value));
    }

    /// <summary>
    /// Builds a percentual recipe with an empty composition, one material constraint and one
    /// nutrient constraint that holds only a minimum. Site, version and animal type are the same
    /// for every recipe.
    /// </summary>
    private static ImportExportRecipe Recipe(string code, double batchWeight, string material, double? min, double? max, string nutrient, double nutrientMin) => new()
    {
        RecipeCode = code,
        RecipeSiteCode = "S1",
        RecipeVersion = 1,
        BatchWeight = batchWeight,
        AnimalTypeCode = "PG",
        DomainSubTypeName = BestmixRecipeSubType.PercentualRecipe.Name,
        Description = [new ImportExportTranslation { LanguageCode = "EN", Description = $"Recipe {code}" }],
        Composition = [],
        MaterialConstraints = [new ImportExportMaterialConstraint { MaterialCode = material, Minimum = min, Maximum = max }],
        NutrientConstraints = [new ImportExportNutrientConstraint { NutrientCode = nutrient, Minimum = nutrientMin }],
    };
}
