/*
 * Connects the BX3 article migrator to the generic pipeline and adds no folder choice or extra
 * options of its own.
 */
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class ArticleDataMigrationItem : DataMigrationItem<Article>
{
  protected override IDataMigrator<Article> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
  {
    return new BX3ArticleDataMigrator(viewModelFacade);
  }
}
