using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup;

/// <summary>
/// LoginDialogView: the content of the login dialog (update check and the sign-in form).
/// </summary>
public partial class LoginDialogView : NorrorelUserControl
{
}
