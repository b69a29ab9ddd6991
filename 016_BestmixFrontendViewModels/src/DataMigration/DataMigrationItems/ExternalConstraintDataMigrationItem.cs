/*
 * Lets the user pick an ExternalConstraint folder on a form bound to this item and hands it to the
 * migrator options as the import folder. FolderId is filled by the lookup callback and read when
 * options are built, so the form step must come first.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.DataMigration;
using Bestmix.DataMigration.Common;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class ExternalConstraintDataMigrationItem : DataMigrationItem<ExternalConstraint>
    {

        [RequiredField]
        public int? FolderId { get; set; }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            NorrorelFormContext<ExternalConstraintDataMigrationItem> context = new NorrorelFormContext<ExternalConstraintDataMigrationItem>()
            {
                Entity = this,
            };

            var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
            var folderSelector = viewModel.GridContextBuilder.CreateTreeContext<ListFolder>(folders,
                null, null, true)
            .WithLookupValueMember(x => x.Id);
            // The fixed filter keeps only folders whose DomainTypeName equals the
            // ExternalConstraint type name, so folders of other types are not offered.
            folderSelector.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.IsEqual, typeof(ExternalConstraint).Name);
            // The callback stores the selection on this item, which is the form's entity, and
            // returns it as the field's new value.
            context.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderSelector, DisplayWidth.x300, id =>
            {
                FolderId = id;
                return Task.FromResult(FolderId);
            }
            );


            return context;
        }


        protected override IDataMigrator<ExternalConstraint> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            // The BX3 migrator is returned for every migration type; no type check happens here.
            return new BX3ExternalConstraintDataMigrator(viewModelFacade);
        }

      
        protected override IDataMigrationOptions<ExternalConstraint> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            IDataMigrationOptions<ExternalConstraint> options = base.CreateDataMigrationOptions(viewModelFacade);

            // Casting a null FolderId throws InvalidOperationException, so a folder must have been
            // chosen on the form first.
            options.ImportFolder = new Folder() { Id = (int)FolderId };
            
            return options;
        }
    }
}
