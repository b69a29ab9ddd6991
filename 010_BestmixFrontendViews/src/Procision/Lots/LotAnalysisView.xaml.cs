/*
 * NorrorelUserControl subclass adding no logic; its constructor loads the matching XAML content.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Procision.Lots;

/// <summary>
/// Interaction logic for LotAnalysisView.xaml
/// </summary>
public partial class LotAnalysisView : NorrorelUserControl
{
    public LotAnalysisView()
    {
        InitializeComponent();
    }
}
