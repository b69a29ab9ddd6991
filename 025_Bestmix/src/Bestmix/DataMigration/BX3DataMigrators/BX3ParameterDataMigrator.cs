/*
 * Gathers parameter definitions for several domain types and imports them as a single list.
 * Ingredient parameters are always loaded. The food application type adds recipe and origin
 * parameters, and any other type adds compound and ration parameters. ExportParameters builds each
 * group by running its parameter, description and field-list queries together. It then attaches
 * the children and stamps the group with a domain type name. The groups run one after another,
 * since each is awaited before the next starts, so the list keeps the order in which the groups
 * were added.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.DataMigration.Helpers;

using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3ParameterDataMigrator : DataMigratorBase<Parameter, BX3Parameter>
{
    public BX3ParameterDataMigrator(IDataMigrationSettings importSettings) : base(importSettings) { }

    public override async Task DoDataMigration(IDataMigrationOptions<Parameter> options)
    {
        // Ingredient parameters pass no code, so their @Code is bound to an empty string.
        var ingredientParameters = ExportParameters(BX3SQL.BX3IngredientParameter,
                                                    BX3SQL.BX3IngredientParameterDescription,
                                                    BX3SQL.BX3IngredientParameterFieldListItems,
                                                    BestmixDomainType.Ingredient.Name);

        List<BX3Parameter> parameters = new();

        parameters.AddRange(await ingredientParameters);

        if (ImportSettings.ApplicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFood.Name)
        {
            var recipeParameters = ExportParameters(BX3SQL.BX3RecipeParameter,
                                                    BX3SQL.BX3RecipeParameterDescription,
                                                    BX3SQL.BX3RecipeParameterFieldListItems,
                                                    BestmixDomainType.Recipe.Name);

            parameters.AddRange(await recipeParameters);

            // Only origin parameters receive a code, the first entry of options.Codes, which
            // assumes that list is not empty.
            var originParameters = ExportParameters(BX3SQL.BX3OriginParameter,
                                                    BX3SQL.BX3OriginParameterDescription,
                                                    BX3SQL.BX3OriginParameterFieldListItems,
                                                    BestmixDomainType.Origin.Name,
                                                    options.Codes[0]);

            parameters.AddRange(await originParameters);
        }
        else
        {
            // Compound parameters are labelled with the Recipe domain type name rather than a
            // separate compound type.
            var compoundParameters = ExportParameters(BX3SQL.BX3CompoundParameter,
                                                      BX3SQL.BX3CompoundParameterDescription,
                                                      BX3SQL.BX3CompoundParameterFieldListItems,
                                                      BestmixDomainType.Recipe.Name);

            parameters.AddRange(await compoundParameters);

            // Ration parameters have no field-list query, so every ration parameter ends up with
            // an empty FieldListValues list.
            var rationParameters = ExportParameters(BX3SQL.BX3RationParameter,
                                                    BX3SQL.BX3RationParameterDescription,
                                                    null,
                                                    BestmixDomainType.Ration.Name);

            parameters.AddRange(await rationParameters);
        }

        await ImportInBestmix(parameters, options);

    }

    private async Task<IList<BX3Parameter>> ExportParameters(string importParameterCommandText, string importParameterDescriptionCommandText, string importParameterFieldListItemsCommandText, string domainTypeName, string code = null)
    {
        Task<List<BX3Parameter>> getParametersTask = ExportFromSQL<BX3Parameter>(importParameterCommandText, command => command.Parameters.AddWithValue("@Code", code ?? string.Empty));
        Task<List<BX3Description>> getDescriptionsTask = ExportFromSQL<BX3Description>(importParameterDescriptionCommandText);
        // A null field-list query is replaced by an already completed task holding an empty list.
        // This keeps the Task.WhenAll call and the lookup below uniform for every group.
        Task<List<BX3ParameterFieldList>> getFieldListItemsTask = importParameterFieldListItemsCommandText is not null
                                                                  ? ExportFromSQL<BX3ParameterFieldList>(importParameterFieldListItemsCommandText)
                                                                  : Task.FromResult(new List<BX3ParameterFieldList>());

        await Task.WhenAll(getParametersTask, getDescriptionsTask, getFieldListItemsTask);

        var parameters = await getParametersTask;

        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);
        var fieldsById = (await getFieldListItemsTask).ToLookup(x => x.Id);

        foreach (var parameter in parameters)
        {
            parameter.Descriptions = descriptionsById[parameter.Id].ToList();
            parameter.FieldListValues = fieldsById[parameter.Id].ToList();
            // This name overwrites whatever the query may have set, so every parameter in a group
            // carries the name supplied by the caller.
            parameter.DomainTypeName = domainTypeName;
        }

        return parameters;
    }
}
