using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup;

/// <summary>
/// SelectOnPremiseBackendView: the server URL form asked for before an on-premise login.
/// </summary>
public partial class SelectOnPremiseBackendView : NorrorelUserControl
{
}
