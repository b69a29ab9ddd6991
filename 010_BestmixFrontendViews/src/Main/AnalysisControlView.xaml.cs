/*
 * Partial WPF group box view class; its constructor adds no logic.
 */
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

public partial class AnalysisControlView : NorrorelGroupBox
{
    public AnalysisControlView()
    {
    }
}
