/*
 * WPF view class for CopyToDimensionsProcessingView, a NorrorelUserControl whose constructor just
 * loads its paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessing;

/// <summary>
/// Interaction logic for CopyToDimensionsProcessingView.xaml
/// </summary>
public partial class CopyToDimensionsProcessingView : NorrorelUserControl
{
    public CopyToDimensionsProcessingView()
    {
        // Code touching named XAML elements must come after this call.
        InitializeComponent();
    }
}
