/*
 * Configures the import of nutrient loss tables. The options form, bound to this item, offers a
 * folder lookup restricted to nutrient-loss-table folders and three prefix text fields. The prefix
 * properties read and write the passed-in GeneralDataMigrationSettings, so form input ends up on
 * that settings object. CreateDataMigrationOptions then combines the chosen folder and the three
 * prefixes into the options. CreateDataMigrator returns a BX3 migrator for any migration type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class NutrientLossTableDataMigrationItem : DataMigrationItem<NutrientLossTable>
{
    public GeneralDataMigrationSettings ImportSettings { get; }

    public NutrientLossTableDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        ImportSettings = importSettings;
    }

    [RequiredField] public int? FolderId { get; set; }

    /// <summary>
    /// Each of the three prefixes is limited to four characters and lives on ImportSettings, not on
    /// the item.
    /// </summary>
    [MaxLength(4)]
    public string? PrefixNutrientLosses
    {
        get => ImportSettings.PrefixNutrientLosses;
        set => ImportSettings.PrefixNutrientLosses = value;
    }

    [MaxLength(4)]
    public string? PrefixProcessDeviations
    {
        get => ImportSettings.PrefixProcessDeviations;
        set => ImportSettings.PrefixProcessDeviations = value;
    }

    [MaxLength(4)]
    public string? PrefixShelflifeOverdosing
    {
        get => ImportSettings.PrefixShelflifeOverdosing;
        set => ImportSettings.PrefixShelflifeOverdosing = value;
    }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var ctx = new NorrorelFormContext<NutrientLossTableDataMigrationItem>(null)
        {
            Entity = this
        };

        var gridContextList = await viewModel.ApiClient.GetListObjects<ListFolder>(null);

        var treeFolderGrid = viewModel.GridContextBuilder.CreateTreeContext(gridContextList)
            .WithLookupValueMember(x => x.Id);

        // Restricts the lookup to folders whose DomainTypeName is "NutrientLossTable".
        treeFolderGrid.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName,
            NorrorelFilterOperator.Equal, nameof(NutrientLossTable));

        ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, treeFolderGrid, DisplayWidth.Width300, id =>
        {
            FolderId = id;
            return Task.FromResult(FolderId);
        });

        // All three prefix fields are added for every migration type, with no BX3 check.
        ctx.AddFieldText(BestmixToken.UiLabel_PrefixNutrientLosses, x => x.PrefixNutrientLosses, DisplayWidth.Width150);
        ctx.AddFieldText(BestmixToken.UiLabel_PrefixProcessDeviations, x => x.PrefixProcessDeviations, DisplayWidth.Width150);
        ctx.AddFieldText(BestmixToken.UiLabel_PrefixShelflifeOverdosing, x => x.PrefixShelflifeOverdosing, DisplayWidth.Width150);

        return ctx;
    }

    protected override IDataMigrationOptions<NutrientLossTable> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        var dataMigrationOption = base.CreateDataMigrationOptions(viewModelFacade);
        // Needs a chosen folder, because Value throws InvalidOperationException on a null
        // FolderId.
        dataMigrationOption.ImportFolder = new Folder { Id = FolderId!.Value };
        // The prefixes go in a fixed order: nutrient losses, process deviations, shelf-life
        // overdosing. A null prefix becomes a null entry, so the list always has three items.
        dataMigrationOption.Prefixes = new List<string>
        {
            PrefixNutrientLosses,
            PrefixProcessDeviations,
            PrefixShelflifeOverdosing
        };

        return dataMigrationOption;
    }

    protected override IDataMigrator<NutrientLossTable> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        return new BX3NutrientLossTableDataMigrator(viewModelFacade);
    }
}
