/*
 * Partial WPF user control; its constructor calls InitializeComponent so the declared visual
 * content exists.
 */
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.SyncTenants;

public partial class SyncFilterClauseSelectionView : NorrorelUserControl
{
    public SyncFilterClauseSelectionView()
    {
        InitializeComponent();
    }
}
