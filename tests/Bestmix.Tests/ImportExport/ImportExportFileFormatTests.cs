/*
 * Each test writes text into one temporary file, hands it to an import transformation through
 * ImportTransformationData, and checks the objects read back. Most tests make that text by running
 * the matching export first. The class fixture fills the process-wide catalogues before any test
 * runs, and the shared collection keeps these tests from running alongside other classes that use
 * those catalogues. A culture changed by a test is put back in a finally block.
 */
using System.Globalization;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.ImportExport.Domain.ImportExportData;
using Bestmix.ImportExport.Domain.Transformations.Dtos;
using Bestmix.ImportExport.Domain.Transformations.Export;
using Bestmix.ImportExport.Domain.Transformations.Import;
using Xunit;

namespace Bestmix.Tests.ImportExport;

/// <summary>
/// The DAT, EXP and ASCII layouts and the CSV forecast list, each through the
/// transformation the import/export helper builds for its kind and layout.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ImportExportFileFormatTests : IClassFixture<ImportExportCatalogueFixture>, IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temporary file, which
    /// Dispose deletes.
    /// </summary>
    private readonly string _file = Path.GetTempFileName();

    public void Dispose() => File.Delete(_file);

    /// <summary>
    /// Overwrites the file on every call. Settings stay null unless a caller passes them.
    /// </summary>
    private ImportTransformationData Data(string content, ConfigurationSettings? settings = null)
    {
        File.WriteAllText(_file, content);
        return new ImportTransformationData { TempFile = _file, DataLanguageCode = "EN", Settings = settings };
    }

    /// <summary>
    /// P1 has two components and one nutrient, and P2 has one component and two nutrients, so lists
    /// of one item and of several items are both read back.
    /// </summary>
    private static ImportExportProducts TwoProducts() => new()
    {
        Products =
        [
            Product("P1", "Starter", 1000, [("ING1", 60, 600), ("ING2", 40, 400)], [("RE", 16.5)]),
            Product("P2", "Grower", 500, [("ING1", 100, 500)], [("RF", 3.25), ("RE", 12)]),
        ]
    };

    /// <summary>
    /// Site, version, animal type, dates and user are the same for every product. Only the code,
    /// description, batch weight, composition and analysis vary.
    /// </summary>
    private static ImportExportProduct Product(string code, string description, double batchWeight,
        (string Code, double Percentage, double Batch)[] composition, (string Code, double Value)[] analysis) => new()
    {
        ProductCode = code,
        ProductSiteCode = "S1",
        ProductVersion = 2,
        AnimalTypeCode = "PG",
        BatchWeight = batchWeight,
        CreatedOn = new DateTime(2024, 3, 1),
        ModifiedOn = new DateTime(2024, 3, 2),
        ModifiedBy = "tester",
        Description = [new ImportExportTranslation { LanguageCode = "EN", Description = description }],
        Composition = composition.Select(x => new ImportExportCompositionValue { MaterialCode = x.Code, Percentage = x.Percentage, RoundedBatch = x.Batch }).ToList(),
        Analysis = analysis.Select(x => new ImportExportAnalysisValue { NutrientCode = x.Code, Value = x.Value }).ToList(),
    };

    [Fact]
    public async Task ProductDat_export_of_two_products_reads_back_through_the_product_exp_import()
    {
        // A fixed export time and the invariant number format keep the written text independent of
        // the clock and the current culture.
        var exported = new ExportProductDatTransformation().Transform(new ExportTransformationData
        {
            Items = TwoProducts(),
            DataLanguageCode = "EN",
            ExportDateTime = new DateTime(2024, 3, 4, 13, 5, 0),
            NumberFormatInfo = NumberFormatInfo.InvariantInfo,
        });

        // The DAT file is an "FM" file, which the product EXP import reads.
        var read = (ImportExportProducts)await new ImportProductExpTransformation().Transform(Data(exported));

        // Both products come back in the written order, each with its site and batch weight.
        Assert.Equal(new[] { ("P1", "S1", 1000.0), ("P2", "S1", 500.0) },
            read.Products!.Select(x => (x.ProductCode, x.ProductSiteCode, x.BatchWeight!.Value)));
        Assert.Equal(new[] { "Starter", "Grower" }, read.Products.Select(x => Assert.Single(x.Description).Description));
        // Percentages are written and read back as shares.
        Assert.Equal(new[] { ("ING1", 0.6), ("ING2", 0.4) }, read.Products[0].Composition.Select(x => (x.MaterialCode, x.IngoingWeight!.Value)));
        // Each composition line is also read back as a material constraint for the same material
        // code.
        Assert.Equal(new[] { "ING1", "ING2" }, read.Products[0].MaterialConstraints.Select(x => x.MaterialCode));
        // The analysis keeps P2's given order, with RF before RE.
        Assert.Equal(new[] { ("RF", 3.25), ("RE", 12.0) }, read.Products[1].Analysis.Select(x => (x.NutrientCode, x.Value!.Value)));
    }

    [Fact]
    public async Task ProductDat_export_under_a_culture_with_another_date_separator_reads_back_its_dates()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes dates with dots, and the import must still parse what the export wrote
        // under that culture.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        string exported;
        try
        {
            exported = new ExportProductDatTransformation().Transform(new ExportTransformationData
            {
                Items = TwoProducts(),
                DataLanguageCode = "EN",
                ExportDateTime = new DateTime(2024, 3, 4, 13, 5, 0),
                NumberFormatInfo = NumberFormatInfo.InvariantInfo,
            });
        }
        finally
        {
            // Restored in finally so later tests run under the original culture.
            CultureInfo.CurrentCulture = culture;
        }

        var read = (ImportExportProducts)await new ImportProductExpTransformation().Transform(Data(exported));

        // P1's created and modified dates survive the round trip unchanged.
        Assert.Equal((new DateTime(2024, 3, 1), new DateTime(2024, 3, 2)), (read.Products![0].CreatedOn!.Value, read.Products[0].ModifiedOn!.Value));
    }

    [Fact]
    public async Task ProductXf1_file_with_LF_line_endings_reads_each_product()
    {
        var exported = new ExportProductXF1Transformation().Transform(new ExportTransformationData { Items = TwoProducts(), DataLanguageCode = "EN" });

        // The export's line endings are turned into bare LF before the import reads the text.
        var read = (ImportExportProducts)await new ImportProductXF1Transformation().Transform(Data(exported.ReplaceLineEndings("\n")));

        Assert.Equal(new[] { "P1", "P2" }, read.Products!.Select(x => x.ProductCode));
    }

    [Fact]
    public async Task RecipeExp_reads_two_recipes_with_their_nutrient_and_ingredient_limits()
    {
        // A hand-written EXP recipe header. The site S1 given here is the site of every recipe
        // read from the file.
        string[] header = ["\"SGLMIX\",\",.\",", "\"S1\",", "\"LP\",", "\"EXP\",", "\"04/03/24\",", "\"13:05:00\",", "4,0,0,1,1,", "0,"];
        // Code, description, body length, then created, modified, user, batch weight, animal type and the body's last line.
        static string[] Body(string code, string description, int batchWeight) =>
            [$"\"{code}\",", $"\"{description}\",", "6,", "\"01/03/24\",", "\"02/03/24\",", "\"tester\",", $"{batchWeight},", "\"PG\",", "\" \","];
        // Each list is preceded by a line holding its count: R1 has 3 nutrient lines and 2
        // ingredient lines, and R2 has one ingredient line. R1 also carries a quoted memo.
        string[] lines =
        [
            .. header,
            .. Body("R1", "Starter", 1000), "0,", "0,", "1,", "1,\"Check the fat\"",
            // Nutrient lines: min flag, min, max flag, max, use, code; a flag of 0 sets the limit.
            "3,", "0,5.5,1,0,1,\"RE\"", "1,0,0,8,0,\"RF\"", "0,0,0,0,1,\"RA\"",
            // Ingredient lines: min flag, min, max flag, max, code.
            "2,", "0,10,0,20,\"ING1\"", "1,0,1,0,\"ING2\"",
            // A trailing skip block before the next recipe.
            "0,",
            .. Body("R2", "Grower", 500), "0,", "0,", "0,", "0,", "1,", "0,50,1,0,\"ING3\"",
        ];

        // The lines are joined with CRLF.
        var read = (ImportExportRecipes)await new ImportRecipeExpTransformation().Transform(Data(string.Join("\r\n", lines)));

        Assert.Equal(new[] { ("R1", "S1", 1000.0, "PG"), ("R2", "S1", 500.0, "PG") },
            read.Recipes!.Select(x => (x.RecipeCode, x.RecipeSiteCode, x.BatchWeight!.Value, x.AnimalTypeCode)));
        Assert.Equal(new[] { "Check the fat", null }, read.Recipes.Select(x => x.Memo));
        // RA has both limits at zero and is left out.
        Assert.Equal(new[] { ("RE", (double?)5.5, (double?)null, (bool?)true), ("RF", null, 8, false) },
            read.Recipes[0].NutrientConstraints.Select(x => (x.NutrientCode, x.Minimum, x.Maximum, x.Use)));
        // ING1 keeps its limits of 10 and 20. ING2 has both flags set to 1 and so has no limits.
        // ING3 keeps only its minimum of 50.
        Assert.Equal(new[] { ("ING1", (double?)10, (double?)20), ("ING2", null, null), ("ING3", 50, null) },
            read.Recipes.SelectMany(x => x.MaterialConstraints).Select(x => (x.MaterialCode, x.Minimum, x.Maximum)));
    }

    [Fact]
    public void ProductAscii_export_writes_checksummed_80_character_records_per_product()
    {
        var exported = new ExportProductAsciiTransformation().Transform(new ExportTransformationData { Items = TwoProducts(), DataLanguageCode = "EN" });

        // The text ends with CRLF, so the last part of the split is empty and is dropped.
        var lines = exported.Split("\r\n")[..^1];
        // A header, then per product B, C, one E per component and one G per nutrient.
        Assert.Equal("ABCEEGBCEGG", string.Concat(lines.Select(x => x[0])));
        // The 78 characters plus the CRLF make each record 80 characters long.
        Assert.All(lines, x => Assert.Equal(78, x.Length));
        // The header carries the product count, 2, written as three digits.
        Assert.Equal("002", lines[0][18..21]);
        Assert.Equal("B001P1         S1PG0002P1      P1                  N000200001", lines[1][..61]);
        // The eighth record is P2's C record, carrying its description and its batch weight of
        // 500.
        Assert.Equal("C002Grower                                    500.000           0.000E1000", lines[7][..74]);
        // 75 characters of fields, then the position-weighted checksum of them (mod 1000).
        Assert.Equal("E002ING2               100ING2     ING2          40.00000        400.000000289", lines[4]);
    }

    [Fact]
    public async Task ForecastListCsv_rejects_a_row_missing_the_amount_column()
    {
        // The third row lacks the fifth column.
        var csv = "F1;Week 1;R1;S1;100\n" +
                  "F1;Week 1;R2;S1;250.5\n" +
                  "F2;Week 2;R1;S1\n";
        var settings = new ConfigurationSettings
        {
            ImportExportDelimiter = BestmixDelimiter.Semicolon.Name,
            ImportExportDecimalSign = BestmixDecimalSign.Period.Name,
            ImportExportThousandSeparator = BestmixDecimalSign.Comma.Name,
        };

        // The import fails on that row with CsvHelper's MissingFieldException instead of skipping
        // it.
        await Assert.ThrowsAsync<CsvHelper.MissingFieldException>(() => new ImportForecastListsCsvTransformation().Transform(Data(csv, settings)));
    }
}
