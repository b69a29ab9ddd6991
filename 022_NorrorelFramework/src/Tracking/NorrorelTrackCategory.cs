namespace Norrorel.Framework.Tracking;

/// <summary>
/// The values are implicit from zero, so add new entries at the end; inserting one shifts every
/// later value.
/// </summary>
public enum NorrorelTrackCategory
{
    None=0,
    ApiClient,
    ApiServer,
    Command,
    CorruptData,
    DiffPatch,
    Domain,
    Enums,
    EventAggregator,
    Exception,
    FormItem,
    MemoryUsage,
    Navigation,
    NotificationApiProxy,
    NotificationClient,
    Performance,
    Query,
    Reporting,
    Request,
    Dependency,
    Security,
    Timing,
    Translation,
    UserSettings,
    ViewModelFramework,
    WorkingCopy,
    WpfBinding,
    PageView,
    SessionCaching,
    Quartz,
    FendaLin,
    TestAutomation,
    Progress,
    Audit,
    Migration,
    VeryHigh
}
