/*
 * Partial view deriving directly from WPF's UserControl; its constructor adds no logic.
 */
using System.Windows.Controls;

namespace Bestmix.Frontend.Views.Management.Common;

public partial class EmbeddedParametersView : UserControl
{
    public EmbeddedParametersView()
    {
    }
}
