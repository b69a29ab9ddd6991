/*
 * Reads equation data from a BX3 SQL source, attaches related rows to each equation and passes the
 * result to the base class's ImportInBestmix. The queries are started together and awaited before
 * any data is combined. Descriptions, ingredient links and parameter field-list items are grouped
 * into lookups by a parent id and attached to the matching record. Nutrients, coefficients,
 * parameters and plants are loaded once and given to every equation. Import runs only after all of
 * this is attached.
 */
#nullable enable

using Bestmix.DataMigration.Helpers;
using Microsoft.Data.SqlClient;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3EquationDataMigrator(IDataMigrationSettings importSettings) : DataMigratorBase<Equation, BX3Equation>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<Equation> options)
    {
        var getIngredientEquationsTask = ExportEquationFromBX3(BX3SQL.BX3IngredientEquation, BX3SQL.BX3IngredientEquationDescription);
        // When SourceCode is null, an empty string is bound to @Code, so the query always gets a
        // value.
        var getIngredientsWithLinkTask = ExportFromSQL<BX3IngredientEquationLink>(BX3SQL.BX3IngredientEquationLink, command => command.Parameters.AddWithValue("@Code", ImportSettings.SourceCode ?? string.Empty));
        var getNutrsTask = ExportFromSQL<BX3Nutrient>(BX3SQL.BX3Nutrient);
        var getCoefficientsTask = ExportFromSQL<BX3Coefficient>(BX3SQL.BX3Coefficient);
        var getParametersTask = ExportFromSQL<BX3Parameter>(BX3SQL.BX3IngredientParameter);
        var getFieldListItemsTask = ExportFromSQL<BX3ParameterFieldList>(BX3SQL.BX3IngredientParameterFieldListItems);
        var getPlantsTask = ExportFromSQL<BX3Plant>(BX3SQL.BX3Plant);
        await Task.WhenAll(getIngredientEquationsTask, getIngredientsWithLinkTask, getNutrsTask, getCoefficientsTask, getParametersTask, getFieldListItemsTask);
        //BX3 specific
        var nutrients = await getNutrsTask;
        var coefficients = await getCoefficientsTask;
        var parameters = await getParametersTask;

        var plants = await getPlantsTask;

        // Field-list items are matched to a parameter when their Id equals the parameter's Id.
        var parameterfieldLists = (await getFieldListItemsTask).ToLookup(x => x.Id);
        foreach (var parameter in parameters)
        {
            parameter.FieldListValues = parameterfieldLists.GetValueOrEmpty(parameter.Id).ToList();
        }
        var ingredientEquations = await getIngredientEquationsTask;
        var ingredientsWithLinks = (await getIngredientsWithLinkTask).ToLookup(x => x.Id);
        // Only ingredient links are chosen per equation, by equal Id; the other four lists are
        // assigned to every equation unfiltered.
        foreach (var ingredient in ingredientEquations)
        {
            ingredient.IngredientLinks = ingredientsWithLinks.GetValueOrEmpty(ingredient.Id).ToList();
            ingredient.Nutrients = nutrients;
            ingredient.Coefficients = coefficients;
            ingredient.Parameters = parameters;
            ingredient.Plants = plants;
        }

        var bestmixG3Equations = new List<BX3Equation>(ingredientEquations);

        await ImportInBestmix(bestmixG3Equations, options);
    }


    /// <summary>
    /// Runs the equation and description queries concurrently, then attaches each description to
    /// the equation whose Id equals its IdOfParent.
    /// </summary>
    private async Task<IList<BX3Equation>> ExportEquationFromBX3(string importGroupCommandText, string importGroupDescriptionCommandText)
    {
        var getEquationsTask = ExportFromSQL<BX3Equation>(importGroupCommandText);
        var getDescriptionsTask = ExportFromSQL<BX3Description>(importGroupDescriptionCommandText);
        await Task.WhenAll(getEquationsTask, getDescriptionsTask);

        //BX3 specific
        var equations = await getEquationsTask;
        var descriptions = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);
        foreach (var e in equations)
        {
            e.Descriptions = descriptions.GetValueOrEmpty(e.Id).ToList();
        }
        return equations;
    }
}
