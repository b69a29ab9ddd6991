using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.DataMigration;

/// <summary>
/// First page of the data migration wizard: the connection to the source database and the run
/// settings. The later pages and DataMigrationViewModelFacade read these values from this page.
/// The settings are remembered per migration type; the connection string is not stored.
/// </summary>
public class DataMigrationSettingsViewModel : WizardPageViewModelBase
{
    private GeneralDataMigrationSettings _dataMigrationSettings = new();
    private string _connectionString;

    public DataMigrationSettingsViewModel(BestmixMigrationType migrationType)
    {
        MigrationType = migrationType;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Settings;

    public BestmixMigrationType MigrationType { get; }

    public GeneralDataMigrationSettings DataMigrationSettings
    {
        get => _dataMigrationSettings;
        private set
        {
            if (Equals(_dataMigrationSettings, value)) return;
            _dataMigrationSettings = value;
            OnPropertyChanged(nameof(DataMigrationSettings));
        }
    }

    public string ConnectionString
    {
        get => _connectionString;
        set
        {
            if (_connectionString == value) return;
            _connectionString = value;
            HasPendingChanges = true;
            OnPropertyChanged(nameof(ConnectionString));
        }
    }

    public int BatchSize => DataMigrationSettings.BatchSize;
    public int ParallelBatches => DataMigrationSettings.ParallelBatches;
    public int EnglishDataLanguageId => DataMigrationSettings.EnglishDataLanguageId;
    public string SourceCode => DataMigrationSettings.SourceCode;
    public DateTime? ModifiedSince => DataMigrationSettings.ModifiedSince;
    public DateTime? ModifiedTill => DataMigrationSettings.ModifiedTill;
    public bool OnlyItemsAvailableForTheCloud => DataMigrationSettings.OnlyItemsAvailableForTheCloud;
    public string ApplicationTypeName => DataMigrationSettings.ApplicationTypeName;
    public int? LogMessages => DataMigrationSettings.LogMessages;
    public bool OnlyNew => DataMigrationSettings.OnlyNew;
    public bool DefaultBackend => DataMigrationSettings.DefaultBackend;
    public int? UnitSystemId => DataMigrationSettings.UnitSystemId;

    /// <summary>
    /// Articles are migrated only when the application works with articles.
    /// </summary>
    public bool UseArticles => new ApplicationSettings(ClientContext).UseArticles;

    private NorrorelUserSettingKey UserTemplateKey()
    {
        // One remembered set of settings per migration type, as on the selection page.
        return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Import, UserSettingKey.DataMigration_Settings.Name + MigrationType.Name);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        var settings = UserSettingsService.Data.GetValueForKey(UserTemplateKey().Name);
        DataMigrationSettings = settings?.FromJson<GeneralDataMigrationSettings>() ?? new GeneralDataMigrationSettings();
        // A change on this page makes the selection page rebuild its lists (it clears the flag).
        DataMigrationSettings.PropertyChanged += (_, _) => HasPendingChanges = true;
    }

    public override Task Cleanup()
    {
        UserSettingsService.Data.SetValueForKey(UserTemplateKey().Name, DataMigrationSettings.ToJson(), false);
        return Task.CompletedTask;
    }
}
