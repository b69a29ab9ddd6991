/*
 * Runs the BX3 declaration-ingredient migrator with a switch of true, one origin type code and one
 * prefix, and no import folder. DeclarationIngredientDataMigrationItem drives the same migrator
 * with false and a folder instead. The code and prefix are read and written through the settings
 * object given to the constructor. The form asks for them only when that object's application type
 * is food.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class DeclarationIngredientAssignmentDataMigrationItem : DataMigrationItem<DeclarationIngredient>
{
    /// <summary>
    /// True when the settings' ApplicationTypeName equals the Name of the food migration
    /// application type.
    /// </summary>
    private bool _isFood => ImportSettings.ApplicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFood.Name;

    /// <summary>
    /// There is no backing field: the value lives on ImportSettings, so edits in the form change
    /// that object directly. It is limited to 16 characters.
    /// </summary>
    [MaxLength(16)]
    public string OriginTypeCode { get => ImportSettings.OriginTypeCode; set => ImportSettings.OriginTypeCode = value; }

    /// <summary>
    /// Stored on ImportSettings like OriginTypeCode and limited to 4 characters.
    /// </summary>
    [MaxLength(4)]
    public string PrefixOriginParameter { get => ImportSettings.PrefixOriginParameter; set => ImportSettings.PrefixOriginParameter = value; }

    public GeneralDataMigrationSettings ImportSettings { get; }

    public DeclarationIngredientAssignmentDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        ImportSettings = importSettings;
        // Batching stays on, so ExtendedDescription shows the no-parallelism label. Description
        // replaces the domain type's token that the base constructor set.
        RunInParallel = false;
        Description = BestmixToken.UiLabel_IngredientAssignment;
    }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var context = new NorrorelFormContext<DeclarationIngredientAssignmentDataMigrationItem> { Entity = this };

        // For other application types the form stays empty, and the code and prefix are passed on
        // as ImportSettings already holds them.
        if (_isFood)
        {
            context.AddFieldText(BestmixToken.UiLabel_DataMigration_OriginTypeCode, x => x.OriginTypeCode, DisplayWidth.OneSixth).WithIsRequired(true);
            context.AddFieldText(BestmixToken.UiLabel_PrefixOriginParameter, x => x.PrefixOriginParameter, DisplayWidth.OneSixth);
        }

        return await Task.FromResult(context);
    }

    protected override IDataMigrator<DeclarationIngredient> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        return new BX3DeclarationIngredientDataMigrator(viewModelFacade);
    }

    protected override IDataMigrationOptions<DeclarationIngredient> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        var dataMigrationOptions = base.CreateDataMigrationOptions(viewModelFacade);
        // Each list has one entry in the same position: the switch true, then the current code and
        // prefix.
        dataMigrationOptions.Switches = new List<bool> { true };
        dataMigrationOptions.Codes = new List<string> { OriginTypeCode };
        dataMigrationOptions.Prefixes = new List<string> { PrefixOriginParameter };

        return dataMigrationOptions;
    }
}
