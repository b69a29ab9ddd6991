/*
 * Holds the options for migrating product masters and runs that migration. A form built by
 * CreateImportOptionsContext binds a folder lookup, a site lookup and two prefix fields to this
 * instance. The prefixes read and write the shared GeneralDataMigrationSettings, while FolderId
 * and SiteId stay on the item. DoDataMigration packs these values into
 * DataMigrationOptions<ProductMaster> and hands them to a newly built
 * BX3ProductMasterDataMigrator, so it must run only after the form has supplied a folder.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class ProductMasterDataMigrationItem : DataMigrationItem<ProductMaster>
{
    public GeneralDataMigrationSettings ImportSettings { get; }

    /// <summary>
    /// Target folder for the imported product masters; DoDataMigration dereferences it without a
    /// null check.
    /// </summary>
    [RequiredField]
    public int? FolderId { get; set; }
    /// <summary>
    /// Maps to the same PrefixRecipeParameter setting as the product item, so a shared settings
    /// instance gives both items one value.
    /// </summary>
    [MaxLength(4)]
    public string PrefixParameter
    {
        get => ImportSettings.PrefixRecipeParameter;
        set => ImportSettings.PrefixRecipeParameter = value;
    }

    [MaxLength(4)]
    public string PrefixExtraInformation
    {
        get => ImportSettings.PrefixExtraInformation;
        set => ImportSettings.PrefixExtraInformation = value;
    }

    public ProductMasterDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        ImportSettings = importSettings;
    }

    [RequiredField]
    public int? SiteId { get; set; }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        NorrorelFormContext<ProductMasterDataMigrationItem> context = new NorrorelFormContext<ProductMasterDataMigrationItem>(null) { Entity = this };
        IList<ListFolder> folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
        NorrorelGridContext<ListFolder> gridContextFolderMasters = viewModel.GridContextBuilder.CreateTreeContext(folders)
                                                                   .WithLookupValueMember(x => x.Id);
        // Restricts the folder lookup to folders whose DomainTypeName equals the simple type name
        // "ProductMaster".
        gridContextFolderMasters.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equals, typeof(ProductMaster).Name);

        context.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder,
            x => x.FolderId,
            gridContextFolderMasters,
            displayWidth: Norrorel.Framework.Enums.DisplayWidth.Width_300, onFieldUserEdited: id => Task.FromResult(FolderId = id));

        // Sites are loaded after the folders, one request at a time. As in the other items, the
        // site lookup hides entries with an Id of -1 or lower.
        IList<ListSite> sites = await viewModel.ApiClient.GetListObjects<ListSite>();
        NorrorelGridContext<ListSite> gridContextSites = viewModel.GridContextBuilder.CreateTreeContext(sites).WithLookupValueMember(x => x.Id);
        gridContextSites.FixedFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.GreaterThen, -1);
        context.AddFieldLookupedit(BestmixToken.Field_Site,
            x => x.SiteId,
            gridContextSites,
            displayWidth: Norrorel.Framework.Enums.DisplayWidth.Width_300, onFieldUserEdited: id => Task.FromResult(SiteId = id)).WithInformationTokenDialogCommand(
            FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.Import,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.Site.TranslateToken),
                BestmixToken.UiLabel_DataMigration_SiteInformation, viewModel));

        context.AddFieldText(BestmixToken.UiLabel_PrefixRecipeParameter, x => x.PrefixParameter);
        context.AddFieldText(BestmixToken.UiLabel_PrefixExtraInformation, x => x.PrefixExtraInformation);
        await Task.CompletedTask;
        return context;
    }

    protected override IDataMigrator<ProductMaster> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        return new BX3ProductMasterDataMigrator(viewModelFacade);
    }

    /// <summary>
    /// Builds both the options and the migrator here, creating a new migrator on every call instead
    /// of going through CreateDataMigrator.
    /// </summary>
    public override async Task DoDataMigration(DataMigrationViewModelFacade viewModelFacade)
    {
        // Prefixes are positional: the recipe-parameter prefix first, then the extra-information
        // prefix. Parallel execution is off and the single switch is fixed to false.
        // FolderId!.Value throws InvalidOperationException when no folder has been chosen.
        DataMigrationOptions<ProductMaster> dataMigrationOptions = new DataMigrationOptions<ProductMaster>
        {
            SiteId = SiteId,
            Prefixes = [PrefixParameter, PrefixExtraInformation],
            RunInParallel = false,
            Switches = [false],
            ImportFolder = new Folder { Id = FolderId!.Value }
        };
        BX3ProductMasterDataMigrator dataMigrator = new BX3ProductMasterDataMigrator(viewModelFacade);
        await dataMigrator.DoDataMigration(dataMigrationOptions);
    }
}
