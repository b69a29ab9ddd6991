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
    private readonly string _file = Path.GetTempFileName();

    public void Dispose() => File.Delete(_file);

    private static ConfigurationSettings CsvSettings() => new()
    {
        ImportExportDelimiter = BestmixDelimiter.Semicolon.Name,
        ImportExportDecimalSign = BestmixDecimalSign.Period.Name,
        ImportExportThousandSeparator = BestmixDecimalSign.Comma.Name,
    };

    private ImportTransformationData Data(string content, ConfigurationSettings? settings = null)
    {
        File.WriteAllText(_file, content);
        return new ImportTransformationData { TempFile = _file, DataLanguageCode = "EN", Settings = settings ?? CsvSettings() };
    }

    [Fact]
    public async Task IngredientCsv_reads_general_and_site_rows_and_stops_at_a_short_row()
    {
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
        Assert.Equal(new[] { ("RE", 110.5), ("RF", 20.0) }, ingredient.Analysis.Select(x => (x.NutrientCode, x.Value!.Value)));
        Assert.Equal("g/kg", ingredient.Analysis[0].UnitCode);
        var overlay = Assert.Single(ingredient.SiteOverlays);
        Assert.Equal(("S1", "RE", 112.0), (overlay.SiteCode, overlay.NutrientCode, overlay.Value!.Value));
    }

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

        await Assert.ThrowsAsync<InvalidOperationException>(() => transformation.Transform(Data(RecipeXml.Replace("{0}", "7"))));
    }

    [Fact]
    public async Task RecipeXf1_export_of_two_recipes_reads_back()
    {
        var recipes = new ImportExportRecipes
        {
            Recipes =
            [
                Recipe("R1", 1000, "ING1", 5, 10, "RE", 16),
                Recipe("R2", 500, "ING2", 1.5, null, "RF", 3.25),
            ]
        };
        var exported = new ExportRecipeXF1Transformation().Transform(new ExportTransformationData { Items = recipes, DataLanguageCode = "EN" });

        var settings = new ConfigurationSettings { MaterialConstraintTypeName = "OnProduct", AnalysisBaseName = "OnProduct" };
        // XF1 files are CRLF files: the import ends a recipe at "ES\r\n".
        var read = (ImportExportRecipes)await new ImportRecipeXF1Transformation().Transform(Data(exported.ReplaceLineEndings("\r\n"), settings));

        Assert.Equal(new[] { "R1", "R2" }, read.Recipes!.Select(x => x.RecipeCode));
        Assert.Equal(new[] { 1000.0, 500.0 }, read.Recipes.Select(x => x.BatchWeight!.Value));
        Assert.Equal("Recipe R1", read.Recipes[0].Description[0].Description);
        Assert.Equal(new[] { ("ING1", (double?)5, (double?)10), ("ING2", (double?)1.5, (double?)null) },
            read.Recipes.Select(x => Assert.Single(x.MaterialConstraints)).Select(x => (x.MaterialCode, x.Minimum, x.Maximum)));
        Assert.Equal(new[] { ("RE", (double?)16), ("RF", (double?)3.25) },
            read.Recipes.Select(x => Assert.Single(x.NutrientConstraints)).Select(x => (x.NutrientCode, x.Minimum)));
    }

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
