/*
 * Partial WPF user control view declaring only a constructor that adds no logic.
 */
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.SyncTenants;

public partial class SyncConfigurationEditView : NorrorelUserControl
{
    public SyncConfigurationEditView()
    {
    }
}
