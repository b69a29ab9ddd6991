/*
 * Collects folder groups from the old database for many domain types and imports them as a single
 * batch. For each type, one query reads the groups and a second reads their descriptions, and
 * MigratorHelper.GetGroupData merges the two into BX3Group records tagged with the domain type
 * name. All exports are started together and awaited as a set. Groups common to every application
 * type are always kept, while feed-only or food-only groups are kept according to the application
 * type in the settings.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using static Bestmix.DataMigration.Sql.BX3SQL;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3FolderDataMigrator : DataMigratorBase<Folder, BX3Group>
{
    public BX3FolderDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
    {
    }

    /// <summary>
    /// Every export task is started before anything is awaited, so all queries run concurrently.
    /// That includes the queries for the application type that is not in use.
    /// </summary>
    public override async Task DoDataMigration(IDataMigrationOptions<Folder> options)
    {
        var getNutrientGroupsTask = ExportGroups(BX3GroupNutrient, BX3GroupNutrientDescription
            , BestmixDomainType.Nutrient.Name);
        var getAnimalTypeGroupsTask = ExportGroups(BX3GroupAnimalType, BX3GroupAnimalTypeDescription
            , BestmixDomainType.AnimalType.Name);
        var getUserGroupsTask = ExportGroups(BX3GroupUser, BX3GroupUserDescription,
            BestmixDomainType.User.Name);
        var getCoefficientGroupsTask = ExportGroups(BX3GroupCoefficient, BX3GroupCoefficientDescription,
            BestmixDomainType.Coefficient.Name);
        var getCoefficientSetGroupsTask = ExportGroups(BX3GroupCoefficientSet, BX3GroupCoefficientSetDescription,
            BestmixDomainType.CoefficientSet.Name);
        var getCompanyGroupsTask = ExportGroups(BX3GroupCompany, BX3GroupCompanyDescription,
            BestmixDomainType.Customer.Name);
        var getIngredientGroupsTask = ExportGroups(BX3GroupIngredient, BX3GroupIngredientDescription,
            BestmixDomainType.Ingredient.Name);
        var getIngredientPricelistGroupsTask = ExportGroups(BX3GroupIngredientPricelist
            , BX3GroupIngredientPricelistDescription, BestmixDomainType.IngredientPricelist.Name);
        var getFeedRecipeGroupsTask = ExportGroups(BX3GroupCompound, BX3GroupCompoundDescription,
            BestmixDomainType.Recipe.Name);
        var getFoodRecipeGroupsTask = ExportGroups(BX3GroupRecipe, BX3GroupRecipeDescription,
            BestmixDomainType.Recipe.Name);
        var getProductGroupsTask = ExportGroups(BX3GroupProduct, BX3GroupProductDescription,
            BestmixDomainType.Product.Name);
        // Product and ProductMaster read the same group and description queries but are tagged
        // with different domain type names, so each source group is imported once per type.
        var getProductMasterGroupsTask = ExportGroups(BX3GroupProduct, BX3GroupProductDescription,
            BestmixDomainType.ProductMaster.Name);
        var getLabelGroupsTask = ExportGroups(BX3GroupLabel, BX3GroupLabelDescription,
            BestmixDomainType.Label.Name);
        var getArticleGroupsTask = ExportGroups(BX3GroupArticle, BX3GroupArticleDescription,
            BestmixDomainType.Article.Name);
        var getRecipeParameterGroupsTask = ExportGroups(BX3GroupRecipeParameter, BX3GroupRecipeParameterDescription,
            BestmixDomainType.Parameter.Name);
        var getRationGroupsTask =
            ExportGroups(BX3GroupRation, BX3GroupRationDescription, BestmixDomainType.Ration.Name);
        // PackagingMaterial reuses the Article queries in the same way, so in a food migration the
        // article groups appear twice, under two domain types.
        var getPackagingMaterialGroupsTask = ExportGroups(BX3GroupArticle, BX3GroupArticleDescription
            , BestmixDomainType.PackagingMaterial.Name);

        // If any export fails, this await throws and nothing is imported.
        await Task.WhenAll(getNutrientGroupsTask, getAnimalTypeGroupsTask, getUserGroupsTask,
            getCoefficientGroupsTask,
            getCompanyGroupsTask, getCoefficientSetGroupsTask, getIngredientGroupsTask,
            getIngredientPricelistGroupsTask,
            getFeedRecipeGroupsTask, getProductGroupsTask,
            getProductMasterGroupsTask, getLabelGroupsTask,
            getArticleGroupsTask,
            getFoodRecipeGroupsTask, getRecipeParameterGroupsTask, getPackagingMaterialGroupsTask
        );

        // Groups are appended in a fixed order: common types first, then the feed or food types.
        List<BX3Group> groups = [];
        groups.AddRange(await getNutrientGroupsTask);
        groups.AddRange(await getAnimalTypeGroupsTask);
        groups.AddRange(await getUserGroupsTask);
        groups.AddRange(await getCoefficientGroupsTask);
        groups.AddRange(await getCoefficientSetGroupsTask);
        groups.AddRange(await getCompanyGroupsTask);
        groups.AddRange(await getIngredientGroupsTask);
        groups.AddRange(await getIngredientPricelistGroupsTask);
        groups.AddRange(await getArticleGroupsTask);

        // When the application type matches neither feed nor food, only the common groups
        // collected above are imported.
        if (ImportSettings.ApplicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFeed.Name)
        {
            // Feed recipes come from the compound queries, and food recipes come from the recipe
            // queries. Both are tagged as Recipe.
            groups.AddRange(await getFeedRecipeGroupsTask);
            groups.AddRange(await getProductGroupsTask);
            groups.AddRange(await getProductMasterGroupsTask);
            groups.AddRange(await getLabelGroupsTask);
            groups.AddRange(await getRationGroupsTask);
        }
        else if (ImportSettings.ApplicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFood.Name)
        {
            groups.AddRange(await getFoodRecipeGroupsTask);
            groups.AddRange(await getRecipeParameterGroupsTask);
            groups.AddRange(await getPackagingMaterialGroupsTask);
        }

        // LINQ OrderBy is stable, so groups with the same IdOfParent keep the order in which they
        // were appended above.
        await ImportInBestmix(groups.OrderBy(x => x.IdOfParent).ToList(), options);
    }

    /// <summary>
    /// Returns a task for one domain type's groups, built from its pair of queries.
    /// </summary>
    private async Task<IList<BX3Group>> ExportGroups(string importGroupCommandText
        , string importGroupDescriptionCommandText, string DomainTypeName)
    {
        // Neither query is awaited here. Both are handed to the helper still running, so they
        // proceed in parallel.
        var groupsTask = ExportFromSQL<BX3Group>(importGroupCommandText);
        var descriptionsTask = ExportFromSQL<BX3Description>(importGroupDescriptionCommandText);

        return await MigratorHelper.GetGroupData(DomainTypeName, groupsTask, descriptionsTask);
    }
}
