/*
 * Holds the options for migrating products and turns them into migrator settings. The two prefix
 * fields, the extra-information checkbox and the compound-constraint checkbox read and write the
 * GeneralDataMigrationSettings passed to the constructor, while the site id lives only on this
 * item. CreateImportOptionsContext builds a form bound to this instance, so user edits land
 * directly in these properties. CreateDataMigrationOptions later copies them into a
 * DataMigrationOptions<Product>, and CreateDataMigrator supplies a BX3ProductDataMigrator.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class ProductDataMigrationItem : DataMigrationItem<Product>
{

    public GeneralDataMigrationSettings ImportSettings { get; }

    /// <summary>
    /// Reads and writes ImportSettings.PrefixRecipeParameter, so any other holder of the same
    /// settings instance sees the change; MaxLength(4) limits it to four characters.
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

    /// <summary>
    /// Kept on the item rather than in ImportSettings; it is marked required and is set through the
    /// site lookup field.
    /// </summary>
    [RequiredField]
    public int? SiteId { get; set; }

    public bool ImportExtraInformations
    {
        get => ImportSettings.ImportExtraInformations;
        set => ImportSettings.ImportExtraInformations = value;
    }

    public ProductDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        ImportSettings = importSettings;
    }

    /// <summary>
    /// Inverts the stored flag: setting true stores SkipCompoundConstraints = false, and a stored
    /// SkipCompoundConstraints = true reads back as false.
    /// </summary>
    public bool TakeOverCompoundConstraints
    {
        get => !ImportSettings.SkipCompoundConstraints;
        set => ImportSettings.SkipCompoundConstraints = !value;
    }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        NorrorelFormContext<ProductDataMigrationItem> context = new NorrorelFormContext<ProductDataMigrationItem>(null) { Entity = this };
        IList<ListSite> sites = await viewModel.ApiClient.GetListObjects<ListSite>();
        NorrorelGridContext<ListSite> gridContextSites = viewModel.GridContextBuilder.CreateTreeContext(sites).WithLookupValueMember(x => x.Id);
        // The lookup offers only sites whose Id is above -1, that is zero or greater.
        gridContextSites.FixedFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.GreaterThen, -1);
        // The edit callback stores the chosen id in SiteId; the assignment's value, the id itself,
        // becomes the task result.
        context.AddFieldLookupedit(BestmixToken.Field_Site,
            x => x.SiteId,
            gridContextSites,
            displayWidth: Norrorel.Framework.Enums.DisplayWidth.Width_300, onFieldUserEdited: id => Task.FromResult(SiteId = id)).WithInformationTokenDialogCommand(
            FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.Import,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.Site.TranslateToken), 
                BestmixToken.UiLabel_DataMigration_SiteInformation, viewModel));

        context.AddFieldText(BestmixToken.UiLabel_PrefixRecipeParameter, x => x.PrefixParameter);
        context.AddFieldText(BestmixToken.UiLabel_PrefixExtraInformation, x => x.PrefixExtraInformation);
        context.AddFieldCheckBox(BestmixToken.Field_LibraryValues, x => x.ImportExtraInformations);
        context.AddFieldCheckBox(BestmixToken.UiLabel_TakeOverCompoundConstraints, x => x.TakeOverCompoundConstraints);
        await Task.CompletedTask;
        return context;
    }

    protected override IDataMigrator<Product> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        return new BX3ProductDataMigrator(viewModelFacade);
    }

    protected override IDataMigrationOptions<Product> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        // Prefixes and Switches are positional lists: Prefixes holds the recipe-parameter prefix
        // and then the extra-information prefix, and Switches holds ImportExtraInformations and
        // then the inverted skip flag. For example, ImportExtraInformations = true with
        // SkipCompoundConstraints = true yields Switches [true, false].
        DataMigrationOptions<Product> dataMigrationOptions = new DataMigrationOptions<Product>
        {
            SiteId = SiteId,
            Prefixes = [PrefixParameter, PrefixExtraInformation],
            Switches = [ImportSettings.ImportExtraInformations, TakeOverCompoundConstraints]
        };

        return dataMigrationOptions;
    }
}
