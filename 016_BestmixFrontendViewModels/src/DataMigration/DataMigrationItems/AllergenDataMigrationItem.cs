/*
 * Lets the user choose a target folder for imported allergens, then passes that choice and a BX3
 * allergen migrator to the shared DataMigrationItem pipeline. CreateImportOptionsContext builds a
 * form bound to this object, whose folder lookup writes FolderId. CreateDataMigrationOptions later
 * copies FolderId into the options' ImportFolder, so the form must have set it before the options
 * are built.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class AllergenDataMigrationItem : DataMigrationItem<Allergen>
{
  /// <summary>
  /// Nullable so it stays empty until the lookup sets it; it is read as a plain int once the
  /// options are built.
  /// </summary>
  [RequiredField]
  public int? FolderId { get; set; }

  public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
  {
    NorrorelFormContext<AllergenDataMigrationItem> ctx = new(validationListener: null)
    {
      Entity = this,
    };
    IList<ListFolder> folders = await viewModel.ApiClient.GetListObjects<ListFolder>(filter: null);
    NorrorelGridContext<ListFolder> folderGridContext = viewModel.GridContextBuilder
      .CreateTreeContext(folders, selectedItemChanged: null,
      contextMenuItems: null,
      showImage: true)
      .WithLookupValueMember(x => x.Id);
    // Shows only folders whose DomainTypeName is the string "Allergen", so folders of other domain
    // types cannot be picked.
    folderGridContext.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equals, nameof(Allergen));
    // The callback assigns the chosen id to FolderId and returns that id as a completed task.
    ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderGridContext, DisplayWidth.W300, (id) => { return Task.FromResult(FolderId = id); });
    return ctx;
  }

  protected override IDataMigrationOptions<Allergen> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
  {
    IDataMigrationOptions<Allergen> dataMigrationOptions = base.CreateDataMigrationOptions(viewModelFacade);
    // The cast throws if FolderId is still null, so a folder must be chosen before this runs.
    dataMigrationOptions.ImportFolder = new Folder() { Id = (int)FolderId };
    return dataMigrationOptions;
  }

  protected override IDataMigrator<Allergen> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
  {
    return new BX3AllergenDataMigrator(viewModelFacade);
  }
}
