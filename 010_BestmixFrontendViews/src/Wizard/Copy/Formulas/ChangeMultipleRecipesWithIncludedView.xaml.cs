/*
 * WPF view class for ChangeMultipleRecipesWithIncludedView, a NorrorelUserControl whose
 * constructor just loads its paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.Copy.Formulas;

/// <summary>
/// Interaction logic for ChangeMultipleRecipesWithIncludedView.xaml
/// </summary>
public partial class ChangeMultipleRecipesWithIncludedView : NorrorelUserControl
{
    public ChangeMultipleRecipesWithIncludedView()
    {
        // Named elements declared in the markup exist only after this call.
        InitializeComponent();
    }
}
