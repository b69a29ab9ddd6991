namespace Norrorel.Framework.Tracking;

/// <summary>
/// Tells telemetry which external system a dependency call went to.
/// </summary>
public enum NorrorelTrackDependencyType
{
    API,
    Database,
    FendaLin,
    Translation,
    Exess,
    SubscriptionManager,
    Redis
}
