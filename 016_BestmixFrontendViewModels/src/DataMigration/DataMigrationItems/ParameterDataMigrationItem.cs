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
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Enums;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

/// <summary>
/// Represents the data migration settings and operations for importing parameters from BX3 into Bestmix.
/// </summary>
public class ParameterDataMigrationItem : DataMigrationItem<Parameter>
{
    /// <summary>
    /// Gets the general data migration blob. Read-only, created once in the constructor and not changed.
    /// </summary>
    /// <value>
    /// The general data migration blob.
    /// </value>
    public GeneralDataMigrationSettings ImportSettings { get; }

    /// <summary>
    /// Compared by name; any application type other than food, including null, shows the ration
    /// prefix field instead of the origin fields.
    /// </summary>
    private bool _isFood => ImportSettings.ApplicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFood.Name;

    /// <summary>
    /// Gets or sets the identifier of the place where the migrated object has to be saved in the database.
    /// </summary>
    /// <value>
    /// The folder identifier.
    /// </value>
    [RequiredField]
    public int? FolderId { get; set; }

    /// <summary>
    /// Gets or sets the prefix ingredient parameter.
    /// </summary>
    /// <value>
    /// The prefix ingredient parameter.
    /// </value>
    [MaxLength(4)]
    public string PrefixIngredientParameter { get => ImportSettings.PrefixIngredientParameter; set => ImportSettings.PrefixIngredientParameter = value; }

    /// <summary>
    /// Gets or sets the prefix recipe parameter.
    /// </summary>
    /// <value>
    /// The prefix recipe parameter.
    /// </value>
    [MaxLength(4)]
    public string PrefixRecipeParameter { get => ImportSettings.PrefixRecipeParameter; set => ImportSettings.PrefixRecipeParameter = value; }

    /// <summary>
    /// Gets or sets the prefix origin parameter.
    /// </summary>
    /// <value>
    /// The prefix origin parameter.
    /// </value>
    [MaxLength(4)]
    public string PrefixOriginParameter { get => ImportSettings.PrefixOriginParameter; set => ImportSettings.PrefixOriginParameter = value; }

    /// <summary>
    /// Gets or sets the prefix ration parameter.
    /// </summary>
    /// <value>
    /// The prefix ration parameter.
    /// </value>
    [MaxLength(4)]
    public string PrefixRationParameter { get => ImportSettings.PrefixRationParameter; set => ImportSettings.PrefixRationParameter = value; }

    /// <summary>
    /// Gets or sets the type of the origin code (e.g. 'FOR' for 'Raw material' for 'Recipe').
    /// </summary>
    /// <value>
    /// The type of the origin code.
    /// </value>
    [MaxLength(16)]
    public string OriginTypeCode { get => ImportSettings.OriginTypeCode; set => ImportSettings.OriginTypeCode = value; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ParameterDataMigrationItem"/> class.
    /// </summary>
    /// <param name="importSettings">The import settings.</param>
    public ParameterDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        ImportSettings = importSettings;
    }

    /// <summary>
    /// Initializes the properties for the specified situation.
    /// </summary>
    /// <param name="migrationType">Type of the migration.</param>
    public override void Initialize(BestmixMigrationType migrationType)
    {
        // Adds nothing beyond the base behaviour.
        base.Initialize(migrationType);
    }

    /// <summary>
    /// Creates the import options Context.
    /// </summary>
    /// <param name="viewModel">The view model.</param>
    /// <returns></returns>
    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var ctx = new Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<ParameterDataMigrationItem>()
        {
            Entity = this
        };

        // Other migration types get an empty form, with no folder field and no prefix fields.
        if (migrationType.Name != BestmixMigrationType.MigrationFromBX3.Name)
            return ctx;

        var folderList = await viewModel.ApiClient.GetListObjects<ListFolder>();
        var folderCtx = viewModel.GridContextBuilder
            .CreateTreeContext(folderList)
            .WithLookupValueMember(x => x.Id);

        // Restricts the picker to folders typed "Parameter".
        folderCtx.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "Parameter");

        ctx.AddFieldLookupedit(
            Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Folder,
            x => x.FolderId,
            folderCtx,
            Norrorel.Framework.Enums.DisplayWidth.Double,
            async (id) => FolderId = id);

        ctx.AddFieldText(BestmixToken.UiLabel_PrefixIngredientParameter, x => x.PrefixIngredientParameter, DisplayWidth.Medium);
        ctx.AddFieldText(BestmixToken.UiLabel_PrefixRecipeParameter, x => x.PrefixRecipeParameter, DisplayWidth.Medium);
        // Food migrations ask for the origin prefix and origin type code, and other migrations ask
        // for the ration prefix, so the unused setting keeps whatever value it already had.
        if (_isFood)
        {
            ctx.AddFieldText(BestmixToken.UiLabel_PrefixOriginParameter, x => x.PrefixOriginParameter, DisplayWidth.Medium);
            ctx.AddFieldText(BestmixToken.UiLabel_DataMigration_OriginTypeCode, x => x.OriginTypeCode, DisplayWidth.Medium);
        }
        else
        {
            ctx.AddFieldText(BestmixToken.UiLabel_PrefixRationParameter, x => x.PrefixRationParameter, DisplayWidth.Medium);
        }

        return ctx;
    }

    /// <summary>
    /// Creates the data migrator.
    /// </summary>
    /// <param name="viewModelFacade">The view model facade.</param>
    /// <returns></returns>
    protected override IDataMigrator<Parameter> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        // Any migration type other than the old version's throws below, so only that one can run.
        if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
            return new BX3ParameterDataMigrator(viewModelFacade);

        throw new NotImplementedException("Migration type is not yet implemented");
    }

    /// <summary>
    /// Creates the data migration options.
    /// </summary>
    /// <param name="viewModelFacade">The view model facade.</param>
    /// <returns></returns>
    protected override IDataMigrationOptions<Parameter> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        // Unlike the other items, this starts from a fresh options object instead of the base one,
        // copying just the batch and parallel flags.
        var options = new DataMigrationOptions<Parameter>
        {
            RunInBatches = RunInBatches,
            RunInParallel = RunInParallel
        };

        // For any other migration type, only the two flags are set and there is no folder, prefix
        // or code.
        if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            // Throws InvalidOperationException if no folder was chosen; the required folder field
            // is expected to prevent that.
            options.ImportFolder = new Folder { Id = FolderId!.Value };
            // Always four entries in this order: ingredient, recipe, origin, ration. The prefix
            // not shown on the form is still passed with its stored value, which may be null, so
            // the migrator can read each one by position.
            options.Prefixes = new List<string>
            {
                PrefixIngredientParameter,
                PrefixRecipeParameter,
                PrefixOriginParameter,
                PrefixRationParameter
            };
            options.Codes = new List<string> { OriginTypeCode };
        }

        return options;
    }
}
