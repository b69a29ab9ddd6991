/*
 * Code-behind for a user control whose whole layout lives in its XAML file.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Contracts;

/// <summary>
/// Interaction logic for ContractAnalysisView.xaml
/// </summary>
public partial class ContractAnalysisView : NorrorelUserControl
{
    public ContractAnalysisView()
    {
        // Instantiates the elements declared in the markup.
        InitializeComponent();
    }
}
