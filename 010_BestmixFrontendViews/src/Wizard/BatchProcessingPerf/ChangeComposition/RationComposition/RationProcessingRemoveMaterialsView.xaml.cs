/*
 * WPF view class for RationProcessingRemoveMaterialsView; its constructor does nothing except load
 * the matching XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition;

/// <summary>
/// Interaction logic for RationProcessingRemoveMaterialsView.xaml
/// </summary>
public partial class RationProcessingRemoveMaterialsView : NorrorelUserControl
{
    public RationProcessingRemoveMaterialsView()
    {
        // Any code that touches named XAML elements must come after this call.
        InitializeComponent();
    }
}
