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
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

/// <summary>
/// Represents the data migration settings and operations for importing origins from BX3 into Bestmix.
/// </summary>
public class OriginDataMigrationItem : DataMigrationItem<Origin>
{
    /// <summary>
    /// Gets the general data migration blob. Read-only, created once in the constructor and not changed.
    /// </summary>
    /// <value>
    /// The general data migration blob.
    /// </value>
    public GeneralDataMigrationSettings ImportSettings { get; }

    /// <summary>
    /// Gets or sets the identifier of the place where the migrated object has to be saved in the database.
    /// </summary>
    /// <value>
    /// The folder identifier.
    /// </value>
    [RequiredField]
    public int? FolderId { get; set; }

    /// <summary>
    /// Gets or sets the type of the origin code (e.g. 'FOR' for 'Raw material' for 'Recipe').
    /// </summary>
    /// <value>
    /// The type of the origin code.
    /// </value>
    [MaxLength(16)]
    public string OriginTypeCode { get => ImportSettings.OriginTypeCode; set => ImportSettings.OriginTypeCode = value; }

    /// <summary>
    /// Initializes a new instance of the <see cref="OriginDataMigrationItem"/> class.
    /// </summary>
    /// <param name="originTypeCode">The type of the origin code.</param>
    public OriginDataMigrationItem(string originTypeCode)
    {
        // OriginTypeCode writes straight through to ImportSettings, so it is created here first.
        ImportSettings = new GeneralDataMigrationSettings();
        OriginTypeCode = originTypeCode;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OriginDataMigrationItem"/> class.
    /// </summary>
    /// <param name="importSettings">The import settings.</param>
    public OriginDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        // OriginTypeCode reads and writes through this object, so edits made in the form change
        // the shared settings as well.
        ImportSettings = importSettings;
    }

    /// <summary>
    /// Creates the import options Context.
    /// </summary>
    /// <param name="viewModel">The view model.</param>
    /// <returns></returns>
    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var ctx = new Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<OriginDataMigrationItem>()
        {
            Entity = this
        };

        var folderList = await viewModel.ApiClient.GetListObjects<ListFolder>();
        var folderCtx = viewModel.GridContextBuilder
            .CreateTreeContext(folderList)
            .WithLookupValueMember(x => x.Id);

        // Only folders typed "Origin" can be picked, which keeps the target folder matched to this
        // object type.
        folderCtx.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, "Origin");

        ctx.AddFieldLookupedit(
            Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Folder,
            x => x.FolderId,
            folderCtx,
            Norrorel.Framework.Enums.DisplayWidth.Double,
            async (id) => FolderId = id);

        // Marked required on the form because its value is the only code passed to the migrator.
        ctx.AddFieldText(BestmixToken.UiLabel_DataMigration_OriginTypeCode, x => x.OriginTypeCode, DisplayWidth.Medium)
            .WithIsRequired(true);

        return ctx;
    }

    /// <summary>
    /// Creates the data migration options.
    /// </summary>
    /// <param name="viewModelFacade">The view model facade.</param>
    /// <returns></returns>
    protected override IDataMigrationOptions<Origin> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        var options = base.CreateDataMigrationOptions(viewModelFacade);
        // Throws InvalidOperationException if FolderId is still null; the required folder field is
        // expected to prevent that.
        options.ImportFolder = new Folder { Id = FolderId!.Value };
        // Exactly one code is passed, and that may be null or empty if the settings held none.
        options.Codes = new List<string> { OriginTypeCode };
        return options;
    }

    /// <summary>
    /// Creates the data migrator.
    /// </summary>
    /// <param name="viewModelFacade">The view model facade.</param>
    /// <returns></returns>
    protected override IDataMigrator<Origin> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        return new BX3OriginDataMigrator(viewModelFacade);
    }
}
