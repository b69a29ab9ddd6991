/*
 * WPF code-behind for a NorrorelUserControl; construction loads its XAML layout and does nothing
 * else.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for SampleEditView.xaml
/// </summary>
public partial class SampleEditView : NorrorelUserControl
{
    public SampleEditView()
    {
        // Named XAML elements are null until this call returns.
        InitializeComponent();
    }
}
