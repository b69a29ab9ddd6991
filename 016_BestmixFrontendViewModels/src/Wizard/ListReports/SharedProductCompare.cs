/*
 * Product compare report state that extends the formula compare state with a version count and
 * flags for refreshing and for the entities function, keeping the version count in step with the
 * configuration.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports;

public class SharedProductCompare : SharedFormulaCompare, ISharedProductsConfiguration
{
    #region Fields

    private Configuration _configuration;
    private int _numberOfVersions = 1;

    #endregion
    #region Properties

    /// <summary>
    /// Replacing the configuration resets HasExecutedEntitiesFunction and reloads the version
    /// count. A configuration whose settings give 3 makes NumberOfVersions 3; a null configuration
    /// or null settings gives 1.
    /// </summary>
    public override Configuration Configuration
    {
        get => _configuration;
        set
        {
            _configuration = value;
            HasExecutedEntitiesFunction = false;
            NumberOfVersions = _configuration?.Settings?.NumberOfMostRecentVersions ?? 1;
        }
    }

    /// <summary>
    /// Also writes the value back into the settings when they exist, so the configuration and this
    /// property stay equal.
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
