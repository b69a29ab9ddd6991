/*
 * WPF view class for CopyActiveProductProcessingView; the constructor only loads the matching XAML
 * markup, adding no logic.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessing;

/// <summary>
/// Interaction logic for CopyActiveProductProcessingView.xaml
/// </summary>
public partial class CopyActiveProductProcessingView : NorrorelUserControl
{
    public CopyActiveProductProcessingView()
    {
        // Named elements from the markup are null before this runs.
        InitializeComponent();
    }
}
