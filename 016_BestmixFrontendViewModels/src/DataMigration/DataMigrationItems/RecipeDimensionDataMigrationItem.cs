/*
 * Describes the recipe dimension migration step, whose form asks only for a site. The step always
 * runs sequentially and always uses the BX3 recipe dimension migrator. The chosen site is copied
 * onto options produced by the base class.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.DataMigration;
using System.Threading.Tasks;
using Bestmix.DataMigration.BX3;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class RecipeDimensionDataMigrationItem : DataMigrationItem<RecipeDimension>
{
    [RequiredField]
    public int? SiteId { get; set; }

    public RecipeDimensionDataMigrationItem()
    {
        RunInParallel = false;
    }

    /// <summary>
    /// The migrator does not depend on the migration type of the facade.
    /// </summary>
    protected override IDataMigrator<RecipeDimension> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        return new BX3RecipeDimensionDataMigrator(viewModelFacade);
    }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var context = new NorrorelFormContext<RecipeDimensionDataMigrationItem>() { Entity = this };
        var sites = await viewModel.ApiClient.GetListObjects<ListSite>(null);
        var siteListContext = viewModel.GridContextBuilder.CreateTreeContext(sites).WithLookupValueMember(x => x.Id);
        // The same site filter as the recipe item: sites with Id -1 or lower are hidden.
        siteListContext.FixedFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.GreaterThan, -1);
        context.AddFieldLookupedit(BestmixToken.Field_Site, x => x.SiteId, siteListContext, DisplayWidth.W300,
            id => Task.FromResult(SiteId = id));
        await Task.CompletedTask;
        return context;
    }

    protected override IDataMigrationOptions<RecipeDimension> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        // Starts from the base options and overrides only SiteId and RunInParallel. SiteId!.Value
        // throws InvalidOperationException if no site was picked, so the required site field must
        // be filled first.
        var options = base.CreateDataMigrationOptions(viewModelFacade);
        options.SiteId = SiteId!.Value;
        options.RunInParallel = RunInParallel;
        return options;
    }
}
