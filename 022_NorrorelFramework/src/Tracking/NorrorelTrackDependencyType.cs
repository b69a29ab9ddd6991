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
    Redis,
    // Other names the callers use for the members above; each runs an equation through FendaLin.
    Script = FendaLin, Generic = FendaLin, General = FendaLin, Custom = FendaLin, UnsetType = FendaLin,
    Bestmix_Calculation = FendaLin, BatchService = FendaLin
}
