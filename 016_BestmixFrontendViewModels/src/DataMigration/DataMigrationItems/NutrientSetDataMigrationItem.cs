using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using System;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

/// <summary>
/// Represents the data migration settings and operations for importing nutrient sets from BX3 into Bestmix.
/// </summary>
public class NutrientSetDataMigrationItem : DataMigrationItem<NutrientSet>
{
    /// <summary>
    /// Gets the general data migration blob. Read-only, created once in the constructor and not changed.
    /// </summary>
    /// <value>
    /// The general data migration blob.
    /// </value>
    public GeneralDataMigrationSettings ImportSettings { get; }

    /// <summary>
    /// Gets or sets the identifier of the place where the migrated object has to be saved in the database.
    /// </summary>
    /// <value>
    /// The folder identifier.
    /// </value>
    [RequiredField]
    public int? FolderId { get; set; }

    /// <summary>
    /// Gets or sets the animal type identifier for food nutrient sets.
    /// </summary>
    /// <value>
    /// The animal type identifier.
    /// </value>
    [RequiredField]
    public int? AnimalTypeId { get; set; }

    /// <summary>
    /// Compared by name, so the food screen is chosen only when the settings carry exactly the food
    /// application type name; any other value, including null, is treated as non-food.
    /// </summary>
    private bool _isFood => ImportSettings.ApplicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFood.Name;

    /// <summary>
    /// Initializes a new instance of the <see cref="NutrientSetDataMigrationItem"/> class.
    /// </summary>
    /// <param name="importSettings">The general data migration settings.</param>
    public NutrientSetDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        // Kept by reference, so the item reads from the same settings object the caller passed in
        // rather than from a copy.
        ImportSettings = importSettings;
    }

    /// <summary>
    /// Creates the import options context.
    /// </summary>
    /// <param name="viewModel">The view model.</param>
    /// <param name="migrationType">Type of the migration.</param>
    /// <returns>The import options context.</returns>
    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var ctx = new NorrorelFormContext<NutrientSetDataMigrationItem>()
            {
                Entity = this
            };

        // Folder pick (NutrientSet lookup)
        var folderList = await viewModel.ApiClient.GetListObjects<ListFolder>();
        var folderCtx = viewModel.GridContextBuilder
            .CreateTreeContext(folderList)
            .WithLookupValueMember(x => x.Id);
        // Limits the tree to folders typed "NutrientSet", so the chosen folder always belongs to
        // this object type.
        folderCtx.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "NutrientSet");

        ctx.AddFieldLookupedit(
            Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Folder,
            x => x.FolderId,
            folderCtx,
            Norrorel.Framework.Enums.DisplayWidth.Double,
            async (id) => FolderId = id);

        // The animal type field is shown only for food migrations; for other types AnimalTypeId
        // stays null and is passed on as null.
        if (_isFood)
        {
            var animalTypeList = await viewModel.ApiClient.GetListObjects<ListAnimalType>();
            var animalTypeCtx = viewModel.GridContextBuilder
                .CreateLookupEditContext(animalTypeList)
                .WithLookupValueMember(x => x.Id);

            ctx.AddFieldLookupedit(
                BestmixToken.Field_AnimalType,
                x => x.AnimalTypeId,
                animalTypeCtx,
                Norrorel.Framework.Enums.DisplayWidth.Double,
                async (id) => AnimalTypeId = id);
        }

        return ctx;
    }

    /// <summary>
    /// Creates the data migrator.
    /// </summary>
    /// <param name="viewModelFacade">The view model facade.</param>
    /// <returns>The data migrator.</returns>
    protected override IDataMigrator<NutrientSet> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        return new BX3NutrientSetDataMigrator(viewModelFacade);
    }

    /// <summary>
    /// Creates the data migration options.
    /// </summary>
    /// <param name="viewModelFacade">The view model facade.</param>
    /// <returns>The data migration options.</returns>
    protected override IDataMigrationOptions<NutrientSet> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        var options = base.CreateDataMigrationOptions(viewModelFacade);
        // FolderId is marked required, so the form is expected to have filled it; if it is still
        // null here, .Value throws InvalidOperationException.
        options.ImportFolder = new Folder { Id = FolderId!.Value };
        // Copied as given, including null when the animal type field was not shown.
        options.AnimalTypeId = AnimalTypeId;
        return options;
    }
}
