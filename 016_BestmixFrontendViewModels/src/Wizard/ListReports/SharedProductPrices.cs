/*
 * Shared state for the product prices report pages: configuration, layout, change flags, a version
 * count and flags for refreshing products and for the entities function.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports;

public class SharedProductPrices : ISharedProductsConfiguration, ISpreadsheetState
{
    #region Fields

    private Configuration _configuration;
    private int _numberOfVersions = 1;

    #endregion
    #region Properties

    /// <summary>
    /// Each new configuration resets HasExecutedEntitiesFunction and loads the version count from
    /// its settings, falling back to 1 when the configuration or its settings are null.
    /// </summary>
    public Configuration Configuration
    {
        get => _configuration;
        set
        {
            _configuration = value;
            HasExecutedEntitiesFunction = false;
            NumberOfVersions = _configuration?.Settings?.NumberOfMostRecentVersions ?? 1;
        }
    }

    public string Layout { get; set; }

    public bool IndividualSelectionChanged { get; set; }

    /// <summary>
    /// Computed from the configuration settings, so it throws while Configuration is null.
    /// </summary>
    public int? SpreadsheetDefinitionId => Configuration.Settings.SpreadsheetDefinitionId;

    public bool HasPendingChanges { get; set; }

    /// <summary>
    /// The setter keeps Configuration.Settings.NumberOfMostRecentVersions equal to this value when
    /// settings exist; with no settings only the local value changes.
    /// </summary>
    public int NumberOfVersions
    {
        get => _numberOfVersions;
        set
        {
            _numberOfVersions = value;
            if (_configuration?.Settings is not null)
            {
                _configuration.Settings.NumberOfMostRecentVersions = value;
            }
        }
    }

    public bool RefreshProducts { get; set; }

    public bool HasExecutedEntitiesFunction { get; set; }

    #endregion
}
