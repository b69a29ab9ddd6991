/*
 * Code-behind for a Norrorel user control whose constructor only runs InitializeComponent to build
 * it from its XAML, adding no logic of its own.
 */
using System.Windows;

namespace Bestmix.Frontend.Views.Common.QueryDefinitionControl.Dialogs;

/// <summary>
/// Interaction logic for QueryDefinitionSelectEntityFromListDialogView.xaml
/// </summary>
public partial class QueryDefinitionSelectEntityFromListDialogView : Norrorel.Framework.Frontend.WpfControls.Controls.NorrorelUserControl
{
    public QueryDefinitionSelectEntityFromListDialogView()
    {
        InitializeComponent();
    }
}
