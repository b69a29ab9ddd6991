/*
 * Partial user control; the constructor builds its declared content through InitializeComponent
 * and nothing else.
 */
using System.Windows;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.SyncTenants;

public partial class SyncFilterGroupView : NorrorelUserControl
{
    public SyncFilterGroupView()
    {
        InitializeComponent();
    }
}
