/*
 * Carries a message between users or a logon or logoff notice. The full constructor stamps
 * CreatedOn with the current UTC time. The parameterless one leaves every field at its default for
 * the deserializer to fill, and neither constructor sets SourceTenantName.
 */
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Notifications;

/// <summary>
/// Notice between users: a sent message, or a user logging on or off.
/// </summary>
public class CollaborationNotification : NotificationBase
{
    public enum CollaborationAction
    {
        Send,
        LoggedOn,
        LoggedOff
    }

    /// <summary>
    /// Shows the message text for Send and the action name otherwise, for example "CreatedBy:
    /// LoggedOff"; it is computed, so it is left out of the JSON.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public override string DisplayValue => $"{CreatedBy}: " + (Action == CollaborationAction.Send ? Message : Action.ToString());

    public CollaborationAction Action { get; set; }

    public string Message { get; set; }

    public CollaborationNotification()
    {
    } // default constructor for serialization.

    public CollaborationNotification(CollaborationAction action, string createdBy, string sessionToken, NotificationTargetType targetType, string targetName, string message)
    {
        Action = action;
        CreatedBy = createdBy;
        SourceSessionToken = sessionToken;
        TargetType = targetType;
        TargetName = targetName;
        Message = message;
        CreatedOn = NorrorelDateTime.UtcNow;
    }

    public override string ToString()
    {
        return $"CollaborationNotification: {Action} {Message} ({CreatedBy} @ {SourceTenantName} @ {CreatedOn.ToShortTimeString()} {CreatedOn.ToShortDateString()}) ";
    }
}
