using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup;

/// <summary>
/// DotNetCompliancyView: the runtime compliance warning with the download link.
/// </summary>
public partial class DotNetCompliancyView : NorrorelUserControl
{
}
