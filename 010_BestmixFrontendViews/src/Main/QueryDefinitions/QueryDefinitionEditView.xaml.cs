/*
 * Partial class joined to its XAML; construction loads the declared elements and nothing more.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.QueryDefinitions;

/// <summary>
/// Interaction logic for QueryDefinitionEditView.xaml
/// </summary>
public partial class QueryDefinitionEditView : NorrorelUserControl
{
    public QueryDefinitionEditView()
    {
        // Generated load call.
        InitializeComponent();
    }
}
