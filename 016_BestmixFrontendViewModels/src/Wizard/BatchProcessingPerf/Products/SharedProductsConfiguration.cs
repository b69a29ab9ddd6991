/*
 * Holds products configuration shared by wizard pages and keeps a version count in step with the
 * configuration's settings. Assigning a configuration clears the executed-entities flag and
 * reloads the count from its settings, defaulting to 1. Setting the count writes it back into the
 * settings when they exist.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Products;

public class SharedProductsConfiguration : ISharedProductsConfiguration
{
    private Configuration _configuration;
    /// <summary>
    /// Starts at 1, the same fallback used when a configuration lacks settings.
    /// </summary>
    private int _numberOfVersions = 1;
    
    public Configuration Configuration
    {
        get => _configuration;
        set
        {
            _configuration = value;
            HasExecutedEntitiesFunction = false;
            // Goes through the property setter, so the value is written straight back into the
            // same settings.
            NumberOfVersions = _configuration?.Settings?.NumberOfMostRecentVersions ?? 1;
        }
    }
    
    public bool HasPendingChanges { get; set; }
    public int NumberOfVersions
    {
        get => _numberOfVersions;
        set
        {
            _numberOfVersions = value;
            // Without settings the count is kept only in this object.
            if (_configuration?.Settings != null)
                _configuration.Settings.NumberOfMostRecentVersions = value;
        }
    }
    public bool HasExecutedEntitiesFunction { get; set; }

    public bool RefreshProducts { get; set; }
    public bool IndividualSelectionChanged { get; set; }
}
