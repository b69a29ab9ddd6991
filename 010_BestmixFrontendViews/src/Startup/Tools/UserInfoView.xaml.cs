using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup.Tools;

/// <summary>
/// UserInfoView: the signed-in user's permission set, opened from the home dashboard.
/// </summary>
public partial class UserInfoView : NorrorelUserControl
{
}
