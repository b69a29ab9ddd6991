namespace Bestmix.Frontend.Views.Common;

using Norrorel.Framework.Frontend.WpfControls.Controls;

public partial class CrossReferenceCNCPSDialogView : NorrorelUserControl
{
}
