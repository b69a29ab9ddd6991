/*
 * Plain WPF partial class: a NorrorelUserControl that renders whatever its XAML declares.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend;

/// <summary>
/// Interaction logic for RecipeMultiblendFormulasView.xaml
/// </summary>
public partial class RecipeMultiblendFormulasView : NorrorelUserControl
{
    public RecipeMultiblendFormulasView()
    {
        // Standard WPF markup loading call.
        InitializeComponent();
    }
}
