/*
 * User control view whose constructor only calls InitializeComponent to build its markup-defined
 * element tree.
 */
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.SyncTenants;

public partial class SyncFilterDefinitionControlView : NorrorelUserControl
{
    public SyncFilterDefinitionControlView()
    {
        InitializeComponent();
    }
}
