/*
 * Holds wizard state that several pages share. SharedConfiguration starts with HasPendingChanges
 * true. SharedProductState keeps NumberOfVersions in step with the configuration's
 * NumberOfMostRecentVersions in both directions, and clears HasExecutedEntitiesFunction whenever a
 * configuration is assigned.
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

public class SharedConfiguration : ISharedConfiguration
{
    public SharedConfiguration()
    {
        // must initially be true, so that the wizard starts
        HasPendingChanges = true;
    }

    public Configuration Configuration { get; set; }
    public bool HasPendingChanges { get; set; }

}

public class SharedProductState(): ISharedProductsConfiguration
{
    private Configuration? _configuration;
    private int _numberOfVersions = 1;

    public Configuration Configuration
    {
        get => _configuration;
        set
        {
            _configuration = value;
            HasExecutedEntitiesFunction = false;
            // With no configuration or no Settings, this falls back to 1. The NumberOfVersions
            // setter then writes the value back into the settings when they exist.
            NumberOfVersions = _configuration?.Settings?.NumberOfMostRecentVersions ?? 1;
        }
    }

    public bool HasPendingChanges { get; set; } = true;

    public int NumberOfVersions
    { 
        get => _numberOfVersions;
        set
        { 
            _numberOfVersions = value; 
            if(_configuration?.Settings != null)
                _configuration.Settings.NumberOfMostRecentVersions = value; 
        }
    }

    public bool RefreshProducts { get; set; }

    public bool HasExecutedEntitiesFunction { get; set; }

    public bool IndividualSelectionChanged { get; set; }
}
