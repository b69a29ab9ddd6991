/*
 * Holds the options for migrating rations, including which ration folders to import. One form
 * binds a site lookup and the ration-parameter prefix to this instance. A second, hierarchical
 * grid lists the ration folders with a checkbox each, reading and updating the folder id list kept
 * in ImportSettings.RationSelectedFolders. CreateDataMigrationOptions combines the site, the
 * prefix, the inherited RunInParallel flag and that folder list into DataMigrationOptions<Ration>,
 * and CreateDataMigrator supplies a BX3RationDataMigrator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.ImportSettings;
using Norrorel.Framework.UserSettings;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class RationDataMigrationItem : DataMigrationItem<Ration>
{
    public GeneralDataMigrationSettings ImportSettings { get; }

    /// <summary>
    /// Maps to PrefixRationParameter, a setting separate from the recipe-parameter prefix that the
    /// product items use.
    /// </summary>
    [MaxLength(4)]
    public string PrefixParameter
    {
        get => ImportSettings.PrefixRationParameter;
        set => ImportSettings.PrefixRationParameter = value;
    }

    [RequiredField]
    public int? SiteId { get; set; }
    public int? ParameterId { get; set; }

    public RationDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        ImportSettings = importSettings;
    }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        NorrorelFormContext<RationDataMigrationItem> context = new NorrorelFormContext<RationDataMigrationItem>(null) { Entity = this };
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

        context.AddFieldText(BestmixToken.UiLabel_PrefixRationParameter, x => x.PrefixParameter);
        await Task.CompletedTask;
        return context;
    }

    protected override IDataMigrator<Ration> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        return new BX3RationDataMigrator(viewModelFacade);
    }

    /// <summary>
    /// Sends the prefix only for the BX3 migration type, compared by Name; for any other type,
    /// Prefixes is an empty list.
    /// </summary>
    protected override IDataMigrationOptions<Ration> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        List<string> prefixes = [];
        if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            List<string> migrationPrefixes = [PrefixParameter];
            prefixes.AddRange(migrationPrefixes);
        }

        List<int?> ids = [];

        // Ids is always an empty list here. SelectedFolders passes the settings list as it stands;
        // it is null unless the settings already hold a list or the folder grid has been built.
        DataMigrationOptions<Ration> dataMigrationOptions = new DataMigrationOptions<Ration>
        {
            SiteId = SiteId,
            Prefixes = prefixes,
            RunInParallel = RunInParallel,
            SelectedFolders = ImportSettings.RationSelectedFolders,
            Ids = ids
        };

        return dataMigrationOptions;
    }

    /// <summary>
    /// Rows of the folder grid. The grid context's Items are set to this collection, and the
    /// collection is refilled on each call.
    /// </summary>
    public NorrorelObservableCollection<FolderSelectedValueWrapper> FolderSelectedValues { get; set; } = new NorrorelObservableCollection<FolderSelectedValueWrapper>();

    public override async Task<INorrorelGridContext> CreateImportOptionsFoldersSelectionContext(ViewModelBase viewModel,
        BestmixMigrationType migrationType)
    {
        // Cleared first so that calling the method again does not append a second set of rows.
        FolderSelectedValues.Clear();
        // Loads only folders whose DomainTypeName equals the ration domain type's name.
        IList<ListFolder> folders = await viewModel.ApiClient.GetListObjects<ListFolder>(ApiFilter.ForField(nameof(ListFolder.DomainTypeName), BestmixDomainType.Ration.Name));
        // On first use, the selection list is seeded from the loaded folders. Afterwards the
        // stored selection is kept, so choices survive reopening the grid.
        if (ImportSettings.RationSelectedFolders == null)
            ImportSettings.RationSelectedFolders = InitializeSelectedFolders(folders);
        NorrorelGridContext<FolderSelectedValueWrapper> ctx = new NorrorelGridContext<FolderSelectedValueWrapper>();
        foreach (ListFolder item in folders)
        {
            // A folder is ticked when its Id is in the stored selection list. For example, a
            // stored list of [4, 9] ticks folders 4 and 9 and leaves folder 5 unticked.
            bool isSelected = ImportSettings.RationSelectedFolders.Contains(item.Id);
            FolderSelectedValueWrapper folderSelectedValue = new FolderSelectedValueWrapper(item.ParentId, item.SiblingPosition, item.Id, isSelected);
            FolderSelectedValues.Add(folderSelectedValue);
        }

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, w => w.Folder.DisplayExtendedValue);
        // Changes to a single row go to SelectedChanged, and the header checkbox goes to
        // ChangeAllSelected. Each receives the stored selection list, which is the list
        // CreateDataMigrationOptions later sends.
        ctx.AddFieldCheckBox(BestmixToken.Field_Select, x => x.IsSelected, true, x => SelectedChanged(x, ImportSettings.RationSelectedFolders)).WithShowHeaderCheckBox()
           .WithHeaderCheckboxChanged(x => ChangeAllSelected(x, ImportSettings.RationSelectedFolders, FolderSelectedValues, ctx)).WithIsSortable(false);
        ctx.Items = FolderSelectedValues;
        // The grid layout is kept as a user setting under its own key, which is created on first
        // use.
        ctx.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ImportOptions_RationSelectedFolders_GridLayout);
        ctx.IsHierarchical = true;
        return ctx;
    }
}
