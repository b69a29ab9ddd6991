/*
 * Exercises KeywordParser on equation text: finding keyword occurrences with their line numbers
 * and arguments, checking codes against an IIdCodeMapping, translating quoted codes to ids and
 * back, and listing the entities an equation uses. The nested Mapping supplies the code tables for
 * every parser call that needs them, and it remembers the model it was last asked with. A parser
 * built for a domain type it does not support throws as soon as it is used.
 */
using Jaldatia.EquationKeywordParser.Enums;
using Jaldatia.EquationKeywordParser.Helpers;
using Jaldatia.EquationKeywordParser.Interfaces;
using Jaldatia.EquationKeywordParser.KeywordParser;
using Xunit;

namespace Bestmix.Tests.EquationKeywordParser;

public class KeywordParserTests
{
    // Nutrient codes CP/FAT have ids 11/12; coefficient C1 has id 7.
    class Mapping : IIdCodeMapping
    {
        /// <summary>
        /// Kept so a test can check which domain types the parser asked the mapping for.
        /// </summary>
        public IdCodeMappingModel LastModel;
        public Task<Dictionary<string, Dictionary<string, string>>> CreateIdCodeMapping(IdCodeMappingModel model)
        {
            LastModel = model;
            // The direction picks the key of each table: FromCodeToId gives "CP" -> "11", and
            // FromIdToCode gives "11" -> "CP".
            var codeToId = model.CodeMappingDirection == CodeMappingDirection.FromCodeToId;
            Dictionary<string, string> Map(params (string code, string id)[] pairs) =>
                pairs.ToDictionary(p => codeToId ? p.code : p.id, p => codeToId ? p.id : p.code);
            return Task.FromResult(new Dictionary<string, Dictionary<string, string>>
            {
                ["Nutrient"] = Map(("CP", "11"), ("FAT", "12")),
                ["Coefficient"] = Map(("C1", "7")),
            });
        }
    }

    /// <summary>
    /// The second equation line starts with an apostrophe, which makes it a comment. The third has
    /// spaces around the dot of Coefficients . Value and a quoted argument that holds a comma.
    /// </summary>
    const string Equation = "x = Analysis.OnProduct(\"CP\")\n' y = Analysis.OnProduct(\"FAT\")\nz = Coefficients . Value(\"C1\", \"a,b\") + Analysis.OnProduct(\"FAT\")";

    [Fact]
    public void Occurrences_skip_comments_and_carry_line_numbers_and_arguments()
    {
        var occurrences = new KeywordParser("Ingredient").GetKeywordOccurrences(Equation);

        Assert.Equal(3, occurrences.Count);
        Assert.Equal(new[] { 1, 3, 3 }, occurrences.Select(o => o.LineNumber));
        Assert.Equal(new[] { "Nutrient", "Coefficient", "Nutrient" }, occurrences.Select(o => o.Keyword.DomainTypeName));
        // "a,b" stays one argument because its comma sits inside quotes.
        Assert.Equal("C1", occurrences[1].GetArgument(0));
        Assert.Equal("a,b", occurrences[1].GetArgument(1));
    }

    [Fact]
    public async Task Validation_reports_unknown_codes_and_unquoted_code_arguments()
    {
        var parser = new KeywordParser("Ingredient");
        var mapping = new Mapping();

        // Every code in the equation is known to the mapping, so there are no errors. The mapping
        // is asked once for both domain types, in first-seen order.
        Assert.Empty(await parser.ValidateKeywords(Equation, mapping));
        Assert.Equal(new[] { "Nutrient", "Coefficient" }, mapping.LastModel.DomainTypeNames);

        // ASH is quoted but is no known Nutrient code. CP without quotes is not read as a code
        // argument and is reported as an invalid instruction.
        var errors = await parser.ValidateKeywords("Analysis.OnProduct(\"ASH\") + Analysis.OnProduct(CP)", mapping);
        Assert.Equal(2, errors.Count);
        Assert.Equal("Invalid Nutrient code: 'ASH' in 'Analysis.OnProduct(\"ASH\")' Line:1", errors[0].ToString());
        Assert.StartsWith("Invalid instruction: 'Analysis.OnProduct(CP)'", errors[1].ToString());
    }

    [Fact]
    public async Task Translation_between_codes_and_ids_round_trips()
    {
        var parser = new KeywordParser("Recipe");
        var mapping = new Mapping();
        const string withCodes = "Analysis.OnProduct(\"CP\") * 2 ' Analysis.OnProduct(\"FAT\")";

        // Only CP is replaced. The FAT after the apostrophe is a comment and stays as written, so
        // the reverse translation gives back the original text.
        var withIds = await parser.GetTranslatedEquation(withCodes, CodeMappingDirection.FromCodeToId, mapping);
        Assert.Equal("Analysis.OnProduct(\"11\") * 2 ' Analysis.OnProduct(\"FAT\")", withIds);
        Assert.Equal(withCodes, await parser.GetTranslatedEquation(withIds, CodeMappingDirection.FromIdToCode, mapping));

        // An unknown code stays as written; a domain type the mapping lacks is an error.
        Assert.Equal("Analysis.OnProduct(\"ASH\")", await parser.GetTranslatedEquation("Analysis.OnProduct(\"ASH\")", CodeMappingDirection.FromCodeToId, mapping));
        // Sites.Get names a domain type the mapping returns no table for, and that throws.
        await Assert.ThrowsAsync<Exception>(() => parser.GetTranslatedEquation("Sites.Get(\"S1\")", CodeMappingDirection.FromCodeToId, mapping));
    }

    [Fact]
    public async Task Used_entities_are_listed_once_each_in_first_seen_order()
    {
        var parser = new KeywordParser("Ingredient");

        // The appended CP repeats an entity already seen and is not listed again. Ids come back as
        // numbers parsed from the mapping's strings.
        var used = await parser.GetUsedEntitiesFromEquationWithCodes(Equation + " + Analysis.OnProduct(\"CP\")", new Mapping());

        Assert.Equal(new[] { ("Nutrient", 11), ("Coefficient", 7), ("Nutrient", 12) }, used);
    }

    [Fact]
    public void Unsupported_domain_type_is_refused()
    {
        // The error message names the refused domain type in quotes.
        var ex = Assert.Throws<Exception>(() => new KeywordParser("Customer").GetKeywordOccurrences("Sites.Get(\"S1\")"));
        Assert.Contains("'Customer'", ex.Message);
    }
}
