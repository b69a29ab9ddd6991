/*
 * Constructs a folder overview control by loading its XAML markup.
 */
using System.Windows.Controls;

namespace Bestmix.Frontend.Views.Management;

public partial class FolderOverviewView : Norrorel.Framework.Frontend.WpfControls.Controls.NorrorelUserControl
{
    public FolderOverviewView() => InitializeComponent();
}
