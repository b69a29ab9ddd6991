using Norrorel.Framework.Core;

namespace Norrorel.Framework.Notifications;

/// <summary>
/// Tells the clients of a tenant that maintenance mode was switched on or off.
/// </summary>
public class MaintenanceModeNotification : NotificationBase
{
    [Newtonsoft.Json.JsonIgnore]
    public override string DisplayValue => "Maintenance mode " + (MaintenanceModeEnabled ? "enabled" : "disabled");

    public bool MaintenanceModeEnabled { get; set; }

    public MaintenanceModeNotification()
    {
    } // default constructor for serialization.

    public MaintenanceModeNotification(bool maintenanceModeEnabled)
    {
        MaintenanceModeEnabled = maintenanceModeEnabled;
        CreatedOn = NorrorelDateTime.UtcNow;
        TargetType = NotificationTargetType.Tenant;
    }
}
