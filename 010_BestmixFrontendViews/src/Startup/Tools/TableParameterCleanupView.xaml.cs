/*
 * WPF view class for TableParameterCleanupView; the constructor loads the matching XAML markup and
 * nothing more.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup.Tools;

/// <summary>
/// Interaction logic for TableParameterCleanupView.xaml
/// </summary>
public partial class TableParameterCleanupView : NorrorelUserControl
{
    public TableParameterCleanupView()
    {
        // Code using named XAML elements belongs after this call.
        InitializeComponent();
    }
}
