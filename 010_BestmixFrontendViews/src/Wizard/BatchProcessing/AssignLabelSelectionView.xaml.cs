/*
 * WPF view class for AssignLabelSelectionView; its constructor does nothing but load the paired
 * XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.BatchProcessing;

/// <summary>
/// Interaction logic for AssignLabelSelectionView.xaml
/// </summary>
public partial class AssignLabelSelectionView : NorrorelUserControl
{
    public AssignLabelSelectionView()
    {
        // Named XAML elements stay null until this call returns.
        InitializeComponent();
    }
}
