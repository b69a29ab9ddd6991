/*
 * Partial user control whose constructor calls InitializeComponent, loading its markup-defined
 * content before use.
 */
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.SyncTenants;

public partial class SyncConfigurationFilterSelectionView : NorrorelUserControl
{
    public SyncConfigurationFilterSelectionView()
    {
        InitializeComponent();
    }
}
