/*
 * WPF view class for BatchProcessingBaseView, a NorrorelUserControl whose constructor only loads
 * its XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessing;

/// <summary>
/// Interaction logic for BatchProcessingBaseView.xaml
/// </summary>
public partial class BatchProcessingBaseView : NorrorelUserControl
{
    public BatchProcessingBaseView()
    {
        // Any access to named markup elements must follow this.
        InitializeComponent();
    }
}
