using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.DataMigration;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Helpers.QueuedBackend;
using Norrorel.Framework.ApiInterfaces;

namespace Bestmix.Frontend.ViewModels.DataMigration;

/// <summary>
/// Facade class that combines all data migration ViewModel options.
/// Acts as a wrapper and implements IDataMigrationSettings by delegating to the properties in the ViewModels.
/// This is the object that will be passed around the wizard.
/// </summary>
public class DataMigrationViewModelFacade : IDataMigrationSettings
{
  /// <summary>
  /// Gets the settings view model containing connection and migration type configuration.
  /// </summary>
  public DataMigrationSettingsViewModel ImportSettingsViewModel { get; }

  /// <summary>
  /// Gets the selection view model containing the list of items to migrate.
  /// </summary>
  public DataMigrationSelectionViewModel ImportSelectionsViewModel { get; }

  /// <summary>
  /// Gets the options view model containing storage format settings.
  /// </summary>
  public DataMigrationOptionsViewModel ImportOptionsViewModel { get; }

  /// <summary>
  /// Gets the relations view model containing progress logging functionality.
  /// </summary>
  public DataMigrationRelationsViewModel ImportRelationsViewModel { get; }

  /// <summary>
  /// Gets the client context from the relations view model.
  /// </summary>
  public INorrorelClientContext ClientContext => ImportRelationsViewModel.ClientContext;

  /// <summary>
  /// Gets the API client used for backend communication in the Bx3 migration.
  /// </summary>
  public INorrorelApiClient Bx3MigrationApiClient { get; }

  /// <summary>
  /// Gets the queued backend client for posting commands to a backend
  /// </summary>
  public IQueuedBackendClient Bx3MigrationQueuedBackendClient { get; }

  /// <inheritdoc cref="IDataMigrationSettings.ConnectionString"/>
  public string ConnectionString => ImportSettingsViewModel.ConnectionString;

  /// <inheritdoc cref="IDataMigrationSettings.BatchSize"/>
  public int BatchSize => ImportSettingsViewModel.BatchSize;

  /// <summary>
  /// Number of batches that the migrators may run at the same time, read live from the settings
  /// page.
  /// </summary>
  public int ParallelBatches => ImportSettingsViewModel.ParallelBatches;

  /// <summary>
  /// Language id taken from the settings page and passed unchanged to the migrators that ask for
  /// it.
  /// </summary>
  public int EnglishDataLanguageId => ImportSettingsViewModel.EnglishDataLanguageId;

  /// <inheritdoc cref="IDataMigrationSettings.MigrationType"/>
  public BestmixMigrationType MigrationType => ImportSettingsViewModel.MigrationType;

  /// <inheritdoc cref="IDataMigrationSettings.SourceCode" />
  public string SourceCode => ImportSettingsViewModel.SourceCode;

  /// <inheritdoc cref="IDataMigrationSettings.ModifiedSince" />
  public DateTime? ModifiedSince => ImportSettingsViewModel.ModifiedSince;

  /// <inheritdoc cref="IDataMigrationSettings.ModifiedTill" />
  public DateTime? ModifiedTill => ImportSettingsViewModel.ModifiedTill;

  /// <inheritdoc cref="IDataMigrationSettings.OnlyItemsAvailableForTheCloud"/>
  public bool OnlyItemsAvailableForTheCloud => ImportSettingsViewModel.OnlyItemsAvailableForTheCloud;

  /// <inheritdoc cref="IDataMigrationSettings.ApplicationTypeName"/>
  public string ApplicationTypeName => ImportSettingsViewModel.ApplicationTypeName;

  /// <inheritdoc cref="IDataMigrationSettings.LogMessages"/>
  public int? LogMessages => ImportSettingsViewModel.LogMessages;

  /// <inheritdoc cref="IDataMigrationSettings.UseArticles"/>
  public bool UseArticles => ImportSettingsViewModel.UseArticles;

  /// <inheritdoc cref="IDataMigrationSettings.OnlyNew"/>
  public bool OnlyNew => ImportSettingsViewModel.OnlyNew;

  /// <inheritdoc cref="IDataMigrationSettings.DefaultBackend"/>
  public bool DefaultBackend => ImportSettingsViewModel.DefaultBackend;
  /// <summary>
  /// Null when no unit system was chosen on the settings page; the value is read on each access,
  /// never cached.
  /// </summary>
  public int? UnitSystemId => ImportSettingsViewModel.UnitSystemId;

  /// <summary>
  /// Initializes a new instance of the <see cref="DataMigrationViewModelFacade"/> class.
  /// Retrieves the individual page view models from the wizard.
  /// </summary>
  /// <param name="wizard">The wizard page context containing all view model pages.</param>
  public DataMigrationViewModelFacade(IWizardPageContext wizard, INorrorelApiClient bx3MigrationApiClient)
  {
    // Each page is looked up once, here, so the facade keeps referring to the same page instances,
    // and every setting read later reflects what the user has entered on them since.
    ImportSettingsViewModel = wizard.GetPage<DataMigrationSettingsViewModel>();
    ImportSelectionsViewModel = wizard.GetPage<DataMigrationSelectionViewModel>();
    ImportOptionsViewModel = wizard.GetPage<DataMigrationOptionsViewModel>();
    ImportRelationsViewModel = wizard.GetPage<DataMigrationRelationsViewModel>();
    Bx3MigrationApiClient = bx3MigrationApiClient;
    // The queued client is built once per facade and shares the API client passed in, so commands
    // posted through it reach the same backend as direct API calls.
    Bx3MigrationQueuedBackendClient = new QueuedBackendClient(null, bx3MigrationApiClient, true);
  }

  /// <summary>
  /// Delegates progress logging to the relations view model which logs progress to all data migrators
  /// </summary>
  public void LogProgress(string message)
  {
    // Only the relations page knows the migrators that listen for progress, so messages go through
    // it.
    ImportRelationsViewModel.LogProgress(message);
  }
}
