/*
 * Configures and runs the migration of ingredient production properties, which needs one target
 * site. The options form offers a site lookup that hides sites with Id -1 or lower and writes the
 * chosen Id into SiteId. The overrides create the migrator, which exists only for BX3 migration,
 * and build options that carry SiteId, the ingredient folders and the batch and parallel flags.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class IngredientProductionPropertyDataMigrationItem : DataMigrationItem<IngredientProductionProperty>
{
    /// <summary>
    /// A null value means no site has been chosen yet; the attribute marks the field as mandatory
    /// in the form.
    /// </summary>
    [RequiredField]
    public int? SiteId { get; set; }

    public GeneralDataMigrationSettings ImportSettings { get; }

    public IngredientProductionPropertyDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        this.ImportSettings = importSettings;
        // Parallel running is switched off for this item.
        this.RunInParallel = false;
        this.Description = BestmixToken.Uilabel_IngredientProductionParameter;
    }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var formContext = new NorrorelFormContext<IngredientProductionPropertyDataMigrationItem>(null) { Entity = this };

        var sites = await viewModel.ApiClient.GetListObjects<ListSite>();
        // Lookup rows yield their Id, which matches the int? type of SiteId.
        var gridContext = viewModel.GridContextBuilder.CreateTreeContext(sites).WithLookupValueMember(x => x.Id);
        // A BiggerThan -1 filter keeps only sites whose Id is 0 or more.
        gridContext.FixedFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.BiggerThan, -1);

        // The change callback stores the picked id and returns it, so the lookup shows the value
        // the item now holds.
        formContext.AddFieldLookupedit(BestmixToken.Field_Site, x => x.SiteId, gridContext, DisplayWidth.Medium,
            id =>
            {
                SiteId = id;
                return Task.FromResult(SiteId);
            }).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.Import,
            BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.Site.TranslateToken), BestmixToken.UiLabel_DataMigration_SiteInformation, viewModel));
        return formContext;
    }

    protected override IDataMigrator<IngredientProductionProperty> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            return new BX3IngredientProductionPropertyDataMigrator(viewModelFacade);
        }
        // Any migration type other than BX3 fails here instead of returning a migrator.
        throw new NotImplementedException("Migration type is not yet implemented");
    }

    protected override IDataMigrationOptions<IngredientProductionProperty> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        // The options use IngredientSelectedFolders, not the price list folders, together with the
        // SiteId chosen in the form.
        return new DataMigrationOptions<IngredientProductionProperty>()
        {
            RunInBatches = RunInBatches,
            RunInParallel = RunInParallel,
            SelectedFolders = ImportSettings.IngredientSelectedFolders,
            SiteId = SiteId
        };
    }
}
