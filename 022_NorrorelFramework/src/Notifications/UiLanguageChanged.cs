namespace Norrorel.Framework.Notifications;

/// <summary>
/// Publish this one to refresh the Ui language.
/// </summary>
public class UiLanguageChanged
{
}
